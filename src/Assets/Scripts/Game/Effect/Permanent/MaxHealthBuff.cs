/*
 * Shifts the parent's HealthComponent maximum by buffAmount while applied. A positive amount also
 * heals by that amount, and removal clamps current health to the restored maximum. A negative
 * amount clamps current health down at apply and hands the difference back at removal.
 */
using UnityEngine;

public class MaxHealthBuff : PermanentEffect
{
    [Header("Health Buff")]
    public int m_modifierAmount;

    private HealthComponent m_health;

    public int buffAmount
    {
        get { return m_modifierAmount; }
        set { m_modifierAmount = value; }
    }

    protected override void OnApplyEffect()
    {
        // Update components
        m_health = transform.parent.GetComponent<HealthComponent>();
        if (m_health != null)
        {
            m_health.maxHealth += buffAmount;
            if (buffAmount > 0)
            {
                m_health.currentHealth += buffAmount;
            }
            else // buffAmount <= 0
            {
                // For example, with max 100, current 90 and an amount of -20, the max becomes 80
                // and current health is clamped to 80.
                m_health.currentHealth = Mathf.Min(m_health.currentHealth, m_health.maxHealth);
            }
        }
    }

    protected override void OnRemoveEffect()
    {
        // Update health component
        if (m_health != null)
        {
            m_health.maxHealth -= buffAmount;
            if (buffAmount > 0)
            {
                // For example, after a +20 buff, max is 120 and current is 115. Removal drops max
                // to 100 and current to 100.
                m_health.currentHealth = Mathf.Min(m_health.currentHealth, m_health.maxHealth);
            }
            else // buffAmount <= 0
            {
                // Give back the health removed by the debuff
                m_health.currentHealth -= buffAmount;
            }
        }
    }

    public override bool IsBuff()
    {
        return m_modifierAmount > 0;
    }
}
