/*
 * Wraps the Steam Workshop (UGC) API for levels. It keeps static caches of subscribed, installed,
 * favourited and created levels, starts asynchronous Steam queries, downloads and uploads, and
 * updates those caches when Steam reports back. A lazily created singleton owns every Callback and
 * CallResult, so any static method that goes through Instance first runs Init, which registers the
 * handlers and starts the favourite, subscription and created-level queries. Each sent query is
 * stored in ActiveQueries under its handle with a completion delegate; OnSteamUGCQueryCompleted
 * finds that entry, runs the delegate, usually one of the Read* methods, and then releases the
 * handle. Uploads share the single static UploadLevelData, which CreateItem, SubmitUpdate and
 * their result handlers fill in one after another, and changes reach listeners through
 * SubscribedLevelsChangedCallback, either directly or through a flag that Update clears.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using System;

public class JALVIRIOSteamUGC
{
	/// <summary>
	/// In-flight UGC queries keyed by their Steam handle. An entry must exist before its result is
	/// handled, because OnSteamUGCQueryCompleted reads it with the indexer, which throws for an
	/// unknown key. The entry is removed there once its callback has run and the handle is
	/// released.
	/// </summary>
	private static Dictionary<UGCQueryHandle_t, UGCQueryResult> ActiveQueries = new Dictionary<UGCQueryHandle_t, UGCQueryResult>(10);

	/// <summary>
	/// Set once in Init from the running app's ID.
	/// </summary>
	private static CGameID m_GameID;

	/// <summary>
	/// Subscribed item IDs from the last GetSubscribedLevels run, kept in the order Steam returned
	/// them. The next run compares its own list with this one element by element to detect changes.
	/// It starts empty, so the first run that finds any subscription counts as a change by length
	/// alone.
	/// </summary>
	public static PublishedFileId_t[] SubscribedLevels = new PublishedFileId_t[0];
	/// <summary>
	/// One record per item ever seen as subscribed. GetSubscribedLevels adds records and marks
	/// dropped subscriptions with isSubscribed false; it does not remove them.
	/// </summary>
	public static List<UGCInstalled> InstalledLevels = new List<UGCInstalled>(5);
	/// <summary>
	/// Filled by ReadFavouritedLevelData and kept current by OnUserFavoriteItemsListChanged.
	/// GetSubscribedLevels copies membership in this list into each record's isFavourited.
	/// </summary>
	public static List<PublishedFileId_t> FavouritedLevels = new List<PublishedFileId_t>();
	/// <summary>
	/// Raw IDs of items the user published. ReadCreatedLevelData adds an ID and its title together,
	/// while OnSubmitItemUpdateResult adds only the ID, so indexes in the two lists line up only
	/// for entries added by the query.
	/// </summary>
	public static List<ulong> CreatedLevels = new List<ulong>();
	public static List<string> CreatedLevelNames = new List<string>();

	/// <summary>
	/// Preview textures keyed by raw file ID, filled by GetPreviewTexture when it loads a saved
	/// preview from disk.
	/// </summary>
	public static Dictionary<ulong, Texture2D> LevelPreviewTextures = new Dictionary<ulong, Texture2D>();
	/// <summary>
	/// IDs whose preview download has been started. GetPreviewTexture checks this list so the same
	/// preview is not requested twice.
	/// </summary>
	public static List<ulong> CurrentPreviewTextureDownloads = new List<ulong>(100);

	private UGCQueryHandle_t m_UGCQueryHandle;
	/// <summary>
	/// Last published file ID reported by the create and subscribe result handlers.
	/// </summary>
	private PublishedFileId_t m_PublishedFileId;
	private UGCUpdateHandle_t m_UGCUpdateHandle;

	/// <summary>
	/// Level fetched for the current network load, published only after its details query succeeds.
	/// ReadDownloadedLevelData copies the details into DownloadedLevelStaging, moves it here and
	/// clears the staging field. DownloadLevel with isForCurrentLoad clears both fields first, so
	/// an old result is never read as a new one.
	/// </summary>
	public static UGCInstalled DownloadedLevel = null;
	public static UGCInstalled DownloadedLevelStaging = null;

	/// <summary>
	/// Broadcast-event registrations, held in fields so they stay referenced for as long as the
	/// singleton lives.
	/// </summary>
	protected Callback<ItemInstalled_t> m_ItemInstalled;
	protected Callback<DownloadItemResult_t> m_DownloadItemResult;
	/// <summary>
	/// One CallResult per kind of operation. All five query CallResults route to
	/// OnSteamUGCQueryCompleted, which tells queries apart by handle through ActiveQueries, not by
	/// which field fired.
	/// </summary>
	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCHashQueryCompletedCallResult;
	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCFavouritesQueryCompletedCallResult;
	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCCreatedQueryCompletedCallResult;
	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCDownloadedQueryCompletedCallResult;
	private CallResult<SteamUGCRequestUGCDetailsResult_t> OnSteamUGCRequestUGCDetailsResultCallResult;
	private CallResult<CreateItemResult_t> OnCreateItemResultCallResult;
	private CallResult<SubmitItemUpdateResult_t> OnSubmitItemUpdateResultCallResult;
	private CallResult<UserFavoriteItemsListChanged_t> OnUserFavoriteItemsListChangedCallResult;
	private CallResult<SetUserItemVoteResult_t> OnSetUserItemVoteResultCallResult;
	private CallResult<GetUserItemVoteResult_t> OnGetUserItemVoteResultCallResult;
	private CallResult<RemoteStorageSubscribePublishedFileResult_t> OnRemoteStorageSubscribePublishedFileResultCallResult;
	private CallResult<RemoteStorageUnsubscribePublishedFileResult_t> OnRemoteStorageUnsubscribePublishedFileResultCallResult;
	private CallResult<RemoteStoragePublishedFileSubscribed_t> OnRemoteStoragePublishedFileSubscribedCallResult;
	private CallResult<RemoteStoragePublishedFileUnsubscribed_t> OnRemoteStoragePublishedFileUnsubscribedCallResult;

	public delegate void SubscribedLevelsChanged();
	/// <summary>
	/// Multicast listener list, run whenever level data changes. Most paths run it directly; the
	/// per-level vote handler sets HaveSubscribedLevelsChanged instead and leaves the call to
	/// Update.
	/// </summary>
	public static SubscribedLevelsChanged SubscribedLevelsChangedCallback = null;

	/// <summary>
	/// Deferred change flag, set by UGCInstalled's vote handler and cleared by Update.
	/// </summary>
	public static bool HaveSubscribedLevelsChanged = false;
	/// <summary>
	/// Recomputed by each GetSubscribedLevels run: true when any subscribed item is downloading or
	/// waiting to download.
	/// </summary>
	public static bool IsDownloadingLevel = false;

	#region Instance

	private static JALVIRIOSteamUGC _Instance = null;

	/// <summary>
	/// Creates the singleton on first use. _Instance is assigned before Init runs, so the queries
	/// that Init starts, which go through Instance themselves, reuse this object instead of
	/// recursing. Init calls Steam without checking SteamManager.Initialized, so first access has
	/// to come after Steam is set up.
	/// </summary>
	public static JALVIRIOSteamUGC Instance
	{
		get {
			if (_Instance == null) {
				_Instance = new JALVIRIOSteamUGC();
				_Instance.Init();
			}
			return _Instance;
		}
	}

	#endregion

	#region Update

	/// <summary>
	/// Clears the flag before it runs the listeners. A listener that sets the flag again therefore
	/// gets another run on the next Update instead of being lost.
	/// </summary>
	public static void Update()
	{
		if (HaveSubscribedLevelsChanged) {
			HaveSubscribedLevelsChanged = false;

			if (SubscribedLevelsChangedCallback != null) {
				SubscribedLevelsChangedCallback();
			}
		}
	}

	#endregion
	
	#region Preview Image

	/// <summary>
	/// Gets the level preview texture. Always returns instantly. Texture will be downloaded and preview updated when completed if unavailable
	/// </summary>
	/// <returns>The preview texture.</returns>
	/// <param name="levelId">Level identifier.</param>
	/// <param name="url">URL.</param>
	/// <param name="forceRedownload">If set to <c>true</c> force redownload.</param>
	public static Texture2D GetPreviewTexture(ulong levelId, string url, bool forceRedownload = false)
	{
		// Returns the cached texture, loads a saved file from disk synchronously, or starts a
		// download and returns null. For example, a first call with no saved file starts a
		// download and returns null, and a second call while that download is listed returns null
		// again without a new request. The cache check comes first, so forceRedownload only
		// matters when the ID is not cached yet.
		Texture2D texture = null;
		
		//if we don't have it already and it's not currently downloading
		if (!LevelPreviewTextures.TryGetValue(levelId, out texture) && !CurrentPreviewTextureDownloads.Contains(levelId)) {
			
			//check if it's already on disk
			string filepath = SaveManager.GetPreviewTextureFile(levelId);
			
			// An empty or null path means no preview has been saved for this ID.
			if (forceRedownload || string.IsNullOrEmpty(filepath)) {
				//download it
				CurrentPreviewTextureDownloads.Add(levelId);
				// The ID is passed as a decimal string so PreviewImageDownloaded can tell which
				// level the texture belongs to.
				NetConnection.Instance.LoadTexture(url, PreviewImageDownloaded, levelId.ToString());
			} else {
				//load it
				Texture2D tex = new Texture2D(2, 2);
				byte[] imageData = System.IO.File.ReadAllBytes(filepath);
				tex.LoadImage(imageData, true);
				
				LevelPreviewTextures[levelId] = tex;
				
				texture = tex;
			}
		}
		
		return texture;
	}
	
	/// <summary>
	/// Parses the level ID back out of the callback text, then saves the texture and assigns it to
	/// every installed record with that ID. Failed downloads and text that is not a number are
	/// ignored.
	/// </summary>
	public static void PreviewImageDownloaded(bool success, Texture2D resultTexture, string callbackText)
	{
		ulong fileId;
		
		if (success && ulong.TryParse(callbackText, out fileId)) {
			for (int i = 0, il = InstalledLevels.Count; i < il; i++) {
				if (InstalledLevels[i].publishedFileId.m_PublishedFileId == fileId) {
					SaveManager.SavePreviewTextureFile(fileId, resultTexture);
					
					InstalledLevels[i].previewImage = resultTexture;
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Combines delegates, so registering the same method twice makes it run twice per change, and
	/// each Deregister call removes one registration.
	/// </summary>
	public static void RegisterSubscribedLevelChange(SubscribedLevelsChanged callback)
	{
		if (SubscribedLevelsChangedCallback == null) {
			SubscribedLevelsChangedCallback = callback;
		} else {
			SubscribedLevelsChangedCallback += callback;
		}
	}

	/// <summary>
	/// Removing a method that was never added leaves the list unchanged. Removing the last one
	/// leaves null, which every caller checks before invoking.
	/// </summary>
	public static void DeregisterSubscribedLevelChange(SubscribedLevelsChanged callback)
	{
		SubscribedLevelsChangedCallback -= callback;
	}

	#region Callbacks

	/// <summary>
	/// The handlers must be created before the three queries at the end are sent, because those
	/// queries call Set on these CallResult fields.
	/// </summary>
	public void Init()
	{
		//GameID
		m_GameID = new CGameID(SteamUtils.GetAppID());

		Debug.Log("JALVIRIOSteamUGC.Init");

		m_ItemInstalled = Callback<ItemInstalled_t>.Create(OnItemInstalled);
		m_DownloadItemResult = Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);

		OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
		OnSteamUGCHashQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
		OnSteamUGCFavouritesQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
		OnSteamUGCCreatedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
		OnSteamUGCDownloadedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
		OnSteamUGCRequestUGCDetailsResultCallResult = CallResult<SteamUGCRequestUGCDetailsResult_t>.Create(OnSteamUGCRequestUGCDetailsResult);
		OnCreateItemResultCallResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
		OnSubmitItemUpdateResultCallResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
		OnUserFavoriteItemsListChangedCallResult = CallResult<UserFavoriteItemsListChanged_t>.Create(OnUserFavoriteItemsListChanged);
		OnSetUserItemVoteResultCallResult = CallResult<SetUserItemVoteResult_t>.Create(OnSetUserItemVoteResult);
		OnGetUserItemVoteResultCallResult = CallResult<GetUserItemVoteResult_t>.Create(OnGetUserItemVoteResult);
		OnRemoteStorageSubscribePublishedFileResultCallResult = CallResult<RemoteStorageSubscribePublishedFileResult_t>.Create(OnRemoteStorageSubscribePublishedFileResult);
		OnRemoteStorageUnsubscribePublishedFileResultCallResult = CallResult<RemoteStorageUnsubscribePublishedFileResult_t>.Create(OnRemoteStorageUnsubscribePublishedFileResult);
		OnRemoteStoragePublishedFileSubscribedCallResult = CallResult<RemoteStoragePublishedFileSubscribed_t>.Create(OnRemoteStoragePublishedFileSubscribed);
		OnRemoteStoragePublishedFileUnsubscribedCallResult = CallResult<RemoteStoragePublishedFileUnsubscribed_t>.Create(OnRemoteStoragePublishedFileUnsubscribed);

		GetFavouritedLevels();
		GetSubscribedLevels();
		GetCreatedLevels();
	}

	/// <summary>
	/// Shared completion for every query. Counts are copied onto the stored result before the
	/// callback runs, so the callback can read them. Success is judged only from m_eResult. The
	/// handle is released after the callback because the Read* methods still read rows through it.
	/// </summary>
	private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		UGCQueryHandle_t handle = pCallback.m_handle;
		UGCQueryResult result = ActiveQueries[handle];
		
		result.complete = true;
		result.numResultsReturned = pCallback.m_unNumResultsReturned;
		result.totalMatchingResults = pCallback.m_unTotalMatchingResults;
		
		if (result.callback != null) {
			result.callback(result, pCallback.m_eResult == EResult.k_EResultOK);
		}
		
		SteamUGC.ReleaseQueryUGCRequest(handle);
		
		ActiveQueries.Remove(handle);
	}
	
	/// <summary>
	/// Only logs the returned details; no cache is updated.
	/// </summary>
	private void OnSteamUGCRequestUGCDetailsResult(SteamUGCRequestUGCDetailsResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + SteamUGCRequestUGCDetailsResult_t.k_iCallback + " - SteamUGCRequestUGCDetailsResult_t] - " + pCallback.m_details +  " -- " + pCallback.m_bCachedData);
		Debug.Log(pCallback.m_details.m_nPublishedFileId + " -- " + pCallback.m_details.m_eResult + " -- " + pCallback.m_details.m_eFileType + " -- " + pCallback.m_details.m_nCreatorAppID + " -- " + pCallback.m_details.m_nConsumerAppID + " -- " + pCallback.m_details.m_rgchTitle + " -- " + pCallback.m_details.m_rgchDescription + " -- " + pCallback.m_details.m_ulSteamIDOwner + " -- " + pCallback.m_details.m_rtimeCreated + " -- " + pCallback.m_details.m_rtimeUpdated + " -- " + pCallback.m_details.m_rtimeAddedToUserList + " -- " + pCallback.m_details.m_eVisibility + " -- " + pCallback.m_details.m_bBanned + " -- " + pCallback.m_details.m_bAcceptedForUse + " -- " + pCallback.m_details.m_bTagsTruncated + " -- " + pCallback.m_details.m_rgchTags + " -- " + pCallback.m_details.m_hFile + " -- " + pCallback.m_details.m_hPreviewFile + " -- " + pCallback.m_details.m_pchFileName + " -- " + pCallback.m_details.m_nFileSize + " -- " + pCallback.m_details.m_nPreviewFileSize + " -- " + pCallback.m_details.m_rgchURL + " -- " + pCallback.m_details.m_unVotesUp + " -- " + pCallback.m_details.m_unVotesDown + " -- " + pCallback.m_details.m_flScore + " -- " + pCallback.m_details.m_unNumChildren);
	}
	
	/// <summary>
	/// Second step of a new upload. On success it submits content, title and tags for the new ID
	/// through SubmitUpdate; on failure it marks the shared upload data failed and reports it. The
	/// legal-agreement page opens whenever Steam flags it, whatever the result.
	/// </summary>
	private void OnCreateItemResult(CreateItemResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + CreateItemResult_t.k_iCallback + " - CreateItemResult_t] - " + pCallback.m_eResult +  " -- " + pCallback.m_nPublishedFileId +  " -- " + pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement );
		
		m_PublishedFileId = pCallback.m_nPublishedFileId;

		if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement) {
			GameManager.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
		}

		if (pCallback.m_eResult == EResult.k_EResultOK) {
			SubmitUpdate(m_PublishedFileId, pCallback.m_eResult, "Initial Upload");
		} else {
			UploadLevelData.failed = true;
			
			if (UploadLevelData.callback != null) {
				UploadLevelData.callback(UploadLevelData, false);
			}
		}
	}
	
	/// <summary>
	/// Last step for both new uploads and updates. Both branches set complete, and failed tells
	/// them apart. On success the ID is recorded as created and the subscription list is refreshed.
	/// </summary>
	private void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + SubmitItemUpdateResult_t.k_iCallback + " - SubmitItemUpdateResult_t] - " + pCallback.m_eResult + " -- " + pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement);
		
		if (pCallback.m_eResult == EResult.k_EResultOK) {
			if (!CreatedLevels.Contains(UploadLevelData.publishedFileId.m_PublishedFileId)) {
				CreatedLevels.Add(UploadLevelData.publishedFileId.m_PublishedFileId);
			}
			UploadLevelData.complete = true;
			UploadLevelData.failed = false;
			
			if (UploadLevelData.callback != null) {
				UploadLevelData.callback(UploadLevelData, true);
			}
			
			GetSubscribedLevels();
		} else {
			UploadLevelData.complete = true;
			UploadLevelData.failed = true;
			
			if (UploadLevelData.callback != null) {
				UploadLevelData.callback(UploadLevelData, false);
			}
		}
	}
	
	/// <summary>
	/// The event can name another app's item, so only items for this app trigger a refresh.
	/// </summary>
	private void OnItemInstalled(ItemInstalled_t pCallback)
	{
		Debug.Log("[" + ItemInstalled_t.k_iCallback + " - ItemInstalled_t] - " +  pCallback.m_unAppID +  " -- " + pCallback.m_nPublishedFileId);
		
		if (pCallback.m_unAppID == SteamUtils.GetAppID()) {
			GetSubscribedLevels();
		}
	}
	
	/// <summary>
	/// If the finished item is the level the network scene is waiting for, it is staged and a
	/// details query is sent; otherwise the subscription list is refreshed. The staged level is
	/// published only when ReadDownloadedLevelData accepts the query result.
	/// </summary>
	private void OnDownloadItemResult(DownloadItemResult_t pCallback)
	{
		Debug.Log("[" + DownloadItemResult_t.k_iCallback + " - DownloadItemResult_t] - " +  pCallback.m_unAppID +  " -- " + pCallback.m_nPublishedFileId +  " -- " + pCallback.m_eResult);
		
		if (pCallback.m_unAppID == SteamUtils.GetAppID()) {
			if (NetSceneManager.WaitingForLevelDownload == pCallback.m_nPublishedFileId.m_PublishedFileId) {
				DownloadedLevelStaging = new UGCInstalled();
				DownloadedLevelStaging.publishedFileId = pCallback.m_nPublishedFileId;
				
				ulong punSizeOnDisk;
				string pchFolder;
				uint punTimeStamp;
				
				// 1024 is the buffer size for the returned folder path.
				bool result = SteamUGC.GetItemInstallInfo(DownloadedLevelStaging.publishedFileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);
				
				DownloadedLevelStaging.levelFile = GetLevelFileInFolder(pchFolder);
				
				if (result && DownloadedLevelStaging.levelFile != null) {
					Debug.Log("Coop temp downloaded level: " + DownloadedLevelStaging.levelFile);
					
					// Details query for just this one ID. Its result reaches
					// ReadDownloadedLevelData through the ActiveQueries entry added below.
					UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(new [] {pCallback.m_nPublishedFileId}, 1);
					SteamUGC.SetMatchAnyTag(handle, true);
					
					SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);
					
					UGCQueryResult result2 = new UGCQueryResult(handle, ReadDownloadedLevelData);
					ActiveQueries[handle] = result2;
					
					Instance.OnSteamUGCDownloadedQueryCompletedCallResult.Set(call, null);
				} else {
					DownloadedLevelStaging = null;
					Debug.LogError("Downloaded level not found on disk");
				}
			} else {
				GetSubscribedLevels();
			}
		}
	}
	
	/// <summary>
	/// Updates both the ID list and the record's flag, and tells listeners only when the record's
	/// flag actually flips. A failed result changes nothing.
	/// </summary>
	private void OnUserFavoriteItemsListChanged(UserFavoriteItemsListChanged_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + UserFavoriteItemsListChanged_t.k_iCallback + " - UserFavoriteItemsListChanged_t] - " +  pCallback.m_nPublishedFileId +  " -- " + pCallback.m_eResult +  " -- " + pCallback.m_bWasAddRequest);
		
		if (pCallback.m_eResult == EResult.k_EResultOK) {
			UGCInstalled level = GetUGCInstalled(pCallback.m_nPublishedFileId);
			
			if (!pCallback.m_bWasAddRequest) {
				if (FavouritedLevels.Contains(pCallback.m_nPublishedFileId)) {
					FavouritedLevels.Remove(pCallback.m_nPublishedFileId);
				}
				
				if (level != null && level.isFavourited) {
					level.isFavourited = false;
					if (SubscribedLevelsChangedCallback != null) {
						SubscribedLevelsChangedCallback();
					}
				}
			} else {
				if (!FavouritedLevels.Contains(pCallback.m_nPublishedFileId)) {
					FavouritedLevels.Add(pCallback.m_nPublishedFileId);
				}
				
				if (level != null && !level.isFavourited) {
					level.isFavourited = true;
					if (SubscribedLevelsChangedCallback != null) {
						SubscribedLevelsChangedCallback();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes the subscription list whatever the result, so the caches follow Steam's own state.
	/// </summary>
	private void OnRemoteStorageSubscribePublishedFileResult(RemoteStorageSubscribePublishedFileResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStorageSubscribePublishedFileResult] - " +  pCallback.m_eResult +  " -- " + pCallback.m_nPublishedFileId);
		
		m_PublishedFileId = pCallback.m_nPublishedFileId;

        GetSubscribedLevels();
    }
	
	private void OnRemoteStorageUnsubscribePublishedFileResult(RemoteStorageUnsubscribePublishedFileResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageUnsubscribePublishedFileResult_t.k_iCallback + " - RemoteStorageUnsubscribePublishedFileResult] - " +  pCallback.m_eResult +  " -- " + pCallback.m_nPublishedFileId);
		
		m_PublishedFileId = pCallback.m_nPublishedFileId;
        
        GetSubscribedLevels();
    }
	
	/// <summary>
	/// Broadcast event, so only this app's items trigger a refresh.
	/// </summary>
	private void OnRemoteStoragePublishedFileSubscribed(RemoteStoragePublishedFileSubscribed_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStoragePublishedFileSubscribed] - " +  pCallback.m_nAppID +  " -- " + pCallback.m_nPublishedFileId);
		
		m_PublishedFileId = pCallback.m_nPublishedFileId;
		
		if (pCallback.m_nAppID == SteamUtils.GetAppID()) {
			GetSubscribedLevels();
		}
	}
	
	/// <summary>
	/// Same app filter as the subscribed case.
	/// </summary>
	private void OnRemoteStoragePublishedFileUnsubscribed(RemoteStoragePublishedFileUnsubscribed_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStoragePublishedFileUnsubscribed] - " +  pCallback.m_nAppID +  " -- " + pCallback.m_nPublishedFileId);
		
		m_PublishedFileId = pCallback.m_nPublishedFileId;
		
		if (pCallback.m_nAppID == SteamUtils.GetAppID()) {
			GetSubscribedLevels();
		}
	}
	
	/// <summary>
	/// The vote result is only logged; records are updated through the vote query handlers instead.
	/// </summary>
	private void OnSetUserItemVoteResult(SetUserItemVoteResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + SetUserItemVoteResult_t.k_iCallback + " - SetUserItemVoteResult] - " +  pCallback.m_nPublishedFileId +  " -- " + pCallback.m_eResult +  " -- " + pCallback.m_bVoteUp );
	}
	
	/// <summary>
	/// Maps the query flags onto the record's VoteInfo and tells listeners when it changes. For
	/// example, VotedDown true with the record at Unknown gives VoteDown, and neither flag set with
	/// the record at VoteUp gives NoVote.
	/// </summary>
	private void OnGetUserItemVoteResult(GetUserItemVoteResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + GetUserItemVoteResult_t.k_iCallback + " - GetUserItemVoteResult] - " +  pCallback.m_nPublishedFileId +  " -- " + pCallback.m_eResult +  " -- " + pCallback.m_bVotedUp +  " -- " + pCallback.m_bVotedDown +  " -- " + pCallback.m_bVoteSkipped );
		
		if (pCallback.m_eResult == EResult.k_EResultOK) {
			UGCInstalled level = GetUGCInstalled(pCallback.m_nPublishedFileId);
			
			if (level != null){
				bool changed = false;
				
				if (pCallback.m_bVotedUp && level.voteInfo != UGCInstalled.VoteInfo.VoteUp){
					level.voteInfo = UGCInstalled.VoteInfo.VoteUp;
					changed = true;
				} else if (pCallback.m_bVotedDown && level.voteInfo != UGCInstalled.VoteInfo.VoteDown){
					level.voteInfo = UGCInstalled.VoteInfo.VoteDown;
					changed = true;
				} else if (level.voteInfo != UGCInstalled.VoteInfo.NoVote){
					level.voteInfo = UGCInstalled.VoteInfo.NoVote;
					changed = true;
				}

				if (changed && SubscribedLevelsChangedCallback != null) {
					SubscribedLevelsChangedCallback();
				}
			}
		}
	}
	#endregion
	
	#region Static Queries

	/// <summary>
	/// Counts published items of this app whose name tag equals levelName. SetReturnTotalOnly means
	/// only totalMatchingResults is useful in the callback, and zero means no published level uses
	/// the name. Returns null without ever calling the callback when Steam is not initialized.
	/// </summary>
	public static UGCQueryResult IsLevelNameAvailable(string levelName, UGCQueryResult.CompleteCallback callback)
	{
		if (SteamManager.Initialized) {
			Debug.Log("Checking for level name uniqueness: " + levelName);
			
			// Invalid as the creator app and this app as the consumer, asking for page 1 ordered
			// by publication date.
			UGCQueryHandle_t handle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);

			SteamUGC.SetReturnTotalOnly(handle, true);
			SteamUGC.AddRequiredKeyValueTag(handle, Key_LevelName, levelName);
			SteamUGC.SetMatchAnyTag(handle, true);

			SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);

			Instance.OnSteamUGCQueryCompletedCallResult.Set(call, null);
			
			UGCQueryResult result = new UGCQueryResult(handle, callback);
			ActiveQueries[handle] = result;
			
			return result;
		}
		return null;
	}
	
	/// <summary>
	/// Same query shape as IsLevelNameAvailable, matching the hash tag that SubmitUpdate writes
	/// instead of the name.
	/// </summary>
	public static UGCQueryResult IsLevelHashUsed(string hash, UGCQueryResult.CompleteCallback callback)
	{
		if (SteamManager.Initialized) {
			Debug.Log("Checking for hash uniqueness");

			UGCQueryHandle_t handle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);

			SteamUGC.SetReturnTotalOnly(handle, true);
			SteamUGC.AddRequiredKeyValueTag(handle, Key_Hash, hash);
			SteamUGC.SetMatchAnyTag(handle, true);

			SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);

			Instance.OnSteamUGCHashQueryCompletedCallResult.Set(call, null);
			
			UGCQueryResult result = new UGCQueryResult(handle, callback);
			ActiveQueries[handle] = result;
			
			return result;
		}
		return null;
	}

	#endregion

	/// <summary>
	/// Per-level record that joins local state (subscription, install state, level file, played,
	/// vote) with the Workshop details copied in by CompareAndUpdate.
	/// </summary>
	public class UGCInstalled
	{
		//Public fields that need updating as they can change on steam at anytime (most changes are signalled by callbacks)
		public PublishedFileId_t publishedFileId;
		public State state = State.Unknown;
		public string levelFile;
		public bool isSubscribed = false;
		public bool isFavourited = false;
		public bool wasCreatedBy = false;
		public VoteInfo voteInfo = VoteInfo.Unknown;
		public bool hasPlayed = false;
		public Texture2D previewImage;
		public string previewImageURL;
		public bool redownloadPreview = false;

		//Query data
		public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
		/// <summary>
		/// 255 marks the version as not read yet; Version reads it from the level file on first
		/// access.
		/// </summary>
		private byte version = 255;
		public bool acceptedForUse = false;
		public bool banned = false;
		public ulong ownerId = 0L;
		public uint timeAddedToUserList = 0;
		public uint timeCreated = 0;
		public uint votesUp = 0;
		public uint votesDown = 0;
		public float score = 0f;
		public UGCHandle_t previewFileHandle;
		public int fileSize = 0;
		public int previewFileSize = 0;
		public string tags;
		public string title;
		public string url;
		public uint numChildren = 0;
		public bool tagsTruncated = false;
		public EWorkshopFileType workshopFileType = EWorkshopFileType.k_EWorkshopFileTypeFirst;
		public ulong numSubscriptions = 0;
		public ulong numFavourites = 0;
		public ulong numFollowers = 0;

		/// <summary>
		/// Reads the level file only while the cached value is still 255, so later calls return the
		/// stored byte.
		/// </summary>
		public byte Version {
			get {
				if (version == 255) {
					LevelEditor.GetLevelNameFromFile(levelFile, out version);
				}
				return version;
			}
		}
		
		/// <summary>
		/// Set by GetSubscribedLevels from Steam's item state flags.
		/// </summary>
		public enum State
		{
			Unknown,
			Downloading,
			OutOfDate,
			UpToDate,
			MissingFiles
		}
		
		/// <summary>
		/// Unknown until a vote query answers; GetSubscribedLevels asks for the vote only while a
		/// record is Unknown.
		/// </summary>
		public enum VoteInfo
		{
			Unknown,
			NoVote,
			VoteUp,
			VoteDown
		}

		private const string WorkshopURLPrefix = "steam://url/CommunityFilePage/";

		/// <summary>
		/// PublishedFileId_t formats as its number, so the result is the prefix followed by the
		/// numeric ID.
		/// </summary>
		public string WorkshopURL {
			get {
				return WorkshopURLPrefix + publishedFileId;
			}
		}

		/// <summary>
		/// All three conditions must hold: for example, a subscribed, unbanned level with Private
		/// visibility is not available.
		/// </summary>
		public bool IsAvailable()
		{
			return isSubscribed && !banned && visibility != ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
		}

		/// <summary>
		/// Runs only when a URL is known and no image is set yet. It may leave previewImage null
		/// while a download runs; PreviewImageDownloaded fills it in later.
		/// </summary>
		public void LoadPreviewImage(bool forceRedownload = false)
		{
			if (!string.IsNullOrEmpty(previewImageURL) && previewImage == null) {
				previewImage = GetPreviewTexture(publishedFileId.m_PublishedFileId, previewImageURL, forceRedownload);
			}
		}

		/// <summary>
		/// Each record has its own vote CallResult, so vote queries for different levels don't
		/// replace each other.
		/// </summary>
		private CallResult<GetUserItemVoteResult_t> OnGetUserItemVoteResultCallResult;
		
		/// <summary>
		/// When any compared field differs, all of them are copied and true is returned. For
		/// example, votesUp going from 10 to 11 copies every field, and ReadPublishedLevelData then
		/// tells listeners. Equal details return false and leave the record untouched.
		/// </summary>
		public bool CompareAndUpdate(SteamUGCDetails_t details, ulong numSubscriptions, ulong numFavourites, ulong numFollowers) {
			bool changed = false;
			
			//out data
			if (this.acceptedForUse != details.m_bAcceptedForUse
			    || this.banned != details.m_bBanned
			    || this.visibility != details.m_eVisibility
			    || this.ownerId != details.m_ulSteamIDOwner
			    || this.timeAddedToUserList != details.m_rtimeAddedToUserList
			    || this.timeCreated != details.m_rtimeCreated
			    || this.votesUp != details.m_unVotesUp
			    || this.votesDown != details.m_unVotesDown
			    || this.score != details.m_flScore
			    || this.previewFileHandle != details.m_hPreviewFile
			    || this.fileSize != details.m_nFileSize
			    || this.previewFileSize != details.m_nPreviewFileSize
			    || this.tags != details.m_rgchTags
			    || this.title != details.m_rgchTitle
			    || this.url != details.m_rgchURL
			    || this.numChildren != details.m_unNumChildren
			    || this.tagsTruncated != details.m_bTagsTruncated
			    || this.workshopFileType != details.m_eFileType
			    || this.numSubscriptions != numSubscriptions
			    || this.numFavourites != numFavourites
			    || this.numFollowers != numFollowers) {

				this.acceptedForUse = details.m_bAcceptedForUse;
				this.banned = details.m_bBanned;
				this.visibility = details.m_eVisibility;
				this.ownerId = details.m_ulSteamIDOwner;
				this.timeAddedToUserList = details.m_rtimeAddedToUserList;
				this.timeCreated = details.m_rtimeCreated;
				this.votesUp = details.m_unVotesUp;
				this.votesDown = details.m_unVotesDown;
				this.score = details.m_flScore;
				this.fileSize = details.m_nFileSize;
				this.previewFileSize = details.m_nPreviewFileSize;
				this.tags = details.m_rgchTags;
				this.title = details.m_rgchTitle;
				this.url = details.m_rgchURL;
				this.numChildren = details.m_unNumChildren;
				this.tagsTruncated = details.m_bTagsTruncated;
				this.workshopFileType = details.m_eFileType;
				this.numSubscriptions = numSubscriptions;
				this.numFavourites = numFavourites;
				this.numFollowers = numFollowers;

				// The preview handle is part of the comparison above, so it is copied along with
				// the rest.
				previewFileHandle = details.m_hPreviewFile;

				changed = true;
			}
			
			return changed;
		}

		/// <summary>
		/// Creates the CallResult on demand, so each call replaces the earlier registration for
		/// this record.
		/// </summary>
		public void GetVote()
		{
			OnGetUserItemVoteResultCallResult = CallResult<GetUserItemVoteResult_t>.Create(OnGetUserItemVoteResult);
			SteamAPICall_t call = SteamUGC.GetUserItemVote(publishedFileId);
			OnGetUserItemVoteResultCallResult.Set(call, null);
		}
		
		/// <summary>
		/// Same mapping as the singleton's vote handler, but it sets the deferred flag instead of
		/// invoking listeners, so they run on the next Update.
		/// </summary>
		private void OnGetUserItemVoteResult(GetUserItemVoteResult_t pCallback, bool bIOFailure)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK) {
				bool changed = false;
				
				if (pCallback.m_bVotedUp && voteInfo != VoteInfo.VoteUp){
					voteInfo = VoteInfo.VoteUp;
					changed = true;
				} else if (pCallback.m_bVotedDown && voteInfo != VoteInfo.VoteDown){
					voteInfo = VoteInfo.VoteDown;
					changed = true;
				} else if (voteInfo != VoteInfo.NoVote){
					voteInfo = VoteInfo.NoVote;
					changed = true;
				}

				if (changed) {
					HaveSubscribedLevelsChanged = true;
				}
			}
		}
	}

	/// <summary>
	/// Tracks one query from send to completion. The counts are filled just before the callback
	/// runs, and the handle is released once the callback returns, so the handle must not be used
	/// after that.
	/// </summary>
	public class UGCQueryResult
	{
		public bool complete = false;
		public uint numResultsReturned = 0;
		public uint totalMatchingResults = 0;
		public UGCQueryHandle_t handle = UGCQueryHandle_t.Invalid;

		public delegate void CompleteCallback(UGCQueryResult query, bool success);
		public CompleteCallback callback = null;

		public UGCQueryResult(UGCQueryHandle_t handle, CompleteCallback callback)
		{
			this.handle = handle;
			this.callback = callback;
		}
	}

	/// <summary>
	/// State for one upload, updated in place by each step and passed back to its callback. Only
	/// one is tracked at a time, in the static UploadLevelData.
	/// </summary>
	public class UGCUploadLevelData
	{
		public UGCLevel ugcLevel = null;
		public string localDir = null;
		public string previewImage = null;
		public bool complete = false;
		public bool failed = false;

		public PublishedFileId_t publishedFileId = PublishedFileId_t.Invalid;
		public UGCUpdateHandle_t updateHandle;
		public EResult result = EResult.k_EResultNone;

		public delegate void CompleteCallback(UGCUploadLevelData data, bool success);
		public CompleteCallback callback = null;

		public UGCUploadLevelData(UGCLevel ugcLevel, CompleteCallback callback)
		{
			this.ugcLevel = ugcLevel;
			this.callback = callback;
		}
	}

	/// <summary>
	/// Tag keys that SubmitUpdate writes and that the name and hash queries match. Changing them
	/// would stop those queries from finding levels that are already published.
	/// </summary>
	private const string Key_LevelName = "Level_Name";
	private const string Key_Hash = "Hash";

	/// <summary>
	/// Played levels are stored as IDs joined by the delimiter, for example "123~456".
	/// </summary>
	private const string Setting_PlayedLevels = "PlayedLevels";
	private const char Setting_PlayedLevels_Delimiter = '~';

	/// <summary>
	/// The single upload in progress. Starting another upload replaces it, and the handlers then
	/// update the new one.
	/// </summary>
	private static UGCUploadLevelData UploadLevelData;

	/// <summary>
	/// Starts a new upload in this order: CreateItem, then OnCreateItemResult, SubmitUpdate and
	/// finally OnSubmitItemUpdateResult. The returned object is updated in place as these steps
	/// finish. Returns null when Steam is not initialized.
	/// </summary>
	public static UGCUploadLevelData UploadLevel(UGCLevel ugcLevel, string localDir, string previewImage, UGCUploadLevelData.CompleteCallback callback)
	{
		if (SteamManager.Initialized) {
			SteamAPICall_t call = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeFirst);

			Instance.OnCreateItemResultCallResult.Set(call, null);

			UGCUploadLevelData data = new UGCUploadLevelData(ugcLevel, callback);
			data.localDir = localDir;
			data.previewImage = previewImage;
			
			UploadLevelData = data;
			
			return data;
		}
		return null;
	}

	/// <summary>
	/// Skips item creation and submits straight to an existing ID, so OnSubmitItemUpdateResult is
	/// the only result step.
	/// </summary>
	public static UGCUploadLevelData UpdateLevel(UGCLevel ugcLevel, ulong fileId, string changeInfo, string localDir, string previewImage, UGCUploadLevelData.CompleteCallback callback)
	{
		if (SteamManager.Initialized) {
			UGCUploadLevelData data = new UGCUploadLevelData(ugcLevel, callback);
			data.localDir = localDir;
			data.previewImage = previewImage;
			
			UploadLevelData = data;

			// OK is passed because no create step ran that could have failed.
			SubmitUpdate((PublishedFileId_t)fileId, EResult.k_EResultOK, changeInfo);

			return data;
		}
		return null;
	}

	/// <summary>
	/// Requires UploadLevelData to be set, since title, tags, content folder and preview all come
	/// from it. The result argument is only stored on the data.
	/// </summary>
	public static void SubmitUpdate(PublishedFileId_t fileId, EResult result, string changeInfo = "Initial Upload")
	{
		UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), fileId);

		UploadLevelData.publishedFileId = fileId;
		UploadLevelData.updateHandle = handle;
		UploadLevelData.result = result;

		SteamUGC.SetItemTitle(handle, UploadLevelData.ugcLevel.levelName);

		SteamUGC.AddItemKeyValueTag(handle, Key_LevelName, UploadLevelData.ugcLevel.levelName);
		SteamUGC.AddItemKeyValueTag(handle, Key_Hash, UploadLevelData.ugcLevel.md5Hash);
		
		List<string> ss = new List<string>();
		ss.Add("Level");
		// Gives the tag "Level_Version_3".
		ss.Add("Level_Version_" + 3);
		SteamUGC.SetItemTags(handle, ss);

		SteamUGC.SetItemContent(handle, UploadLevelData.localDir);

		// The preview is optional; the item is submitted without one when no path is given.
		if (!string.IsNullOrEmpty(UploadLevelData.previewImage)) {
			SteamUGC.SetItemPreview(handle, UploadLevelData.previewImage);
		}

		SteamAPICall_t call = SteamUGC.SubmitItemUpdate(handle, changeInfo);
		
		Instance.OnSubmitItemUpdateResultCallResult.Set(call, null);
	}
	
	/// <summary>
	/// Asks for page 1 of the user's favourited items for this app, newest updates first;
	/// ReadFavouritedLevelData handles the rows.
	/// </summary>
	public static void GetFavouritedLevels()
	{
		if (SteamManager.Initialized) {
			UGCQueryHandle_t handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Favorited, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
			SteamUGC.SetMatchAnyTag(handle, true);

			SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);
			
			UGCQueryResult result = new UGCQueryResult(handle, ReadFavouritedLevelData);
			ActiveQueries[handle] = result;
			
			Instance.OnSteamUGCFavouritesQueryCompletedCallResult.Set(call, null);
		}
	}
	
	/// <summary>
	/// Same query shape as GetFavouritedLevels, for the user's published items, handled by
	/// ReadCreatedLevelData.
	/// </summary>
	public static void GetCreatedLevels()
	{
		if (SteamManager.Initialized) {
			UGCQueryHandle_t handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
			SteamUGC.SetMatchAnyTag(handle, true);
			
			SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);
			
			UGCQueryResult result = new UGCQueryResult(handle, ReadCreatedLevelData);
			ActiveQueries[handle] = result;
			
			Instance.OnSteamUGCCreatedQueryCompletedCallResult.Set(call, null);
		}
	}
	
	/// <summary>
	/// Main refresh. It reads the subscribed IDs, makes sure each has a record, and sends a details
	/// query whose rows ReadPublishedLevelData applies later. It then sets vote, played, favourite,
	/// subscription and install state for each item, and finally tells listeners if the list or the
	/// per-state counts changed.
	/// </summary>
	public static void GetSubscribedLevels()
	{
		if (SteamManager.Initialized) {
			//get subs list
			uint pnNumSubscribedItems = SteamUGC.GetNumSubscribedItems();
			PublishedFileId_t[] pvecPublishedFileID = new PublishedFileId_t[(int)pnNumSubscribedItems];
			uint result = SteamUGC.GetSubscribedItems(pvecPublishedFileID, pnNumSubscribedItems);

			int upToDate = 0;
			int missing = 0;
			int downloading = 0;

			int oldupToDate = InstalledLevels.Count;
			int oldmissing = InstalledLevels.Count;
			int olddownloading = InstalledLevels.Count;
			for (int i = 0; i < InstalledLevels.Count; i++) {
				if (InstalledLevels[i].state == UGCInstalled.State.UpToDate || InstalledLevels[i].state == UGCInstalled.State.OutOfDate) {
					oldupToDate++;
				} else if (InstalledLevels[i].state == UGCInstalled.State.MissingFiles) {
					oldmissing++;
				} else if (InstalledLevels[i].state == UGCInstalled.State.Downloading) {
					olddownloading++;
				}
			}

			// Clears every record first so that only currently subscribed items end up true again
			// below.
			for (int i = 0; i < InstalledLevels.Count; i++) {
				InstalledLevels[i].isSubscribed = false;
			}
			
			bool hasChanged = false;
			if (SubscribedLevels.Length != pvecPublishedFileID.Length) {
				hasChanged = true;
			}
			
			// Reset here and set again below if any item is downloading or pending.
			IsDownloadingLevel = false;

			//get the installed infos
			for (int i = 0; i < result; i++) {
				UGCInstalled level = GetUGCInstalled(pvecPublishedFileID[i]);

				if (level == null) {
					level = new UGCInstalled();
					level.publishedFileId = pvecPublishedFileID[i];
					InstalledLevels.Add(level);
				}
			}
			
			// A single query covers every subscribed item.
			UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(pvecPublishedFileID, (uint)pvecPublishedFileID.Length);
			SteamUGC.SetMatchAnyTag(handle, true);
			
			SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);
			
			UGCQueryResult result2 = new UGCQueryResult(handle, ReadPublishedLevelData);
			ActiveQueries[handle] = result2;
			
			Instance.OnSteamUGCQueryCompletedCallResult.Set(call, null);

			for (int i = 0; i < result; i++) {
				UGCInstalled level = GetUGCInstalled(pvecPublishedFileID[i]);
				
				// Asks for the vote only once per record, while it is still Unknown.
				if (level.voteInfo == UGCInstalled.VoteInfo.Unknown) {
					level.GetVote();
				}

				if (!level.hasPlayed && GameManager.PlayedUGCLevels.Contains(pvecPublishedFileID[i].m_PublishedFileId)) {
					hasChanged = true;
					level.hasPlayed = true;
				}

				// Taken from the cached favourites list, so it is only current once
				// GetFavouritedLevels has completed.
				level.isFavourited = FavouritedLevels.Contains(pvecPublishedFileID[i]);
				// Item state is a bit set. For example, Subscribed|Installed|NeedsUpdate gives
				// OutOfDate, and Subscribed|Downloading gives Downloading.
				uint pState = SteamUGC.GetItemState(pvecPublishedFileID[i]);
				level.isSubscribed = (pState & (uint)EItemState.k_EItemStateSubscribed) == (uint)EItemState.k_EItemStateSubscribed;
				
				bool needsUpdate = (pState & (uint)EItemState.k_EItemStateNeedsUpdate) == (uint)EItemState.k_EItemStateNeedsUpdate;
				bool isDownloading = (pState & (uint)EItemState.k_EItemStateDownloading) == (uint)EItemState.k_EItemStateDownloading;
				bool isInstalled = (pState & (uint)EItemState.k_EItemStateInstalled) == (uint)EItemState.k_EItemStateInstalled;
				bool isPendingDownload = (pState & (uint)EItemState.k_EItemStateDownloadPending) == (uint)EItemState.k_EItemStateDownloadPending;

				// Downloading takes precedence over out of date, which takes precedence over up to
				// date. With none of these flags the state stays as it was, Unknown for a new
				// record.
				if (isDownloading || isPendingDownload) {
					level.state = UGCInstalled.State.Downloading;
					IsDownloadingLevel = true;
					downloading++;
				} else if (isInstalled && needsUpdate) {
					level.state = UGCInstalled.State.OutOfDate;
					Debug.Log("Level is out of date. Trying to make Steam download it. " + level.title);
					// Out-of-date levels are only redownloaded while no network level download is
					// waiting, which makes the priority argument true here. redownloadPreview
					// makes the next details read fetch the preview again.
					if (NetSceneManager.WaitingForLevelDownload == 0) {
						level.redownloadPreview = true;
						DownloadLevel(level.publishedFileId, NetSceneManager.WaitingForLevelDownload == 0);
					}
				} else if (isInstalled) {
					level.state = UGCInstalled.State.UpToDate;
				}

				// For items that are not downloading, a missing install folder or no .lev file in
				// it gives MissingFiles. An OutOfDate level that still has its file keeps its
				// state and is counted in upToDate.
				if (level.state != UGCInstalled.State.Downloading) {
					//get the install info
					ulong punSizeOnDisk;
					string pchFolder;
					uint punTimeStamp;
					
					bool result3 = SteamUGC.GetItemInstallInfo(level.publishedFileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);

					level.levelFile = GetLevelFileInFolder(pchFolder);
					
					if (!result3 || level.levelFile == null) {
						level.state = UGCInstalled.State.MissingFiles;
						missing++;
					} else {
						upToDate++;
					}
				}

				// Reached only while hasChanged is false, which after the length check means both
				// arrays are the same length, so the index stays in range.
				if (!hasChanged && SubscribedLevels[i].m_PublishedFileId != pvecPublishedFileID[i].m_PublishedFileId) {
					hasChanged = true;
				}
			}

			// Stored as the snapshot for the next run's comparison.
			SubscribedLevels = pvecPublishedFileID;

			// Listeners run when membership, order or played state changed, or when any state
			// count differs from the earlier one.
			if (hasChanged || upToDate != oldupToDate || missing != oldmissing || downloading != olddownloading) {
				if (SubscribedLevelsChangedCallback != null) {
					SubscribedLevelsChangedCallback();
				}
			}
		}
	}
	
	/// <summary>
	/// Walks the returned rows by index and skips failed reads, failed rows and IDs with no record.
	/// A preview is reloaded when its URL changes or a redownload was requested. Listeners run once
	/// at the end if anything changed.
	/// </summary>
	private static void ReadPublishedLevelData(UGCQueryResult query, bool success)
	{
		bool hasChanged = false;
		SteamUGCDetails_t details;
		
		for (uint i = 0; i < query.numResultsReturned; i++) {
			if (SteamUGC.GetQueryUGCResult(query.handle, i, out details)) {
				if (details.m_eResult == EResult.k_EResultOK) {
					string previewURL = null;
					// 1024 is the buffer size for the URL.
					SteamUGC.GetQueryUGCPreviewURL(query.handle, i, out previewURL, 1024);

					ulong numSubscriptions = 0L;
					ulong numFavourites = 0L;
					ulong numFollowers = 0L;
					SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueSubscriptions, out numSubscriptions);
					SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFavorites, out numFavourites);
					SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFollowers, out numFollowers);
					
					UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);
					if (level != null) {
						if (level.CompareAndUpdate(details, numSubscriptions, numFavourites, numFollowers)) {
							hasChanged = true;
						}
						
						if (!string.IsNullOrEmpty(previewURL)) {
							if (level.previewImageURL != previewURL || level.redownloadPreview) {
								level.previewImageURL = previewURL;
								level.LoadPreviewImage(level.redownloadPreview);
								level.redownloadPreview = false;
								hasChanged = true;
							}
						}
					}
				}
			}
		}

		if (hasChanged && SubscribedLevelsChangedCallback != null) {
			SubscribedLevelsChangedCallback();
		}
	}
	
	/// <summary>
	/// Only adds favourites, never removes them, and tells listeners once for each record whose
	/// flag flips to true.
	/// </summary>
	private static void ReadFavouritedLevelData(UGCQueryResult query, bool success)
	{
		SteamUGCDetails_t details;
		for (uint i = 0; i < query.numResultsReturned; i++) {
			if (SteamUGC.GetQueryUGCResult(query.handle, i, out details)) {
				if (details.m_eResult == EResult.k_EResultOK) {
					if (!FavouritedLevels.Contains(details.m_nPublishedFileId)) {
						FavouritedLevels.Add(details.m_nPublishedFileId);
					}
					
					UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);
					if (level != null && !level.isFavourited) {
						level.isFavourited = true;
						if (SubscribedLevelsChangedCallback != null) {
							SubscribedLevelsChangedCallback();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Records created items and marks matching records. It does not notify listeners.
	/// </summary>
	private static void ReadCreatedLevelData(UGCQueryResult query, bool success)
	{
		SteamUGCDetails_t details;
		for (uint i = 0; i < query.numResultsReturned; i++) {
			if (SteamUGC.GetQueryUGCResult(query.handle, i, out details)) {
				if (details.m_eResult == EResult.k_EResultOK) {
					if (!CreatedLevels.Contains(details.m_nPublishedFileId.m_PublishedFileId)) {
						CreatedLevels.Add(details.m_nPublishedFileId.m_PublishedFileId);
						CreatedLevelNames.Add(details.m_rgchTitle);
					}
					
					UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);
					if (level != null && !level.wasCreatedBy) {
						level.wasCreatedBy = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Publishes the staged level when the returned row is the staged ID. A row for a different ID,
	/// or with no staged level, disconnects the network session, and so does a row that can't be
	/// read.
	/// </summary>
	private static void ReadDownloadedLevelData(UGCQueryResult query, bool success)
	{
		Debug.Log("ReadDownloadedLevelData " + query.numResultsReturned);

		SteamUGCDetails_t details;
		for (uint i = 0; i < query.numResultsReturned; i++) {
			if (SteamUGC.GetQueryUGCResult(query.handle, i, out details)) {
				if (details.m_eResult == EResult.k_EResultOK) {
					if (DownloadedLevelStaging != null && details.m_nPublishedFileId == DownloadedLevelStaging.publishedFileId) {
						Debug.Log("ReadDownloadedLevelData success. " + details.m_rgchTitle);

						ulong numSubscriptions = 0L;
						ulong numFavourites = 0L;
						ulong numFollowers = 0L;
						SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueSubscriptions, out numSubscriptions);
						SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFavorites, out numFavourites);
						SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFollowers, out numFollowers);

						DownloadedLevelStaging.CompareAndUpdate(details, numSubscriptions, numFavourites, numFollowers);
						DownloadedLevel = DownloadedLevelStaging;
						DownloadedLevelStaging = null;
					} else {
						Debug.LogError("ReadDownloadedLevelData Fail: " + (DownloadedLevelStaging == null));
						NetworkManager.Instance.Disconnect();
					}
				}
			} else {
				Debug.LogError("ReadDownloadedLevelData Fail: " + (DownloadedLevelStaging == null));
				NetworkManager.Instance.Disconnect();
			}
		}
	}

	#region Helpers

	/// <summary>
	/// Linear scan that returns null when the ID has no record; the whole list is scanned, so the
	/// last matching record wins.
	/// </summary>
	public static UGCInstalled GetUGCInstalled(PublishedFileId_t fileid)
	{
		UGCInstalled ret = null;
		
		for (int i = 0; i < InstalledLevels.Count; i++) {
			if (InstalledLevels[i].publishedFileId == fileid) {
				ret = InstalledLevels[i];
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Returns the first .lev file found, or null when the list is null or empty.
	/// </summary>
	public static string GetLevelFileInFolder(string folder)
	{
		//get the level file
		string[] allLevelFiles = SaveManager.GetAllFilesOfType(folder, "*.lev", false);
		if (allLevelFiles != null && allLevelFiles.Length > 0) {
			return allLevelFiles[0];
		}
		return null;
	}
	
	/// <summary>
	/// Steam takes an array and a count, so the single ID is wrapped in a one-element array.
	/// </summary>
	public static void StartPlaytimeTracking(PublishedFileId_t fileId)
	{
		SteamUGC.StartPlaytimeTracking(new [] {fileId}, 1);
	}
	
	public static void StopPlaytimeTracking(PublishedFileId_t fileId)
	{
		SteamUGC.StopPlaytimeTracking(new [] {fileId}, 1);
	}
	
	public static void StopAllPlaytimeTracking()
	{
		SteamUGC.StopPlaytimeTrackingForAllItems();
	}
	
	/// <summary>
	/// Builds the same page address as UGCInstalled.WorkshopURL from the raw ID.
	/// </summary>
	public static void OpenWorkshopToLevel(ulong fileId)
	{
		GameManager.OpenURL("steam://url/CommunityFilePage/" + fileId);
	}

	/// <summary>
	/// Pieces that are not numbers are skipped. For example, "12~abc~34" gives [12, 34], and an
	/// empty setting splits to [""], which gives an empty array.
	/// </summary>
	public static ulong[] GetPlayedLevelsArray()
	{
		ulong[] ids;

		if (SettingsManager.HasSetting(Setting_PlayedLevels)) {
			string levels = SettingsManager.GetString(Setting_PlayedLevels);

			string[] splitLevels = levels.Split(Setting_PlayedLevels_Delimiter);

			int splitLevelCount = splitLevels.Length;
			List<ulong> levelFileIds = new List<ulong>(splitLevelCount);
			for (int i = 0; i < splitLevelCount; i++) {
				ulong test = 0L;
				if (ulong.TryParse(splitLevels[i], out test)) {
					levelFileIds.Add(test);
				}
			}

			ids = levelFileIds.ToArray();
		} else {
			ids = new ulong[0];
		}

		return ids;
	}

	/// <summary>
	/// Rewrites the setting with the new ID at the end, for example "12~34" plus 56 gives
	/// "12~34~56", and writes nothing when the ID is already there. Pieces that don't parse are
	/// dropped from the rewritten string. Listeners run only when the record's hasPlayed flips.
	/// </summary>
	public static void SetLevelAsPlayed(ulong levelFileId)
	{
		bool hasAlready = false;
		List<ulong> levelFileIds = new List<ulong>();

		if (SettingsManager.HasSetting(Setting_PlayedLevels)) {
			string levels = SettingsManager.GetString(Setting_PlayedLevels);

			string[] splitLevels = levels.Split(Setting_PlayedLevels_Delimiter);

			for (int i = 0, il = splitLevels.Length; i < il; i++) {
				ulong test = 0L;
				if (ulong.TryParse(splitLevels[i], out test)) {
					levelFileIds.Add(test);
					if (test == levelFileId) {
						hasAlready = true;
					}
				}
			}
		}

		if (!hasAlready) {
			//write
			string newLevels = string.Empty;
			//add old levels to string
			for (int i = 0; i < levelFileIds.Count; i++) {
				newLevels = newLevels + levelFileIds[i].ToString() + Setting_PlayedLevels_Delimiter;
			}
			//add new level
			newLevels = newLevels + levelFileId.ToString();

			SettingsManager.SaveSetting(Setting_PlayedLevels, newLevels);
		}

		UGCInstalled ugcLevel = GetUGCInstalled((PublishedFileId_t)levelFileId);
		if (ugcLevel != null && !ugcLevel.hasPlayed) {
			ugcLevel.hasPlayed = true;
			if (SubscribedLevelsChangedCallback != null) {
				SubscribedLevelsChangedCallback();
			}
		}
	}

	/// <summary>
	/// Returns true if Steam accepted the download request, or, for the current load, if install
	/// info already exists. isForCurrentLoad clears any earlier result.
	/// </summary>
	public static bool DownloadLevel(PublishedFileId_t fileId, bool priority = true, bool isForCurrentLoad = false)
	{
		bool result = false;

		if (isForCurrentLoad) {
			DownloadedLevel = null;
			DownloadedLevelStaging = null;
		}

		Debug.Log("Attempt download of level: " + fileId);

		if (SteamUGC.DownloadItem(fileId, priority)) {
			result = true;
		} else {
			Debug.LogError("Failed to initiate download of: " + fileId);
		}

		// When the awaited level is already installed it is staged and queried right away, without
		// waiting for OnDownloadItemResult.
		if (isForCurrentLoad && NetSceneManager.WaitingForLevelDownload == fileId.m_PublishedFileId) {
			ulong punSizeOnDisk;
			string pchFolder;
			uint punTimeStamp;
			
			bool result2 = SteamUGC.GetItemInstallInfo(fileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);
			if (result2) {
				result = true;
				DownloadedLevelStaging = new UGCInstalled();
				DownloadedLevelStaging.publishedFileId = fileId;
			
				DownloadedLevelStaging.levelFile = GetLevelFileInFolder(pchFolder);

				if (DownloadedLevelStaging.levelFile == null) {
					DownloadedLevelStaging = null;
					Debug.LogError("Downloaded level not found on disk");
				} else {
					Debug.Log("Coop temp downloaded level: " + DownloadedLevelStaging.levelFile);

					UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(new [] {fileId}, 1);
					SteamUGC.SetMatchAnyTag(handle, true);
					
					SteamAPICall_t call2 = SteamUGC.SendQueryUGCRequest(handle);

					UGCQueryResult result3 = new UGCQueryResult(handle, ReadDownloadedLevelData);
					ActiveQueries[handle] = result3;
					
					Instance.OnSteamUGCDownloadedQueryCompletedCallResult.Set(call2, null);
				}
			}
		}

		return result;
	}

	public static float GetDownloadProgress(ulong fileId)
	{
		return GetDownloadProgress(new PublishedFileId_t(fileId));
	}

	/// <summary>
	/// Fraction of bytes downloaded, for example 512 of 2048 gives 0.25. Returns 0 when the total
	/// is 0 or the item is not downloading.
	/// </summary>
	public static float GetDownloadProgress(PublishedFileId_t fileId)
	{
		float num = 0f;
		ulong num2;
		ulong num3;
		
		if (SteamUGC.GetItemDownloadInfo(fileId, out num2, out num3)) {
			if (num3 != 0L) {
				num = (float)num2 / num3;
			}
		} else {
			Debug.Log("GetDownloadProgress: Not downloading: " + fileId);
		}
		
		return num;
	}
	
	/// <summary>
	/// Checks only the Downloading bit; an item that is only waiting to download returns false,
	/// unlike in GetSubscribedLevels.
	/// </summary>
	public static bool IsItemDownloading(ulong fileId)
	{
		bool ret = false;
		
		uint pState = SteamUGC.GetItemState((PublishedFileId_t)fileId);
		bool isDownloading = (pState & (uint)EItemState.k_EItemStateDownloading) == (uint)EItemState.k_EItemStateDownloading;

		if (isDownloading) {
			ret = true;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Checks only the Installed bit, so an installed item that needs an update still returns true.
	/// </summary>
	public static bool IsItemInstalled(ulong fileId)
	{
		bool ret = false;
		
		uint pState = SteamUGC.GetItemState((PublishedFileId_t)fileId);
		if ((pState & (uint)EItemState.k_EItemStateInstalled) == (uint)EItemState.k_EItemStateInstalled) {
			ret = true;
		}
		
		return ret;
	}
	
	#endregion

	#region Queries

	public static void VoteOnItem(ulong fileid, bool voteUp)
	{
		SteamAPICall_t call = SteamUGC.SetUserItemVote((PublishedFileId_t)fileid, voteUp);
		Instance.OnSetUserItemVoteResultCallResult.Set(call, null);
	}

	/// <summary>
	/// Goes to the singleton's handler, which updates the matching record and tells listeners
	/// directly.
	/// </summary>
	public static void GetVoteOnItem(ulong fileid)
	{
		SteamAPICall_t call = SteamUGC.GetUserItemVote((PublishedFileId_t)fileid);
		Instance.OnGetUserItemVoteResultCallResult.Set(call, null);
	}
	
	/// <summary>
	/// The handler updates FavouritedLevels and the record's flag once Steam confirms.
	/// </summary>
	public static void FavouriteItem(ulong fileid, bool add)
	{
		SteamAPICall_t call;
		
		if (add) {
			call = SteamUGC.AddItemToFavorites(SteamUtils.GetAppID(), (PublishedFileId_t)fileid);
		} else {
			call = SteamUGC.RemoveItemFromFavorites(SteamUtils.GetAppID(), (PublishedFileId_t)fileid);
		}
		
		Instance.OnUserFavoriteItemsListChangedCallResult.Set(call, null);
	}

	/// <summary>
	/// The result handler refreshes the subscription list.
	/// </summary>
	public static void SubscribeToItem(ulong fileid)
	{
		SteamAPICall_t call = SteamUGC.SubscribeItem((PublishedFileId_t)fileid);
		Instance.OnRemoteStorageSubscribePublishedFileResultCallResult.Set(call, null);
	}

	/// <summary>
	/// The result handler refreshes the list, leaving the record in place with isSubscribed false.
	/// </summary>
	public static void UnsubscribeFromItem(ulong fileid)
	{
		SteamAPICall_t call = SteamUGC.UnsubscribeItem((PublishedFileId_t)fileid);
		Instance.OnRemoteStorageUnsubscribePublishedFileResultCallResult.Set(call, null);
	}
	#endregion
}
