// Stand-in for Unity's Component, Behaviour and MonoBehaviour (the engine is absent): component lookups,
// enabled with OnEnable/OnDisable, coroutines stepped by the host's frame loop (StandIn.Engine).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_started, m_onEnabled;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_gameObject != null && m_gameObject.IsLive && m_gameObject.activeInHierarchy && m_awoken)
				{
					if (value) Engine.Enable(this); else Engine.Disable(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!m_gameObject.activeInHierarchy || !m_gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			m_coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_coroutines.Where(c => c.m_routine == routine).ToList()) c.Stop();
		}

		public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToList()) c.Stop(); }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_done;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_resumeAt;
		int m_steppedFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; m_stack.Push(routine); }

		internal void Stop() { m_done = true; m_owner.m_coroutines.Remove(this); }

		// phase: null (after Update), WaitForFixedUpdate, WaitForEndOfFrame
		internal void Resume(System.Type phase)
		{
			if (m_done) return;
			bool ready;
			if (m_wait is WaitForFixedUpdate || m_wait is WaitForEndOfFrame) ready = m_wait.GetType() == phase;
			else if (phase != null || m_steppedFrame == Engine.s_frame) ready = false;
			else if (m_wait is WaitForSeconds) ready = Time.time >= m_resumeAt;
			else if (m_wait is Coroutine) ready = ((Coroutine)m_wait).m_done;
			else ready = true;
			if (ready) Step();
		}

		internal void Step()
		{
			m_steppedFrame = Engine.s_frame;
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (System.Exception e) { Engine.Report(e, m_owner); Stop(); return; }
				if (m_done) return;
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) { Stop(); return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator) { m_stack.Push((IEnumerator)current); continue; }
				m_wait = current;
				if (current is WaitForSeconds) m_resumeAt = Time.time + ((WaitForSeconds)current).m_seconds;
				return;
			}
		}
	}
}
