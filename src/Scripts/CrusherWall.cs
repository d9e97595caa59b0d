/*
 * Moves two walls toward each other and back in a repeating cycle. Anything with a HealthComponent
 * that touches both walls at once while they close is killed. Start makes sure each wall has a
 * CrusherWallChild, which tracks the colliders touching it, and precomputes the open and closed
 * positions. Update interpolates between these over m_timeToCrush seconds, flips direction after
 * each half cycle, and follows the parent's movement. It then checks the two children's contact
 * lists for shared colliders. ToggleCrusherWall enables or disables the whole behaviour.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CrusherWall : MonoBehaviour
{
    public GameObject m_wallA;
    public GameObject m_wallB;
    public float m_timeToCrush = 0.5f;
    public float m_startTime = 0.0f;
    public float m_closedPositionTolerance = 0.0f;
    public bool m_animateCrusher = true;

    private float m_timeElapsed;
    private bool m_crusherWallComingTogether = true;

    private Vector3 m_wallAFinalPosition;
    private Vector3 m_wallBFinalPosition;

    private Vector3 m_wallAStartPosition;
    private Vector3 m_wallBStartPosition;

    private Vector3 m_parentStartPosition;

    private void Start()
    {
        // m_startTime offsets into the cycle. A value past one half cycle starts in the opening
        // half: 0.7 with m_timeToCrush 0.5 starts opening at 0.2 elapsed. Only one half cycle is
        // ever subtracted.
        if (m_startTime > m_timeToCrush)
        {
            m_startTime -= m_timeToCrush;
            m_crusherWallComingTogether = false;
        }
        m_timeElapsed = m_startTime;

        CrusherWallChild childWallA = m_wallA.GetComponent<CrusherWallChild>();
        CrusherWallChild childWallB = m_wallB.GetComponent<CrusherWallChild>();

        if (childWallA == null)
        {
            m_wallA.AddComponent<CrusherWallChild>();
        }

        if (childWallB == null)
        {
            m_wallB.AddComponent<CrusherWallChild>();
        }

        if (m_animateCrusher)
        {
            m_wallAStartPosition = m_wallA.transform.position;
            m_wallBStartPosition = m_wallB.transform.position;

            // Needs a parent transform. Its starting position is the reference for carrying the
            // walls along when the parent moves.
            m_parentStartPosition = transform.parent.position;

            // The closed wall centres sit wallWidth * distance / (distance - tolerance) apart,
            // centred on the midpoint. For example, walls 10 apart with y scales of 1 close to the
            // midpoint ±0.5. A tolerance of 2 makes the divisor 8 and widens that gap to 1.25.
            float wallWidth = m_wallA.transform.localScale.y / 2 + m_wallB.transform.localScale.y / 2;

            float totalDistance = (m_wallAStartPosition - m_wallBStartPosition).magnitude - m_closedPositionTolerance;

            m_wallAFinalPosition = m_wallAStartPosition + (m_wallBStartPosition - m_wallAStartPosition) /2.0f  -
                                   (m_wallBStartPosition - m_wallAStartPosition) * wallWidth / totalDistance / 2;

            m_wallBFinalPosition = m_wallBStartPosition + (m_wallAStartPosition - m_wallBStartPosition) / 2.0f + 
                                   (m_wallBStartPosition - m_wallAStartPosition) * wallWidth / totalDistance / 2;
            
        }
    }

    private void Update()
    {
        // When either wall has been destroyed, the crusher removes itself.
        if (m_wallA == null || m_wallB == null)
        {
            Destroy(this);
            return;
        }

        // move the walls closer or farther
        if (m_animateCrusher)
        {
            // Vector3.Lerp clamps the proportion to 1, so the last frame's overshoot lands exactly
            // on the end position.
            m_timeElapsed += Time.deltaTime;
            float proportionDone = m_timeElapsed / m_timeToCrush;

            if (m_crusherWallComingTogether)
            {
             m_wallA.transform.position = Vector3.Lerp(m_wallAStartPosition, m_wallAFinalPosition, proportionDone);
             m_wallB.transform.position = Vector3.Lerp(m_wallBStartPosition, m_wallBFinalPosition, proportionDone);
            }

            else
            {
                m_wallA.transform.position = Vector3.Lerp(m_wallAFinalPosition, m_wallAStartPosition, proportionDone);
                m_wallB.transform.position = Vector3.Lerp(m_wallBFinalPosition, m_wallBStartPosition, proportionDone);
            }

            // Positions are in world space, so the parent's displacement since Start is added
            // after interpolating.
            m_wallA.transform.position += (transform.parent.position - m_parentStartPosition);
            m_wallB.transform.position += (transform.parent.position - m_parentStartPosition);

            // Elapsed time is reset to 0 rather than reduced, so the overshoot of the flipping
            // frame is dropped.
            if (m_timeElapsed >= m_timeToCrush)
            {
                m_crusherWallComingTogether = !m_crusherWallComingTogether;
                m_timeElapsed = 0.0f;
            }
        }

        // MUST run in update not fixed update so game destroy modifications are caught
        CrusherWallChild wallA = m_wallA.GetComponent<CrusherWallChild>();
        CrusherWallChild wallB = m_wallB.GetComponent<CrusherWallChild>();

        if (wallA == null || wallB == null)
        {
            return;
        }

        List<Collider2D> wallACollidingWith = wallA.GetListCollidingWith();
        List<Collider2D> wallBCollidingWith = wallB.GetListCollidingWith();

        if (wallACollidingWith.Count == 0 || wallBCollidingWith.Count == 0)
        {
            return;
        }

        // No crushing while the walls open. With animation off the walls stay still, and the check
        // runs every frame.
        if (!m_crusherWallComingTogether && m_animateCrusher)
        {
            return;
        }

        // A collider in both lists touches both walls at once. Destroyed colliders compare equal
        // to null and are skipped.
        foreach (Collider2D collider in wallACollidingWith)
        {
            if (wallBCollidingWith.Contains(collider))
            {
                if (collider != null)
                {
                    HealthComponent hc = collider.GetComponent<HealthComponent>();

                    if (hc != null)
                    {
                        hc.Kill();
                    }
                }
            }
        }
    }

    public void ToggleCrusherWall()
    {
        this.enabled = !this.enabled;
    }
};
