/*
 * Raises the target's attack multiplier for a single hit when the struck object meets a chosen
 * condition. A matching OnAttackHit from the target's responder turns the boost on for each
 * AttackComponent of the target, and the next OnDamageDealt turns it off. m_isActive marks the
 * span between them, so OnRemoveEffect can revert a boost still in place. Unlike
 * AttackBuffConditional, it adds no flat damage and has no health conditions.
 */
using UnityEngine;
using UnityEngine.Events;

public class AttackMultiplierBuffConditional : DurationEffect
{
    public enum Condition
    {
        None = 0,
        Melee,
        Ranged,
        Puck,
        Peg,
        NonCombat,
    }

    [Header("Attack Buff")]
    public float m_multiplierBonus;
    public Condition m_condition;
    public GameObject m_targetVisualEffectPrefab;

    private GameEventResponder m_targetResponder;    
    private AttackComponent[] m_attackComponents;
    private bool m_isActive;
    
    public float buffAmount
    {
        get
        {
            return m_multiplierBonus;
        }
        set
        {
            m_multiplierBonus = value;
        }
    }

    protected override void OnApplyEffect()
    {
        Utility.GetRequiredComponent(m_target, ref m_targetResponder);

        m_targetResponder.StartListening(GameEventTrigger.OnAttackHit, OnAttackHit);
        m_targetResponder.StartListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);

        m_attackComponents = m_target.GetComponents<AttackComponent>();
    }

    protected override void OnRemoveEffect()
    {
        m_targetResponder.StopListening(GameEventTrigger.OnAttackHit, OnAttackHit);
        m_targetResponder.StopListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);

        if (m_isActive)
        {
            MultiplierOff();
        }
    }

    private void OnAttackHit(GameObject source, GameEventArgs args)
    {
        // A hit that arrives while the boost is still on is logged and skipped, so the multiplier
        // is never raised twice.
        if (m_isActive)
        {
            Debug.LogError("m_isActive should only be true while dealing the damage, so this should never happen!");
            return;
        }
        GameObject target = null;
        // If the args carry no "target", the value stays null and the condition check fails.
        args.GetValue("target", ref target);
        bool trigger = CheckCondition(target);
        if (trigger)
        {
            MultiplierOn();
            if(m_targetVisualEffectPrefab != null)
            {
                DeathPop deathpop = target.transform.GetComponentInChildren<DeathPop>();
                if (deathpop != null)
                {
                    Transform t = deathpop.transform;
                    // The visual is placed under the struck object's DeathPop child and is skipped
                    // when there is none.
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
        foreach (AttackComponent attackComponent in m_attackComponents)
        {            
            attackComponent.BoostAttackMultiplier(m_multiplierBonus);
        }
        m_isActive = true;
    }

    private void MultiplierOff()
    {
        foreach (AttackComponent attackComponent in m_attackComponents)
        {             
            attackComponent.ReduceAttackMultiplier(m_multiplierBonus);
        }
        m_isActive = false;
    }

    /// <summary>
    /// The rules match AttackBuffConditional, except that Ranged also needs the buffed target to
    /// own at least one AttackComponent, because m_attackComponents belongs to the target, not the
    /// struck object.
    /// </summary>
    private bool CheckCondition(GameObject target)
    {
        if (target == null)
            return false;

        switch (m_condition)
        {
            case Condition.None:
                return true;
            case Condition.Melee:
                return target.GetComponent<AttackComponent>() != null && target.GetComponent<RangedAttack>() == null;
            case Condition.Ranged:
                return m_attackComponents.Length > 0 && target.GetComponent<RangedAttack>() != null;
            case Condition.Puck:
                return target.GetComponent<MovementComponent>() != null;
            case Condition.Peg:
                return target.GetComponent<MovementComponent>() == null;
            case Condition.NonCombat:
                return target.GetComponent<AttackComponent>() == null;
        }
        return false;
    }
    
    public override bool IsBuff()
    {
        // A multiplier of 1 or less is not reported as a buff.
        return m_multiplierBonus > 1f;
    }
}
