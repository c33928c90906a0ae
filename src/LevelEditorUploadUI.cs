/*
 * Drives the level upload dialog. Setup reads the editor's current level, its name-uniqueness
 * result and save state, and the player's created workshop levels, then shows the matching status
 * and error objects and resizes the panel to include or hide the update section. Both buttons
 * start disabled and are enabled only in HashCheckResult, after the asynchronous workshop query
 * finds no item with the level's hash. The upload, update and confirm handlers recheck the same
 * conditions before handing off to the level editor. LevelToUpdate is static, so the chosen item
 * id outlives this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorUploadUI : MonoBehaviour {

	public JALVIRIOButton uploadButton, updateButton;
	public Text levelNameText;
	public GameObject checkingUniqueName, errorUniqueName, errorNoScreenshot, errorNotCompleted, checkingHash, errorHashMatch, requiresSave;

	public FinalMenuScrollerButton scrollerLevel, scrollerPreview;
	public GameObject[] extraUpdateObjects;
	public Text updateLevelNameText;
	public InputField changeInfo;

	public RawImage screenshot;
	public Texture2D noScreenshotTexture;

	/// <summary>
	/// Set in ButtonUpdate and read by ButtonDoUpdate and ButtonOpenWorkshopToUpdateLevel; zero
	/// means no level is chosen, and the open-workshop handler ignores it.
	/// </summary>
	static public ulong LevelToUpdate = 0;

	private const float HeightWithoutUpdate = 570;
	private const float HeightWithUpdate = 770;

	/// <summary>
	/// Taken from CreatedLevels in Setup, in the same order as the scroller's labels from
	/// CreatedLevelNames, so scrollerLevel.Index selects the matching id.
	/// </summary>
	private ulong[] scrollerLevelIds;

	public HashMatch hashCheck;
	public enum HashMatch {
		Checking, Found, NotFound
	}

	public void Setup(){
		
		UGCLevel level = LevelEditor.Instance.ugcLevel;
		bool hasBeenCompleted = LevelEditor.HasLevelBeenCompleted(level);
		bool levelSaved = LevelEditor.Instance.IsLevelSavedAsCurrent();

		requiresSave.SetActive(!levelSaved);
		checkingUniqueName.SetActive(LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Checking);
		errorUniqueName.SetActive(hasBeenCompleted && LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.NotUnique);
		levelNameText.enabled = hasBeenCompleted && LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Unique;
		levelNameText.text = level.levelName;
		errorNoScreenshot.SetActive(level.previewImage == null);
		errorNotCompleted.SetActive(!hasBeenCompleted);
		screenshot.texture = level.previewImage ?? noScreenshotTexture;

		// The buttons stay disabled unless the hash query answers; when Steam isn't initialized or
		// the level is unsaved, no query is sent.
		uploadButton.interactable = false;
		updateButton.interactable = false;

		scrollerLevelIds = JALVIRIOSteamUGC.CreatedLevels.ToArray();
		if(scrollerLevelIds.Length == 0){
			GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, HeightWithoutUpdate);
			updateButton.gameObject.SetActive(false);
			scrollerPreview.gameObject.SetActive(false);
			scrollerLevel.gameObject.SetActive(false);
			for(int i = 0 ; i < extraUpdateObjects.Length ; i ++){
				extraUpdateObjects[i].SetActive(false);
			}
		}else{
			GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, HeightWithUpdate);
			scrollerLevel.Labels = JALVIRIOSteamUGC.CreatedLevelNames.ToArray();
			// Preselects the created level whose name equals the current level's name; if none
			// matches, the scroller keeps its previous index.
			for(int i = 0 ; i < JALVIRIOSteamUGC.CreatedLevelNames.Count ; i ++){
				if(JALVIRIOSteamUGC.CreatedLevelNames[i] == level.levelName){
					scrollerLevel.Index = i;
					break;
				}
			}
		}

		// A hash already listed in UploadedLevels counts as a match at once, with no query sent.
		if(!LevelEditor.UploadedLevels.Contains(level.md5Hash)){
			hashCheck = HashMatch.Checking;
			checkingHash.SetActive(true);
			errorHashMatch.SetActive(false);
			
			if(SteamManager.Initialized && levelSaved){
				JALVIRIOSteamUGC.IsLevelHashUsed(level.md5Hash, HashCheckResult);
			}
		}else{
			hashCheck = HashMatch.Found;
			checkingHash.SetActive(false);
			errorHashMatch.SetActive(true);
		}
	}

	private void HashCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success){
		// A single matching result is enough to block both buttons; the success flag is not
		// consulted.
		hashCheck = result.totalMatchingResults == 0 ?  HashMatch.NotFound : HashMatch.Found;
		checkingHash.SetActive(false);
		if(hashCheck == HashMatch.Found){
			uploadButton.interactable = false;
			updateButton.interactable = false;
			errorHashMatch.SetActive(true);
		}else{
			uploadButton.interactable = UploadAllowed();
			updateButton.interactable = UpdateAllowed();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonUpload(){
		if(UploadAllowed()){
			LevelEditor.Instance.UploadLevel();
			LevelEditorUI.Instance.ShowUploadingPanel();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonUpdate(){
		if(UpdateAllowed()){
			LevelToUpdate = scrollerLevelIds[scrollerLevel.Index];
			updateLevelNameText.text = scrollerLevel.Labels[scrollerLevel.Index];
			LevelEditorUI.Instance.ShowUpdatePanel();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonDoUpdate(){
		if(UpdateAllowed()){
			// Preview scroller index 0 is passed as true and any other index as false.
			LevelEditor.Instance.UpdateLevel(LevelToUpdate, scrollerPreview.Index == 0, changeInfo.text);
			LevelEditorUI.Instance.ShowUploadingPanel();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonOpenWorkshopToUpdateLevel(){
		if(LevelToUpdate > 0) JALVIRIOSteamUGC.OpenWorkshopToLevel(LevelToUpdate);
	}

	/// <summary>
	/// Holds the same conditions as UpdateAllowed, plus a name check result of Unique.
	/// </summary>
	public bool UploadAllowed(){
		return(LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Unique &&
				LevelEditor.HasLevelBeenCompleted(LevelEditor.Instance.ugcLevel) &&
				LevelEditor.Instance.DoesCurrentPreviewImageExist() &&
				LevelEditor.Instance.IsLevelSavedAsCurrent());
	}
	public bool UpdateAllowed(){
		return(LevelEditor.HasLevelBeenCompleted(LevelEditor.Instance.ugcLevel) &&
				LevelEditor.Instance.DoesCurrentPreviewImageExist() &&
				LevelEditor.Instance.IsLevelSavedAsCurrent());
	}

}
