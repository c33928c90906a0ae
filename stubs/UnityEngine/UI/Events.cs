// Stand-in for UnityEngine.Events (Unity is not here): UnityAction delegates and UnityEvent with runtime listeners.
// Invoke calls the listeners added by code, in order, on a snapshot of the list; there are no inspector-set (persistent)
// listeners. RemoveAllListeners clears the runtime ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		readonly List<Delegate> m_Calls = new List<Delegate>();

		protected void AddCall(Delegate call)
		{
			if (call != null)
			{
				m_Calls.Add(call);
			}
		}

		protected void RemoveCall(Delegate call)
		{
			m_Calls.RemoveAll(d => d.Equals(call));
		}

		protected Delegate[] Calls()
		{
			return m_Calls.ToArray();
		}

		// No listeners are set in an inspector here, so there are no persistent ones.
		public int GetPersistentEventCount()
		{
			return 0;
		}

		public Object GetPersistentTarget(int index)
		{
			return null;
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		public void Invoke()
		{
			foreach (Delegate d in Calls())
			{
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Calls())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
