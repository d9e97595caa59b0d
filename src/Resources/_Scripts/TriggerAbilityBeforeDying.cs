/// <summary>
/// TriggerAbilityBeforeDying: Triggers the effects of the ability before the owner dies. Can also avoid death.
/// </summary>
using UnityEngine;

public class TriggerAbilityBeforeDying : MonoBehaviour
{
	public int m_numUses = 1;
	public bool m_avoidDeath;
	public bool m_mustBeCharged;
	public GameObject m_visualEffectPrefab;

	/// <summary>
	/// Starts at m_numUses; only triggers that get past the charge check use it up.
	/// </summary>
	private int m_numUsesLeft;
	private AbilityComponent m_ability;
	private HealthComponent m_healthComponent;
	private AbilityChargeComponent m_abilityChargeComponent;
	private GameEventResponder m_responder;

	private void Start()
	{
		m_numUsesLeft = m_numUses;
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		// Dependencies come from abilityOwner rather than the transform parent.
		Utility.GetRequiredComponent<HealthComponent>(m_ability.abilityOwner.gameObject, ref m_healthComponent);
		Utility.GetRequiredComponent<AbilityChargeComponent>(m_ability.abilityOwner.gameObject, ref m_abilityChargeComponent);
		Utility.GetRequiredComponent<GameEventResponder>(m_ability.abilityOwner.gameObject, ref m_responder);

		m_responder.StartListening(GameEventTrigger.BeforeTakingLethalDamage, TriggerAbility);
	}

	private void OnDestroy()
	{
		if (m_responder != null)
			m_responder.StopListening(GameEventTrigger.BeforeTakingLethalDamage, TriggerAbility);
	}

	/// <summary>
	/// When a charged ability is required and it is still charging, the method returns at once, so
	/// no immunity, event, effect or use is spent.
	/// </summary>
	public void TriggerAbility(GameObject damageSource, GameEventArgs eventArgs)
	{
		// require a charged ability
		if (m_mustBeCharged && m_abilityChargeComponent.IsCharging())
			return;

		// Immunity is given before OnActivate fires, so activation effects run with the immunity
		// already in place.
		if (m_avoidDeath)
		{
			m_healthComponent.GiveTemporaryImmunity();
		}

		// trigger any OnActivation effects (e.g. heal based on stacks)
		m_responder.TriggerEvent(GameEventTrigger.OnActivate);

		if (m_visualEffectPrefab != null)
		{
			Instantiate(m_visualEffectPrefab, m_ability.abilityOwner.transform.position + m_visualEffectPrefab.transform.position, m_visualEffectPrefab.transform.localRotation, m_ability.abilityOwner.transform);
		}

		// With m_numUses 2, the second trigger brings the count to 0 and stops listening. With 0,
		// the first trigger gives -1 and also stops.
		m_numUsesLeft--;
		if (m_numUsesLeft <= 0)
		{
			// The component stays attached but no longer reacts to lethal damage.
			m_responder.StopListening(GameEventTrigger.BeforeTakingLethalDamage, TriggerAbility);
		}
	}
}
