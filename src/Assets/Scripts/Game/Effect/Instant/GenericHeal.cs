/*
 * Heals a target with health by m_healAmount, or by the room-scaled amount when
 * m_scaleDamageToRoom is set. Unlike DamageEffect, every filter runs in CanTarget, and by default
 * only characters allied with the game's current player qualify.
 */
using UnityEngine;

public class GenericHeal : InstantEffect
{
    [Header("Heal Effect")]
    public bool m_charactersOnly = true;
    public bool m_alliesOnly = true;
    public int m_healAmount;
    public bool m_scaleDamageToRoom;
    public bool m_excludeHeroes;
    public bool m_excludeEnemies;

    protected override bool CanTarget()
    {
        if (m_target.GetComponent<HealthComponent>() == null)
        {
            return false;
        }

        Character character = m_target.GetComponent<Character>();
        if (m_charactersOnly && character == null)
        {
            return false;
        }

        if (m_alliesOnly)
        {
            // A target without a Character always fails the ally check, so m_alliesOnly also
            // excludes non-characters.
            if (character == null || !character.IsAllied(Game.Get().currentPlayer))
            {
                return false;
            }
        }

        if (m_excludeHeroes && m_target.GetComponent<Hero>() != null)
        {
            return false;
        }

        if (m_excludeEnemies && m_target.GetComponent<Enemy>() != null)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        HealthComponent healthComponent = m_target.GetComponent<HealthComponent>();

        if (m_scaleDamageToRoom)
        {
            // Uses the same ScaleEnemyStat scaling as DamageEffect's room option.
            healthComponent.Heal(RoomBalanceController.Get().ScaleEnemyStat(m_healAmount));
        }
        else
        {
            healthComponent.Heal(m_healAmount);
        }
    }

    public override bool IsBuff()
    {
        return true;
    }
}
