// Stand-in for the Steamworks.NET callback and result structs the game reads (Steam is not here): plain fields with
// Steam's field names and types. Steam never sends one here, so the game only ever sees them in its own handlers' types.

namespace Steamworks
{
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct P2PSessionRequest_t
	{
		public CSteamID m_steamIDRemote;
	}

	public struct P2PSessionConnectFail_t
	{
		public CSteamID m_steamIDRemote;
		public byte m_eP2PSessionError;
	}

	public struct SocketStatusCallback_t
	{
		public uint m_hSocket;
		public uint m_hListenSocket;
		public CSteamID m_steamIDRemote;
		public int m_eSNetSocketState;
	}

	public struct LobbyInvite_t
	{
		public ulong m_ulSteamIDUser;
		public ulong m_ulSteamIDLobby;
		public ulong m_ulGameID;
	}

	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
		public CSteamID m_steamIDFriend;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_rgfChatPermissions;
		public bool m_bLocked;
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyDataUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDMember;
		public byte m_bSuccess;
	}

	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}

	public struct LobbyChatMsg_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUser;
		public byte m_eChatEntryType;
		public uint m_iChatID;
	}

	public struct LobbyGameCreated_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDGameServer;
		public uint m_unIP;
		public ushort m_usPort;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	public struct LobbyKicked_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDAdmin;
		public byte m_bKickedDueToDisconnect;
	}

	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	/// <summary>
	/// Steamworks.NET also carries the game's IP and ports here (m_unGameIP, m_usGamePort,
	/// m_usQueryPort); this stub omits them.
	/// </summary>
	public struct FriendGameInfo_t
	{
		public CGameID m_gameID;
		public CSteamID m_steamIDLobby;
	}

	public struct SteamUGCDetails_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
		public EWorkshopFileType m_eFileType;
		public AppId_t m_nCreatorAppID;
		public AppId_t m_nConsumerAppID;
		public string m_rgchTitle;
		public string m_rgchDescription;
		public ulong m_ulSteamIDOwner;
		public uint m_rtimeCreated;
		public uint m_rtimeUpdated;
		public uint m_rtimeAddedToUserList;
		public ERemoteStoragePublishedFileVisibility m_eVisibility;
		public bool m_bBanned;
		public bool m_bAcceptedForUse;
		public bool m_bTagsTruncated;
		public string m_rgchTags;
		public UGCHandle_t m_hFile;
		public UGCHandle_t m_hPreviewFile;
		public string m_pchFileName;
		public int m_nFileSize;
		public int m_nPreviewFileSize;
		public string m_rgchURL;
		public uint m_unVotesUp;
		public uint m_unVotesDown;
		public float m_flScore;
		public uint m_unNumChildren;
	}

	public struct SteamUGCQueryCompleted_t
	{
		public UGCQueryHandle_t m_handle;
		public EResult m_eResult;
		public uint m_unNumResultsReturned;
		public uint m_unTotalMatchingResults;
	}

	public struct SteamUGCRequestUGCDetailsResult_t
	{
		public const int k_iCallback = 3402;
		public SteamUGCDetails_t m_details;
		public bool m_bCachedData;
	}

	public struct CreateItemResult_t
	{
		public const int k_iCallback = 3403;
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}

	public struct SubmitItemUpdateResult_t
	{
		public const int k_iCallback = 3404;
		public EResult m_eResult;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}

	public struct ItemInstalled_t
	{
		public const int k_iCallback = 3405;
		public AppId_t m_unAppID;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct DownloadItemResult_t
	{
		public const int k_iCallback = 3406;
		public AppId_t m_unAppID;
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
	}

	public struct UserFavoriteItemsListChanged_t
	{
		public const int k_iCallback = 3407;
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
		public bool m_bWasAddRequest;
	}

	public struct SetUserItemVoteResult_t
	{
		public const int k_iCallback = 3408;
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
		public bool m_bVoteUp;
	}

	public struct GetUserItemVoteResult_t
	{
		public const int k_iCallback = 3409;
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
		public bool m_bVotedUp;
		public bool m_bVotedDown;
		public bool m_bVoteSkipped;
	}

	public struct RemoteStorageSubscribePublishedFileResult_t
	{
		public const int k_iCallback = 1313;
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct RemoteStorageUnsubscribePublishedFileResult_t
	{
		public const int k_iCallback = 1315;
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct RemoteStoragePublishedFileSubscribed_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public AppId_t m_nAppID;
	}

	public struct RemoteStoragePublishedFileUnsubscribed_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public AppId_t m_nAppID;
	}

	/// <summary>
	/// Steamworks.NET's UserStatsReceived_t also has m_steamIDUser, the user whose stats arrived;
	/// this stub omits it.
	/// </summary>
	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	/// <summary>
	/// Steamworks.NET also has m_bGroupAchievement here; this stub omits it.
	/// </summary>
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	/// <summary>
	/// Steamworks.NET also has m_hSteamLeaderboard here; this stub has only the entries handle and
	/// count.
	/// </summary>
	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}

	/// <summary>
	/// Steamworks.NET's LeaderboardEntry_t also has m_cDetails and m_hUGC; this stub omits them.
	/// </summary>
	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct ValidateAuthTicketResponse_t
	{
		public CSteamID m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
		public CSteamID m_OwnerSteamID;
	}

	public struct MicroTxnAuthorizationResponse_t
	{
		public uint m_unAppID;
		public ulong m_ulOrderID;
		public byte m_bAuthorized;
	}

	/// <summary>
	/// Steamworks.NET's GetAuthSessionTicketResponse_t also has m_hAuthTicket, naming the ticket
	/// the result is for; this stub has only the result.
	/// </summary>
	public struct GetAuthSessionTicketResponse_t
	{
		public EResult m_eResult;
	}

	public struct EncryptedAppTicketResponse_t
	{
		public EResult m_eResult;
	}

	/// <summary>
	/// Empty in this stub; Steamworks.NET's StoreAuthURLResponse_t carries the URL in m_szURL.
	/// </summary>
	public struct StoreAuthURLResponse_t
	{
	}
}
