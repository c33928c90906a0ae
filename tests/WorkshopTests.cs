using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

// Workshop jobs. Steam never starts here, so the handlers its callbacks would run are called with the data the callbacks
// carry, and the state the gated calls would leave is set as they set it.
public class WorkshopTests : UserLevelTest
{
	static void Callback(string handler, params object[] data)
	{
		typeof(JALVIRIOSteamUGC).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(JALVIRIOSteamUGC.Instance, data);
	}

	// What JALVIRIOSteamUGC.UploadLevel keeps for the callbacks when Steam accepts the request.
	static JALVIRIOSteamUGC.UGCUploadLevelData StartUpload(LevelEditor editor)
	{
		JALVIRIOSteamUGC.UGCUploadLevelData data = new JALVIRIOSteamUGC.UGCUploadLevelData(editor.ugcLevel, editor.UploadLevelResult);
		data.localDir = Path.GetDirectoryName(LevelEditor.CurrentLevelFile);
		data.previewImage = editor.GetCurrentPreviewImagePath();
		typeof(JALVIRIOSteamUGC).GetField("UploadLevelData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, data);
		LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.Uploading;
		return data;
	}

	[Fact]
	public void AnUploadGoesFromCreatedItemToSubmittedUpdateToTheUploadedPanel()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		editor.SaveLevel("Upload");
		JALVIRIOSteamUGC.UGCUploadLevelData data = StartUpload(editor);

		Callback("OnCreateItemResult", new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(77) }, false);
		Assert.Equal(77ul, data.publishedFileId.m_PublishedFileId);
		Assert.Equal(LevelEditor.UploadStatus.Uploading, LevelEditor.CurrentUploadStatus);

		Callback("OnSubmitItemUpdateResult", new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultOK }, false);
		Assert.True(data.complete);
		Assert.Contains(77ul, JALVIRIOSteamUGC.CreatedLevels);
		Assert.Equal(LevelEditor.UploadStatus.UploadSuccess, LevelEditor.CurrentUploadStatus);
		Assert.Equal("steam://url/CommunityFilePage/77", LevelEditor.LastWorkshopLink);
		Assert.Equal(new[] { LevelEditor.LastWorkshopLink }, OpenedUrls(1));
		Assert.Contains(editor.ugcLevel.md5Hash, LevelEditor.UploadedLevels);
		Assert.True(LevelEditorUI.Instance.uploadedOverlayPanel.activeSelf);
		Assert.Empty(errors);

		// Steam refusing to create the item ends the upload as failed.
		StartUpload(editor);
		Callback("OnCreateItemResult", new CreateItemResult_t { m_eResult = EResult.k_EResultInvalidParam }, false);
		Assert.Equal(LevelEditor.UploadStatus.UploadFailed, LevelEditor.CurrentUploadStatus);
		Assert.True(LevelEditorUI.Instance.uploadedFailedOverlayPanel.activeSelf);
		Assert.False(LevelEditorUI.Instance.uploadedOverlayPanel.activeSelf);
	}

	// The answer of the Workshop query for levels of this name (or hash).
	static JALVIRIOSteamUGC.UGCQueryResult Matches(uint count)
	{
		JALVIRIOSteamUGC.UGCQueryResult result = new JALVIRIOSteamUGC.UGCQueryResult(UGCQueryHandle_t.Invalid, null);
		result.complete = true;
		result.totalMatchingResults = count;
		return result;
	}

	[Fact]
	public void UploadNeedsAUniqueNameACompletedPlayTestAPreviewAndTheLevelSavedAsItIs()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		LevelEditorUploadUI upload = LevelScenes.CreateUploadMenu();
		Host.Step();
		editor.SaveLevel("Upload");
		string preview = editor.GetCurrentPreviewImagePath();
		File.WriteAllBytes(preview, new Texture2D(LevelEditor.PreviewImageWidth, LevelEditor.PreviewImageHeight).EncodeToJPG());
		LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash); // as winning its play-test leaves it
		editor.LevelCheckResult(Matches(0), true);
		Assert.True(upload.UploadAllowed());

		editor.LevelCheckResult(Matches(1), true);
		Assert.False(upload.UploadAllowed());
		Assert.True(upload.UpdateAllowed()); // an update keeps its Workshop item and name
		editor.LevelCheckResult(Matches(0), true);

		File.Move(preview, preview + ".away");
		Assert.False(upload.UploadAllowed());
		File.Move(preview + ".away", preview);

		// Renaming asks the Workshop again and leaves the file behind; once saved, the changed level needs a new play-test.
		editor.ChangeLevelName("Renamed");
		Assert.Equal(LevelEditor.NameCheckResult.Checking, LevelEditor.CurrentNameUniqueness);
		editor.LevelCheckResult(Matches(0), true);
		Assert.False(upload.UploadAllowed());
		editor.SaveCurrentLevel();
		Assert.True(editor.IsLevelSavedAsCurrent());
		Assert.False(upload.UploadAllowed());
		LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash);
		Assert.True(upload.UploadAllowed());

		// The panel: a level already on the Workshop (by its hash) can be neither uploaded nor used for an update.
		upload.Setup();
		Assert.False(upload.uploadButton.interactable);
		Assert.True(upload.checkingHash.activeSelf);
		typeof(LevelEditorUploadUI).GetMethod("HashCheckResult", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(upload, new object[] { Matches(1), true });
		Assert.Equal(LevelEditorUploadUI.HashMatch.Found, upload.hashCheck);
		Assert.False(upload.uploadButton.interactable);
		Assert.True(upload.errorHashMatch.activeSelf);
		typeof(LevelEditorUploadUI).GetMethod("HashCheckResult", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(upload, new object[] { Matches(0), true });
		Assert.True(upload.uploadButton.interactable);
		Assert.Empty(errors);
	}

	[Fact]
	public void AnUploadThatHangsOffersTheCloseButtonAfterAMinute()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.Uploading; // as LevelEditor.UploadLevel sets it with Steam
		LevelEditorUI.Instance.ShowUploadingPanel();
		LevelEditorUploadingUI uploading = LevelEditorUI.Instance.uploadingOverlayPanel.GetComponent<LevelEditorUploadingUI>();
		Host.Run(30);
		Assert.False(uploading.closeButton.activeSelf);
		float start = Time.time;
		while (Time.time - start < 61f)
		{
			Host.Step();
		}
		Assert.True(uploading.closeButton.activeSelf);
	}
}
