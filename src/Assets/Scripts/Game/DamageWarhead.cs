using System.Collections.Generic;
using UnityEngine;

public class DamageWarhead : Warhead
{
	public float m_radius = 0.5f;

	// Deals the shot's damage to everything with health at the impact, except the shooter's side; this warhead is the damage source
	public override void Detonate(int damage, Character shooter)
	{
		List<HealthComponent> damaged = new List<HealthComponent>();
		foreach (RaycastHit2D hit in Physics2D.CircleCastAll(transform.position, m_radius, Vector2.zero, 0.0f, ~0))
		{
			HealthComponent health = hit.collider.GetComponentInParent<HealthComponent>();
			if (health == null || damaged.Contains(health) || (shooter != null && shooter.IsAllied(health.gameObject)))
				continue;

			damaged.Add(health);
			health.Damage(damage, gameObject);
		}
	}
}
