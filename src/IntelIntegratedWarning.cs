/*
 * Shows its child text only when the graphics vendor name starts with "intel" in any case, and
 * deactivates itself otherwise; a click opens a fixed web page.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntelIntegratedWarning : MonoBehaviour {
	const string URL = "http://www.gamestudio.example/tutorials/highperformancegpu.html";

	void OnEnable() {
		if(!SystemInfo.graphicsDeviceVendor.ToLower().StartsWith("intel")) {
			gameObject.SetActive(false);
		} else {
			GetComponentInChildren<Text>().enabled = true;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void WarningClicked() {
		GameManager.OpenURL(URL);
	}
}
