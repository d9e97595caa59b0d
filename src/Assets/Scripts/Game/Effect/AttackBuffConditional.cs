/*
 * Boosts the target's attacks for a single hit when the struck object meets a chosen condition.
 * OnApplyEffect subscribes to the target's OnAttackHit and OnDamageDealt events. A matching hit
 * raises the multiplier and bonus damage on each AttackComponent of the target, and the next
 * OnDamageDealt lowers them again. m_isActive records that the boost is in place between those two
 * events, so a removal mid-hit still reverts it. A visual can also be spawned on the struck
 * object.
 */
using UnityEngine;
using UnityEngine.Events;

public class AttackBuffConditional : DurationEffect
{
    public enum Condition
    {
        None = 0,
        Melee,
        Ranged,
        Puck,
        Peg,
        NonCombat,
        FullHealth,
        Injured,        
    }

    [Header("Attack Buff")]
    public float m_multiplierBonus;
    public int m_additiveBonus;

    public Condition m_condition;
    public GameObject m_targetVisualEffectPrefab;

    private GameEventResponder m_parentResponder;
    private AttackComponent[] m_attackComponents;
    /// <summary>
    /// True only from a qualifying OnAttackHit until the following OnDamageDealt or removal.
    /// </summary>
    private bool m_isActive;

    // for damage grid to reduce combat damage down, min attack damage effect can be handled this way as well
    public float buffAmount
    {
        get
        {
            return m_multiplierBonus;
        }
        // Writes m_multiplierBonus directly, so the new value is used from the next MultiplierOn
        // or MultiplierOff call.
        set
        {
            m_multiplierBonus = value;
        }
    }

    protected override void OnApplyEffect()
    {
        Utility.GetRequiredComponent(m_target, ref m_parentResponder);

        m_parentResponder.StartListening(GameEventTrigger.OnAttackHit, OnAttackHit);
        m_parentResponder.StartListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);

        // The components are gathered once, and both the boost and its reversal use this array.
        m_attackComponents = m_target.GetComponents<AttackComponent>();
    }

    protected override void OnRemoveEffect()
    {
        m_parentResponder.StopListening(GameEventTrigger.OnAttackHit, OnAttackHit);
        m_parentResponder.StopListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);

        if (m_isActive)
        {
            MultiplierOff();
        }
    }

    private void OnAttackHit(GameObject source, GameEventArgs args)
    {
        // A second hit before damage is dealt would stack the boost twice, so it is logged and
        // ignored.
        if(m_isActive)
        {
            Debug.LogError("m_isActive should only be true while dealing the damage, so this should never happen!");
            return;
        }
        GameObject target = null;
        // The struck object comes from the event args under "target"; if it is missing, the value
        // stays null and CheckCondition rejects it.
        args.GetValue("target", ref target);
        bool trigger = CheckCondition(target);
        if(trigger)
        {
            MultiplierOn();
            if (m_targetVisualEffectPrefab != null)
            {
                DeathPop deathpop = target.transform.GetComponentInChildren<DeathPop>();
                if (deathpop != null)
                {
                    Transform t = deathpop.transform;
                    // The visual is parented to the struck object's DeathPop child, offset by the
                    // prefab's own position and using its local rotation; without a DeathPop, no
                    // visual is spawned.
                    Instantiate(m_targetVisualEffectPrefab, t.position + m_targetVisualEffectPrefab.transform.position, m_targetVisualEffectPrefab.transform.localRotation, t);
                }
            }
        }
    }

    private void OnDamageDealt(GameObject source, GameEventArgs args)
    {
        if (m_isActive)
        {
            MultiplierOff();
        }
    }

    private void MultiplierOn()
    {
        foreach(AttackComponent attackComponent in m_attackComponents)
        {          
            attackComponent.BoostAttackMultiplier(m_multiplierBonus);
            attackComponent.BoostBonusDamage(m_additiveBonus);
        }
        m_isActive = true;
    }

    private void MultiplierOff()
    {
        foreach (AttackComponent attackComponent in m_attackComponents)
        {            
            attackComponent.ReduceAttackMultiplier(m_multiplierBonus);
            attackComponent.ReduceBonusDamage(m_additiveBonus);
        }
        m_isActive = false;
    }

    /// <summary>
    /// Classifies the struck object by its components: Melee has an AttackComponent but no
    /// RangedAttack, Puck has a MovementComponent, Peg lacks one, and NonCombat lacks an
    /// AttackComponent. A null object or an unlisted value yields false.
    /// </summary>
    private bool CheckCondition(GameObject target)
    {
        if (target == null)
            return false;

        switch(m_condition)
        {
            case Condition.None:
                return true;
            case Condition.Melee:
                return target.GetComponent<AttackComponent>() != null && target.GetComponent<RangedAttack>() == null;
            case Condition.Ranged:
                return target.GetComponent<RangedAttack>() != null;
            case Condition.Puck:
                return target.GetComponent<MovementComponent>() != null;
            case Condition.Peg:
                return target.GetComponent<MovementComponent>() == null;
            case Condition.NonCombat:
                return target.GetComponent<AttackComponent>() == null;
            // An object with no HealthComponent fails both FullHealth and Injured.
            case Condition.FullHealth:
                HealthComponent health = target.GetComponent<HealthComponent>();
                return health != null && health.IsFullHealth() == true;
            case Condition.Injured:
                HealthComponent health2 = target.GetComponent<HealthComponent>();
                return health2 != null && !health2.IsFullHealth();
        }
        return false;
    }

    /// <summary>
    /// Only the multiplier counts here; a buff that adds flat damage with a multiplier of 1 or less
    /// is not reported as a buff.
    /// </summary>
    public override bool IsBuff()
    {
        // Turning this off makes all flicker
        return m_multiplierBonus > 1f;
    }
}
