// Stand-in for Unity's 3D physics (the engine is absent): plain holders, nothing simulates in 3D; Physics.SphereCastAll sweeps a sphere along a ray against SphereColliders (used for touch).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's ForceMode also has Acceleration and VelocityChange; this stub has only Force and
	/// Impulse.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1 }

	public class Collider : Component { public bool enabled { get; set; } = true; }

	public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }

	public class Collision { public GameObject gameObject { get; internal set; } }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
	}

	public class Rigidbody : Component
	{
		internal Vector3 velocity, angularVelocity;
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			// The stub changes velocity at once, and nothing moves the body afterwards, whereas
			// Unity adds the force during its next physics step.
			if (!isKinematic) velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (!isKinematic) angularVelocity += mode == ForceMode.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime;
		}
	}

	public static class Physics
	{
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask)
		{
			Vector3 o = ray.origin, d = ray.direction.normalized;
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (SphereCollider s in StandIn.Engine.Live<SphereCollider>())
			{
				if (!s.enabled || ((1 << s.gameObject.layer) & layerMask) == 0) continue;
				Vector3 c = s.transform.position, k = s.transform.lossyScale, oc = o - c;
				float r = s.radius * Math.Max(Math.Abs(k.x), Math.Max(Math.Abs(k.y), Math.Abs(k.z))), R = r + radius;
				float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - R * R, disc = b * b - cc;
				if (cc <= 0f) { hits.Add(new RaycastHit { collider = s, distance = 0f, point = Vector3.zero }); continue; }
				if (b > 0f || disc < 0f) continue;
				float t = -b - MathF.Sqrt(disc);
				if (t > maxDistance) continue;
				hits.Add(new RaycastHit { collider = s, distance = t, point = c + (o + d * t - c).normalized * r });
			}
			return hits.ToArray();
		}
	}
}
