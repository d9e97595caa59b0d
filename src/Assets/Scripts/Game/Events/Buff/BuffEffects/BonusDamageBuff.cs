/*
 * Adds a flat bonus to every attack component on the parent while the effect lasts, optionally
 * scaled by the room's enemy stat scaling, and takes the computed amount off again on removal. The
 * remaining life sets the particle size whenever the effect is renewed. ModifyAmount lets callers
 * grow or shrink the bonus without it crossing zero.
 */
using UnityEngine;

public class BonusDamageBuff : DurationEffect
{
    public int bonusDamage { set { m_bonusDamage = value; } get { return m_bonusDamage; } }
    [Header("Bonus Damage")]
    public int m_bonusDamage;
    public bool m_applyLevelScaling;
    private AttackComponent[] m_attackComponents;

    protected override void OnApplyEffect()
    {
        // Removal recomputes the total in the same way, so with the same m_bonusDamage and scaling
        // it cancels what was added here.
        float totalDamage = m_bonusDamage;
        if (m_applyLevelScaling) {
            totalDamage = RoomBalanceController.Get().ScaleEnemyStat(m_bonusDamage);
        }

        m_attackComponents = transform.parent.GetComponents<AttackComponent>();
        foreach (AttackComponent attackComponent in m_attackComponents)
        {
            attackComponent.BoostBonusDamage(totalDamage);
        }
    }

    protected override void OnRemoveEffect()
    {
        float totalDamage = m_bonusDamage;
        if (m_applyLevelScaling) {
            totalDamage = RoomBalanceController.Get().ScaleEnemyStat(m_bonusDamage);
        }

        foreach (AttackComponent attackComponent in m_attackComponents)
        {
            if (attackComponent != null)
            {
                attackComponent.ReduceBonusDamage(totalDamage);
            }
        }
    }

    private void Update()
    {

    }

    public override void DecrementLife()
    {
        base.DecrementLife();
    }

    public override void RenewLife()
    {
        base.RenewLife();
        RecalculateParticles();
    }

    /// <summary>
    /// Maps remaining life to particle size: counts 1, 2 and 3 give start size 0.3, 0.4 and 0.5 and
    /// shape radius 0.2, 0.4 and 0.6; any other count leaves the particles as they are.
    /// </summary>
    private void RecalculateParticles()
    {
        ParticleSystem particles = GetComponent<ParticleSystem>();
        if(particles == null)
        {
            return;
        }
        var main = particles.main;
        var shape = particles.shape;
        if (particles != null)
        {
            switch(GetLifeCountDown())
            {
                case 1:
                    main.startSize = 0.3f;
                    shape.radius = 0.2f;
                    break;
                case 2:
                    main.startSize = 0.4f;
                    shape.radius = 0.4f;
                    break;
                case 3:
                    main.startSize = 0.5f;
                    shape.radius = 0.6f;
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Moves the bonus by modifyAmount but clamps it at zero so its sign never flips: 5 with -7
    /// gives 0, -3 with +5 gives 0, and a bonus already at 0 is not changed.
    /// </summary>
    public void ModifyAmount(int modifyAmount)
    {
        if (m_bonusDamage > 0)
        {
            m_bonusDamage += modifyAmount;

            if (m_bonusDamage < 0)
            {
                m_bonusDamage = 0;
            }
        } else if (m_bonusDamage < 0)
        {
            m_bonusDamage += modifyAmount;
            if (m_bonusDamage > 0)
            {
                m_bonusDamage = 0;
            }
        }
    }

    public override bool IsBuff()
    {
        return m_bonusDamage > 0;
    }
}
