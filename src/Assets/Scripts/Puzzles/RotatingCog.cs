/*
 * Spins this object about one chosen local axis in proportion to how far its parent moves, like a
 * cog driven by that motion.
 */
using UnityEngine;

public class RotatingCog : MonoBehaviour
{
    Vector3 m_lastPosition;
    
    public bool m_invertSpinDirection = false;

    //Holds the amount the parent has changed
    private float m_rotationAngle;
    private float m_cogSizeFactor = 100;
    public enum CogDirection { x, y, z }
    public CogDirection m_cogDirection = CogDirection.x;

    void Start()
    {
        m_lastPosition = transform.parent.position;
    }

    void Update()
    {
        Vector3 movementSinceLastUpdate = transform.parent.position - m_lastPosition;

        // Returning early keeps m_lastPosition, so small moves accumulate until their total passes
        // 0.01.
        if (movementSinceLastUpdate.magnitude <= 0.01f)
            return;

        float ymovement = movementSinceLastUpdate.y * m_cogSizeFactor;
        float xmovement = movementSinceLastUpdate.x * m_cogSizeFactor;

        // Mathf.Sign treats 0 as positive, and both branches reduce to minus the sign of x: moving
        // (0.02, 0.01) scales to (2, 1) and rotates -2.24 degrees, while moving (-0.02, 0.01)
        // rotates +2.24.
        if (Mathf.Sign(xmovement) + Mathf.Sign(ymovement) == 0)
        {
            m_rotationAngle = Mathf.Sign(ymovement) * Mathf.Sqrt((Mathf.Pow(ymovement, 2.0f) + Mathf.Pow(xmovement, 2.0f)));
        }
        else
        {
            m_rotationAngle = -Mathf.Sign(ymovement) * Mathf.Sqrt((Mathf.Pow(ymovement, 2.0f) + Mathf.Pow(xmovement, 2.0f)));
        }

        if (m_invertSpinDirection)
        {
            m_rotationAngle = m_rotationAngle * -1.0f;
        }

        if (m_cogDirection == CogDirection.x)
        {
            transform.Rotate(m_rotationAngle, 0, 0);
        }
        else if (m_cogDirection == CogDirection.y)
        {
            transform.Rotate(0, m_rotationAngle, 0);
        }
        else if (m_cogDirection == CogDirection.z)
        {
            transform.Rotate(0, 0, m_rotationAngle);
        }

        m_lastPosition = transform.parent.position;
    }
}
