/*
 * Bounces this object, or its parent, along z a set number of times with shrinking height. Awake
 * records the start z, and Start launches the first bounce. Each BounceObject coroutine moves z
 * out by the current height and back, then chains the next, lower bounce, restarts the cycle when
 * repeating, or destroys itself. OnDestroy puts z back where it started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BounceAnimation : MonoBehaviour
{
    public bool m_applyToParent;
    public int m_numberOfBounces = 2;
    public float m_startZHeight = 2f;
    public float m_startZHeightRandomRange = 0f;
    public float m_bounceTime = 0.3f;
    public bool m_repeating;
    public bool m_destroyWholeGameObject;
    public GameObject m_onLaunchVFXPrefab;

    private int m_currentBounces;

    float m_initialZ;
    float m_targetZ;
    float m_currentZ;

    // Use this for initialization
    void Awake()
    {
        if (m_applyToParent)
            m_currentZ = transform.parent.position.z;
        else
            m_currentZ = transform.position.z;

        m_initialZ = m_currentZ;
    }

    void Start()
    {
        LaunchFirstBounce();
    }

    void OnDestroy()
    {
        m_currentZ = m_initialZ;
        UpdateTransform();
    }

    /// <summary>
    /// The first height is m_startZHeight plus a random extra between zero and the range. The
    /// launch VFX is placed using its prefab's own position and rotation relative to the parent, so
    /// a parent is required here.
    /// </summary>
    void LaunchFirstBounce()
    {
        m_targetZ = m_startZHeight;

        if(m_startZHeightRandomRange > 0f)
            m_targetZ += Random.Range(0f, m_startZHeightRandomRange);

        if(m_onLaunchVFXPrefab != null)
            GameObject.Instantiate(m_onLaunchVFXPrefab, transform.parent.position + m_onLaunchVFXPrefab.transform.position, transform.parent.rotation * m_onLaunchVFXPrefab.transform.rotation, transform.parent);

        BounceUp();
    }

    void BounceUp()
    {
        float bounceSource = m_currentZ;
        // Heights are subtracted, so each bounce moves toward negative z.
        float bounceDestination = bounceSource - m_targetZ;


        StartCoroutine(BounceObject(bounceSource, bounceDestination, true));
    }

    IEnumerator BounceObject(float bounceSource, float bounceDestination, bool bounceUp)
    {
        float elapsedTime = 0;

        // Lerp clamps its factor at 1, so once elapsed time reaches m_bounceTime, z lands exactly
        // on the destination and the loop exits. With a zero height neither loop runs.
        while(m_currentZ > bounceDestination)
        {
            m_currentZ = Mathf.Lerp(bounceSource, bounceDestination, elapsedTime / m_bounceTime);
            UpdateTransform();
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        bounceSource = m_currentZ;
        bounceDestination = bounceSource + m_targetZ;
        // Starting two frames in keeps the first return step from being zero. Lerping from the
        // moving current value makes the return slow down as it nears the start height.
        elapsedTime = Time.deltaTime * 2f;

        while (m_currentZ < bounceDestination)
        {
            m_currentZ = Mathf.Lerp(m_currentZ, bounceDestination, elapsedTime / m_bounceTime);
            UpdateTransform();
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        m_currentBounces++;

        if (m_currentBounces >= m_numberOfBounces)
        {
            if(m_repeating)
            {
                m_currentBounces = 0;
                LaunchFirstBounce();
            }
            else if (m_destroyWholeGameObject)
                Destroy(gameObject);
            else
                Destroy(this);
        }
        else
        {
            // Each further bounce is 70% of the last: with a start height of 2 and three bounces,
            // the heights are 2, 1.4 and 0.98. A repeat starts again from the full height.
            m_targetZ *= 0.7f;
            BounceUp();
        }
    }

    void UpdateTransform()
    {
        if(m_applyToParent)
            transform.parent.position = new Vector3(transform.parent.position.x, transform.parent.position.y, m_currentZ);
        else
            transform.position = new Vector3(transform.position.x, transform.position.y, m_currentZ);
    }

    /// <summary>
    /// Lets the current cycle finish, after which the object or the component is destroyed.
    /// </summary>
    public void StopRepeating()
    {
        m_repeating = false;
    }

    public void OverrideRepeating()
    {
        m_repeating = true;
    }
}
