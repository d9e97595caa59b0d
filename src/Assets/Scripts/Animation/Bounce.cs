/*
 * Makes the parent bob up and down in a loop through PositionAnimation. Start forces relative
 * additive mode, a z offset of minus m_bounceHeight, reversal and looping, and plays at once.
 * OnDestroy attaches an empty helper to the parent. Only if that helper ends up unparented does it
 * get a PositionAnimation moving back by the z drift since Start.
 */
using UnityEngine;

public class Bounce : PositionAnimation
{
    public bool m_resetToStartZ;
    private float m_initialZ;
    public float m_bounceHeight = 1f;


    void Start()
    {
        m_transformType = TransformType.RelativeAdditive;
        // The starting z; OnDestroy uses it to work out the distance back.
        m_initialZ = transform.parent.position.z;
        m_destinationPosition = new Vector3(0f, 0f, -m_bounceHeight);
        m_reverseAnimation = true;
        m_loopAnimation = true;

        PlayAnimation();
    }

    void OnDestroy()
    {
        if(transform.parent != null && transform.parent.gameObject != null)
        {
            GameObject emptyAttacherToParentAgain = new GameObject();
            emptyAttacherToParentAgain.transform.SetParent(transform.parent);


            if (emptyAttacherToParentAgain.transform.parent != null)
            {
                Destroy(emptyAttacherToParentAgain);
            }
            else
            {
                PositionAnimation resetBounce = emptyAttacherToParentAgain.AddComponent<PositionAnimation>();
                resetBounce.m_transformType = TransformType.RelativeAdditive;
                resetBounce.m_destinationPosition = new Vector3(0f, 0f,  (m_initialZ - transform.parent.position.z) );
                resetBounce.m_animationTime = m_animationTime;
            }
        }
    }
}
