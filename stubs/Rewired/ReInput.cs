// Stand-in for Rewired's ReInput and Player (no input devices are read here). Each Player keeps one value per action id,
// set by a test: SetButton(actionId, down) and SetAxis(actionId, value). A value set while frame N runs (or
// before the first frame) is what frames N+1 and later read, as Rewired samples input at the start of a frame; a button
// is "down"/"up" during the one frame in which its pressed state differs from the frame before (Time.frameCount).
// As in Rewired, a button is pressed while its action's value is not 0, and GetAxis reads 1 for a held button.
// Maps hold nothing, so no action is gated by map category and no element names are known. There is no data store.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public sealed class PlayerHelper
		{
			readonly Dictionary<int, Player> mPlayers = new Dictionary<int, Player>();

			public Player GetPlayer(int playerId)
			{
				Player player;
				if (!mPlayers.TryGetValue(playerId, out player))
				{
					player = new Player(playerId);
					mPlayers[playerId] = player;
				}
				return player;
			}
		}

		public sealed class ControllerHelper
		{
			public Mouse Mouse { get { return mMouse; } }
			public Keyboard Keyboard { get { return mKeyboard; } }
		}

		public sealed class TimeHelper
		{
			public float unscaledTime { get { return Time.unscaledTime; } }
		}

		static readonly Mouse mMouse = new Mouse();
		static readonly Keyboard mKeyboard = new Keyboard();
		static readonly PlayerHelper mPlayerHelper = new PlayerHelper();
		static readonly ControllerHelper mControllerHelper = new ControllerHelper();
		static readonly TimeHelper mTimeHelper = new TimeHelper();

		public static PlayerHelper players { get { return mPlayerHelper; } }
		public static ControllerHelper controllers { get { return mControllerHelper; } }
		public static TimeHelper time { get { return mTimeHelper; } }

		// No data store component exists, as in a scene without one.
		public static UserDataStore userDataStore { get { return null; } }
	}

	public class Player
	{
		public sealed class ControllerHelper
		{
			public sealed class MapHelper
			{
				readonly List<ControllerMap> mMaps = new List<ControllerMap>();

				public IEnumerable<ControllerMap> GetAllMaps()
				{
					return mMaps;
				}

				public void LoadDefaultMaps(ControllerType controllerType)
				{
				}

				public void SetMapsEnabled(bool state, int categoryId)
				{
				}

				public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
				{
					return null;
				}

				public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
				{
					return null;
				}
			}

			readonly MapHelper mMaps = new MapHelper();
			readonly List<Joystick> mJoysticks = new List<Joystick>();

			public MapHelper maps { get { return mMaps; } }
			public int joystickCount { get { return mJoysticks.Count; } }
			public IList<Joystick> Joysticks { get { return mJoysticks; } }
			public Mouse Mouse { get { return ReInput.controllers.Mouse; } }
			public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
		}

		class ActionState
		{
			public float value;     // the latest value set
			public float before;    // the value read up to and including frame `frame`
			public int frame = int.MinValue;
			public float since;     // unscaled time at which the pressed state last changed
		}

		readonly Dictionary<int, ActionState> mActions = new Dictionary<int, ActionState>();
		readonly ControllerHelper mControllers = new ControllerHelper();

		public Player(int playerId)
		{
			id = playerId;
			name = "Player" + playerId;
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public ControllerHelper controllers { get { return mControllers; } }

		// Sets the action's state from now on: pressed (value 1) or released (0).
		public void SetButton(int actionId, bool down)
		{
			SetAxis(actionId, down ? 1f : 0f);
		}

		// Sets the action's value from now on (an axis in -1..1; a button is pressed while it is not 0).
		public void SetAxis(int actionId, float value)
		{
			ActionState a = Get(actionId, true);
			int now = Time.frameCount;
			if (a.frame != now)
			{
				a.before = a.value;
				a.frame = now;
			}
			if ((value != 0f) != (a.value != 0f)) a.since = Time.unscaledTime;
			a.value = value;
		}

		public float GetAxis(int actionId)
		{
			return Value(actionId);
		}

		public bool GetButton(int actionId)
		{
			return Value(actionId) != 0f;
		}

		public bool GetButtonDown(int actionId)
		{
			ActionState a = Get(actionId, false);
			return a != null && Time.frameCount == a.frame + 1 && a.value != 0f && a.before == 0f;
		}

		public bool GetButtonUp(int actionId)
		{
			ActionState a = Get(actionId, false);
			return a != null && Time.frameCount == a.frame + 1 && a.value == 0f && a.before != 0f;
		}

		public float GetButtonTimePressed(int actionId)
		{
			ActionState a = Get(actionId, false);
			return (a != null && GetButton(actionId)) ? Time.unscaledTime - a.since : 0f;
		}

		public float GetButtonTimeUnpressed(int actionId)
		{
			if (GetButton(actionId)) return 0f;
			ActionState a = Get(actionId, false);
			return Time.unscaledTime - (a != null ? a.since : 0f);
		}

		ActionState Get(int actionId, bool create)
		{
			ActionState a;
			if (!mActions.TryGetValue(actionId, out a) && create)
			{
				a = new ActionState();
				mActions[actionId] = a;
			}
			if (a != null && Time.frameCount < a.frame)
			{
				// The frame counter was reset (a new run): the last value set simply holds.
				a.before = a.value;
				a.frame = int.MinValue;
				a.since = 0f;
			}
			return a;
		}

		float Value(int actionId)
		{
			ActionState a = Get(actionId, false);
			if (a == null) return 0f;
			return (Time.frameCount == a.frame) ? a.before : a.value;
		}
	}
}
