// Stand-in for the Steamworks.NET enums the game names (Steam is not here): each keeps Steam's own numeric values,
// so EResult OK differs from the default and the EItemState values are distinct bit flags. Only the members used.
using System;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultInvalidParam = 8,
	}

	public enum ELobbyType
	{
		k_ELobbyTypePrivate = 0,
		k_ELobbyTypeFriendsOnly = 1,
		k_ELobbyTypePublic = 2,
	}

	public enum ELobbyComparison
	{
		k_ELobbyComparisonEqual = 0,
	}

	public enum ELobbyDistanceFilter
	{
	}

	public enum EChatEntryType
	{
		k_EChatEntryTypeInvalid = 0,
	}

	public enum EP2PSend
	{
		k_EP2PSendUnreliable = 0,
		k_EP2PSendReliable = 2,
	}

	[Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagImmediate = 0x04,
	}

	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK = 0,
	}

	[Flags]
	public enum EItemState
	{
		k_EItemStateNone = 0,
		k_EItemStateSubscribed = 1,
		k_EItemStateInstalled = 4,
		k_EItemStateNeedsUpdate = 8,
		k_EItemStateDownloading = 16,
		k_EItemStateDownloadPending = 32,
	}

	public enum EItemStatistic
	{
		k_EItemStatistic_NumUniqueSubscriptions = 3,
		k_EItemStatistic_NumUniqueFavorites = 4,
		k_EItemStatistic_NumUniqueFollowers = 5,
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2,
	}

	public enum EUGCQuery
	{
		k_EUGCQuery_RankedByPublicationDate = 1,
	}

	public enum EUGCMatchingUGCType
	{
		k_EUGCMatchingUGCType_Items = 0,
	}

	public enum EUserUGCList
	{
		k_EUserUGCList_Published = 0,
		k_EUserUGCList_Favorited = 5,
	}

	public enum EUserUGCListSortOrder
	{
		k_EUserUGCListSortOrder_LastUpdatedDesc = 3,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeFirst = 0,
	}

	public enum ERemoteStoragePublishedFileVisibility
	{
		k_ERemoteStoragePublishedFileVisibilityPublic = 0,
		k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
	}
}
