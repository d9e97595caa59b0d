/*
 * Reduces a single incoming hit when the hit's source meets the chosen condition. On
 * BeforeTakingDamage the source is tested. A match boosts the parent's damage reduction percent
 * and flat subtraction and subscribes to OnDamageTaken and OnDamageIgnored, and whichever of those
 * fires next takes the boosts off again. m_isActive marks that window, and OnRemoveEffect closes
 * it if the effect ends mid-hit.
 */
using UnityEngine;

public class DamageReductionConditional : DurationEffect
{
    /// <summary>
    /// Property wrappers over the two serialized reduction fields.
    /// </summary>
    public float reductionPercent { set { m_damageReductionPercent = value; } get { return m_damageReductionPercent; } }
    public int reductionAmount { set { m_damageSubtraction = value; } get { return m_damageSubtraction; } }
    public enum Condition
    {
        None,
        Melee,
        Ranged,
        Puck, // Damage from a puck
        Peg, // Damage from a peg
        NonCombat, // Any damage from an object without an attack

        // Any target that:
        FullHealth,   // Has full health
        Injured,      // Has any health lost 
    };
    
    [Header("Damage Reduction")]
    public float m_damageReductionPercent;
    public int m_damageSubtraction;
    public Condition m_condition;
    public GameObject m_targetVisualEffectPrefab;

    private GameEventResponder m_parentResponder;
    private HealthComponent m_health;
    /// <summary>
    /// True only between MultiplierOn and MultiplierOff, so the boosts are never stacked or removed
    /// twice.
    /// </summary>
    private bool m_isActive;
    

    protected override void OnApplyEffect()
    {
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_parentResponder);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_health);

        m_parentResponder.StartListening(GameEventTrigger.BeforeTakingDamage, BeforeTakingDamage);
    }

    protected override void OnRemoveEffect()
    {
        m_parentResponder.StopListening(GameEventTrigger.BeforeTakingDamage, BeforeTakingDamage);
        if (m_isActive) {
            MultiplierOff();
        }
    }

    public void BeforeTakingDamage(GameObject sender, GameEventArgs args)
    {
        // A window that is still active means the previous hit never reported as taken or ignored;
        // this hit then gets no new boost.
        if (m_isActive) {
            Debug.LogError("m_isActive should only be true while taking the damage, so this should never happen!");
            return;
        }


        GameObject source = null;
        args.GetValue("source", ref source);
        // CheckCondition tests the damage source, not the parent; a null source never matches,
        // even with Condition.None.
        bool shouldReduceDamage = CheckCondition(source);

        if (shouldReduceDamage)
        {
            MultiplierOn();
            if (m_targetVisualEffectPrefab != null)
            {
                // The effect prefab spawns under the DeathPop child of m_target, offset by the
                // prefab's own position, and is skipped when there is no such child.
                DeathPop deathPop = m_target.transform.GetComponentInChildren<DeathPop>();
                if(deathPop != null)
                {
                    Transform deathPopTransform = deathPop.transform;
                    Instantiate(m_targetVisualEffectPrefab, deathPopTransform.position + m_targetVisualEffectPrefab.transform.position, m_targetVisualEffectPrefab.transform.localRotation, deathPopTransform);
                }
            }
        }
    }

    /// <summary>
    /// Runs for either damage outcome; the m_isActive check stops a second call from undoing the
    /// boosts twice.
    /// </summary>
    public void RemoveBuff(GameObject hitEnemy, GameEventArgs eventArgs)
    {
        if (m_isActive) {
            MultiplierOff();
        }
    }

    private void MultiplierOn()
    {
        m_health.BoostDamageReductionPercent(m_damageReductionPercent);
        m_health.BoostDamageSubtraction(m_damageSubtraction);
        m_parentResponder.StartListening(GameEventTrigger.OnDamageTaken, RemoveBuff);
        m_parentResponder.StartListening(GameEventTrigger.OnDamageIgnored, RemoveBuff);
        m_isActive = true;
    }

    private void MultiplierOff()
    {
        m_health.ReduceDamageReductionPercent(m_damageReductionPercent);
        m_health.ReduceDamageSubtraction(m_damageSubtraction);
        m_parentResponder.StopListening(GameEventTrigger.OnDamageTaken, RemoveBuff);
        m_parentResponder.StopListening(GameEventTrigger.OnDamageIgnored, RemoveBuff);
        m_isActive = false;
    }

    private bool CheckCondition(GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        switch (m_condition)
        {
            case Condition.None:
                return true;
            case Condition.Melee:
                // Melee means the source has an attack but not a ranged one, while Ranged checks
                // for a warhead instead, so a source can match neither.
                return target.GetComponent<AttackComponent>() != null && target.GetComponent<RangedAttack>() == null;
            case Condition.Ranged:
                return target.GetComponent<DamageWarhead>() != null;
            case Condition.Puck:
                // Puck and Peg split on whether the source has a MovementComponent, so exactly one
                // of them matches any non-null source.
                return target.GetComponent<MovementComponent>() != null;
            case Condition.Peg:
                return target.GetComponent<MovementComponent>() == null;
            case Condition.NonCombat:
                return target.GetComponent<AttackComponent>() == null;
            case Condition.FullHealth:
                // FullHealth and Injured test the source's health; a source with no
                // HealthComponent matches neither.
                HealthComponent healthFull = target.GetComponent<HealthComponent>();
                return healthFull != null && healthFull.IsFullHealth();
            case Condition.Injured:
                HealthComponent healthInjured = target.GetComponent<HealthComponent>();
                return healthInjured != null && !healthInjured.IsFullHealth();
            default:
                return false;
        }
    }

    public override bool IsBuff()
    {
        // Only the percent counts; a flat subtraction alone does not make this a buff.
        return m_damageReductionPercent > 0;
    }
}
