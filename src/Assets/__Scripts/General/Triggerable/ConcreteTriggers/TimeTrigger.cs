/*
 * Fires the inherited Trigger on a repeating, optionally randomised period: Update adds frame time
 * against the current period, and ResetTrigger carries any overshoot forward and picks the next
 * period.
 */
using UnityEngine;

public class TimeTrigger : BaseTrigger
{

    [Header("Time Trigger")]
    public float m_timeToTrigger = 60.0f;
    public float m_initialDelay = 0.0f;

    [Tooltip("Must be >= 0.  This is an amount to vary above or below the base time to trigger, recalculated every trigger.")]
    public float m_randomVariance = 0.0f;


    // Private variables
    private float m_timeToTriggerThisTime;
    private float m_timeSoFar;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // Starting negative adds m_initialDelay before the first period counts.
        m_timeSoFar = -m_initialDelay;
    }

    protected override void ResetTrigger()
    {
        // Overshoot is kept: a period of 2 with 2.3 elapsed leaves 0.3, so the next firing is not
        // late.
        if(m_timeToTriggerThisTime > 0.0f && m_timeSoFar > m_timeToTriggerThisTime)
        {
            // This is only done to make disappear at a steady period
            m_timeSoFar %= m_timeToTriggerThisTime;
        }
        else
        {
            m_timeSoFar = 0.0f;
        }

        // A base of 60 with variance 5 gives 55 to 65; a result of 0 or less stops Update from
        // firing.
        m_timeToTriggerThisTime = m_timeToTrigger + Random.Range(-m_randomVariance, m_randomVariance);
	
    }

    // Update is called once per frame
    void Update()
    {

        // The period stays 0 until ResetTrigger first runs, so no time builds up before then.
        if (m_timeToTriggerThisTime <= 0.0f)
        {
            return;
        }

        m_timeSoFar += Time.deltaTime;
        if (m_timeSoFar >= m_timeToTriggerThisTime)
        {
            Trigger();
        }
    }


    protected virtual void OnValidate()
    {
        // Update label in the editor
        Transform label = transform.FindChild("EditorVisual/Texture/Label");
        if (label != null)
        {
            TextMesh mesh = label.GetComponent<TextMesh>();
            if (mesh != null)
            {
                mesh.text = m_timeToTrigger.ToString();
                if(m_randomVariance>0.0f)
                {
                    mesh.text += "+/-";
                }
            }
        }
    }
}
