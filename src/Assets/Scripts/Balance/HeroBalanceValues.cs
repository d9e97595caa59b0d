/*
 * Per-hero stat curves evaluated at the hero's level. ApplyTo reads the level from the hero's
 * inventory item and writes flick damage, projectile damage and health. GetMaxAttack and
 * GetMaxHealth evaluate the same curves for any level without needing a target.
 */
using UnityEngine;

public class HeroBalanceValues : MonoBehaviour
{
	[Header ("X = Base, Y = Linear, Z = Exponent, Value = X * (Z ^ level) + Y * level")]
	[Header ("Flick Attack")]
	public Vector3 m_minDamage = Vector3.zero;
	public Vector3 m_maxDamage = Vector3.zero;

	[Header ("FlickProjectile")]
	public Vector3 m_rangedDamage = Vector3.zero;

	[Header ("Health")]
	public Vector3 m_health = Vector3.zero;

	public string m_name = string.Empty;

	[Header ("Level Up Cost Multipliers")]
	public float m_levelStats = 1.0f;
	public float m_levelPassive = 1.0f;
	public float m_levelActive = 1.0f;

	public void ApplyTo(HeroBalanceTarget target)
	{
		Hero hero = target.GetComponent<Hero>();
		if(hero == null)
		{
			Debug.LogError("HeroBalanceTarget can only be used on characters with a Hero script attached!");
			return;
		}
		// The level is shifted to start at 0, so a level 1 hero gets exactly X. Example: X 10, Y 2
		// and Z 1.1 at level 3 give 10 × 1.21 + 4 = 16.1, truncated to 16.
		int heroLevel = hero.GetInventoryHeroItem().heroLevel - 1;

		FlickAttack flickAttack = target.GetComponent<FlickAttack>();
		if(flickAttack != null)
		{
			flickAttack.m_minDamage = (int)(m_minDamage[0] * Mathf.Pow(m_minDamage[2], heroLevel) + m_minDamage[1] * heroLevel);
			flickAttack.m_damage = (int)(m_maxDamage[0] * Mathf.Pow(m_maxDamage[2], heroLevel) + m_maxDamage[1] * heroLevel);
		}

		FlickProjectile flickProjectile = target.GetComponent<FlickProjectile>();
		if(flickProjectile != null)
		{
			flickProjectile.m_damage = (int)(m_rangedDamage[0] * Mathf.Pow(m_rangedDamage[2], heroLevel) + m_rangedDamage[1] * heroLevel);
		}

		HealthComponent health = target.GetComponent<HealthComponent>();
		if(health != null)
		{
			health.m_maxHealth = (int)(m_health[0] * Mathf.Pow(m_health[2], heroLevel) + m_health[1] * heroLevel);
			health.currentHealth = health.m_maxHealth;
		}
	}

	public int GetMaxAttack(int level)
	{
		
		// This is the same shift from 1-based to 0-based as in ApplyTo, so the results match the
		// stats applied at that level.
		level--;
		
		return (int)(m_maxDamage[0] * Mathf.Pow(m_maxDamage[2], level) + m_maxDamage[1] * level);

	}

	public int GetMaxHealth(int level)
	{
		
		level--;
		
		return (int)(m_health[0] * Mathf.Pow(m_health[2], level) + m_health[1] * level);
		
	}

	public float GetLevelStatCostMultiplier()
	{
		return m_levelStats;
	}

	public float GetLevelPassiveCostMultiplier()
	{
		return m_levelPassive;
	}

	public float GetLevelActiveCostMultiplier()
	{
		return m_levelActive;
	}
}
