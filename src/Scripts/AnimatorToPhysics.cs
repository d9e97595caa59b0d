/*
 * Passes the movement of this object's transform on to rigidbodies it collides with, using the
 * change in position and z rotation across physics steps. FixedUpdate shifts the current position
 * and rotation into the "last" fields each step. OnCollisionEnter2D then takes the difference and
 * adds impulses to the other object's Rigidbody2D: one along the movement and one caused by the
 * rotation. The fields are the state shared between these two callbacks.
 */
using UnityEngine;

public class AnimatorToPhysics : MonoBehaviour
{
    public float m_speedThreshold = 0.01f;

    private Vector2 m_lastPosition;
    private Vector2 m_currentPosition;
    private Vector2 m_differenceInPosition;

    private float m_lastRotation;
    private float m_currentRotation;
    private float m_differenceInRotation;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        m_currentPosition = new Vector2(transform.position.x, transform.position.y);
        m_currentRotation = transform.eulerAngles.z;

        m_differenceInPosition = m_currentPosition - m_lastPosition;
        m_differenceInRotation = m_currentRotation - m_lastRotation;

        Rigidbody2D rb = collision.gameObject.GetComponent<Rigidbody2D>();

        if (rb == null)
        {
            return;
        }

        // A move of 0.1 units or less between samples adds no positional impulse.
        if (m_differenceInPosition.magnitude > 0.1f)
        {
            Vector3 puckVelocity = rb.velocity;

            float puckSpeed = puckVelocity.magnitude;

            // A body moving slower than m_speedThreshold gets three times this object's per-step
            // velocity as an impulse. For example, a 0.2 unit move with a 0.02 s fixed step gives
            // 10 units/s, so the impulse is 30.
            if (puckSpeed < m_speedThreshold)
            {
                rb.AddForce(m_differenceInPosition / Time.fixedDeltaTime * 3, ForceMode2D.Impulse);
            }
            else
            {
                // Otherwise the impulse is scaled by the cosine between the body's heading and the
                // movement. It is 1 when they point the same way, 0 when perpendicular, and
                // negative when opposite.
                float scale = Vector2.Dot(puckVelocity.normalized, m_differenceInPosition.normalized);
                rb.AddForce(m_differenceInPosition / Time.fixedDeltaTime * scale, ForceMode2D.Impulse);
            }
        }

        // The rotation impulse uses the first contact. Its size is the distance from this object's
        // world centre of mass to the contact point, times the absolute sine of the step's turn.
        // It is divided by the fixed step and points from the contact toward the other object's
        // position. Because the sine is made absolute, an euler wrap from 359 to 1 degree
        // (difference -358) gives the same size as a 2 degree turn.
        if (m_differenceInRotation != 0)
        {
            ContactPoint2D contact = collision.contacts[0];

            Vector3 centerOfPaddle = collision.gameObject.transform.position;

            Vector2 paddleCOM = contact.point - (Vector2)(transform.position + transform.rotation * gameObject.GetComponent<Rigidbody2D>().centerOfMass);
            float distanceFromPaddleCOMAlongNormal = Mathf.Abs(paddleCOM.magnitude *
                                      Mathf.Sin(Mathf.Deg2Rad * m_differenceInRotation));

            Vector2 normalizedForceVector = (new Vector2(centerOfPaddle.x, centerOfPaddle.y) - contact.point).normalized;

            normalizedForceVector = distanceFromPaddleCOMAlongNormal * normalizedForceVector;

            rb.AddForce(normalizedForceVector / Time.fixedDeltaTime, ForceMode2D.Impulse);
        }
    }

    private void FixedUpdate()
    {
        m_lastPosition = m_currentPosition;
        m_currentPosition = new Vector2(transform.position.x, transform.position.y);

        m_lastRotation = m_currentRotation;
        m_currentRotation = transform.eulerAngles.z;
    }
};
