/// <summary>
/// SelfHeal: Heal self.
/// </summary>
using UnityEngine;

public class SelfHeal : MonoBehaviour
{
	public float m_healPercentCurrent;
	public float m_healPercentMax;
	public int m_healAdditive;
	public bool m_increaseMax;
	public GameObject m_visualEffectPrefab;

	private AbilityComponent m_ability;
	private HealthComponent m_health;

	void Start()
	{
		// On an ability object, the heal targets the ability owner's health; without an
		// AbilityComponent it falls back to the parent's.
		m_ability = GetComponent<AbilityComponent>();
		if (m_ability == null)
		{
			m_health = transform.parent.GetComponent<HealthComponent>();
		}
		else
		{
			m_health = m_ability.abilityOwner.GetComponent<HealthComponent>();
		}

		if(m_health == null)
			Debug.LogError("SelfHeal can not be started without an ability owner (or parent) that has an attached HealthComponent");
	}

	public void HealSelf()
	{
		// Each term is floored separately: current 45 × 0.1 gives 4, original 100 × 0.05 gives 5,
		// and an additive of 2 makes 11.
		int healAmount = Mathf.FloorToInt(m_health.currentHealth * m_healPercentCurrent)
			+ Mathf.FloorToInt(m_health.originalHealth * m_healPercentMax)
			+ m_healAdditive;

		int newHealth = m_health.currentHealth + healAmount;
		// The max is raised before Heal runs, and only when m_increaseMax is set and the sum goes
		// past it.
		if (m_increaseMax && newHealth > m_health.maxHealth)
		{
			m_health.maxHealth = newHealth;
		}

		m_health.Heal(healAmount);

		if (m_visualEffectPrefab != null)
		{
			if (m_ability == null)
			{
				// The prefab's own position acts as an offset from the owner, and the effect is
				// parented so it follows them.
				Instantiate(m_visualEffectPrefab, transform.parent.position + m_visualEffectPrefab.transform.position, m_visualEffectPrefab.transform.localRotation, transform.parent);
			}
			else
			{
				Instantiate(m_visualEffectPrefab, m_ability.abilityOwner.transform.position + m_visualEffectPrefab.transform.position, m_visualEffectPrefab.transform.localRotation, m_ability.abilityOwner.transform);
			}
		}
	}
}
