// Stand-in for Unity's Transform and RectTransform (the engine is absent): a parent chain with local position,
// rotation and scale, world values computed through the parents, children in sibling order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Valid(value); } }
		// Unity refuses a zero quaternion (e.g. new Quaternion()) and keeps no rotation
		static Quaternion Valid(Quaternion q) { return Quaternion.Dot(q, q) < 1e-12f ? Quaternion.identity : q; }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value.x, value.y, value.z); } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? Valid(value) : Quaternion.Inverse(m_parent.rotation) * Valid(value); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
		/// <summary>
		/// The scale is a component-by-component product up the parent chain and ignores rotation,
		/// so with a rotated, unevenly scaled parent it can differ from Unity's lossyScale, which
		/// accounts for the skew.
		/// </summary>
		internal Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
		internal Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
		internal Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
		internal Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
		internal Transform root { get { return m_parent == null ? this : m_parent.root; } }

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? local : m_parent.TransformPoint(local);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Transform parent { get { return m_parent; } set { SetParent(value); } }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == m_parent) return;
			bool wasActive = gameObject.activeInHierarchy, wasLive = gameObject.IsLive;
			AttachTo(newParent, worldPositionStays);
			if (!wasLive || !gameObject.IsLive || gameObject.m_destroyed) return;
			if (!wasActive && gameObject.activeInHierarchy) Engine.Activate(gameObject);
			else if (wasActive && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
		}

		internal void AttachTo(Transform newParent, bool worldPositionStays = false)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = newParent;
			if (newParent != null) newParent.m_children.Add(this);
			if (!worldPositionStays) return;
			position = pos; rotation = rot;
			Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
			m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
		}

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }
		public void SetAsLastSibling() { if (m_parent != null) { m_parent.m_children.Remove(this); m_parent.m_children.Add(this); } }
		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, new Vector3(0, 1, 0));
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers.x, eulers.y, eulers.z); }
		public void Rotate(float xAngle, float yAngle, float zAngle) { m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// Unity turns a Transform into a RectTransform when a UI element is added
		internal void BecomeRect()
		{
			RectTransform r = new RectTransform();
			r.m_gameObject = m_gameObject; r.m_parent = m_parent; r.m_children = m_children;
			r.m_localPosition = m_localPosition; r.m_localRotation = m_localRotation; r.m_localScale = m_localScale;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = r;
			foreach (Transform c in m_children) c.m_parent = r;
			m_gameObject.ReplaceTransform(r);
			m_destroyed = true;
		}
	}

	// Plain holder: anchors and pivot are kept; the anchored position is the local position's x and y; rect comes from sizeDelta and pivot
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_anchorMin, m_anchorMax, m_pivot = new Vector2(0.5f, 0.5f), m_sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_localPosition.x, m_localPosition.y); }
			set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
		}
		/// <summary>
		/// In Unity, anchors that are spread apart add part of the parent's size to the rect, so
		/// this matches Unity only when anchorMin equals anchorMax.
		/// </summary>
		public Rect rect { get { return new Rect(-m_pivot.x * m_sizeDelta.x, -m_pivot.y * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y); } }
	}
}

namespace UnityEngine
{
	// Screen-space overlay canvases: a RectTransform's world position is in screen pixels
	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			return rect.rect.Contains(new Vector2(local.x, local.y));
		}

		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			return cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, 0f), new Vector3(0f, 0f, 1f));
		}
	}
}
