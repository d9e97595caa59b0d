// Stand-in for Unity's UnityEngine.Events (the engine is absent): UnityAction delegates and UnityEvents with real runtime listeners and the inspector's persistent calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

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

		// The inspector's wiring (host only): a public method of an object, by name, called with the event's arguments or none,
		// before the runtime listeners; Instantiate re-points it to the clone, as Unity's serialized persistent calls
		readonly List<KeyValuePair<Object, string>> m_persistent = new List<KeyValuePair<Object, string>>();
		internal void AddPersistentListener(Object target, string method) { m_persistent.Add(new KeyValuePair<Object, string>(target, method)); }
		internal UnityEventBase Clone(Func<object, object> remap)
		{
			UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var p in m_persistent) e.AddPersistentListener((Object)remap(p.Key), p.Value);
			return e;
		}
		internal void InvokePersistent(params object[] args)
		{
			foreach (var p in m_persistent.ToArray())
			{
				if (p.Key == null) continue;
				MethodInfo m = p.Key.GetType().GetMethods().First(x => x.Name == p.Value && !x.IsStatic && (x.GetParameters().Length == args.Length || x.GetParameters().Length == 0));
				try { m.Invoke(p.Key, m.GetParameters().Length == 0 ? null : args); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { InvokePersistent(); foreach (UnityAction c in Calls()) c(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1); }
	}
}
