/*
 * Applies one stat change, chosen by m_modificationType, to components on the parent object when
 * it starts, and undoes that change when it is destroyed. Start calls ApplyStatModifier, which
 * switches on the type. The matching method then edits the parent's FlickAttack, HealthComponent,
 * PhysicsOverrideComponent or AbilityChargeComponent, or spawns an ability prefab under the
 * parent. OnDestroy rewrites m_changeAmount into its inverse and runs the same switch again. The
 * parent must therefore still exist, and still carry the same component, when this object is
 * destroyed.
 */
using UnityEngine;

public class ModifyStat : MonoBehaviour
{
	public enum ModificationType
	{
		IncreaseFlickAttackStrength,
		IncreaseHP,
		IncreaseBounciness,
		IncreaseMass,
		DecreaseMass,	
		DecreaseDrag,
		ApplyAbility,
		FasterCharge
	};

	//Store the current stats, and have the ability to reset on destroy
	public ModificationType m_modificationType;
	public float m_changeAmount;
	public GameObject m_ability;

	/// <summary>
	/// Holds the object spawned by ApplyAbility so that OnDestroy can destroy it instead of running
	/// the switch again.
	/// </summary>
	private GameObject m_instantiatedAbility;

	//-------------------------------
	public ModificationType modificationType
	{
		get { return m_modificationType; }
	}
	//-------------------------------
	public float changeAmount
	{
		set { m_changeAmount = value; }
		get { return m_changeAmount; }
	}

	//-------------------------------
	void Start()
	{
		ApplyStatModifier();
	}
	//-------------------------------
	void OnDestroy()
	{
		//revert back by negating the current change amount
		m_changeAmount = m_modificationType == ModificationType.FasterCharge ? -m_changeAmount / (1f - m_changeAmount) : -m_changeAmount;
		if(m_modificationType == ModificationType.ApplyAbility)
		{
			Destroy(m_instantiatedAbility);
		}
		else
		{
			// FasterCharge multiplies chargeMax by (1 - amount), so plain negation would not
			// restore it; the inverse -amount/(1 - amount) does. With chargeMax 10 and amount 0.2,
			// applying gives 8. The inverse amount is -0.25, and 8 - 8 × -0.25 gives back 10.
			ApplyStatModifier();
		}
	}
	//-------------------------------
	public void ApplyStatModifier()
	{
		switch(m_modificationType)
		{
			case ModificationType.IncreaseFlickAttackStrength:
				// Integer stats take the amount rounded down by Mathf.FloorToInt, so 2.7 adds 2.
				IncreaseFlickAttackStrength(Mathf.FloorToInt(m_changeAmount));
				break;
			case ModificationType.IncreaseHP:
				IncreaseHP(Mathf.FloorToInt(m_changeAmount));
				break;
			case ModificationType.IncreaseBounciness:
				IncreaseBounciness(m_changeAmount);
				break;
			case ModificationType.IncreaseMass:
				IncreaseMass(m_changeAmount);
				break;
			case ModificationType.DecreaseMass:
				DecreaseMass(m_changeAmount);
				break;
			case ModificationType.DecreaseDrag:
				DecreaseDrag(m_changeAmount);
				break;
			case ModificationType.ApplyAbility:
				ApplyAbility(m_ability);
				break;
			case ModificationType.FasterCharge:
				ChangeAbilityChargeTime(m_changeAmount);
				break;
		}
	}
	//-------------------------------
	public void IncreaseFlickAttackStrength(int damageIncrease)
	{
		FlickAttack attack = transform.parent.GetComponent<FlickAttack>();
		attack.damage += damageIncrease;
	}
	//-------------------------------
	public void IncreaseHP(int hpIncrease)
	{
		HealthComponent health = transform.parent.GetComponent<HealthComponent>();
		health.m_maxHealth += hpIncrease;
	}
	//-------------------------------
	public void IncreaseBounciness(float bouncinessIncrease)
	{
		PhysicsOverrideComponent overrides = transform.parent.GetComponent<PhysicsOverrideComponent>();

		//The idea is that when you reset, you simply negate this modifier
		overrides.m_bounce = overrides.m_bounce + bouncinessIncrease;
	}
	//-------------------------------
	public void IncreaseMass(float massIncrease)
	{
		PhysicsOverrideComponent overrides = transform.parent.GetComponent<PhysicsOverrideComponent>();
		overrides.m_mass = overrides.m_mass + massIncrease;
		// On-turn and off-turn mass move by the same amount, so the gap between them stays the
		// same.
		overrides.m_offTurnMass = overrides.m_offTurnMass + massIncrease;
	}
	//-------------------------------
	public void DecreaseMass(float massDecrease)
	{
		PhysicsOverrideComponent overrides = transform.parent.GetComponent<PhysicsOverrideComponent>();
		overrides.m_mass = overrides.m_mass - massDecrease;
		overrides.m_offTurnMass = overrides.m_offTurnMass - massDecrease;
	}
	//-------------------------------
	public void DecreaseDrag(float dragDecrease)
	{
		PhysicsOverrideComponent overrides = transform.parent.GetComponent<PhysicsOverrideComponent>();
		overrides.m_drag = overrides.m_drag - dragDecrease;
	}
	//-------------------------------
	public void ApplyAbility(GameObject abilityPrefab)
	{
		m_instantiatedAbility = Instantiate(abilityPrefab, transform.parent);
	}
	//-------------------------------
	public void ChangeAbilityChargeTime(float percentDecrease)
	{
		AbilityChargeComponent ability = transform.parent.GetComponent<AbilityChargeComponent>();
		float max = ability.chargeMax;
		// percentDecrease is a fraction of the current maximum, so 0.25 turns a chargeMax of 8
		// into 6. Because it works on the current value, two such modifiers compound rather than
		// add: 8 becomes 6, then 4.5.
		ability.chargeMax = max - (max * percentDecrease);
	}
	
}
