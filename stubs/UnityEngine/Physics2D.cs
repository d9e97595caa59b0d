// Stand-in for Unity's 2D physics (the engine is absent): bodies move by velocity and drag, overlaps of circle/box/edge colliders send collision or trigger messages, casts are geometric. No collision response.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class PhysicsMaterial2D : Object { public float bounciness { get; set; } }

	/// <summary>
	/// connectedBody is only stored: no joint in this stub holds the bodies together, while Unity's
	/// Joint2D subclasses constrain the two bodies in the simulation.
	/// </summary>
	public class Joint2D : Behaviour { public Rigidbody2D connectedBody { get; set; } }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float drag { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		/// <summary>
		/// useAutoMass is only stored and never changes mass here; in Unity, setting it true makes
		/// the mass follow the attached colliders' area and density.
		/// </summary>
		public bool useAutoMass { get; set; }
		public Vector2 centerOfMass
		{
			get
			{
				Vector2 s = Vector2.zero; float m = 0f;
				foreach (Collider2D c in GetComponents<Collider2D>()) { float a = c.Area; s += c.offset * a; m += a; }
				return m > 0f ? s / m : s;
			}
		}
		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (!isKinematic) velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}
	}

	internal struct Shape { public Vector2 c; public float r; public Vector2[] v; } // v null: circle; 2 points: segment; more: closed polygon

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }
		public Vector2 offset { get; set; }
		internal virtual float Area { get { return 0f; } }
		internal virtual List<Shape> Shapes() { return new List<Shape>(); }
		internal Rigidbody2D body
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody2D r = t.GetComponent<Rigidbody2D>(); if (r != null) return r; }
				return null;
			}
		}
		internal float Scale { get { Vector3 s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
		internal Vector2 World(Vector2 p)
		{
			Vector3 s = transform.lossyScale, pos = transform.position;
			float x = (p.x + offset.x) * s.x, y = (p.y + offset.y) * s.y, a = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
			float cos = MathF.Cos(a), sin = MathF.Sin(a);
			return new Vector2(pos.x + x * cos - y * sin, pos.y + x * sin + y * cos);
		}
		public Bounds bounds
		{
			get
			{
				float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
				foreach (Shape s in Shapes())
					foreach (Vector2 p in s.v ?? new[] { s.c - new Vector2(s.r, s.r), s.c + new Vector2(s.r, s.r) })
					{ x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y); }
				float z = transform.position.z;
				if (x0 > x1) return new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero);
				return new Bounds(new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, z), new Vector3(x1 - x0, y1 - y0, 0f));
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override float Area { get { return MathF.PI * radius * radius; } }
		internal override List<Shape> Shapes() { return new List<Shape> { new Shape { c = World(Vector2.zero), r = radius * Scale } }; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
		internal override float Area { get { return size.x * size.y; } }
		internal override List<Shape> Shapes()
		{
			float x = size.x * 0.5f, y = size.y * 0.5f;
			return new List<Shape> { new Shape { v = new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) } } };
		}
	}

	public class EdgeCollider2D : Collider2D
	{
		Vector2[] m_points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
		public Vector2[] points { get { return (Vector2[])m_points.Clone(); } set { m_points = (Vector2[])value.Clone(); } }
		public int pointCount { get { return m_points.Length; } }
		internal override List<Shape> Shapes()
		{
			List<Shape> l = new List<Shape>();
			for (int i = 0; i + 1 < m_points.Length; i++) l.Add(new Shape { v = new[] { World(m_points[i]), World(m_points[i + 1]) } });
			return l;
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
	}

	public class Collision2D
	{
		internal Rigidbody2D rigidbody;
		public Collider2D collider { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
	}

	public static class Physics2D
	{
		struct Touching { public Vector2 p, n; public bool trigger; }
		sealed class PairEq : IEqualityComparer<(Collider2D, Collider2D)>
		{
			public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y)
			{
				return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2) || ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1);
			}
			public int GetHashCode((Collider2D, Collider2D) p) { return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2); }
		}
		static readonly PairEq s_eq = new PairEq();
		static HashSet<(Collider2D, Collider2D)> s_ignored = new HashSet<(Collider2D, Collider2D)>(s_eq);
		static Dictionary<(Collider2D, Collider2D), Touching> s_contacts = new Dictionary<(Collider2D, Collider2D), Touching>(s_eq);

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { s_ignored.Add((collider1, collider2)); }

		internal static void ResetWorld() { s_ignored.Clear(); s_contacts.Clear(); }

		internal static void Simulate(float dt)
		{
			foreach (Rigidbody2D b in StandIn.Engine.Live<Rigidbody2D>())
			{
				// Kinematic bodies are skipped entirely, so a velocity set on one never moves it;
				// Unity moves a kinematic Rigidbody2D by its velocity each step.
				if (b.isKinematic) continue;
				// No gravity is applied here: a body keeps only the velocity it is given, fading
				// with drag, where Unity adds Physics2D.gravity scaled by the body's gravityScale
				// each step.
				b.velocity = b.velocity * (1f / (1f + dt * b.drag));
				if (b.velocity.sqrMagnitude > 0f) b.transform.position += (Vector3)(b.velocity * dt);
			}
			List<Collider2D> cs = StandIn.Engine.Live<Collider2D>().FindAll(c => c.enabled);
			List<Rigidbody2D> bs = cs.ConvertAll(c => c.body);
			var now = new Dictionary<(Collider2D, Collider2D), Touching>(s_eq);
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
				{
					Collider2D a = cs[i], b = cs[j];
					Rigidbody2D ra = bs[i], rb = bs[j];
					// Layers play no part in which pairs are tested here; Unity also skips pairs
					// whose layers are switched off in the 2D layer collision matrix.
					if (ra == null && rb == null || ra == rb || a is EdgeCollider2D && b is EdgeCollider2D || s_ignored.Contains((a, b))) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					if (Touch(a, b, out Vector2 p, out Vector2 n)) now[(a, b)] = new Touching { p = p, n = n, trigger = trigger };
				}
			var old = s_contacts;
			s_contacts = now;
			foreach (var kv in new List<KeyValuePair<(Collider2D, Collider2D), Touching>>(now))
				Send(kv.Key.Item1, kv.Key.Item2, old.ContainsKey(kv.Key) ? "Stay" : "Enter", kv.Value, false);
			foreach (var kv in old)
				if (!now.ContainsKey(kv.Key)) Send(kv.Key.Item1, kv.Key.Item2, "Exit", kv.Value, true);
		}

		static void Send(Collider2D a, Collider2D b, string phase, Touching t, bool exit)
		{
			Deliver(a, b, phase, t, t.n, exit);
			Deliver(b, a, phase, t, t.n * -1f, exit);
		}

		static void Deliver(Collider2D self, Collider2D other, string phase, Touching t, Vector2 normal, bool exit)
		{
			if (self == null || other == null && !exit) return;
			Rigidbody2D rs = self.body, ro = other == null ? null : other.body;
			object arg = other;
			if (!t.trigger)
				arg = new Collision2D
				{
					collider = other, rigidbody = ro,
					relativeVelocity = (rs == null ? Vector2.zero : rs.velocity) - (ro == null ? Vector2.zero : ro.velocity),
					contacts = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = t.p, normal = normal } }
				};
			string msg = (t.trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			GameObject g = self.gameObject;
			if (g != null && g.activeInHierarchy) g.SendPhysicsMessage(msg, arg);
			if (rs != null && rs.gameObject != g && rs.gameObject.activeInHierarchy) rs.gameObject.SendPhysicsMessage(msg, arg);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> l = CastAll(origin, 0f, direction, distance, layerMask);
			return l.Count > 0 ? l[0] : default(RaycastHit2D);
		}

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> l = CastAll(origin, radius, direction, distance, layerMask);
			return l.Count > 0 ? l[0] : default(RaycastHit2D);
		}

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			return CastAll(origin, radius, direction, distance, layerMask).ToArray();
		}

		static List<RaycastHit2D> CastAll(Vector2 o, float R, Vector2 dir, float dist, int mask)
		{
			Vector2 d = dir.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in StandIn.Engine.Live<Collider2D>())
			{
				if (!c.enabled || ((1 << c.gameObject.layer) & mask) == 0) continue;
				RaycastHit2D best = new RaycastHit2D { distance = float.MaxValue };
				foreach (Shape s in c.Shapes())
					if (Cast(s, o, d, R, out float t, out Vector2 p, out Vector2 n) && t <= dist && t < best.distance)
						best = new RaycastHit2D { collider = c, distance = t, point = p, normal = n };
				if (best.collider != null) hits.Add(best);
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		// geometry
		static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
		static int Edges(Vector2[] v) { return v.Length > 2 ? v.Length : 1; }
		static Vector2 Centroid(Vector2[] v) { Vector2 s = Vector2.zero; foreach (Vector2 p in v) s += p; return s / v.Length; }
		static bool Inside(Vector2 p, Vector2[] v)
		{
			if (v.Length < 3) return false;
			int pos = 0, neg = 0;
			for (int i = 0; i < v.Length; i++) { float c = Cross(v[(i + 1) % v.Length] - v[i], p - v[i]); if (c > 0f) pos++; else if (c < 0f) neg++; }
			return pos == 0 || neg == 0;
		}
		static Vector2 ClosestOn(Vector2 p, Vector2[] v)
		{
			Vector2 best = v[0]; float bd = float.MaxValue;
			for (int i = 0; i < Edges(v); i++)
			{
				Vector2 a = v[i], e = v[(i + 1) % v.Length] - a;
				float l = e.sqrMagnitude, t = l > 0f ? Math.Clamp(Vector2.Dot(p - a, e) / l, 0f, 1f) : 0f;
				Vector2 q = a + e * t;
				if ((p - q).sqrMagnitude < bd) { bd = (p - q).sqrMagnitude; best = q; }
			}
			return best;
		}

		static bool Touch(Collider2D a, Collider2D b, out Vector2 p, out Vector2 n)
		{
			bool any = false; float best = float.MinValue; p = n = Vector2.zero;
			foreach (Shape sa in a.Shapes())
				foreach (Shape sb in b.Shapes())
					if (Contact(sa, sb, out Vector2 q, out Vector2 m, out float d) && d > best) { any = true; best = d; p = q; n = m; }
			return any;
		}

		// overlap of two shapes; n points from b towards a
		static bool Contact(Shape a, Shape b, out Vector2 p, out Vector2 n, out float depth)
		{
			Vector2 up = new Vector2(0f, 1f);
			if (a.v == null && b.v == null)
			{
				Vector2 d = a.c - b.c; float m = d.magnitude;
				n = m > 1e-6f ? d / m : up; depth = a.r + b.r - m;
				p = (b.c + n * b.r + a.c - n * a.r) * 0.5f;
				return depth > 0f;
			}
			if (a.v == null || b.v == null)
			{
				bool flip = a.v != null;
				Shape c = flip ? b : a, poly = flip ? a : b;
				Vector2 q = ClosestOn(c.c, poly.v), d = c.c - q; float m = d.magnitude;
				bool inside = Inside(c.c, poly.v);
				n = m > 1e-6f ? d / (inside ? -m : m) : up;
				depth = inside ? c.r + m : c.r - m; p = q;
				if (flip) n = n * -1f;
				return depth > 0f;
			}
			p = n = Vector2.zero; depth = float.MaxValue;
			foreach (Vector2[] src in new[] { a.v, b.v })
				for (int i = 0; i < Edges(src); i++)
				{
					Vector2 e = src[(i + 1) % src.Length] - src[i], ax = new Vector2(-e.y, e.x).normalized;
					float a0 = float.MaxValue, a1 = float.MinValue, b0 = float.MaxValue, b1 = float.MinValue;
					foreach (Vector2 x in a.v) { float k = Vector2.Dot(x, ax); a0 = Math.Min(a0, k); a1 = Math.Max(a1, k); }
					foreach (Vector2 x in b.v) { float k = Vector2.Dot(x, ax); b0 = Math.Min(b0, k); b1 = Math.Max(b1, k); }
					float o = Math.Min(a1 - b0, b1 - a0);
					if (o <= 0f) return false;
					if (o < depth) { depth = o; n = ax; }
				}
			if (Vector2.Dot(Centroid(a.v) - Centroid(b.v), n) < 0f) n = n * -1f;
			Vector2 s = Vector2.zero; int cnt = 0;
			foreach (Vector2 x in a.v) if (Inside(x, b.v)) { s += x; cnt++; }
			foreach (Vector2 x in b.v) if (Inside(x, a.v)) { s += x; cnt++; }
			p = cnt > 0 ? s / cnt : (Centroid(a.v) + Centroid(b.v)) * 0.5f;
			return true;
		}

		static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
		{
			Vector2 oc = o - c; float b = Vector2.Dot(oc, d), disc = b * b - (oc.sqrMagnitude - r * r);
			t = disc < 0f ? -1f : -b - MathF.Sqrt(disc);
			return t >= 0f;
		}

		static bool RaySeg(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
		{
			Vector2 e = b - a, ao = a - o; float den = Cross(d, e);
			t = -1f;
			if (Math.Abs(den) < 1e-9f) return false;
			t = Cross(ao, e) / den; float u = Cross(ao, d) / den;
			return t >= 0f && u >= 0f && u <= 1f;
		}

		// sweep of a circle of radius R (0: a ray) from o along unit d; overlap at the start gives distance 0
		static bool Cast(Shape s, Vector2 o, Vector2 d, float R, out float t, out Vector2 p, out Vector2 n)
		{
			t = float.MaxValue; p = n = Vector2.zero;
			bool start = s.v == null ? (o - s.c).magnitude < s.r + R : Inside(o, s.v) || (o - ClosestOn(o, s.v)).magnitude < R;
			if (start) { t = 0f; p = o; n = d * -1f; return true; }
			float tt;
			if (s.v == null)
			{
				if (!RayCircle(o, d, s.c, s.r + R, out t)) return false;
				n = (o + d * t - s.c).normalized; p = s.c + n * s.r;
				return true;
			}
			for (int i = 0; i < Edges(s.v); i++)
			{
				Vector2 a = s.v[i], b = s.v[(i + 1) % s.v.Length], e = b - a, en = new Vector2(-e.y, e.x).normalized;
				if (Vector2.Dot(en, d) > 0f) en = en * -1f;
				if (RaySeg(o, d, a + en * R, b + en * R, out tt) && tt < t) { t = tt; n = en; p = o + d * tt - en * R; }
			}
			if (R > 0f)
				foreach (Vector2 x in s.v)
					if (RayCircle(o, d, x, R, out tt) && tt < t) { t = tt; n = (o + d * tt - x).normalized; p = x; }
			return t < float.MaxValue;
		}
	}
}
