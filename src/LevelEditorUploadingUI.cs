/*
 * Shows the close button only if the upload is still in progress after 60 seconds of frame time,
 * and stops waiting as soon as CurrentUploadStatus leaves Uploading.
 */
using UnityEngine;
using System.Collections;

public class LevelEditorUploadingUI : MonoBehaviour {

	public GameObject closeButton;

	public void Setup(){
		closeButton.SetActive(false);
		StartCoroutine(UploadWait());
	}
	
	private IEnumerator UploadWait(){
		float t = 60f;
		while(t > 0){
			if(LevelEditor.CurrentUploadStatus != LevelEditor.UploadStatus.Uploading)
				yield break;
			t -= Time.deltaTime;
			yield return null;
		}

		if(gameObject.activeInHierarchy)
			closeButton.SetActive(true);
	}
}
