/*
 * Adds m_modifierAmount of bonus damage to every AttackComponent on the parent object while the
 * effect is applied. Removal subtracts the same amount from those components.
 */
using UnityEngine;

public class MaxDamageBuff : PermanentEffect
{
    [Header("Damage Buff")]
    public int m_modifierAmount;

    /// <summary>
    /// The components are stored at apply so removal reverses exactly the ones that were boosted.
    /// buffAmount must stay unchanged while the effect is applied, or removal subtracts a different
    /// amount.
    /// </summary>
    private AttackComponent[] m_attackComponents;

    public int buffAmount
    {
        get { return m_modifierAmount; }
        set { m_modifierAmount = value; }
    }

    protected override void OnApplyEffect()
    {
        m_attackComponents = transform.parent.GetComponents<AttackComponent>();
        foreach (var component in m_attackComponents)
        {
            component.BoostBonusDamage(m_modifierAmount);
        }
    }

    protected override void OnRemoveEffect()
    {
        foreach (var component in m_attackComponents)
        {
            // Skips components destroyed since apply, because Unity treats a destroyed object as
            // null.
            if (component != null)
            {
                component.ReduceBonusDamage(m_modifierAmount);
            }
        }
    }

    public override bool IsBuff()
    {
        return m_modifierAmount > 0;
    }
}
