/*
 * Scales the three charge rates of an AbilityChargeComponent on the parent object while the effect
 * lasts. OnApplyEffect saves the original rates and multiplies them, and OnRemoveEffect divides
 * the multipliers back out, falling back to the saved value when a multiplier is zero.
 * DurationEffect decides when the effect ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class AbilityChargeBuff : DurationEffect
{
    [Header("Ability Charge Buff")]
    public float m_chargeFromHealthLostMultplier = 1f;
    public float m_chargeFromDamageDealtMultiplier = 1f;
    public float m_chargeFromStartPlayerTurnMultiplier = 1f;
    private AbilityChargeComponent m_abilityCharge;
    private float m_healthLostBefore, m_damageDealtBefore, m_startPlayerTurnBefore;

    protected override void OnApplyEffect()
    {      
        // The effect lives as a child of its target, so the component is looked up on the parent;
        // if the parent has none, both apply and remove do nothing.
        m_abilityCharge = transform.parent.GetComponent<AbilityChargeComponent>();
        if(m_abilityCharge != null)
        {
            m_healthLostBefore = m_abilityCharge.m_chargeFromHealthLost;
            m_damageDealtBefore = m_abilityCharge.m_chargeFromDamageDealt;
            m_startPlayerTurnBefore = m_abilityCharge.m_chargeFromStartPlayerTurn;
            m_abilityCharge.m_chargeFromHealthLost *= m_chargeFromHealthLostMultplier;
            m_abilityCharge.m_chargeFromDamageDealt *= m_chargeFromDamageDealtMultiplier;
            m_abilityCharge.m_chargeFromStartPlayerTurn *= m_chargeFromStartPlayerTurnMultiplier;
        }
    }

    protected override void OnRemoveEffect()
    {
        if(m_abilityCharge != null)
        {
            // Dividing takes out only this buff's factor, so other buffs applied in the meantime
            // survive: 2 times 1.5 is 3, another buff doubles that to 6, and 6 / 1.5 leaves 4. A
            // zero factor cannot be divided out, so the saved value is restored instead.
            m_abilityCharge.m_chargeFromHealthLost = m_chargeFromHealthLostMultplier != 0f ? m_abilityCharge.m_chargeFromHealthLost / m_chargeFromHealthLostMultplier : m_healthLostBefore;
            m_abilityCharge.m_chargeFromDamageDealt = m_chargeFromDamageDealtMultiplier != 0f ? m_abilityCharge.m_chargeFromDamageDealt / m_chargeFromDamageDealtMultiplier : m_damageDealtBefore;
            m_abilityCharge.m_chargeFromStartPlayerTurn = m_chargeFromStartPlayerTurnMultiplier != 0f ? m_abilityCharge.m_chargeFromStartPlayerTurn / m_chargeFromStartPlayerTurnMultiplier : m_startPlayerTurnBefore;
        }     
    }

    public override bool IsBuff()
    {
        // The effect counts as a buff if any one of the three multipliers exceeds 1.
        return m_chargeFromHealthLostMultplier > 1f || m_chargeFromDamageDealtMultiplier > 1f || m_chargeFromStartPlayerTurnMultiplier > 1f;
    }
}
