// Stand-in for the Steamworks.NET interface classes the game calls (Steam is not here): every call answers as a
// Steam that is not running: the user is logged off (Nil id, no name), lists and counts are empty, bools are false,
// strings are empty, and asynchronous calls return SteamAPICall_t.Invalid, so no result ever arrives.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUser
	{
		public static bool BLoggedOn() { return false; }
		/// <summary>
		/// Steamworks.NET returns the logged-on user's ID; this stub always returns CSteamID.Nil.
		/// </summary>
		public static CSteamID GetSteamID() { return CSteamID.Nil; }

		/// <summary>
		/// Steamworks.NET writes the ticket into pTicket and its size into pcbTicket; this stub
		/// leaves pTicket untouched, sets the size to 0 and returns HAuthTicket.Invalid.
		/// </summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }

		// No request can be made without Steam, so none is pending.
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }
		public static string GetFriendPersonaName(CSteamID steamIDFriend) { return string.Empty; }

		// There is no overlay without Steam.
		public static void ActivateGameOverlayToWebPage(string pchURL) { }
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { }
		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }

		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			pFriendGameInfo = default(FriendGameInfo_t);
			return false;
		}
	}

	public static class SteamUtils
	{
		/// <summary>
		/// Steamworks.NET returns the running game's app ID; this stub always returns
		/// AppId_t.Invalid.
		/// </summary>
		public static AppId_t GetAppID() { return AppId_t.Invalid; }
	}

	public static class SteamMatchmaking
	{
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) { return SteamAPICall_t.Invalid; }
		public static void LeaveLobby(CSteamID steamIDLobby) { }
		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType) { return false; }
		public static SteamAPICall_t RequestLobbyList() { return SteamAPICall_t.Invalid; }
		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) { }
		public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType) { }
		public static void AddRequestLobbyListNearValueFilter(string pchKeyToMatch, int nValueToBeCloseTo) { }
		public static void AddRequestLobbyListFilterSlotsAvailable(int nSlotsAvailable) { }
		public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter) { }
		public static void AddRequestLobbyListResultCountFilter(int cMaxResults) { }
		public static void AddRequestLobbyListCompatibleMembersFilter(CSteamID steamIDLobby) { }
		public static int GetNumLobbyMembers(CSteamID steamIDLobby) { return 0; }
		public static int GetLobbyMemberLimit(CSteamID steamIDLobby) { return 0; }
		public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers) { return false; }
		public static bool RequestLobbyData(CSteamID steamIDLobby) { return false; }
		public static int GetLobbyDataCount(CSteamID steamIDLobby) { return 0; }
		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) { return string.Empty; }
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) { return false; }
		public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) { return false; }
		public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee) { return false; }
		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) { return CSteamID.Nil; }
		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) { return CSteamID.Nil; }
		public static CSteamID GetLobbyByIndex(int iLobby) { return CSteamID.Nil; }

		/// <summary>
		/// Steamworks.NET copies the message into pvData and returns its length; this stub writes
		/// nothing to pvData and returns 0 with a Nil sender.
		/// </summary>
		public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
		{
			pSteamIDUser = CSteamID.Nil;
			peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
			return 0;
		}
	}

	// Safe to call from any thread: nothing is ever received or sent.
	public static class SteamNetworking
	{
		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) { return false; }

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize)
		{
			pcubMsgSize = 0;
			return false;
		}

		/// <summary>
		/// Steamworks.NET copies a waiting packet into pubDest; this stub never writes to pubDest
		/// and reports no packet.
		/// </summary>
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote)
		{
			pcubMsgSize = 0;
			psteamIDRemote = CSteamID.Nil;
			return false;
		}

		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel) { return false; }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static bool StoreStats() { return false; }
		public static bool SetStat(string pchName, int nData) { return false; }
		public static bool SetStat(string pchName, float fData) { return false; }

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return false;
		}

		public static bool GetStat(string pchName, out float pData)
		{
			pData = 0f;
			return false;
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd) { return SteamAPICall_t.Invalid; }

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			return false;
		}
	}

	public static class SteamUGC
	{
		public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingUGCType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) { return UGCQueryHandle_t.Invalid; }
		public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) { return UGCQueryHandle_t.Invalid; }
		public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return UGCQueryHandle_t.Invalid; }
		public static bool SetReturnTotalOnly(UGCQueryHandle_t handle, bool bReturnTotalOnly) { return false; }
		public static bool SetMatchAnyTag(UGCQueryHandle_t handle, bool bMatchAnyTag) { return false; }
		public static bool AddRequiredKeyValueTag(UGCQueryHandle_t handle, string pKey, string pValue) { return false; }
		public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return SteamAPICall_t.Invalid; }

		public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
		{
			pDetails = default(SteamUGCDetails_t);
			return false;
		}

		/// <summary>
		/// Steamworks.NET fills pchURL with the item's preview URL; this stub gives an empty string
		/// and false.
		/// </summary>
		public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
		{
			pchURL = string.Empty;
			return false;
		}

		public static bool GetQueryUGCStatistic(UGCQueryHandle_t handle, uint index, EItemStatistic eStatType, out ulong pStatValue)
		{
			pStatValue = 0;
			return false;
		}

		public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { return false; }
		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPICall_t.Invalid; }
		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }
		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
		public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue) { return false; }
		public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }
		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }
		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPICall_t.Invalid; }
		public static uint GetNumSubscribedItems() { return 0; }
		/// <summary>
		/// Steamworks.NET fills pvecPublishedFileID with up to cMaxEntries subscribed IDs and
		/// returns how many; this stub leaves the array untouched and returns 0.
		/// </summary>
		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }

		// No item is subscribed, installed or downloading.
		public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return (uint)EItemState.k_EItemStateNone; }

		/// <summary>
		/// Steamworks.NET reports the installed item's size, folder and time stamp; this stub gives
		/// 0, an empty folder and false.
		/// </summary>
		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0;
			pchFolder = string.Empty;
			punTimeStamp = 0;
			return false;
		}

		public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			punBytesDownloaded = 0;
			punBytesTotal = 0;
			return false;
		}

		public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }
		public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t AddItemToFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t RemoveItemFromFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
		public static SteamAPICall_t StopPlaytimeTrackingForAllItems() { return SteamAPICall_t.Invalid; }
	}
}
