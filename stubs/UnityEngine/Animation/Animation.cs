// Stand-in for UnityEngine's legacy Animation component (Unity is not here): keeps a state per clip name with its
// settings; the clips hold no keys here (length 0), so a played animation has ended at once and nothing is posed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationState
	{
		public bool enabled;
		public float weight;
		public float speed = 1f;
		public float normalizedTime;
	}

	public class Animation : Behaviour
	{
		public bool playAutomatically = true;
		Dictionary<string, AnimationState> m_States;
		Dictionary<string, AnimationState> states { get { return m_States ?? (m_States = new Dictionary<string, AnimationState>()); } }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s))
				{
					states[name] = s = new AnimationState();
				}
				return s;
			}
		}

		public bool isPlaying { get { return false; } }

		public bool Play() { return true; }

		public bool Play(string animation) { return this[animation] != null; }

		public void Stop()
		{
			foreach (AnimationState s in states.Values)
			{
				s.enabled = false;
			}
		}
	}
}
