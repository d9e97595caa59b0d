// Stand-in for Unity's UnityEngine.Events (the engine is absent): UnityAction delegates and UnityEvents with real runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public abstract class UnityEventBase
	{
		readonly List<Delegate> m_calls = new List<Delegate>();
		internal void Add(Delegate call) { m_calls.Add(call); }
		internal void Remove(Delegate call) { m_calls.RemoveAll(c => c.Equals(call)); }
		// a snapshot, so listeners added or removed during an Invoke take effect from the next one;
		// as in Unity, a listener whose target object is destroyed is skipped
		internal IEnumerable<Delegate> Calls()
		{
			foreach (var c in m_calls.ToArray())
				if (!(c.Target is Object o) || o != null) yield return c;
		}
		public void RemoveAllListeners() { m_calls.Clear(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction c in Calls()) c(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1); }
	}
}
