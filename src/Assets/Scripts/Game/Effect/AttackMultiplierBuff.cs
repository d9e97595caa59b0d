/*
 * Raises the attack multiplier on each AttackComponent of the parent object for the effect's whole
 * duration, and lowers it by the same amount on removal.
 */
using UnityEngine;

public class AttackMultiplierBuff : DurationEffect
{
    [Header("Attack Buff")]
    public float m_modifierAmount;

    private AttackComponent[] m_attackComponents;

    public float buffAmount
    {
        get
        {
            return m_modifierAmount;
        }
        set
        {
            m_modifierAmount = value;
        }
    }

    protected override void OnApplyEffect()
    {
        // Cached so that OnRemoveEffect reduces exactly the components boosted here.
        m_attackComponents = transform.parent.GetComponents<AttackComponent>();
        foreach (AttackComponent attackComponent in m_attackComponents)
        {            
            attackComponent.BoostAttackMultiplier(m_modifierAmount);
        }
    }

    protected override void OnRemoveEffect()
    {
        foreach (AttackComponent attackComponent in m_attackComponents)
        {             
            attackComponent.ReduceAttackMultiplier(m_modifierAmount);
        }
    }

    /// <summary>
    /// Any positive amount counts as a buff, unlike the conditional buffs, which need more than 1.
    /// </summary>
    public override bool IsBuff()
    {
        // Turning this off makes all flicker
        return m_modifierAmount > 0f;
    }
}
