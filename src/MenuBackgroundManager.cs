/*
 * Shows pause-menu scenes as a background and crossfades between them. Each scene prefab is
 * spawned once and parked at y=100 with its camera and objects off. A fade points the camera2
 * slot's camera at a screen-sized RenderTexture, which the main camera's overlay blends in through
 * its intensity. currentCamera1 tells which slot holds the visible scene; DisplayBackground loads
 * a scene into the other slot, and LateUpdate then runs the fade, blends the ambient light and
 * retires the old scene. Scenes advance on a timer unless CanAutoChange is false, in which case
 * DesiredIndex is followed.
 */
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class MenuBackgroundManager : MonoBehaviour {

	public PausedMenuScene[] pauseMenuScenePrefabs;
	private PausedMenuScene[] pauseMenuScenes;

	private RenderTexture renderTexture1;
	private Camera rtCamera;

	private JALVIRIOScreenOverlay screenOverlay;

	/// <summary>
	/// Scene indices held by the two camera slots, or -1 when a slot is empty.
	/// </summary>
	private int camera1BackgroundSceneIndex = -1;
	private int camera2BackgroundSceneIndex = -1;

	/// <summary>
	/// Counts from 1 down to 0 during a crossfade; 0 means no fade is running.
	/// </summary>
	private float fadingCameraCrossfade = 0.0f;
	private bool currentCamera1 = true;
	private float crossFadeSpeed = 5.0f;

	private Color oldSkyColour, oldEquatorColour, oldGroundColour;
	private Color newSkyColour, newEquatorColour, newGroundColour;

	public static bool CanAutoChange = true;
	private const float XDistanceBetweenScenes = 0;
	private const float YDistanceBetweenScenes = 50;
	private const float DisplaySceneForTime = 9.0f;
	private float changeTime = DisplaySceneForTime;

	void Awake() {
		Instance = this;

		renderTexture1 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);

		// Clearing only depth keeps whatever was drawn earlier in the frame visible beneath the
		// main camera's output.
		Camera.main.clearFlags = CameraClearFlags.Depth;

		screenOverlay = Camera.main.GetComponent<JALVIRIOScreenOverlay>();
		screenOverlay.texture = renderTexture1;

		int numScenes = pauseMenuScenePrefabs.Length;
		pauseMenuScenes = new PausedMenuScene[numScenes];
		for (int i = 0; i < numScenes; ++i) {
			GameObject go = GameObject.Instantiate(pauseMenuScenePrefabs[i].gameObject) as GameObject;
			go.transform.position = new Vector3(0, 100, 0);

			pauseMenuScenes[i] = go.GetComponent<PausedMenuScene>();

			pauseMenuScenes[i].sceneCamera.gameObject.SetActive(false);
			if (pauseMenuScenes[i].sceneObjects) {
				pauseMenuScenes[i].sceneObjects.SetActive(false);
			}
			// We need to do these so that possible GPU load doesn't impact performance too much.. would be better realtime..
			// but that's a lot of work.. :/
			pauseMenuScenes[i].sceneCamera.GetComponent<ScreenSpaceReflection>().enabled = false;
		}

		// The integer Range excludes its upper bound, so the start scene is drawn from 0 to
		// numScenes - 2.
		int startIndex = Random.Range(0, numScenes - 1);
		PausedMenuScene pms = pauseMenuScenes[startIndex];

		// Ambient light is set first, so the old colours that DisplayBackground captures already
		// equal the start scene's colours.
		RenderSettings.ambientSkyColor = pms.sceneSkyColour;
		RenderSettings.ambientEquatorColor = pms.sceneEquatorColour;
		RenderSettings.ambientGroundColor = pms.sceneGroundColour;

		// No scene is current yet, so this call takes the hard-switch path and the fade speed has
		// no effect.
		DisplayBackground(startIndex, true, 0.4f);
	}

	void OnDestroy() {
		if (renderTexture1) {
			if (camera2BackgroundSceneIndex >= 0 && pauseMenuScenes[camera2BackgroundSceneIndex] && pauseMenuScenes[camera2BackgroundSceneIndex].sceneCamera) {
				pauseMenuScenes[camera2BackgroundSceneIndex].sceneCamera.targetTexture = null;
			}
			DestroyImmediate(renderTexture1);
		}
	}

	void LateUpdate() {
		// A resolution change rebuilds the texture at the new size and points the camera2 slot's
		// camera and the overlay at it.
		if (Screen.width != renderTexture1.width || Screen.height != renderTexture1.height) {
			if (renderTexture1 != null) {
				if (camera2BackgroundSceneIndex >= 0 && pauseMenuScenes[camera2BackgroundSceneIndex] && pauseMenuScenes[camera2BackgroundSceneIndex].sceneCamera) {
					pauseMenuScenes[camera2BackgroundSceneIndex].sceneCamera.targetTexture = null;
				}
				DestroyImmediate(renderTexture1);
			}
			renderTexture1 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
			if (camera2BackgroundSceneIndex >= 0) {
				pauseMenuScenes[camera2BackgroundSceneIndex].sceneCamera.targetTexture = renderTexture1;
			}
			screenOverlay.texture = renderTexture1;
		}

		if (CanAutoChange) {
			changeTime -= Time.deltaTime;
		} else if (fadingCameraCrossfade <= 0 && Instance.CurrentBackgroundSceneIndex() != DesiredIndex) {
			DisplayBackground(DesiredIndex, true, 1.5f);
		}

		if (changeTime <= 0) {
			changeTime = DisplaySceneForTime;
			// The modulus is Length - 1, so with 4 scenes the cycle is 0, 1, 2, 0, and this line
			// never picks index 3.
			int newIndex = (CurrentBackgroundSceneIndex() + 1) % (pauseMenuScenePrefabs.Length - 1);
			DisplayBackground(newIndex, true, 0.25f);
		}

		if (fadingCameraCrossfade > 0) {
			// A fade lasts 1 / crossFadeSpeed seconds: a speed of 0.25 gives 4 s, and 1.5 gives
			// about 0.67 s.
			fadingCameraCrossfade -= Time.deltaTime * crossFadeSpeed;
			if (fadingCameraCrossfade <= 0) {
				fadingCameraCrossfade = 0.0f;
				// At the end of a fade, the old current scene is switched off and parked, the
				// slots swap roles, and the old slot is emptied.
				screenOverlay.intensity = currentCamera1 ? 1.0f : 0.0f;

				if (CurrentBackgroundSceneIndex() >= 0) {
					pauseMenuScenes[CurrentBackgroundSceneIndex()].sceneCamera.gameObject.SetActive(false);
					if (pauseMenuScenes[CurrentBackgroundSceneIndex()].sceneObjects) {
						pauseMenuScenes[CurrentBackgroundSceneIndex()].sceneObjects.SetActive(false);
					}
				}
				pauseMenuScenes[CurrentBackgroundSceneIndex()].transform.position = new Vector3(0, 100, 0);

				currentCamera1 = !currentCamera1;
				if (currentCamera1) {
					Instance.camera2BackgroundSceneIndex = -1;
				} else {
					Instance.camera1BackgroundSceneIndex = -1;
				}

				RenderSettings.ambientSkyColor = newSkyColour;
				RenderSettings.ambientEquatorColor = newEquatorColour;
				RenderSettings.ambientGroundColor = newGroundColour;
			} else {
				if (currentCamera1) {
					// Fading into slot 2 raises the overlay as (1-f)^3, so f = 0.5 gives 0.125;
					// fading back to slot 1 mirrors this downward.
					screenOverlay.intensity = Mathf.Pow(1.0f - fadingCameraCrossfade, 3.0f);
				} else {
					screenOverlay.intensity = 1.0f - Mathf.Pow(1.0f - fadingCameraCrossfade, 3.0f);
				}

				// As f drops from 1 to 0, the ambient colours move from the old scene's colours to
				// the new scene's.
				RenderSettings.ambientSkyColor = Color.Lerp(newSkyColour, oldSkyColour, fadingCameraCrossfade);
				RenderSettings.ambientEquatorColor = Color.Lerp(newEquatorColour, oldEquatorColour, fadingCameraCrossfade);
				RenderSettings.ambientGroundColor = Color.Lerp(newGroundColour, oldGroundColour, fadingCameraCrossfade);
			}
		}
	}

	private int CurrentBackgroundSceneIndex() {
		return currentCamera1 ? camera1BackgroundSceneIndex : camera2BackgroundSceneIndex;
	}

	private int NextBackgroundSceneIndex() {
		return currentCamera1 ? camera2BackgroundSceneIndex : camera1BackgroundSceneIndex;
	}

	public static void DisplayBackground(int index, bool fadeIn = true, float fadeSpeed = 5) {
		// Requests for a scene that is already current or incoming are ignored.
		if (Instance.CurrentBackgroundSceneIndex() == index || Instance.NextBackgroundSceneIndex() == index) {
			return;
		}

		PausedMenuScene pms = Instance.pauseMenuScenes[index];

		// Without a fade, ambient light jumps at once; with a fade, both ends are stored for
		// LateUpdate to blend.
		if (!fadeIn) {
			RenderSettings.ambientSkyColor = pms.sceneSkyColour;
			RenderSettings.ambientEquatorColor = pms.sceneEquatorColour;
			RenderSettings.ambientGroundColor = pms.sceneGroundColour;
		} else {
			Instance.oldSkyColour = RenderSettings.ambientSkyColor;
			Instance.oldEquatorColour = RenderSettings.ambientEquatorColor;
			Instance.oldGroundColour = RenderSettings.ambientGroundColor;
			Instance.newSkyColour = pms.sceneSkyColour;
			Instance.newEquatorColour = pms.sceneEquatorColour;
			Instance.newGroundColour = pms.sceneGroundColour;
		}

		pms.sceneCamera.gameObject.SetActive(true);
		if (pms.sceneObjects) {
			pms.sceneObjects.SetActive(true);
		}

		// A scene already waiting in the other slot in mid-fade has its camera turned off and is
		// replaced by this one.
		int oldIndex = Instance.NextBackgroundSceneIndex();
		if (oldIndex >= 0) {
			Instance.pauseMenuScenes[oldIndex].sceneCamera.gameObject.SetActive(false);
			if (!Instance.currentCamera1) {
				Instance.camera1BackgroundSceneIndex = -1;
			} else {
				Instance.camera2BackgroundSceneIndex = -1;
			}
		}

		// A fade needs a current scene. The new scene goes into the slot that is not current, and
		// that slot decides whether its camera renders into the texture.
		if (fadeIn && Instance.CurrentBackgroundSceneIndex() >= 0) {
			if (Instance.currentCamera1) {
				Instance.rtCamera = pms.sceneCamera as Camera;
				Instance.rtCamera.targetTexture = Instance.renderTexture1;
				Instance.camera2BackgroundSceneIndex = index;
			} else {
				pms.sceneCamera.targetTexture = null;
				pms.sceneCamera.enabled = true;
				Instance.camera1BackgroundSceneIndex = index;
			}

			Instance.pauseMenuScenes[Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);
			Instance.pauseMenuScenes[Instance.camera2BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);

			Instance.fadingCameraCrossfade = 1.0f;
			Instance.crossFadeSpeed = fadeSpeed;
		} else {
			// Hard switch: both slots are reset, so the new scene sits alone in slot 1 with no
			// fade.
			Instance.currentCamera1 = true;
			if (Instance.camera1BackgroundSceneIndex >= 0) {
				Instance.pauseMenuScenes[Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(false);
			}
			if (Instance.camera2BackgroundSceneIndex >= 0) {
				Instance.pauseMenuScenes[Instance.camera2BackgroundSceneIndex].sceneCamera.gameObject.SetActive(false);
			}
			Instance.camera1BackgroundSceneIndex = index;
			Instance.camera2BackgroundSceneIndex = -1;
			Instance.fadingCameraCrossfade = 0.0f;
			Instance.pauseMenuScenes[Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);
		}
		// Slot 1's scene sits at the origin and slot 2's scene sits 50 units above it, which keeps
		// both apart from the scenes parked at y=100.
		Instance.pauseMenuScenes[Instance.camera1BackgroundSceneIndex].transform.position = new Vector3(0, 0, 0);
		if (Instance.camera2BackgroundSceneIndex >= 0) {
			Instance.pauseMenuScenes[Instance.camera2BackgroundSceneIndex].transform.position = new Vector3(0, YDistanceBetweenScenes, 0);
		}

		RenderLights(Instance.pauseMenuScenes[Instance.camera1BackgroundSceneIndex]);
		if (Instance.camera2BackgroundSceneIndex >= 0) {
			RenderLights(Instance.pauseMenuScenes[Instance.camera2BackgroundSceneIndex]);
		}
	}

	private static void RenderLights(PausedMenuScene pms) {
		AdvancedLight[] als = pms.GetComponentsInChildren<AdvancedLight>();
		for (int i = 0; i < als.Length; ++i) {
			als[i].wontChange = true;
			als[i].SetVariables(true);
		}
	}

	private static MenuBackgroundManager Instance;
	public static int DesiredIndex = 0;
}
