/*
 * Raises the owner's flick attack multiplier when the same enemy is hit again during one flick,
 * and lets that hit ignore immunity. OnFlick records the multiplier and subscribes to hit and stop
 * events. Each hit target is remembered; a repeat hit boosts the attack and waits for that
 * target's OnDamageTaken to reverse the boost. OnStopMoving unsubscribes, clears the hit list and
 * logs an error if the multiplier differs from the one recorded at flick time.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoostDamageOnSecondHit : MonoBehaviour 
{
    public float m_damageBoostAmount = 0f;

    private AbilityComponent m_ability;
    private Character m_abilityCharacter;
    private GameEventResponder m_responder;
    private FlickAttack m_attack;
    /// <summary>
    /// Multiplier captured at flick time and compared at stop to confirm that every boost was
    /// undone.
    /// </summary>
    private float m_sanityCheckMultiplier = 0f;

    /// <summary>
    /// Targets already hit during the current flick; cleared in OnStopMoving.
    /// </summary>
    private List<GameObject> m_enemyAlreadyHitList = new List<GameObject>();
    // Use this for initialization
    void Start()
    {
        Utility.GetRequiredComponent<AbilityComponent>(this.gameObject, ref m_ability);
        Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent<FlickAttack>(this.transform.parent.gameObject, ref m_attack);
        Utility.GetRequiredComponent<GameEventResponder>(this.transform.parent.gameObject, ref m_responder);
        
        m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);
    }
    private void OnDestroy()
    {
        if (m_responder == null)
        {
            return;
        }
        // Also removes the two flick-time subscriptions, because destruction can happen between a
        // flick and its stop.
        m_responder.StopListening(GameEventTrigger.OnHitByAttack, EnemyWasHit);
        m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
        m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnFlick(GameObject source, GameEventArgs args)
    {
        m_sanityCheckMultiplier = m_attack.GetAttackMultiplier();
        // These hit and stop listeners exist only for the current flick; OnStopMoving removes
        // them.
        m_responder.StartListening(GameEventTrigger.OnHitByAttack, EnemyWasHit);
        m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
    }
    
    private void OnStopMoving(GameObject source, GameEventArgs args)
    {
        m_responder.StopListening(GameEventTrigger.OnHitByAttack, EnemyWasHit);
        m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        m_enemyAlreadyHitList.Clear();

        float newMultiplier = m_attack.GetAttackMultiplier();
        // The 0.0001 tolerance absorbs float rounding. Adding and then subtracting 0.25 from 1.5,
        // for example, can leave a value that differs by a tiny fraction.
        if (Mathf.Abs(m_sanityCheckMultiplier - newMultiplier) > 0.0001f )
        {
            Debug.LogError("BoostDamageOnSecondHit sanity check failed.  Attack multiplier was " + m_sanityCheckMultiplier + " and is now " + newMultiplier);
        }

    }

    private void EnemyWasHit(GameObject source, GameEventArgs eventArgs)
    {
        GameObject target = null;
        eventArgs.GetValue("target", ref target);

        if (target == null)
        {
            return ;
        }

        // The first hit on a target only records it. Because the target stays in the list, every
        // later hit on it during this flick boosts again.
        if (m_enemyAlreadyHitList.Contains(target))
        {
            // This is a second hit
            GameEventResponder targetResponder = target.GetComponent<GameEventResponder>();
            if (targetResponder != null)
            {
                m_attack.BoostAttackMultiplier(m_damageBoostAmount);
                m_attack.SetIgnoreImmunity(true);

                // RemoveTemporyBuff reverses this boost the next time this target raises
                // OnDamageTaken.
                targetResponder.StartListening(GameEventTrigger.OnDamageTaken, RemoveTemporyBuff);
            } else 
            {
                Debug.LogError("BoostDamageOnSecondHit requires characters you hit to have a GameEventResponder! (" + target.name + ") does not.");
            }
            return;

        } 

        m_enemyAlreadyHitList.Add(target);

    }

    private void RemoveTemporyBuff(GameObject source, GameEventArgs eventArgs)
    {
        // source is the damaged target whose responder received this listener. Unsubscribing here
        // ensures each boost is reversed only once.
        GameEventResponder eventResponder = source.GetComponent<GameEventResponder>();
        if (eventResponder != null)
        {
            eventResponder.StopListening(GameEventTrigger.OnDamageTaken, RemoveTemporyBuff);
        }

        m_attack.ReduceAttackMultiplier(m_damageBoostAmount);
        m_attack.SetIgnoreImmunity(false);
    }
}
