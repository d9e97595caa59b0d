/*
 * Fires projectiles from this object and counts how many are in flight. Fire spawns a projectile
 * prefab and launches it with this attack's damage and warhead, and each projectile calls
 * ShotLanded when it lands. When the count drops back to zero, the GameEventResponder fetched in
 * Start raises OnRangedAttackFinished once for the whole volley.
 */
using System.Collections.Generic;
using UnityEngine;

public class RangedAttack : MonoBehaviour
{
	public int m_damage = 1;
	public Projectile m_projectilePrefab;
	public Warhead m_warheadPrefab;

	private GameEventResponder m_eventResponder;
	private int m_shotsInFlight = 0;

	protected virtual void Start()
	{
		m_eventResponder = GetComponent<GameEventResponder>();
	}

	public void Shoot(GameObject target)
	{
		Shoot(target.transform.position);
	}

	public void Shoot(Vector3 target)
	{
		Fire(transform.position, target);
	}

	public void Shoot(Vector3 target, List<MultiTarget.TargetOffsets> targetOffsets)
	{
		// Each offset pair fires its own shot; an empty list fires nothing, so no finished event
		// follows.
		foreach (MultiTarget.TargetOffsets offsets in targetOffsets)
		{
			Fire(transform.position + offsets.start, target + offsets.end);
		}
	}

	void Fire(Vector3 start, Vector3 target)
	{
		Projectile projectile = Instantiate(m_projectilePrefab, start, m_projectilePrefab.transform.rotation);
		// The count is raised before Launch so that it already includes this shot by the time the
		// shot lands.
		m_shotsInFlight++;
		projectile.Launch(this, target, m_warheadPrefab);
	}

	// Called by each of our projectiles once it has delivered its warhead
	public void ShotLanded()
	{
		m_shotsInFlight--;
		if (m_shotsInFlight == 0 && m_eventResponder != null)
		{
			m_eventResponder.TriggerEvent(GameEventTrigger.OnRangedAttackFinished, gameObject);
		}
	}

	public Projectile GetProjectilePrefab()
	{
		return m_projectilePrefab;
	}

	public void SetProjectilePrefab(Projectile projectilePrefab)
	{
		m_projectilePrefab = projectilePrefab;
	}

	public Warhead GetWarheadPrefab()
	{
		return m_warheadPrefab;
	}

	public void SetWarheadPrefab(Warhead warheadPrefab)
	{
		m_warheadPrefab = warheadPrefab;
	}
}
