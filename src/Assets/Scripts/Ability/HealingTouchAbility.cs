using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Heals each ally this character collides with, at most once per turn, and can also heal the
/// healer. If set, it heals every Hero in the room when this character dies.
/// </summary>
public class HealingTouchAbility : MonoBehaviour
{
	public int m_healAmount;
	public int m_healSelfAmount;

	public bool m_alsoHealInEnemyTurn;      // Does this ability also work in the enemy's turn
	public GameObject m_visualEffectPrefab; // The visual to show that someone was healed

	public float m_healAllPercentOnDeath;
	public GameObject m_visualHealAllEffectPrefab;

	[Header("Sound Effect")]
	public AudioClip m_soundEffect;     // What noise to create when healing someone
	public float m_soundVolume = 1.0f;

	private AbilityComponent m_ability;                 // The ability that owns this component
	private Character m_abilityCharacter;               // The character the ability is attached to
	private GameEventResponder m_responder;
	private HealthComponent m_health;           // The ability's character's health

	/// <summary>
	/// Cleared on the global OnTurnEnd, which limits heals to one per ally per turn.
	/// </summary>
	private List<GameObject> m_healedThisTurn = new List<GameObject>();

	private void Start()
	{
		// Grab the required components I'll need later
		Utility.GetRequiredComponent(gameObject, ref m_ability);
		Utility.GetRequiredComponent(transform.parent.gameObject, ref m_abilityCharacter);
		Utility.GetRequiredComponent(transform.parent.gameObject, ref m_responder);
		Utility.GetRequiredComponent(transform.parent.gameObject, ref m_health);

		// Start Listening to events
		m_responder.StartListening(GameEventTrigger.OnCollideWithAlly, AllyWasCollidedWith);
		// This value must be the same at Start and at OnDestroy, since both use it to decide
		// whether OnDeath is subscribed.
		if(m_healAllPercentOnDeath > 0)
		{
			m_responder.StartListening(GameEventTrigger.OnDeath, OnDeath);
		}
		GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
	}

	private void OnDestroy()
	{
		if (m_responder == null)    // Safety check that we actually found the object we started listening to
			return;

		m_responder.StopListening(GameEventTrigger.OnCollideWithAlly, AllyWasCollidedWith);
		if (m_healAllPercentOnDeath > 0)
		{
			m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
		}
		GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
	}

	// Update is called once per frame
	void Update()
	{

	}

	private void AllyWasCollidedWith(GameObject source, GameEventArgs args)
	{
		// With the flag off, heals are skipped only while the current player is the enemy player.
		if(!m_alsoHealInEnemyTurn && Game.Get().currentPlayer == Game.Get().enemyPlayer)
		{
			return;
		}

		GameObject target = null;
		args.GetValue<GameObject>("target", ref target);

		// If we've already healed this unit this turn, do nothing
		if(m_healedThisTurn.Contains(target))
		{
			return;
		}
		
		HealthComponent hp = target.GetComponent<HealthComponent>();
		// Full-health allies are not added to the list, so they can still be healed later this
		// turn after taking damage.
		if(hp == null || hp.IsFullHealth())
		{
			return;
		}

		// Heal up the target (up to 0 if its close to max hp)
		int heal = Mathf.Min(m_healAmount, hp.maxHealth - hp.currentHealth);
		// The heal is clamped to the missing health: a heal of 5 at 18 of 20 gives 2.
		hp.Heal(heal);

		// Remember this ally that we healed
		m_healedThisTurn.Add(target);

		// Heal the healer if they are not full (up to 0 if its close to max hp)
		if (m_healSelfAmount > 0 && !m_health.IsFullHealth())
		{
			// Same clamp for the healer: a self heal of 3 at 29 of 30 gives 1.
			int healSelf = Mathf.Min(m_healSelfAmount, m_health.maxHealth - m_health.currentHealth);

			m_health.Heal(healSelf);
		}

		//Create an event containing the '***target***' that was healed and how many points of health they received
		GameEventArgs healEventArgs = new GameEventArgs();
		healEventArgs.Add("target", target.gameObject);
		// "maxHeal" is the configured amount, and "heal" is the amount actually given after the
		// clamp.
		healEventArgs.Add("maxHeal", m_healAmount);
		healEventArgs.Add("heal", heal);

		//Send the message of this event to anything listening in the game
		m_responder.TriggerEvent(GameEventTrigger.OnHealAlly, m_abilityCharacter.gameObject, healEventArgs);

		// Create the visual to inform everyone
		if (m_visualEffectPrefab != null)
		{
			Instantiate(m_visualEffectPrefab, target.transform, false);
		}

		//Play the healing sound
		AudioManager.PlaySound(m_soundEffect, m_soundVolume);
	}

	private void OnTurnEnd(GameObject source, GameEventArgs args)
	{
		m_healedThisTurn.Clear();
	}

	private void OnDeath(GameObject source, GameEventArgs args)
	{
		Hero[] allies = Room.Get().GetComponentsInChildren<Hero>();

		foreach (Hero ally in allies){
			HealthComponent hp = ally.GetComponent<HealthComponent>();
			if (hp != null)
			{
				// A fraction of max health, rounded down: 0.25 of 30 gives 7. Unlike the collision
				// heal, this is not clamped to the missing health.
				hp.Heal(Mathf.FloorToInt(hp.maxHealth*m_healAllPercentOnDeath));

				// Create the visual to inform everyone
				if (m_visualEffectPrefab != null)
				{
					Instantiate(m_visualEffectPrefab, hp.transform, false);
				}
				if (m_visualHealAllEffectPrefab != null)
				{
					Instantiate(m_visualHealAllEffectPrefab, hp.transform, false);
				}
			}
		}
	}
}
