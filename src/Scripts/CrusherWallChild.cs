/*
 * Keeps a list of the colliders in contact with this object, without duplicates. A collider is
 * added on each stay callback if missing and removed on exit; CrusherWall reads this list. The
 * list is created in Start, so GetListCollidingWith returns null before Start has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrusherWallChild : MonoBehaviour
{
    protected List<Collider2D> m_collidingWith;
    protected Collider2D m_collider;

    private void Start()
    {
        m_collidingWith = new List<Collider2D>();
        Utility.GetRequiredComponent<Collider2D>(gameObject, ref m_collider);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!m_collidingWith.Contains(collision.collider))
        {
            m_collidingWith.Add(collision.collider);
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (m_collidingWith.Contains(collision.collider))
        {
            m_collidingWith.Remove(collision.collider);
        }
    }

    public Collider2D GetCollider()
    {
        return m_collider;
    }

    /// <summary>
    /// Returns the live list itself, so callers see later additions and removals.
    /// </summary>
    public List<Collider2D> GetListCollidingWith()
    {
        return m_collidingWith;
    }
};
