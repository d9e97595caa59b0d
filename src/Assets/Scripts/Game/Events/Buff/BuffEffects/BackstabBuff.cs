/*
 * Boosts the parent's attacks for a single hit when a hit lands under the configured movement
 * state, with a larger multiplier if the target is still at full health. Each hit is boosted in
 * OnAttackHit and reverted in MeleeAttackResolved, so these two must come in pairs. OnFlick and
 * OnStopMoving bracket a flick, and no hit during that window is boosted. While the buff is
 * applied, flick attacks ignore immunity and may be allowed to attack in the rival's turn.
 */
using UnityEngine;

public class BackstabBuff : DurationEffect
{
    [Header("Backstab Buff")]
    public float m_bonusAttackMultiplier;
    public float m_bonusAttackAdditive;
    public float m_bonusFirstBloodMultiplier;
    public bool m_applyOnStationary;
    public bool m_applyOnMoving = true;
    public bool m_applyInEnemyTurn;
    
    private GameEventResponder m_backstabResponder;
    private MovementComponent m_movement;
    /// <summary>
    /// Set by OnFlick and cleared by OnStopMoving; while true, OnAttackHit adds no bonus.
    /// </summary>
    private bool m_isFlicking;
    /// <summary>
    /// True from a boosted hit until MeleeAttackResolved, so the resolve step only reverts boosts
    /// that were actually added.
    /// </summary>
    private bool m_dealingDamage;
    /// <summary>
    /// Remembers which multiplier was boosted, so the resolve step reduces that same one.
    /// </summary>
    private bool m_isFirstBlood;
    private AttackComponent[] m_attackComponents;

    protected override void OnApplyEffect()
    {
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_backstabResponder);   
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_movement);     
        m_backstabResponder.StartListening(GameEventTrigger.OnAttackHit, OnAttackHit);
        m_backstabResponder.StartListening(GameEventTrigger.MeleeAttackResolved, MeleeAttackResolved);
        m_backstabResponder.StartListening(GameEventTrigger.OnFlick, OnFlick);
        //Use this event instead of wall bump when damage is being dealt because puck didn't bump the wall
        m_backstabResponder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        // Flick attacks keep these settings only while the buff is applied; OnRemoveEffect sets
        // both back to false.
        m_attackComponents = transform.parent.GetComponents<AttackComponent>();
        foreach (AttackComponent attackComponent in m_attackComponents)
        {
            FlickAttack flickAttack = attackComponent as FlickAttack;
		    if(flickAttack != null)
            {
                flickAttack.SetIgnoreImmunity(true);
                if (m_applyInEnemyTurn) {
                    flickAttack.SetCanAttackInRivalTurn(true);
                }
            }
        }
    }
    
    protected override void OnRemoveEffect()
    {
        if (m_backstabResponder != null) {
            m_backstabResponder.StopListening(GameEventTrigger.OnAttackHit, OnAttackHit);
            m_backstabResponder.StopListening(GameEventTrigger.MeleeAttackResolved, MeleeAttackResolved);
            m_backstabResponder.StopListening(GameEventTrigger.OnFlick, OnFlick);
            m_backstabResponder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        }
		foreach (AttackComponent attackComponent in m_attackComponents)
        {
            if (attackComponent != null)
            {
                FlickAttack flickAttack = attackComponent as FlickAttack;
                if(flickAttack != null)
                {
                    flickAttack.SetIgnoreImmunity(false);
                    if (m_applyInEnemyTurn) {
                        flickAttack.SetCanAttackInRivalTurn(false);
                    }
                }
            }
        }
    }
    
    void OnAttackHit(GameObject source, GameEventArgs args)
    {
        if (m_isFlicking) {
            return;
        }

        // With both movement flags false no hit is boosted; with both true every hit passes this
        // pair of checks.
        if (!m_applyOnStationary && m_movement.IsStationary()) {
            return;
        }

        if (!m_applyOnMoving && !m_movement.IsStationary())
        {
            return;
        }

        GameObject target = null;
        args.GetValue("target", ref target);
        if (target == null) {
            return;
        }

        HealthComponent targetHealth = target.GetComponent<HealthComponent>();
        if (targetHealth == null)
        {
            return;
        }

        m_dealingDamage = true;
        // First blood means the target is still at full health. Example: additive 2, first-blood
        // multiplier 0.5, target at full health: each attack component gets +2 bonus damage and
        // +0.5 multiplier, and MeleeAttackResolved later takes off exactly those amounts.
        m_isFirstBlood = targetHealth.IsFullHealth();
        // Fetched again so the array matches the components now on the parent; MeleeAttackResolved
        // reverts this same array.
        m_attackComponents = transform.parent.GetComponents<AttackComponent>();
        foreach (AttackComponent attackComponent in m_attackComponents)
        {
            attackComponent.BoostBonusDamage(m_bonusAttackAdditive);
            if (m_isFirstBlood) {
                attackComponent.BoostAttackMultiplier(m_bonusFirstBloodMultiplier);
            } else {
                attackComponent.BoostAttackMultiplier(m_bonusAttackMultiplier);
            }
        }
    }

    void MeleeAttackResolved(GameObject source, GameEventArgs args)
    {
        if (!m_dealingDamage) {
            return;
        }
        foreach (AttackComponent attackComponent in m_attackComponents)
        {
            if (attackComponent != null)
            {
                attackComponent.ReduceBonusDamage(m_bonusAttackAdditive);
                if (m_isFirstBlood) {
                    attackComponent.ReduceAttackMultiplier(m_bonusFirstBloodMultiplier);
                } else {
                    attackComponent.ReduceAttackMultiplier(m_bonusAttackMultiplier);
                }
            }
        }
        m_dealingDamage = false;
    }

    void OnFlick(GameObject source, GameEventArgs args)
    {
        m_isFlicking = true;
    }

    void OnStopMoving(GameObject source, GameEventArgs args)
    {
        m_isFlicking = false;
    }

    public override bool IsBuff()
    {
        // Only the multipliers decide; a positive additive bonus alone does not make this count as
        // a buff.
        return m_bonusAttackMultiplier > 0 || m_bonusFirstBloodMultiplier > 0;
    }
}
