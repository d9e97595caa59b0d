/*
 * Plays a single pulse on this object's own scale: it eases up from the starting scale toward
 * m_maxScale, bounces back down with shrinking height, then removes this component when m_duration
 * has passed.
 */
using UnityEngine;

public class LookAtMeAnimation : MonoBehaviour
{
    private Vector3 m_originalScale;
    private float m_timePassed;
    public float m_duration = 1f;
    public float m_riseTime = 0.1f;
    public int m_numBounces = 3;
    public float m_bounceChangeMultiplier = 0.7f;
    public Vector3 m_maxScale = new Vector3(1.5f,1.5f,1.5f);


    void Start()
    {
        m_originalScale = transform.localScale;
    }

    void Update()
    {
        m_timePassed += Time.deltaTime;
        float precalc = Mathf.Clamp(m_timePassed / m_duration, 0f , 1f);

        // With the defaults (duration 1, rise 0.1), at 0.05 s normalized is 0.5, and 1 - cos(π/4)
        // ≈ 0.29 of the way to m_maxScale.
        if (precalc < m_riseTime)
        {
            float normalized = Mathf.Clamp(precalc / m_riseTime, 0f, 1f);
            transform.localScale = Vector3.Lerp(m_originalScale, m_maxScale, (1f - Mathf.Cos(normalized * Mathf.PI* 0.5f)));
        }
        else if (precalc < 1f)
        {
            float normalized = Mathf.Clamp((precalc - m_riseTime) / (m_duration - m_riseTime) , 0f, 1f);
            // |cos| starts at full height and is damped to 1 - m_bounceChangeMultiplier; with 3
            // bounces it touches the original scale at one third and at the end.
            transform.localScale = Vector3.Lerp(m_originalScale, m_maxScale, Mathf.Abs(Mathf.Cos(normalized * Mathf.PI * 0.5f * m_numBounces)) * (1f - normalized * m_bounceChangeMultiplier));
        }
        else
        {
            transform.localScale = Vector3.one;
            Destroy(this);
        }

    }




}
