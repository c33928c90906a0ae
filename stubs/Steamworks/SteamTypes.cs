// Stand-in for the Steamworks.NET id and handle value types (Steam is not here): plain wrappers of a number with
// equality, hashing and a decimal ToString as Steam's have; the Invalid/Nil values are Steam's. Nothing is looked up.

namespace Steamworks
{
	public struct CSteamID
	{
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		// Account type (bits 52-55) and universe (bits 56-63) must be known ones; an individual also needs an account number.
		public bool IsValid()
		{
			uint accountType = (uint)((m_SteamID >> 52) & 0xF);
			uint universe = (uint)(m_SteamID >> 56);
			if (accountType == 0 || accountType > 10 || universe == 0 || universe > 4)
			{
				return false;
			}
			// Only an individual account needs a nonzero account number here, where
			// Steamworks.NET's IsValid also rejects a clan or game server whose account number is
			// 0 and checks the instance bits (12-31), which this stub never reads.
			return accountType != 1 || GetAccountID().m_AccountID != 0;
		}

		public AccountID_t GetAccountID()
		{
			return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));
		}

		public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID && ((CSteamID)other).m_SteamID == m_SteamID; }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct CGameID
	{
		public ulong m_GameID;

		// A plain application's game id is its app id (type "app", no mod).
		public CGameID(AppId_t nAppID)
		{
			m_GameID = nAppID.m_AppId;
		}

		public static explicit operator ulong(CGameID id) { return id.m_GameID; }
		public static bool operator ==(CGameID a, CGameID b) { return a.m_GameID == b.m_GameID; }
		public static bool operator !=(CGameID a, CGameID b) { return a.m_GameID != b.m_GameID; }
		public override bool Equals(object other) { return other is CGameID && ((CGameID)other).m_GameID == m_GameID; }
		public override int GetHashCode() { return m_GameID.GetHashCode(); }
		public override string ToString() { return m_GameID.ToString(); }
	}

	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0);

		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
		public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
		public static bool operator !=(AppId_t a, AppId_t b) { return a.m_AppId != b.m_AppId; }
		public override bool Equals(object other) { return other is AppId_t && ((AppId_t)other).m_AppId == m_AppId; }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public struct AccountID_t
	{
		public uint m_AccountID;

		public AccountID_t(uint value)
		{
			m_AccountID = value;
		}

		public override string ToString() { return m_AccountID.ToString(); }
	}

	public struct PublishedFileId_t
	{
		public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0);

		public ulong m_PublishedFileId;

		public PublishedFileId_t(ulong value)
		{
			m_PublishedFileId = value;
		}

		public static explicit operator PublishedFileId_t(ulong value) { return new PublishedFileId_t(value); }
		public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) { return a.m_PublishedFileId == b.m_PublishedFileId; }
		public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) { return a.m_PublishedFileId != b.m_PublishedFileId; }
		public override bool Equals(object other) { return other is PublishedFileId_t && ((PublishedFileId_t)other).m_PublishedFileId == m_PublishedFileId; }
		public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
		public override string ToString() { return m_PublishedFileId.ToString(); }
	}

	public struct UGCQueryHandle_t
	{
		public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xFFFFFFFFFFFFFFFFul);

		public ulong m_UGCQueryHandle;

		public UGCQueryHandle_t(ulong value)
		{
			m_UGCQueryHandle = value;
		}

		/// <summary>
		/// This stub declares no == or != operator for this handle, unlike Steamworks.NET, so two
		/// handles compare only through Equals.
		/// </summary>
		public override bool Equals(object other) { return other is UGCQueryHandle_t && ((UGCQueryHandle_t)other).m_UGCQueryHandle == m_UGCQueryHandle; }
		public override int GetHashCode() { return m_UGCQueryHandle.GetHashCode(); }
		public override string ToString() { return m_UGCQueryHandle.ToString(); }
	}

	public struct UGCUpdateHandle_t
	{
		public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xFFFFFFFFFFFFFFFFul);

		public ulong m_UGCUpdateHandle;

		public UGCUpdateHandle_t(ulong value)
		{
			m_UGCUpdateHandle = value;
		}

		public override string ToString() { return m_UGCUpdateHandle.ToString(); }
	}

	public struct UGCHandle_t
	{
		public ulong m_UGCHandle;

		public static bool operator ==(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle == b.m_UGCHandle; }
		public static bool operator !=(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle != b.m_UGCHandle; }
		public override bool Equals(object other) { return other is UGCHandle_t && ((UGCHandle_t)other).m_UGCHandle == m_UGCHandle; }
		public override int GetHashCode() { return m_UGCHandle.GetHashCode(); }
		public override string ToString() { return m_UGCHandle.ToString(); }
	}

	public struct SteamAPICall_t
	{
		// Steam's k_uAPICallInvalid: a call that was never made, so no result will come for it.
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}

		public override string ToString() { return m_SteamAPICall.ToString(); }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;

		public override string ToString() { return m_SteamLeaderboard.ToString(); }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;

		public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
	}

	public struct HAuthTicket
	{
		// Steam's k_HAuthTicketInvalid.
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);

		public uint m_HAuthTicket;

		public HAuthTicket(uint value)
		{
			m_HAuthTicket = value;
		}

		public override string ToString() { return m_HAuthTicket.ToString(); }
	}
}
