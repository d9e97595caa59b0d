/*
 * Shows a countdown to a target Unix timestamp in seconds, redrawing the text every frame and
 * setting m_timerFinished once the target has passed. When no text component is assigned, it is
 * taken from the same object at start.
 */
using UnityEngine;
using System;

public class CountDownToFinishTraining : MonoBehaviour {

    public int m_targetTime = 1490400000;
    public int targetTime
    {
        get { return m_targetTime; }
        set { m_targetTime = value; }
    }

    public DateTime m_targetDateTime;

    public SuperTextMesh m_timeDisplay;

    public bool m_timerFinished;

    private int m_timeRemaining;

    // Use this for initialization
    void Start () {
        if(m_timeDisplay == null)
        {
            m_timeDisplay = GetComponent<SuperTextMesh>();
            if(m_timeDisplay == null)
            {
                Debug.LogError("Training Countdown Timer Missing Text Component");
            }
        }
	}

    /// <summary>
    /// Pads values 0 to 9 to two digits; larger values, including hours above 99, print as they
    /// are.
    /// </summary>
    private string AddLeadingZero(int value)
    {
        if (value <= 9)
        {
            return "0" + value.ToString();
        }
        else
        {
            return value.ToString();
        }
    }

    // Update is called once per frame
    void Update () {
        // Remaining seconds follow the device clock in UTC.
        m_timeRemaining = m_targetTime - GetCurrentTimestamp();

        // A remaining time of exactly 0 still takes the else branch, shows 00s and leaves
        // m_timerFinished false.
        if (m_timeRemaining < 0)
        {
            m_timerFinished = true;
            m_timeDisplay.Text = "00:00:00";
        }
        else
        {
            m_timerFinished = false;

            int hours = Mathf.FloorToInt(m_timeRemaining / 3600);
            int minutes = (m_timeRemaining % 3600) / 60;
            int seconds = (m_timeRemaining % 3600) % 60;

            string timeString = string.Empty;

            // Leading units are dropped while they are zero: 3725 seconds shows 01:02:05, 125
            // shows 02:05 and 45 shows 45s.
            if (hours > 0)
            {
                timeString += AddLeadingZero(hours) + ":";
            }

            if (minutes > 0 || hours > 0)
            {
                timeString += AddLeadingZero(minutes) + ":";
            }

            if(timeString == string.Empty)
            {
                timeString += AddLeadingZero(seconds);
                timeString += "s";
            }
            else
            {
                timeString += AddLeadingZero(seconds);
            }

            m_timeDisplay.Text = timeString;
        }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, truncated to int so it can be compared with
    /// m_targetTime.
    /// </summary>
    private static int GetCurrentTimestamp()
    {
        DateTime utcRef = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return (int)(DateTime.UtcNow - utcRef).TotalSeconds;
    }
}
