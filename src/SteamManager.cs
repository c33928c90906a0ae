using System;
using System.Text;
using UnityEngine;
using Steamworks;

// Starts the Steam API when the game starts and keeps it alive across scenes. Initialized is the game's only sign
// that a Steam user is signed in (GameManager.IsUserAuthorized); it becomes true only when SteamAPI.Init succeeds.
public class SteamManager : MonoBehaviour
{
	// The game's Steam App ID (its Workshop page is steamcommunity.com/app/337320).
	private const uint GameAppId = 337320;

	private static SteamManager s_instance;
	private static bool s_EverInitialized;

	private bool m_bInitialized;
	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	public static bool Initialized
	{
		get
		{
			return s_instance != null && s_instance.m_bInitialized;
		}
	}

	private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	private void Awake()
	{
		// Only one SteamManager at a time.
		if (s_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		if (s_EverInitialized)
		{
			// The Steam API can only be started once per run; a second SteamManager after shutdown is a mistake.
			throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try
		{
			// When the game was not started through Steam, Steam starts it again and this copy quits.
			if (SteamAPI.RestartAppIfNecessary((AppId_t)GameAppId))
			{
				Application.Quit();
				return;
			}
		}
		catch (DllNotFoundException e)
		{
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location.\n" + e, this);
			Application.Quit();
			return;
		}

		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Steam must be running and signed in to play as an authorised user.", this);
			return;
		}

		s_EverInitialized = true;
	}

	private void OnEnable()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
		{
			return;
		}

		if (m_SteamAPIWarningMessageHook == null)
		{
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	private void OnDestroy()
	{
		if (s_instance != this)
		{
			return;
		}

		s_instance = null;

		if (!m_bInitialized)
		{
			return;
		}

		SteamAPI.Shutdown();
	}

	private void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}

		SteamAPI.RunCallbacks();
	}

	// The Steam name of a user, or null while it is not known: without Steam it is never known, and while Steam is
	// still fetching it the callers try again later.
	public static string GetUsername(CSteamID id)
	{
		if (!Initialized || !id.IsValid())
		{
			return null;
		}

		if (SteamFriends.RequestUserInformation(id, true))
		{
			return null;
		}

		return SteamFriends.GetFriendPersonaName(id);
	}

	public static string GetUsername(ulong id)
	{
		return GetUsername(new CSteamID(id));
	}
}
