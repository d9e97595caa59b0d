/*
 * Heals or damages objects with a HealthComponent when they hit this wall, by a fixed amount or a
 * share of max health. Survivors can then be pushed away. Separate flags filter enemies, heroes
 * and neutral objects.
 */
using UnityEngine;

public class HealthWalls : MonoBehaviour
{
    public enum WallType
    {
        Healing,
        Damage
    };

    public enum AmountType
    {
        PercentageDamage,
        AbsoluteDamage,
    };

    public WallType m_wallType;
    public AmountType m_damageType;

    public float m_percentageDamage;
    public int m_absoluteDamage;
    public float m_pushBackForce;

    public bool m_affectEnemies = true;
    public bool m_affectHeroes = true;
    public bool m_affectNeutral = true;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HealthComponent apply = collision.gameObject.GetComponent<HealthComponent>();

        if (apply == null)
        {
            return;
        }

        if (!m_affectEnemies && collision.gameObject.GetComponent<Enemy>() != null)
        {
            return;
        }

        if (!m_affectHeroes && collision.gameObject.GetComponent<Hero>() != null)
        {
            return;
        }

        // Objects without a Character component count as neutral.
        if (!m_affectNeutral && collision.gameObject.GetComponent<Character>() == null)
        {
            return;
        }

        if (m_damageType == AmountType.AbsoluteDamage)
        {
            if (m_wallType == WallType.Healing)
            {
                apply.Heal(m_absoluteDamage);
            }
            else if (m_wallType == WallType.Damage)
            {
                apply.Damage(m_absoluteDamage, gameObject, true, false);
            }
        }
        else if (m_damageType == AmountType.PercentageDamage)
        {
            // Rounded up, so a positive percentage always changes health by at least 1. For
            // example, 0.1 of 25 max health is 2.5, giving 3.
            int damage = Mathf.CeilToInt(m_percentageDamage * apply.maxHealth);

            if (m_wallType == WallType.Healing)
            {
                apply.Heal(damage);
            }
            else if (m_wallType == WallType.Damage)
            {
                apply.Damage(damage, gameObject, true, false);
            }
        }

        // Applies to healed objects too, as long as they are not dead.
        if (m_pushBackForce > 0 && !apply.IsDead())
        {
            Rigidbody2D applyRigidbody2D = collision.gameObject.GetComponent<Rigidbody2D>();

            if (applyRigidbody2D != null)
            {
                // The push points from this wall's position to the object's position, not along
                // the contact normal.
                Vector3 diff = collision.transform.position - transform.position;

                diff.Normalize();

                // Scaled by the body's linear drag and mass, so a body with zero drag gets no
                // push. AddForce uses the default Force mode, applied for this one step.
                float scaledPushBackForce = m_pushBackForce * applyRigidbody2D.drag * applyRigidbody2D.mass;

                diff *= scaledPushBackForce;
                applyRigidbody2D.AddForce(diff);
            }
        }
    }
};
