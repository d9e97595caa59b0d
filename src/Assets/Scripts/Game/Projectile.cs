/*
 * Moves a launched shot from where it was spawned toward its target, in a flight time set by its
 * speed, either straight or over an arc. When it lands it spawns the warhead at the landing point,
 * detonates it with the shooter's damage, tells its RangedAttack that the shot has landed and
 * destroys itself. Only a direct shot checks its path; it lands early where the path meets
 * something.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public enum Trajectory
	{
		Direct,
		Ballistic
	}

	public Trajectory m_trajectory;
	public float m_speed = 10.0f;
	public float m_arcHeight = 2.0f; // Ballistic: peak height above the straight line, at mid flight

	private RangedAttack m_rangedAttack;
	private Character m_shooter;
	private Warhead m_warheadPrefab;
	private int m_damage;
	private Vector3 m_start;
	private Vector3 m_target;
	private float m_flightTime;
	private float m_time = 0.0f;

	public void Launch(RangedAttack rangedAttack, Vector3 target, Warhead warheadPrefab)
	{
		m_rangedAttack = rangedAttack;
		m_shooter = rangedAttack.GetComponent<Character>();
		m_warheadPrefab = warheadPrefab;
		m_damage = rangedAttack.m_damage;
		m_start = transform.position;
		m_target = target;
		// For example, 5 units at speed 10 takes 0.5 s; the 0.01 floor keeps a zero-length shot
		// from dividing by zero.
		m_flightTime = Mathf.Max((target - m_start).magnitude / m_speed, 0.01f);
		transform.rotation = Quaternion.LookRotation(Game.DOWN_AXIS, target - m_start);
	}

	void Update()
	{
		m_time += Time.deltaTime;
		// Clamping makes the last frame land exactly on the target.
		float t = Mathf.Clamp01(m_time / m_flightTime);
		Vector3 position = Vector3.Lerp(m_start, m_target, t);
		if (m_trajectory == Trajectory.Ballistic)
		{
			// 4t(1 - t) is 0 at both ends and 1 at t = 0.5, so the peak equals m_arcHeight, and at
			// t = 0.25 the shot is at 0.75 of it. Ballistic shots never check for hits.
			position += Game.UP_AXIS * (m_arcHeight * 4.0f * t * (1.0f - t));
		}
		else if (HitOnTheWay(position))
		{
			// On a hit, m_target already holds the hit point, so the shot lands there in this
			// frame.
			position = m_target;
			t = 1.0f;
		}
		transform.position = position;

		if (t < 1.0f)
			return;

		if (m_warheadPrefab != null)
		{
			Instantiate(m_warheadPrefab, m_target, m_warheadPrefab.transform.rotation).Detonate(m_damage, m_shooter);
		}
		if (m_rangedAttack != null)
		{
			m_rangedAttack.ShotLanded();
		}
		Destroy(gameObject);
	}

	// Direct: the shot stops at the first hero, enemy, wall or terrain in its path (its shooter and allies aside), or lands at its point
	bool HitOnTheWay(Vector3 position)
	{
		// This runs before the transform moves, so the step covers the path from last frame's
		// position to this one.
		Vector3 step = position - transform.position;
		foreach (RaycastHit2D hit in Physics2D.CircleCastAll(transform.position, 0.0f, step, step.magnitude, LayerMask.GetMask("Hero", "Enemy", "Wall", "Terrain")))
		{
			// Colliders under this shot's own RangedAttack, which is the shooter, and the
			// shooter's allies are passed over.
			if (hit.collider.GetComponentInParent<RangedAttack>() == m_rangedAttack || (m_shooter != null && m_shooter.IsAllied(hit.collider.gameObject)))
				continue;

			m_target = hit.point;
			return true;
		}
		return false;
	}
}
