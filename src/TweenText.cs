/*
 * Counts a number shown in a TextMesh or SuperTextMesh from a start value to an end value over a
 * set time along an easing curve, in a coroutine started by StartTweeningText. Each step eases the
 * elapsed fraction, interpolates the value and writes it after the prefix. SuperTextMesh text also
 * grows from size 60 to 100. After the loop, the exact end value is written.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TweenText : MonoBehaviour
{
    public int m_startValue;
    public int startValue
    {
        get { return m_startValue; }
        set { m_startValue = value; }
    }

    public int m_endValue;
    public int endValue
    {
        get { return m_endValue; }
        set { m_endValue = value; }
    }

    public float m_tweenTime;
    public EasingFunctions.EasingMethod m_tweenEasingMethod;

    public string m_prefixText;

    public void StartTweeningText()
    {
        // Start, end and time are copied when this is called, so later changes do not affect a
        // running tween.
        StartCoroutine(TweenTextBetweenTwoInts(m_startValue, m_endValue, m_tweenTime, this.gameObject));
    }

    IEnumerator TweenTextBetweenTwoInts(int startValue, int endValue, float tweenTime, GameObject tweenTarget)
    {
        EasingFunctions.EasingFunction tweenFunction = EasingFunctions.Create(m_tweenEasingMethod);

        float timeElapsed = 0.0f;

        TextMesh textObj = tweenTarget.GetComponent<TextMesh>();
        SuperTextMesh stmText = tweenTarget.GetComponent<SuperTextMesh>();

        if (textObj == null && stmText == null)
        {
            Debug.LogError("Tween target does not have a Text Component");
            yield break;
        }

        int currentValue = startValue;

        float startFontSize = 60;
        float endFontSize = 100;

        while (timeElapsed < tweenTime)
        {
            // The fraction is read before time is added, so the first step shows the start value.
            // A zero or negative tweenTime skips the loop and shows the end value at once.
            float timeInterval = tweenFunction.InOut(timeElapsed / tweenTime);
            if (timeInterval > 1.0f)
            {
                timeInterval = 1.0f;
            }

            // Example: start 0, end 1000 and an eased fraction of 0.5 give 500. Values are
            // floored, then shown without sign and with digit grouping.
            currentValue = Mathf.FloorToInt(Mathf.Lerp((float)startValue, (float)endValue, timeInterval));
            timeElapsed += Time.deltaTime;

            if (stmText == null)
            {
                textObj.text = m_prefixText + Mathf.Abs(currentValue).ToString("n0");
            }
            else
            {
                stmText.Text = m_prefixText + Mathf.Abs(currentValue).ToString("n0");
                stmText.size = Mathf.Lerp(startFontSize, endFontSize, timeInterval);
            }

            yield return new WaitForFixedUpdate();
        }

        // The final write corrects any rounding; the font size stays at its last interpolated
        // value.
        if (stmText == null)
        {
            textObj.text = m_prefixText + Mathf.Abs(endValue).ToString("n0");
        }
        else
        {
            stmText.Text = m_prefixText + Mathf.Abs(endValue).ToString("n0");
        }
    }
}
