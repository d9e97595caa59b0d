/*
 * Pushes a target away from the effect's source by adding a force to its Rigidbody2D. CanTarget
 * rejects targets without a Rigidbody2D, and heroes are skipped when m_excludeHeroes is set.
 */
using UnityEngine;

public class PushBackEffect : InstantEffect
{
    public float m_force;
    public bool m_excludeHeroes;

    protected override bool CanTarget()
    {
        // Target must have RigidBody2D
        if (m_target.GetComponent<Rigidbody2D>() == null)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        // Don't apply to Heroes if flag is true
        if (m_excludeHeroes && m_target.GetComponent<Hero>() != null)
            return;

        // Apply effect on Rigidbody
        Rigidbody2D rigidbody = m_target.GetComponent<Rigidbody2D>();
        if (rigidbody != null)
        {
            Vector3 direction = m_target.transform.position - m_source.transform.position;
            // Normalizing makes the push strength depend only on m_force and not on distance. For
            // example, an offset of (3,4) becomes (0.6,0.8), and with m_force 10 the force is
            // (6,8).
            direction.Normalize();
            direction *= m_force;
            rigidbody.AddForce(direction);
        }
    }

    public override bool IsBuff()
    {
        return false;
    }
}
