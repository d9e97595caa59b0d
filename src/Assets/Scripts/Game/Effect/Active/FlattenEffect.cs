/*
 * Squashes the parent's z scale to 0.01, stops its rigidbody, disables its collider and locks its
 * facing direction while active. Removal restores the saved scale and collider state and unlocks
 * facing; velocity is not restored.
 */
using UnityEngine;

public class FlattenEffect : DurationEffect
{
    [Header("Flatten Effect")]
    private Rigidbody2D m_rigidbody;
    private Collider2D m_collider;
    private Vector3 m_originalScale;
    private bool m_originalColliderEnabled;

    protected override void OnApplyEffect()
    {
        if (transform.parent == null)
        {
            return;
        }

        // The scale is saved here and written back whole on removal, so other changes to it made
        // while flattened are overwritten.
        m_originalScale = transform.parent.localScale;
        transform.parent.localScale = new Vector3(m_originalScale.x, m_originalScale.y, 0.01f);

        m_rigidbody = transform.parent.GetComponent<Rigidbody2D>();
        if (m_rigidbody != null)
        {
            m_rigidbody.velocity = Vector3.zero;
        }

        m_collider = transform.parent.GetComponent<Collider2D>();
        if (m_collider != null)
        {
            // The collider's prior enabled state is restored rather than forced on, so an already
            // disabled collider stays disabled.
            m_originalColliderEnabled = m_collider.enabled;
            m_collider.enabled = false;
        }

        FaceMoveDirection faceMoveDirection = m_target.GetComponent<FaceMoveDirection>();
        if (faceMoveDirection != null)
        {
            faceMoveDirection.LockOn();
        }
    }

    protected override void OnRemoveEffect()
    {
        if (transform.parent == null)
        {
            return;
        }

        transform.parent.localScale = m_originalScale;

        if (m_collider != null)
        {
            m_collider.enabled = m_originalColliderEnabled;
        }

        FaceMoveDirection faceMoveDirection = m_target.GetComponent<FaceMoveDirection>();
        if (faceMoveDirection != null)
        {
            faceMoveDirection.LockOff();
        }
    }

    public override bool IsBuff()
    {
        return false;
    }
}
