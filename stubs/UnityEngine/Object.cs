// Stand-in for Unity's UnityEngine.Object (the engine is absent): names, Unity's null for destroyed objects,
// Instantiate (clones a whole hierarchy, re-pointing inner references), Destroy at the end of the frame, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;
		internal string m_name = "";

		public string name
		{
			get { Component c = this as Component; return c != null && c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set { Component c = this as Component; if (c != null && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// This stub uses the short type name, as "Cube (GameObject)"; Unity writes the full one,
		/// as "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.m_keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return Engine.Found(typeof(T)).Cast<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Engine.Found(typeof(T)).Cast<T>().ToArray(); }
		// As Unity does, the array's element type is the type asked for
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.Found(type).ToList();
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, true, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return Clone(original, parent, true, position, rotation); }

		static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Engine.Create(original.GetType());
				CopyFields(original, copy, new Dictionary<object, object> { { original, copy } });
				copy.m_name = original.m_name + "(Clone)";
				return (T)copy;
			}
			var map = new Dictionary<object, object>();
			List<GameObject> created = new List<GameObject>();
			GameObject root = CloneObject(source, map, created);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			Transform t = root.transform, st = source.transform;
			Vector3 worldPos = st.position; Quaternion worldRot = st.rotation;
			if (parent != null) t.AttachTo(parent);
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			else if (worldStays) { t.position = worldPos; t.rotation = worldRot; }
			foreach (GameObject go in created) Engine.Register(go);
			Engine.Activate(root);
			return (T)map[original];
		}

		static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<GameObject> created)
		{
			GameObject go = new GameObject(src.m_name, src.transform is RectTransform, false);
			go.m_activeSelf = src.m_activeSelf; go.tag = src.tag; go.m_layer = src.m_layer;
			created.Add(go);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component nc = (Component)Engine.Create(c.GetType());
				nc.m_gameObject = go;
				go.m_components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_children)
				CloneObject(child.gameObject, map, created).transform.AttachTo(go.transform, false);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_standIn = typeof(Object).Assembly;

		// The fields Unity would serialize (public or [SerializeField], of a serializable type); the stand-in's own types copy all theirs
		// (a Transform's hierarchy is the clone's own: CopyFields copies only its local values)
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (s_fields.TryGetValue(type, out result)) return result;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Transform) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (t.Assembly == s_standIn || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)) list.Add(f);
				}
			return s_fields[type] = list.ToArray();
		}

		// Unity gives a new component's serialized fields empty values, not null: "", empty arrays and lists, new serializable objects
		internal static void InitSerialized(object o, int depth = 0)
		{
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				Type t = f.FieldType;
				if (f.DeclaringType.Assembly == s_standIn || f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t) || depth > 6) continue;
				object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t.IsValueType || t.GetConstructor(Type.EmptyTypes) == null ? null : Engine.Create(t);
				if (value == null) continue;
				if (!t.IsArray && !(value is string) && !(value is IList)) InitSerialized(value, depth + 1);
				f.SetValue(o, value);
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == s_standIn) return true;
			return t.IsSerializable && !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).m_enabled = ((Behaviour)src).m_enabled;
			if (src is Transform)
			{
				Transform s = (Transform)src, d = (Transform)dst;
				d.m_localPosition = s.m_localPosition; d.m_localRotation = s.m_localRotation; d.m_localScale = s.m_localScale;
			}
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map));
		}

		static object CloneValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			Type type = value.GetType();
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
			if (value is Events.UnityEventBase) return ((Events.UnityEventBase)value).Clone(v => CloneValue(v, map));
			if (value is Array)
			{
				Array a = (Array)value, copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object o in (IList)value) copy.Add(CloneValue(o, map));
				return copy;
			}
			if (type.Assembly == s_standIn && type.IsValueType) return value;
			if (!Serializable(type)) return value;
			object clone = type.IsValueType ? value : Engine.Create(type);
			foreach (FieldInfo f in Fields(type))
				f.SetValue(clone, CloneValue(f.GetValue(value), map));
			return clone;
		}
	}
}
