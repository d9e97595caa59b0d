/*
 * Raises the speed multiplier of the parent's FlickAttack by m_buffAmount while active and lowers
 * it by m_buffAmount on removal.
 */
using UnityEngine;

public class SpeedMultiplierBuff : DurationEffect
{
    [Header("Speed Buff")]
    public float m_buffAmount;

    private FlickAttack m_flickAttack;

    public float buffAmount
    {
        get { return m_buffAmount; }
        set { m_buffAmount = value; }
    }

    protected override void OnApplyEffect()
    {
        m_flickAttack = transform.parent.GetComponent<FlickAttack>();

        if (m_flickAttack != null)
        {
            m_flickAttack.BoostSpeedMultiplier(m_buffAmount);
        }
    }

    protected override void OnRemoveEffect()
    {
        if (m_flickAttack != null)
        {
            // The amount is read again here, so changing buffAmount while active makes the
            // reduction differ from the boost.
            m_flickAttack.ReduceSpeedMultiplier(m_buffAmount);
        }
    }

    public override bool IsBuff()
    {
        return m_buffAmount > 0.0f;
    }
}
