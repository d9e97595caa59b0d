/*
 * Counts incoming Trigger calls and passes one on to the base trigger only once m_countToTrigger
 * is reached, first notifying any GameEventResponder with OnCountTrigger. The base reset then
 * zeroes the count.
 */
using UnityEngine;
using UnityEngine.Events;

public class CountTrigger : BaseTrigger
{
    [Header("Count Trigger")]
    public int m_countToTrigger = 1;
    private int m_currentCount = 0;

    protected override void ResetTrigger()
    {
        m_currentCount = 0;
    }

    public override void Trigger()
    {
        ++m_currentCount;
        // With m_countToTrigger 3, the first two calls only increment. The third fires and, if
        // repetitions remain, ResetTrigger starts the count again at 0.
        if (m_currentCount >= m_countToTrigger)
        {
            GameEventResponder responder = GetComponent<GameEventResponder>();
            if(responder != null)
            {
                responder.TriggerEvent(GameEventTrigger.OnCountTrigger, gameObject);
            }

            base.Trigger();
        }
    }

    protected virtual void OnValidate()
    {

        Transform labelTrans = transform.FindChild("EditorVisual/Texture/Label");
        if (labelTrans != null)
        {
            TextMesh textMesh = labelTrans.GetComponent<TextMesh>();
            if (textMesh != null)
            {
                textMesh.text = m_countToTrigger.ToString();
            }
        }
    }
}
