using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// While this character is moving after a flick, each ally it hits is handled once per flick. The
/// ally is knocked, gets a charge boost and may be unexhausted. The first ally hit uses the first
/// set of values. Later allies use the "Rest" values, and only when m_affectRest is set.
/// </summary>
public class ExtremePepAbility : MonoBehaviour
{
    public float m_knockForce = 1000.0f;

    [Header("First Ally Collided:")]
    public float m_abilityChargeBoost;      // Percentage of Max Cooldown to add to first Ally's cd
    public float m_chanceToUnexhaust;       // Chance that first Ally collided will become unexhauisted
    /// <summary>
    /// Any value of 0 or less turns the health gate off, and the chance roll is used instead. When
    /// the limit is above 0, the chance is ignored.
    /// </summary>
    public float m_maxHealthToUnexhaust = -1;   // The max percentage of health allies must be under to be unexhausted when collided. -1 means its infinite.

    [Header("Rest of Allies Collided:")]
    public bool m_affectRest;               // Whether the rest of the allies collided with will be affected.
    public float m_abilityChargeBoostRest;  // Percentage of Max Cooldown to add to rest of Allies cd
    public float m_chanceToUnexhaustRest;   // Chance that rest of Ally collided will become unexhauisted
    public float m_maxHealthToUnexhaustRest = -1; // The max percentage of health other allies must be under to be unexhausted when collided.  -1 means its infinite.

    [Header("Visuals:")]
    public GameObject m_knockForceEffect;
    public GameObject m_abilityChargeBoostEffect;

    private AbilityComponent m_ability;
    private Character m_abilityCharacter;
    private GameEventResponder m_responder;

    /// <summary>
    /// True from OnFlick until OnStopMoving on this character's responder. Collisions outside that
    /// window do nothing.
    /// </summary>
    private bool m_isFlicking;

    private List<GameObject> m_collidedAllies = new List<GameObject>();

    // Start is called before the first frame update
    void Start()            
    {
        // Grab the required components I'll need later
        Utility.GetRequiredComponent(gameObject, ref m_ability);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent(m_abilityCharacter.gameObject, ref m_responder);


        // If we're going to knock the target, make sure that we've got a knock force effect linked
        if(m_knockForce > 0 && m_knockForceEffect == null)
        {
            Debug.LogError("If knock force is greater than 0 you must link a knock force effect.");
        }

        // If we're going to boost the ally's cooldown, make sure we have the cooldown visual linked
        if(m_abilityChargeBoost > 0 && m_abilityChargeBoostEffect == null)
        {
            Debug.LogError("If num cooldown reduction > 0 you must link a cooldown reduction effect.");
        }


        // Start Listening to events
        m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);
        m_responder.StartListening(GameEventTrigger.OnCollideWithAlly, OnCollideWithAlly);

        m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
    }

    private void OnDestroy()
    {
        if (m_responder == null)    // Safety check that we actually found the object we started listening to
            return;

        m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
        m_responder.StopListening(GameEventTrigger.OnCollideWithAlly, OnCollideWithAlly);

        m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnFlick(GameObject source, GameEventArgs args)
    {
        m_isFlicking = true;
        // The list is reset at each flick, so an ally hit in an earlier flick counts as new again.
        m_collidedAllies.Clear();
    }

    private void OnCollideWithAlly(GameObject source, GameEventArgs args)
    {
        // If the puck isn't flicking, do nothing
        if(!m_isFlicking)
        {
            return;
        }

        // Find the target that was collided with as a gameobject
        GameObject target = null;
        args.GetValue<GameObject>("target", ref target);

        // This is worked out before the duplicate check and the add. Only the first distinct ally
        // of this flick sees an empty list.
        bool isFirstAlly = m_collidedAllies.Count == 0;

        // Check to see if we've already collided with this ally. If we have, return. We only want to process this once per ally, no double knocks!
        if (m_collidedAllies.Contains(target))
        {
            return;
        }
        // The ally is recorded even when the rest are not affected. Later allies then still count
        // as "not first" and are skipped below.
        m_collidedAllies.Add(target); 

        // If we're not effecting the rest of the allies, stop here
        if(!isFirstAlly && !m_affectRest)
        {
            return;
        }

        #region Knock Them Out
        // If we want to knock them
        if(m_knockForce > 0)
        {
            // If this ally has a rigidbody we can knock it with
            Rigidbody2D targetRB = target.GetComponent<Rigidbody2D>();
            if(targetRB != null)
            {
                // Work out the direction the target is moving in
                Vector3 direction = targetRB.velocity;
                // The push follows the target's current velocity. At zero velocity, Normalize
                // gives a zero vector, so no force is added.
                direction.Normalize();

                // Add the force in the direction the target is moving
                targetRB.AddForce(direction * m_knockForce);

                // Spawn the visuals
                Instantiate(m_knockForceEffect, targetRB.transform.position + m_knockForceEffect.transform.position, m_knockForceEffect.transform.rotation, targetRB.transform);
            }
        }
        #endregion

        #region Boost Ability Cooldown
        // Work out how much cooldown we have to boost the target
        float cooldownBoost;

        if (isFirstAlly)
        {
            cooldownBoost = m_abilityChargeBoost;
        }
        else
        {
            cooldownBoost = m_abilityChargeBoostRest;
        }

        // Inform others that we are buffing the ally
        if (isFirstAlly || cooldownBoost > 0)
        {
            // The first ally always triggers OnBuffAlly, even with a zero boost. Later allies only
            // trigger it when their boost is above 0.
            GameEventArgs buffEventArgs = new GameEventArgs();
            buffEventArgs.Add("target", target.gameObject);
            m_responder.TriggerEvent(GameEventTrigger.OnBuffAlly, m_abilityCharacter.gameObject, buffEventArgs);
        }

        if (cooldownBoost > 0)
        {
            // If there is an AbilityChargeComponent
            AbilityChargeComponent charge = target.GetComponent<AbilityChargeComponent>();
            // Only allies whose charge is still charging get the boost and the visual.
            if (charge != null && charge.IsCharging())
            {
                // Increase their ability charge
                charge.IncreaseChargeByPercentMax(cooldownBoost);

                // Spawn the visuals
                Instantiate(m_abilityChargeBoostEffect, charge.transform.position + m_abilityChargeBoostEffect.transform.position, m_abilityChargeBoostEffect.transform.rotation, charge.transform);
            }
        }
        #endregion

        #region Unexhaust Them
        float maxHealthToUnexhaust;
        float chanceToUnexhaust;

        if (isFirstAlly)
        {
            maxHealthToUnexhaust = m_maxHealthToUnexhaust;
            chanceToUnexhaust = m_chanceToUnexhaust;
        }
        else
        {
            maxHealthToUnexhaust = m_maxHealthToUnexhaustRest;
            chanceToUnexhaust = m_chanceToUnexhaustRest;
        }

        // Only unexhaust the ally if its health is currently low enough
        if(maxHealthToUnexhaust > 0)
        {
            // With a health limit, unexhausting depends only on health, with no roll.
            // GetHealthPercentage is compared directly with the limit, so both must use the same
            // scale.
            HealthComponent hp = target.GetComponent<HealthComponent>();
            if (hp == null || hp.GetHealthPercentage() > maxHealthToUnexhaust)
            {
                // This is the last step of the handler, so returning only skips the unexhaust.
                return;
            }

            // If this target is exhausted, then unexhaust it. 
            Character targetCharacter = target.GetComponent<Character>();
            GameEventResponder resp = target.GetComponent<GameEventResponder>();
            if (targetCharacter != null && targetCharacter.isExhausted && resp != null)
            {
                targetCharacter.Unexhaust(resp, GameEventTrigger.OnStopMoving);
            }
        }
        // By a flat rate on any ally
        else if (chanceToUnexhaust > 0 && Random.Range(0.0f, 1.0f) <= chanceToUnexhaust) // This is the chance that the target is unexhausted
        {
            // If this target is exhausted, then unexhaust it. 
            Character targetCharacter = target.GetComponent<Character>();
            // This is reached only when the roll passed. Random.Range(0,1) <= chance means a
            // chance of 0.3 passes about 30% of the time, and 1 or more always passes. The roll
            // happens even when the target is not exhausted.
            GameEventResponder resp = target.GetComponent<GameEventResponder>();
            if (targetCharacter != null && targetCharacter.isExhausted && resp != null)
            {
                targetCharacter.Unexhaust(resp, GameEventTrigger.OnStopMoving);
            }
        }
        #endregion
    }

    // When we stop moving
    private void OnStopMoving(GameObject source, GameEventArgs args)
    {
        // Ends the flick window. Later collisions are ignored until the next OnFlick.
        m_isFlicking = false;
    }
}
