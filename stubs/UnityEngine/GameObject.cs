// Stand-in for Unity's UnityEngine.GameObject (the engine is absent): components, activation with
// OnEnable/OnDisable through the hierarchy, tag, layer, scene, Find and FindWithTag over live scene objects.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_asset;
		internal bool m_keepOnLoad;
		internal bool m_registered;
		internal int m_layer;
		internal Scene m_scene;
		Transform m_transform;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, true) { }

		internal GameObject(string name, bool rect, bool register)
		{
			m_name = name;
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register) Engine.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// layer keeps any int in this stub; Unity accepts only 0 to 31 and reports an error for
		/// other values.
		/// </summary>
		public int layer { get { return m_layer; } set { m_layer = value; } }
		public Scene scene { get { return m_scene; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }

		// live: in the scene (not a prefab asset) and not destroyed
		internal bool IsLive { get { return !m_destroyed && !m_transform.root.gameObject.m_asset; } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy && IsLive)
			{
				if (value) Engine.Activate(this); else Engine.Deactivate(this);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform)) m_transform.BecomeRect();
				return m_transform;
			}
			Component c = (Component)Engine.Create(type);
			InitSerialized(c);
			c.m_gameObject = this;
			m_components.Add(c);
			if (IsLive && activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		internal void ReplaceTransform(Transform t)
		{
			m_components[m_components.IndexOf(m_transform)] = t;
			m_transform = t;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		internal Component GetComponent(Type type) { return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { var list = new List<T>(); CollectChildren(list, false); return list.ToArray(); }
		internal void CollectChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			list.AddRange(GetComponents<T>());
			foreach (Transform child in m_transform.m_children.ToList()) child.gameObject.CollectChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				string path = PathOf(go);
				if (name.Contains("/") ? path == name.TrimStart('/') || path.EndsWith("/" + name) : go.m_name == name) return go;
			}
			return null;
		}

		static string PathOf(GameObject go) { return go.m_transform.m_parent == null ? go.m_name : PathOf(go.m_transform.m_parent.gameObject) + "/" + go.m_name; }

		/// <summary>
		/// A tag that no object carries gives null in this stub, while Unity throws for a tag that
		/// is not defined in its tag list.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return Engine.LiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag); }

		// the messages physics sends (collisions, triggers): to every MonoBehaviour, enabled or not, as Unity does
		internal void SendPhysicsMessage(string name, object arg)
		{
			foreach (Component c in m_components.ToList())
				if (c is MonoBehaviour && !c.m_destroyed) Engine.Send(c, name, arg);
		}
	}
}
