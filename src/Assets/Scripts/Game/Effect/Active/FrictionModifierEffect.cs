/*
 * Replaces the target rigidbody's drag with m_frictionAmount while active and restores the
 * original drag on removal, optionally keeping the target spinning and ending early when it is
 * flicked. A looping sound plays on this object from Start until OnDestroy. When
 * m_directionalVisualFX is set, the apply and remove visuals are rotated so their up axis follows
 * the target's velocity.
 */
using UnityEngine;

public class FrictionModifierEffect : DurationEffect
{
    [Header("Friction Modifier")]
    public float m_frictionAmount;
    public bool m_removeOnFlick;
    public bool m_spinWhileCrossing;
    public bool m_directionalVisualFX;
    public AudioClip m_whileActiveAudio;

    private Rigidbody2D m_dragTarget;
    private float m_initialDrag;
    private GameEventResponder m_flickResponder;

    /// <summary>
    /// Changing this after the effect is applied does not alter the drag already set; the value is
    /// read only in OnApplyEffect and IsBuff.
    /// </summary>
    public float frictionAmount
    {
        get { return m_frictionAmount; }
        set { m_frictionAmount = value; }
    }

    protected override void Start()
    {
        base.Start();

        if (m_removeOnFlick)
        {
            Utility.GetRequiredComponent(m_target, ref m_flickResponder);
            // A flick on the target ends the effect through the base class's end condition
            // handler; OnDestroy unsubscribes it.
            m_flickResponder.StartListening(GameEventTrigger.OnFlick, OnTriggerEndCondition);
        }

        AudioManager.Get().StartLoopingAudio(gameObject, m_whileActiveAudio, 1.0f, true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_flickResponder != null)
        {
            m_flickResponder.StopListening(GameEventTrigger.OnFlick, OnTriggerEndCondition);
        }

        AudioManager.Get().EndLoopingAudio(gameObject, m_whileActiveAudio, true, 0.0f);
    }

    protected override bool CanTarget()
    {
        Rigidbody2D rigidbody = m_target.GetComponent<Rigidbody2D>();
        // Targets without a rigidbody, or with a kinematic one, are rejected before the base
        // checks run.
        if (rigidbody == null || rigidbody.isKinematic)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        m_dragTarget = m_target.GetComponent<Rigidbody2D>();
        // The drag in place at apply time is kept so removal can restore it exactly, and IsBuff
        // compares against it.
        m_initialDrag = m_dragTarget.drag;
        m_dragTarget.drag = m_frictionAmount;

        if (m_spinWhileCrossing)
        {
            FaceMoveDirection faceMoveDirection = m_target.GetComponent<FaceMoveDirection>();
            if (faceMoveDirection != null)
            {
                faceMoveDirection.SpinLockOn();
            }
        }
    }

    protected override void OnRemoveEffect()
    {
        // Returns early if OnApplyEffect never stored a rigidbody.
        if (m_dragTarget == null)
        {
            return;
        }

        m_dragTarget.drag = m_initialDrag;

        if (m_spinWhileCrossing)
        {
            FaceMoveDirection faceMoveDirection = m_target.GetComponent<FaceMoveDirection>();
            if (faceMoveDirection != null)
            {
                faceMoveDirection.SpinLockOff();
            }
        }
    }

    public override bool IsBuff()
    {
        // Lower drag than the saved value counts as a buff: friction 0.5 against drag 2 is a buff,
        // while 5 against 2 is not.
        return m_frictionAmount < m_initialDrag;
    }

    protected override void OnApplyEffectVisuals()
    {
        if (m_directionalVisualFX)
        {
            Rigidbody2D rigidbody = m_target.GetComponent<Rigidbody2D>();

            if (rigidbody != null)
            {
                // A stationary target has no direction, so it falls through to the base visuals.
                if (rigidbody.velocity.sqrMagnitude > 0.0f)
                {
                    // Rotates world up onto the movement direction: a velocity along +x gives a
                    // -90 degree rotation about z.
                    Quaternion upAndAt = Quaternion.FromToRotation(Vector3.up, rigidbody.velocity.normalized);

                    if (m_onApplyVFXPrefab != null)
                    {
                        Instantiate(m_onApplyVFXPrefab, m_target.transform.position + m_onApplyVFXPrefab.transform.position, upAndAt * m_onApplyVFXPrefab.transform.rotation, m_target.transform);
                    }

                    if (m_lifetimeVFXPrefab != null)
                    {
                        Vector3 position = m_target.transform.position + m_lifetimeVFXPrefab.transform.position;
                        Quaternion rotation = upAndAt * m_lifetimeVFXPrefab.transform.rotation;
                        GameObject instance = Instantiate(m_lifetimeVFXPrefab, position, rotation, m_target.transform);
                        // Lifetime instances are tracked so the remove visuals can destroy them.
                        m_lifetimeVFX.Add(instance);
                    }

                    return;
                }
            }
        }
        base.OnApplyEffectVisuals();
    }

    protected override void OnRemoveEffectVisuals()
    {
        if (m_directionalVisualFX)
        {
            Rigidbody2D rigidbody = m_target.GetComponent<Rigidbody2D>();
            if (rigidbody != null)
            {
                // Removal visuals use the velocity at removal time, not the one captured when the
                // visuals were applied.
                Quaternion rotation = Quaternion.FromToRotation(Vector3.up, rigidbody.velocity.normalized);

                if (m_lifetimeVFX != null && m_lifetimeVFX.Count != 0)
                {
                    foreach (GameObject obj in m_lifetimeVFX)
                    {
                        Destroy(obj);
                    }

                    m_lifetimeVFX.Clear();
                }

                if (m_onRemoveVFXPrefab != null)
                {
                    Instantiate(m_onRemoveVFXPrefab, m_target.transform.position + m_onRemoveVFXPrefab.transform.position, rotation * m_onRemoveVFXPrefab.transform.rotation, m_target.transform);
                }

                return;
            }
        }

        base.OnRemoveEffectVisuals();
    }
}
