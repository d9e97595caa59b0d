/*
 * Adds ability charge to a target that has an AbilityChargeComponent, combining a percentage of
 * its maximum with a flat amount.
 */
using UnityEngine;

public class GenericAbilityCharge : InstantEffect
{
    [Header("Ability Charge Effect")]
    public float m_chargeAmount;
    public float m_chargePercent;

    protected override bool CanTarget()
    {
        if (m_target.GetComponent<AbilityChargeComponent>() == null)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        AbilityChargeComponent abilityCharge = m_target.GetComponent<AbilityChargeComponent>();
        // With m_chargePercent 25, chargeMax 200 and m_chargeAmount 10, the increase is 25 * 0.01
        // * 200 + 10 = 60.
        abilityCharge.IncreaseCharge(m_chargePercent * 0.01f * abilityCharge.chargeMax + m_chargeAmount);
    }

    public override bool IsBuff()
    {
        return m_chargeAmount > 0.0f || m_chargePercent > 0.0f;
    }
}
