/*
 * Deals m_damage to a target with health, after filters on character, enemy, hero and enemy
 * components. The attacker is the creator recorded by a Spawnable on the source's parent. Damage
 * is scaled through the room balance controller when m_scaleDamageToRoom is set or when that
 * creator is an enemy-owned character.
 */
using UnityEngine;

public class DamageEffect : InstantEffect
{
    [Header("Damage Effect")]
    public int m_damage;
    public bool m_scaleDamageToRoom;
    public bool m_charactersOnly;
    public bool m_enemiesOnly;
    public bool m_excludeHeroes;
    public bool m_excludeEnemies;

    protected override bool CanTarget()
    {
        if (m_target.GetComponent<HealthComponent>() == null)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        Character character = m_target.GetComponent<Character>();

        if (m_charactersOnly && character == null)
        {
            return;
        }

        if (m_enemiesOnly)
        {
            // Enemy here means not allied with the game's current player, not with the damage's
            // creator.
            Player currentPlayer = Game.Get().currentPlayer;

            if (character == null || character.IsAllied(currentPlayer))
            {
                return;
            }
        }

        if (m_excludeHeroes && m_target.GetComponent<Hero>() != null)
        {
            return;
        }

        if (m_excludeEnemies && m_target.GetComponent<Enemy>() != null)
        {
            return;
        }


        int damage = m_damage;

        bool isParentEnemy = false;
        GameObject creator = null;
        // The source must have a parent transform; without a Spawnable there, creator stays null
        // and null is passed as the damage source.
        Spawnable spawnable = m_source.transform.parent.GetComponent<Spawnable>();

        if (spawnable != null)
        {
            creator = spawnable.GetCreator();

            if (creator != null)
            {
                Character c = creator.GetComponent<Character>();

                // If source has a character and it's from the enemy player
                if (c != null && c.owner == Game.Get().enemyPlayer)
                {
                    isParentEnemy = true;
                }
            }
        }

        if (m_scaleDamageToRoom || isParentEnemy)
        {
            // Scaling always starts from the base m_damage: with 2 base damage from an enemy
            // creator, the target takes ScaleEnemyStat(2).
            damage = RoomBalanceController.Get().ScaleEnemyStat(m_damage);
        }

        HealthComponent healthComponent = m_target.GetComponent<HealthComponent>();
        
        if (healthComponent != null)
        {
            healthComponent.Damage(damage, creator, true, false);
        }
    }

    public override bool IsBuff()
    {
        return false;
    }
}
