/*
 * A singleton loading overlay that Show loads from Resources and instantiates; Awake registers the
 * instance, and Hide destroys it and clears Instance. PreLoad, NetWait and Download each activate
 * one of three object groups and deactivate the other two. The timeout and bar setters update the
 * live instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour {
	public GameObject[] preloadObjects;
	public GameObject[] netWaitObjects;
	public GameObject[] downloadObjects;

	public Text[] levelNameTexts;
	public GameObject timeouts;
	public Text timeoutText;
	public Image timeoutBar;
	public Image downloadBar;
	
	public static LoadingScreen Instance = null;

	void Awake() {
		// Instance must be set before the calls below, which read it, and a second copy replaces
		// the first as Instance.
		Instance = this;

		HideTimeout();

		ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);
	}

	public static bool IsShowing() {
		return Instance != null;
	}

	public static void Show() {
		if(Instance == null) {
			GameObject loadingScreenObj = (GameObject)Resources.Load("UI/LoadingScreen");

			// Instance is set by the new object's Awake, which Unity runs during Instantiate for
			// an active prefab, not by this method.
			GameObject.Instantiate(loadingScreenObj, loadingScreenObj.transform.position, loadingScreenObj.transform.rotation);
		}
	}

	public static void Hide() {
		if(Instance) {
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}

	public static void PreLoad(string levelName) {
		if(Instance) {
			Instance.SetLevelNameInTexts(levelName);

			ObjectUtils.DeactivateGameobjects(Instance.netWaitObjects);
			ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);

			ObjectUtils.ActivateGameobjects(Instance.preloadObjects);
		}
	}

	public static void NetWait(string levelName) {
		if(Instance) {
			Instance.SetLevelNameInTexts(levelName);

			ObjectUtils.DeactivateGameobjects(Instance.preloadObjects);
			ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);

			ObjectUtils.ActivateGameobjects(Instance.netWaitObjects);
		}
	}

	public static void Download() {
		if(Instance) {
			ObjectUtils.DeactivateGameobjects(Instance.netWaitObjects);
			ObjectUtils.DeactivateGameobjects(Instance.preloadObjects);

			ObjectUtils.ActivateGameobjects(Instance.downloadObjects);
		}
	}

	public void SetLevelNameInTexts(string levelName) {
		for(int i = 0; i < levelNameTexts.Length; ++i) {
			if(levelNameTexts[i])
				levelNameTexts[i].text = levelName;
		}
	}

	/// <summary>
	/// The timeout and bar setters below expect a screen to be showing, because unlike Show and
	/// Hide they do not check Instance.
	/// </summary>
	public static void ShowTimeout() {
		Instance.timeouts.SetActive(true);
	}

	public static void HideTimeout() {
		Instance.timeouts.SetActive(false);
	}

	public static void SetTimeoutText(string text) {
		Instance.timeoutText.text = text;
	}

	public static void SetTimeoutBar(float value) {
		Instance.timeoutBar.fillAmount = value;
	}

	public static void SetDownloadBar(float value) {
		// Image.fillAmount is clamped to 0–1, so pass progress as a fraction.
		Instance.downloadBar.fillAmount = value;
	}
}
