/*
 * Covers an upload's path from item creation to the success or failure panel, the conditions that
 * gate an upload, the close button of a hung upload, the filtering and sorting of subscribed
 * levels, and the thumbnails' votes and favourites. Reflection writes the pending upload into a
 * private static field of JALVIRIOSteamUGC and runs its private handlers on the singleton. Matches
 * builds a finished query result that carries only a count. Subscribed writes a real level file
 * into a per-item folder and registers it in InstalledLevels. Tests then read the statics, panel
 * objects and opened URLs that are left behind.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

// The Workshop. Steam never starts here, so the handlers its callbacks would run are called with the data the callbacks
// carry, and the state the gated calls would leave is set as they set it.
public class WorkshopTests : UserLevelTest
{
	static void Callback(string handler, params object[] data)
	{
		// The private handler is found by name; a wrong name gives a null method, and Invoke then
		// throws.
		typeof(JALVIRIOSteamUGC).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(JALVIRIOSteamUGC.Instance, data);
	}

	// What JALVIRIOSteamUGC.UploadLevel keeps for the callbacks when Steam accepts the request.
	static JALVIRIOSteamUGC.UGCUploadLevelData StartUpload(LevelEditor editor)
	{
		// The level and the editor's result method go in at construction; the level file and
		// preview paths are set afterwards.
		JALVIRIOSteamUGC.UGCUploadLevelData data = new JALVIRIOSteamUGC.UGCUploadLevelData(editor.ugcLevel, editor.UploadLevelResult);
		data.localDir = LevelEditor.CurrentLevelFile;
		data.previewImage = editor.GetCurrentPreviewImagePath();
		// The field is static, so the target object is null.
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

		// Once item 77 exists, its id is kept on the pending upload, but the status stays
		// Uploading until the update is submitted.
		Callback("OnCreateItemResult", new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(77) }, false);
		Assert.Equal(77ul, data.publishedFileId.m_PublishedFileId);
		Assert.Equal(LevelEditor.UploadStatus.Uploading, LevelEditor.CurrentUploadStatus);

		// The accepted submit completes the upload, records item 77 and the level hash, builds the
		// link from the id, opens it once and shows the uploaded panel.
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
		// A fresh pending upload replaces the finished one before the refused creation.
		Callback("OnCreateItemResult", new CreateItemResult_t { m_eResult = EResult.k_EResultInvalidParam }, false);
		Assert.Equal(LevelEditor.UploadStatus.UploadFailed, LevelEditor.CurrentUploadStatus);
		Assert.True(LevelEditorUI.Instance.uploadedFailedOverlayPanel.activeSelf);
		Assert.False(LevelEditorUI.Instance.uploadedOverlayPanel.activeSelf);
	}

	// The answer of the Workshop query for levels of this name (or hash).
	static JALVIRIOSteamUGC.UGCQueryResult Matches(uint count)
	{
		// Only completion and the match count are set; zero matches stands for a free name or
		// hash.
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
		// A blank JPG of the preview size at the preview path counts as the preview.
		File.WriteAllBytes(preview, new Texture2D(LevelEditor.PreviewImageWidth, LevelEditor.PreviewImageHeight).EncodeToJPG());
		LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash); // as winning its play-test leaves it
		// The name is unique, the hash has a recorded win, the preview exists and the level is
		// saved, so the upload is allowed.
		editor.LevelCheckResult(Matches(0), true);
		Assert.True(upload.UploadAllowed());

		// One match marks the name as taken, which blocks a new upload.
		editor.LevelCheckResult(Matches(1), true);
		Assert.False(upload.UploadAllowed());
		Assert.True(upload.UpdateAllowed()); // an update keeps its Workshop item and name
		editor.LevelCheckResult(Matches(0), true);

		// Moving the preview away and back shows that its absence alone blocks the upload.
		File.Move(preview, preview + ".away");
		Assert.False(upload.UploadAllowed());
		File.Move(preview + ".away", preview);

		// Renaming asks the Workshop again and leaves the file behind; once saved, the changed level needs a new play-test.
		editor.ChangeLevelName("Renamed");
		Assert.Equal(LevelEditor.NameCheckResult.Checking, LevelEditor.CurrentNameUniqueness);
		editor.LevelCheckResult(Matches(0), true);
		// It is still blocked after the name check, because the rename is not yet saved.
		Assert.False(upload.UploadAllowed());
		editor.SaveCurrentLevel();
		Assert.True(editor.IsLevelSavedAsCurrent());
		// After saving, the level's hash is not among SuccessfulLevelPlays, so the upload stays
		// blocked until that hash is added.
		Assert.False(upload.UploadAllowed());
		LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash);
		Assert.True(upload.UploadAllowed());

		// The panel: a level already on the Workshop (by its hash) can be neither uploaded nor used for an update.
		upload.Setup();
		// Setup starts a hash check, and the button stays disabled while checkingHash shows.
		Assert.False(upload.uploadButton.interactable);
		Assert.True(upload.checkingHash.activeSelf);
		// The private HashCheckResult is given a one-match answer, as the Workshop query would
		// deliver it.
		typeof(LevelEditorUploadUI).GetMethod("HashCheckResult", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(upload, new object[] { Matches(1), true });
		Assert.Equal(LevelEditorUploadUI.HashMatch.Found, upload.hashCheck);
		Assert.False(upload.uploadButton.interactable);
		Assert.True(upload.errorHashMatch.activeSelf);
		// A zero-match answer enables the button again.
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
		// Frames are stepped until 61 s of Time.time have passed, just over the minute in the
		// test's name, whatever each frame lasts.
		float start = Time.time;
		while (Time.time - start < 61f)
		{
			Host.Step();
		}
		Assert.True(uploading.closeButton.activeSelf);
	}

	// A subscribed, public Workshop level installed in a folder of its own, its file found as GetSubscribedLevels finds it.
	JALVIRIOSteamUGC.UGCInstalled Subscribed(ulong id, string title, byte version = 3)
	{
		// Each item gets a folder named by its id under the test data path.
		string folder = Path.Combine(dataPath, "Workshop", id.ToString());
		Directory.CreateDirectory(folder);
		UGCLevel level = new UGCLevel();
		level.levelName = title;
		LevelEditor.SaveUGCLevelToFile(level, Path.Combine(folder, "level.lev"));
		// For another version the file is LZ4-decompressed, its first byte is overwritten with
		// that version, and it is recompressed at level 9.
		if (version != LevelEditor.CurrentVersion)
		{
			byte[] data = new byte[0];
			LZ4.decompressBuffer(File.ReadAllBytes(Path.Combine(folder, "level.lev")), ref data, true);
			data[0] = version;
			byte[] compressed = new byte[0];
			LZ4.compressBuffer(data, ref compressed, 9, true);
			File.WriteAllBytes(Path.Combine(folder, "level.lev"), compressed);
		}
		JALVIRIOSteamUGC.UGCInstalled installed = new JALVIRIOSteamUGC.UGCInstalled();
		installed.publishedFileId = new PublishedFileId_t(id);
		installed.title = title;
		installed.isSubscribed = true;
		installed.visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
		installed.state = JALVIRIOSteamUGC.UGCInstalled.State.UpToDate;
		// The file is found through the folder, so a deleted file gives null here.
		installed.levelFile = JALVIRIOSteamUGC.GetLevelFileInFolder(folder);
		JALVIRIOSteamUGC.InstalledLevels.Add(installed);
		return installed;
	}

	static string[] Listed(RectTransform panel)
	{
		Host.Step(); // replaced thumbnails go at the end of the frame
		System.Collections.Generic.List<string> titles = new System.Collections.Generic.List<string>();
		// Titles come in child order, the order in which the menu placed the thumbnails.
		foreach (Transform thumbnail in panel)
		{
			titles.Add(thumbnail.GetComponent<MenuElementUGCLevel>().levelTitle.text);
		}
		return titles.ToArray();
	}

	[Fact]
	public void TheUserLevelsMenuListsPlayableSubscribedLevelsInTheChosenOrder()
	{
		FinalMenuUGCLevels menu = LevelScenes.CreateUserLevelsMenu();
		Host.Step();
		Assert.Equal(16, menu.panelSubscribed.childCount); // Steam is not running: empty places

		JALVIRIOSteamUGC.UGCInstalled alpha = Subscribed(1, "Alpha");
		alpha.score = 0.2f;
		alpha.timeCreated = 100;
		alpha.hasPlayed = true;
		JALVIRIOSteamUGC.UGCInstalled beta = Subscribed(2, "Beta");
		beta.score = 0.9f;
		beta.timeCreated = 300;
		beta.state = JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate;
		JALVIRIOSteamUGC.UGCInstalled gamma = Subscribed(3, "Gamma");
		gamma.score = 0.5f;
		gamma.timeCreated = 200;
		gamma.isFavourited = true;
		// Private, banned, downloading, unsubscribed, newer-version and missing-file levels are
		// registered too, and none of them may be listed.
		Subscribed(4, "Private").visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
		Subscribed(5, "Banned").banned = true;
		Subscribed(6, "Downloading").state = JALVIRIOSteamUGC.UGCInstalled.State.Downloading;
		Subscribed(7, "Unsubscribed").isSubscribed = false;
		Subscribed(8, "From a newer game", 4);
		JALVIRIOSteamUGC.UGCInstalled missing = Subscribed(9, "Missing");
		File.Delete(missing.levelFile);
		// After the delete, the folder lookup returns null, as it does for a folder that does not
		// exist.
		missing.levelFile = JALVIRIOSteamUGC.GetLevelFileInFolder(Path.GetDirectoryName(missing.levelFile));
		Assert.Null(missing.levelFile);
		Assert.Null(JALVIRIOSteamUGC.GetLevelFileInFolder(Path.Combine(dataPath, "Workshop", "none")));
		missing.state = JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles;

		// What the subscribed-levels change does with Steam running.
		typeof(FinalMenuUGCLevels).GetMethod("SetupSubscribedList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
		typeof(FinalMenuUGCLevels).GetMethod("SetupFavouritesList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
		// Only Alpha, Beta and Gamma qualify, and Beta is listed although out of date; Gamma was
		// added last.
		Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Listed(menu.panelSubscribed)); // newest subscription first
		Assert.Equal(new[] { "Gamma" }, Listed(menu.panelFavourites));

		// Each index change re-sorts at once: by score 0.9, 0.5, 0.2; unplayed first, which puts
		// the only played level, Alpha, last; by timeCreated 300, 200, 100.
		menu.scrollerSort.Index = 1;
		Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, Listed(menu.panelSubscribed)); // best rated first
		menu.scrollerSort.Index = 2;
		Assert.Equal("Alpha", Listed(menu.panelSubscribed).Last()); // unplayed first
		menu.scrollerSort.Index = 3;
		Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, Listed(menu.panelSubscribed)); // newest made first
		Assert.Empty(errors);
	}

	[Fact]
	public void VotesAndFavouritesFollowTheThumbnailButtonsAndTheWorkshopsAnswers()
	{
		JALVIRIOSteamUGC.UGCInstalled level = Subscribed(5, "Voted");
		int changes = 0;
		// The counter records each change notification the listener receives.
		JALVIRIOSteamUGC.RegisterSubscribedLevelChange(() => ++changes);
		MenuElementUGCLevel thumbnail = LevelScenes.CreateLevelThumbnail();
		thumbnail.Setup(level);
		// An unplayed level shows its badge and hides voting.
		Assert.True(thumbnail.unplayed.activeSelf);
		Assert.False(thumbnail.thumbsUp.activeSelf); // a level is rated once played

		level.hasPlayed = true;
		thumbnail.Setup(level);
		Assert.False(thumbnail.unplayed.activeSelf);
		Assert.True(thumbnail.thumbsUp.activeSelf);
		// Rating up sets the vote at once; after JALVIRIOSteamUGC.Update the listener has run, so
		// the count is 1.
		thumbnail.ButtonRateUp();
		Assert.Equal(JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteUp, level.voteInfo);
		JALVIRIOSteamUGC.Update();
		Assert.Equal(1, changes);

		PublishedFileId_t id = level.publishedFileId;
		// Steam's vote answers overwrite the local vote: voted down gives VoteDown and a plain OK
		// gives NoVote, and the count reaches 3.
		Callback("OnGetUserItemVoteResult", new GetUserItemVoteResult_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultOK, m_bVotedDown = true }, false);
		Assert.Equal(JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteDown, level.voteInfo);
		Callback("OnGetUserItemVoteResult", new GetUserItemVoteResult_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultOK }, false);
		Assert.Equal(JALVIRIOSteamUGC.UGCInstalled.VoteInfo.NoVote, level.voteInfo);
		Assert.Equal(3, changes);

		// An accepted add favourites the level and lists its id, and the refreshed thumbnail shows
		// the highlighted colour.
		Callback("OnUserFavoriteItemsListChanged", new UserFavoriteItemsListChanged_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultOK, m_bWasAddRequest = true }, false);
		Assert.True(level.isFavourited);
		Assert.Contains(id, JALVIRIOSteamUGC.FavouritedLevels);
		thumbnail.Setup(level);
		Assert.Equal(MenuElementUGCLevel.HighlightedColour, thumbnail.favouriteImage.color);
		Callback("OnUserFavoriteItemsListChanged", new UserFavoriteItemsListChanged_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultInvalidParam, m_bWasAddRequest = false }, false);
		Assert.True(level.isFavourited); // a refused request changes nothing
		Callback("OnUserFavoriteItemsListChanged", new UserFavoriteItemsListChanged_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultOK, m_bWasAddRequest = false }, false);
		Assert.False(level.isFavourited);
		Assert.DoesNotContain(id, JALVIRIOSteamUGC.FavouritedLevels);
		// The three favourite answers bring the count from 3 to 5.
		Assert.Equal(5, changes);

		// The button opens the item page built from id 5.
		thumbnail.ButtonWorkshop();
		Assert.Equal(new[] { "steam://url/CommunityFilePage/5" }, OpenedUrls(1));
		Assert.Empty(errors);
	}
}
