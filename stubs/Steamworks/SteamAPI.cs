// Stand-in for Steamworks.NET's start-up and callback machinery (Steam is not here): SteamAPI answers as a machine
// where Steam is not running (Init and RestartAppIfNecessary refuse), RunCallbacks has nothing to deliver, and
// Callback<T>/CallResult<T> keep their handler but are never called, since no Steam call is ever made.
using System;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		// Steam is not running, so there is no Steam client to hand the game over to.
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		// Steam is not running: the API cannot start and the user is not authorised.
		public static bool Init()
		{
			return false;
		}

		public static void Shutdown()
		{
		}

		// No call was ever made, so no callback or call result is waiting.
		public static void RunCallbacks()
		{
		}
	}

	public static class SteamClient
	{
		// Steam never prints warnings here, so the hook is never called.
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
		}
	}

	// The struct layout check: the stand-in's structs are plain managed values, so the layout is always right.
	public static class Packsize
	{
		public static bool Test()
		{
			return true;
		}
	}

	// The native library check: there is no native library to be the wrong one.
	public static class DllCheck
	{
		public static bool Test()
		{
			return true;
		}
	}

	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate m_Func;

		public Callback(DispatchDelegate func)
		{
			m_Func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>(func);
		}
	}

	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate m_Func;
		private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		private CallResult(APIDispatchDelegate func)
		{
			m_Func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		// Waits for the result of hAPICall; every call here is SteamAPICall_t.Invalid, so no result ever comes.
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
			{
				m_Func = func;
			}
			m_hAPICall = hAPICall;
		}
	}
}
