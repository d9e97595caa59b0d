/// <summary>
/// SliceDamageBoost: This script gives damage boosts on hitting an enemy, which lasts while you're moving
/// </summary>
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Boosts attack on each flick. Every enemy passed through adds one additive stack, and everything
/// is undone when movement stops.
/// </summary>
public class SliceDamageBoost : MonoBehaviour
{
	public float m_baseDamageBoostPercentage;
	public float m_additiveDamageBoost;
	public string m_visualName;

	private AbilityComponent m_ability;
	private AttackComponent m_attack;
	private Character m_abilityCharacter;
	private GameEventResponder m_responder;
	private bool m_isFlicking;
	private int m_stacks;
	private Transform m_visualTransform;
	private float m_sanityCheckMultiplier;

	//Called when the object is initialized
	private void Start()
	{
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		Utility.GetRequiredComponent<Character>(transform.parent.gameObject, ref m_abilityCharacter);
		Utility.GetRequiredComponent<AttackComponent>(transform.parent.gameObject, ref m_attack);
		Utility.GetRequiredComponent<GameEventResponder>(transform.parent.gameObject, ref m_responder);

		m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);

		//Show hair
		m_visualTransform = m_abilityCharacter.transform.Find(m_visualName);
		if(m_visualTransform != null)
		{
			m_visualTransform.gameObject.SetActive(true);
		}
	}

	private void OnDestroy()
	{
		if(m_responder != null)
		{
			m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
		}

		//Hide hair
		if(m_visualTransform != null)
			m_visualTransform.gameObject.SetActive(false);
	}

	//We're going to enter an enemy's collider
	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Stacks are gathered only between this owner's flick and its stop.
		if(!m_isFlicking)
			return;
		
		Collider2D intersectingCollider = collision.GetComponent<Collider2D>();
		Character enemyCharacter = intersectingCollider.GetComponent<Character>();

		//Ignore Walls or nulls
		if(enemyCharacter == null)
			return;

		//Ignore allies
		if(m_abilityCharacter.IsAllied(enemyCharacter))
			return;

		// m_stacks records how many additive boosts were applied, so OnStopMoving can remove
		// exactly that many.
		m_stacks++;
		//Increase Damage Boost by additive amount
		m_attack.BoostBonusDamage(m_additiveDamageBoost);
	}

	public void OnFlick(GameObject sender, GameEventArgs args)
	{
		m_isFlicking = true;
		m_stacks = 0;

		// must increase attack before removing attack because float operations are not commutative; there are slight differences in float operations (adding X + removing X can lead to X being slightly different from the true). this ensures that the attack is always remvoed by my bonus attack multiplier amount
		m_sanityCheckMultiplier = m_attack.GetAttackMultiplier();

		//Increase Multiplier by given percentage
		m_attack.BoostAttackMultiplier(m_baseDamageBoostPercentage);


		// Subscribed on each flick and removed in OnStopMoving, so each flick gets only one stop
		// callback.
		m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
	}

	public void OnStopMoving(GameObject sender, GameEventArgs args)
	{
		m_isFlicking = false;

		//Remove all stacks from damage boost (ADDITIVE)
		m_attack.ReduceBonusDamage(m_additiveDamageBoost * m_stacks);

		//Revert back to normal multiplier (MULTIPLICATIVE)
		m_attack.ReduceAttackMultiplier(m_baseDamageBoostPercentage);

		GameEventBroadcaster.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);

		float multiplierCheck = m_attack.GetAttackMultiplier();
		// Only logs an error. Nothing is corrected here.
		if(m_sanityCheckMultiplier - multiplierCheck > 0.0001f)
		{
			Debug.LogError("SliceDamageBoost sanity check failed.  Attack multiplier was " + m_sanityCheckMultiplier + " and is now " + multiplierCheck);
		}

		m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
	}
}
