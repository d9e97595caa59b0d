/*
 * Holds the parent's health at 1 and makes it immortal while active, then lifts immortality and
 * kills it on removal.
 */
using UnityEngine;

public class ImmortalityThenDeath : DurationEffect
{
    [Header("Immortality Then Death")]
    private HealthComponent m_health;

    protected override void OnApplyEffect()
    {
        if (transform.parent == null)
        {
            return;
        }

        m_health = transform.parent.GetComponent<HealthComponent>();

        if (m_health != null)
        {
            // Passes the gap to 1 health: at 5 health this is -4.
            m_health.ModifyHealth(1 - m_health.currentHealth);
            m_health.SetIsImmortal(true);
        }
    }

    protected override void OnRemoveEffect()
    {
        if (transform.parent == null)
        {
            return;
        }

        if (m_health != null)
        {
            // Immortality is cleared before Kill is called.
            m_health.SetIsImmortal(false);
            m_health.Kill();
        }
    }

    public override bool IsBuff()
    {
        return true;
    }
}
