/*
 * Bounces a colliding body off this wall by adding an impulse. The contact normal is flipped, and
 * the incoming relative velocity is rotated by twice its signed angle to that normal. The result
 * is scaled by m_outputSpeed divided by the body's current speed.
 */
using UnityEngine;

public class BouncyWall : MonoBehaviour
{
    public float m_outputSpeed = 30;

    private float m_angleOfReflection;
    private Vector2 m_normal;

    private Rigidbody2D m_rigidbody;
    private ContactPoint2D m_contactLocation;
    private Vector2 m_outputForce;
    private float m_forceMultiplier;

    /// <summary>
    /// Standard 2D rotation; positive degrees turn counter-clockwise, for example (1,0) by 90 gives
    /// (0,1).
    /// </summary>
    private Vector2 RotateVector2D(Vector2 input, float degrees)
    {
        Vector2 output = new Vector2(0, 0);

        output.x = input.x * Mathf.Cos(degrees * Mathf.Deg2Rad) - input.y * Mathf.Sin(degrees * Mathf.Deg2Rad);
        output.y = input.x * Mathf.Sin(degrees * Mathf.Deg2Rad) + input.y * Mathf.Cos(degrees * Mathf.Deg2Rad);

        return output;
    }

    /// <summary>
    /// Vector2.Angle is 0 to 180, so the signed result spans -180 to 180. Parallel vectors get a
    /// positive sign, because Mathf.Sign(0) returns 1.
    /// </summary>
    private float GetAngle(Vector2 v1, Vector2 v2)
    {
        // sign of 2D cross-product (use cross-product if comparing 3D vectors):

        float sign = Mathf.Sign(v1.x * v2.y - v1.y * v2.x);
        return Vector2.Angle(v1, v2) * sign;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        m_contactLocation = collision.contacts[0];
        m_rigidbody = collision.gameObject.GetComponent<Rigidbody2D>();

        m_forceMultiplier = m_outputSpeed / m_rigidbody.velocity.magnitude;

        // A multiplier under 1 means the body already moves faster than m_outputSpeed. Infinity
        // means it was at rest. Both cases add nothing. For example, speed 10 with output speed 30
        // gives a multiplier of 3.
        if (m_forceMultiplier < 1 || float.IsInfinity(m_forceMultiplier))
        {
            return;
        }

        m_normal = RotateVector2D(m_contactLocation.normal, 180);

        m_angleOfReflection = GetAngle(collision.relativeVelocity, m_normal.normalized);

        m_outputForce = RotateVector2D(collision.relativeVelocity, (2 * m_angleOfReflection));

        m_rigidbody.AddForce(m_outputForce * m_forceMultiplier, ForceMode2D.Impulse);
    }
};
