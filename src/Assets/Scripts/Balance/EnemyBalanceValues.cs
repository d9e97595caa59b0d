/*
 * Holds enemy tuning values as pairs, one for size 1 and one for size 2.5, and writes interpolated
 * values into an enemy's components. ApplyTo derives an interpolation factor from the target's x
 * scale. It then updates each component it finds: physics overrides or else a collider's
 * bounciness, flick AI settings, flick attack velocities and damage, ranged damage with the
 * shooting AI's accuracy, and health. Only the damage and health values are also scaled by
 * RoomBalanceController for the current room and passed through Utility.FuzzyIntToInt.
 */
using UnityEngine;

public class EnemyBalanceValues : MonoBehaviour
{
	[Header("Physics Overrides")]
	[Header ("X = Value at Size 1, Y = Value at Size 2.5")]
	public Vector2 m_mass = Vector2.zero;
	public Vector2 m_bounce = Vector2.zero;
	public Vector2 m_drag = Vector2.zero;
	public Vector2 m_offTurnMass = Vector2.zero;
	public Vector2 m_offTurnBounce = Vector2.zero;
	public Vector2 m_offTurnDrag = Vector2.zero;
	public Vector2 m_pegBounce = Vector2.zero;

	[Header ("AI Flick")]
	public Vector2 m_minPower = Vector2.zero;
	public Vector2 m_maxPower = Vector2.zero;
	public Vector2 m_maxMissAngle = Vector2.zero;
	public Vector2 m_accuracyScalar = Vector2.zero;


	[Header ("Flick Attack")]
	public Vector2 m_minVelocityToHit = Vector2.zero;
	public Vector2 m_maxVelocityToHit = Vector2.zero;
	public Vector2 m_minDamage = Vector2.zero;
	public Vector2 m_maxDamage = Vector2.zero;

	[Header ("Ranged Attack")]
	public Vector2 m_rangedDamage = Vector2.zero;

	[Header ("Health")]
	public Vector2 m_health = Vector2.zero;

	public string m_name = string.Empty;

	public void ApplyTo(EnemyBalanceTarget target)
	{
		// Maps x scale 1 to 0 and x scale 2.5 to 1, so a scale of 1.75 gives 0.5 and each stat
		// lands midway between X and Y. The factor is not clamped: a scale of 4 gives 2 and
		// extrapolates past Y.
		float z = (target.transform.localScale.x - 1.0f) / 1.5f;

		PhysicsOverrideComponent physicsOverrideComponent = target.GetComponent<PhysicsOverrideComponent>();
		if(physicsOverrideComponent != null)
		{
			// Apply the physics overrides
			physicsOverrideComponent.m_mass = m_mass[0] + (m_mass[1] - m_mass[0]) * z;
			physicsOverrideComponent.m_bounce = m_bounce[0] + (m_bounce[1] - m_bounce[0]) * z;
			physicsOverrideComponent.m_drag = m_drag[0] + (m_drag[1] - m_drag[0]) * z;
			physicsOverrideComponent.m_offTurnMass = m_offTurnMass[0] + (m_offTurnMass[1] - m_offTurnMass[0]) * z;
			physicsOverrideComponent.m_offTurnBounce = m_offTurnBounce[0] + (m_offTurnBounce[1] - m_offTurnBounce[0]) * z;
			physicsOverrideComponent.m_offTurnDrag = m_offTurnDrag[0] + (m_offTurnDrag[1] - m_offTurnDrag[0]) * z;
		}
		else
		{
			// Without a physics override component, only the collider's bounciness is set, from
			// m_pegBounce.
			UnityEngine.Collider2D collider = target.GetComponent<UnityEngine.Collider2D>();

			if(collider != null)
			{
			    // The material is cloned, or created when absent, so changing bounciness affects
			    // only this collider and not every collider sharing the asset.
			    collider.sharedMaterial = collider.sharedMaterial != null ? GameObject.Instantiate(collider.sharedMaterial) : new PhysicsMaterial2D();
				collider.sharedMaterial.bounciness = m_pegBounce[0] + (m_pegBounce[1] - m_pegBounce[0]) * z;
			}
		}


		AIFlick aiFlick = target.GetComponent<AIFlick>();
		if(aiFlick != null)
		{
			aiFlick.m_minPower = m_minPower[0] + (m_minPower[1] - m_minPower[0]) * z;
			aiFlick.m_maxPower = m_maxPower[0] + (m_maxPower[1] - m_maxPower[0]) * z;
			aiFlick.m_maxMissAngle = m_maxMissAngle[0] + (m_maxMissAngle[1] - m_maxMissAngle[0]) * z;
			aiFlick.m_accuracyScalar = m_accuracyScalar[0] + (m_accuracyScalar[1] - m_accuracyScalar[0]) * z;
		}
		FlickAttack flickAttack = target.GetComponent<FlickAttack>();
		if(flickAttack != null)
		{
			flickAttack.m_minDamageVelocity = m_minVelocityToHit[0] + (m_minVelocityToHit[1] - m_minVelocityToHit[0]) * z;
			flickAttack.m_maxDamageVelocity = m_maxVelocityToHit[0] + (m_maxVelocityToHit[1] - m_maxVelocityToHit[0]) * z;
			
			float minDamage = m_minDamage[0] + (m_minDamage[1] - m_minDamage[0]) * z;
			float maxDamage = m_maxDamage[0] + (m_maxDamage[1] - m_maxDamage[0]) * z;
			minDamage = RoomBalanceController.Get().ScaleEnemyStat(minDamage);
			maxDamage = RoomBalanceController.Get().ScaleEnemyStat(maxDamage);
			int minDamageInt = Utility.FuzzyIntToInt(minDamage);
			int maxDamageInt = Utility.FuzzyIntToInt(maxDamage);

			// After conversion to ints, min damage is lowered to max damage whenever it is larger,
			// so the pair never inverts.
			if(maxDamageInt < minDamageInt)
			{
				minDamageInt = maxDamageInt;
			}

			flickAttack.m_minDamage = minDamageInt;
			flickAttack.m_damage = maxDamageInt;
		}

		RangedAttack rangedAttack = target.GetComponent<RangedAttack>();
		if(rangedAttack != null)
		{
			float rangedDamage = m_rangedDamage[0] + (m_rangedDamage[1] - m_rangedDamage[0]) * z;
			rangedDamage = RoomBalanceController.Get().ScaleEnemyStat(rangedDamage);
			rangedAttack.m_damage = Utility.FuzzyIntToInt(rangedDamage);

			AIDirectShoot directShoot = target.GetComponent<AIDirectShoot>();
			if(directShoot != null)
			{
				// The direct shooter reuses the flick AI's miss angle and accuracy pairs.
				directShoot.m_maxMissAngle = m_maxMissAngle[0] + (m_maxMissAngle[1] - m_maxMissAngle[0]) * z;
				directShoot.m_accuracyScalar = m_accuracyScalar[0] + (m_accuracyScalar[1] - m_accuracyScalar[0]) * z;
			}

			AIBalisticShoot balisticShoot = target.GetComponent<AIBalisticShoot>();
			if(balisticShoot != null)
			{
				// The ballistic shooter's miss radius is taken from the same m_maxMissAngle pair.
				balisticShoot.m_maxMissRadius = m_maxMissAngle[0] + (m_maxMissAngle[1] - m_maxMissAngle[0]) * z;
				balisticShoot.m_accuracyScalar = m_accuracyScalar[0] + (m_accuracyScalar[1] - m_accuracyScalar[0]) * z;
			}
		}

		HealthComponent health = target.GetComponent<HealthComponent>();
		if(health != null)
		{
			float newHealth = m_health[0] + (m_health[1] - m_health[0]) * z;
			newHealth = RoomBalanceController.Get().ScaleEnemyStat(newHealth);
			health.m_maxHealth = Utility.FuzzyIntToInt(newHealth);
			// Current health is reset to the new maximum, so the enemy starts at full health.
			health.currentHealth = health.m_maxHealth;
		}
	}
}
