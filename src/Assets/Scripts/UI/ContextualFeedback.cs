/*
 * Shows a short popup message on a UI canvas by instantiating a prefab, anchoring it near the
 * bottom of the canvas and filling its text from the chosen message. Callers normally go through
 * the static ShowMessage, which uses one shared instance: the first instance whose Start runs, or
 * else one found under a Canvas returned by FindObjectOfType. ShowMessage clamps the horizontal
 * position so the box stays on the canvas, picks an alignment, stores the location and message on
 * that instance, then calls SpawnContextualFeedback. Each spawn destroys the previous popup, so
 * one instance shows at most one message at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContextualFeedback : MonoBehaviour {

    public GameObject m_contextualFeedbackPrefab;
    public enum Message
    {
        AbilityNotReady,
        AbilityYourTurnOnly,
        AbilityHeroDead,
        ExhaustedUnit,
        CannotFlickEnemy,
        NotYourTurn,
        TapFlickMessage
    }

    public Message m_contextualFeedback;

    public enum Alignment
    {
        LeftAligned,
        RightAligned,
        CentreAligned
    }

    public Alignment m_contextualAlignment = Alignment.CentreAligned;

    public bool m_spawnOnStart = false;
    public Vector3 m_spawnLocation;

    public bool m_objectInWorldSpace = false;
    public GameObject m_feedbackObject;

    public Canvas m_canvas;

    /// <summary>
    /// Shared instance used by ShowMessage; set by the first Start to run, or looked up lazily
    /// while still null.
    /// </summary>
    private static ContextualFeedback s_feedback = null;

	private void Start () {
        if(s_feedback == null)
        {
            s_feedback = this;
        }

        if (m_spawnOnStart)
        {
            SpawnContextualFeedback();
        }
	}

    /// <summary>
    /// Turns a world position into an offset from the canvas centre, using the camera's viewport
    /// point, which runs from 0 to 1 on each axis.
    /// </summary>
    public Vector2 WorldObjectToCanvas(Vector3 worldObjectPosition, Canvas drawingCanvas)
    {
        RectTransform canvasPosition = drawingCanvas.GetComponent<RectTransform>();
        Vector2 viewportPosition = Camera.main.WorldToViewportPoint(worldObjectPosition);

        // The viewport value is scaled by 0.75 of the canvas size and then shifted by half of that
        // span. On an 800-wide canvas, viewport x 0.5 gives 0 and viewport x 1 gives 600 - 300 =
        // 300.
        Vector2 proportionalPosition = new Vector2((viewportPosition.x * canvasPosition.sizeDelta.x * 0.75f) - (canvasPosition.sizeDelta.x * 0.75f * 0.5f), (viewportPosition.y * canvasPosition.sizeDelta.y * 0.75f) - (canvasPosition.sizeDelta.y * 0.75f * 0.5f));

        return proportionalPosition;
    }

    public void SpawnContextualFeedback()
    {
        // For world-space targets the stored location is replaced by its canvas offset, raised 100
        // units and shifted by the parent's position, so the value used below is already in canvas
        // terms.
        if (m_objectInWorldSpace)
        {
            Vector2 canvasPos = WorldObjectToCanvas(m_spawnLocation, m_canvas);
            m_spawnLocation = new Vector3(canvasPos.x, canvasPos.y + 100, 0) + this.transform.parent.position;
        }

        // Removing the earlier popup keeps only one on screen per instance.
        if (m_feedbackObject != null)
        {
            Destroy(m_feedbackObject);
        }
        m_feedbackObject = Instantiate(m_contextualFeedbackPrefab, m_spawnLocation, new Quaternion(), m_canvas.transform);

        RectTransform feedbackTransform = m_feedbackObject.GetComponent<RectTransform>();
        // All three cases keep a centred pivot and put both anchors at the same point, 15% of the
        // way up the parent. Only the horizontal anchor differs (left edge, right edge or centre),
        // so m_spawnLocation is read as an offset from that point.
        if (m_contextualAlignment == Alignment.LeftAligned)
        {
            feedbackTransform.pivot = new Vector2(0.5f, 0.5f);
            feedbackTransform.anchorMin = new Vector2(0, 0.15f);
            feedbackTransform.anchorMax = new Vector2(0, 0.15f);
        }
        else if (m_contextualAlignment == Alignment.RightAligned)
        {
            feedbackTransform.pivot = new Vector2(0.5f, 0.5f);
            feedbackTransform.anchorMin = new Vector2(1f, 0.15f);
            feedbackTransform.anchorMax = new Vector2(1f, 0.15f);
        }
        else
        {
            feedbackTransform.pivot = new Vector2(0.5f, 0.5f);
            feedbackTransform.anchorMin = new Vector2(0.5f, 0.15f);
            feedbackTransform.anchorMax = new Vector2(0.5f, 0.15f);
        }

        feedbackTransform.anchoredPosition = m_spawnLocation;
        Debug.Log(m_spawnLocation);

        // Assumes the prefab has a SuperTextMesh somewhere in its hierarchy.
        SuperTextMesh text = m_feedbackObject.GetComponentInChildren<SuperTextMesh>();
        text.Text = GetRelevantMessage();
    }

    /// <summary>
    /// Three messages come from localization keys and the rest are fixed English strings. Any value
    /// without its own case, such as AbilityYourTurnOnly, gets the generic default text.
    /// </summary>
    public string GetRelevantMessage()
    {
        switch (m_contextualFeedback)
        {
            case Message.AbilityNotReady:
                {
                    return GetLocalization.GetString("CONTEXTUALFEEDBACK_ABILITYNOTREADY");
                }
            case Message.AbilityHeroDead:
                {
                    return GetLocalization.GetString("CONTEXTUALFEEDBACK_ABILITYHERODEAD");
                }
            case Message.ExhaustedUnit:
                {
                    return GetLocalization.GetString("CONTEXTUALFEEDBACK_EXHAUSTEDUNIT");
                }
            case Message.CannotFlickEnemy:
                {
                    return "You cannot move enemy units";
                }
            case Message.NotYourTurn:
                {
                    return "It is not your turn";
                }
            case Message.TapFlickMessage:
                {
                    return "Flick your heroes to attack";
                }
            default:
                {
                    return "Unable to perform that action";
                }
        }
    }

    /// <summary>
    /// Entry point for showing a message from anywhere; it does nothing if no instance can be
    /// found.
    /// </summary>
    public static void ShowMessage(Vector3 position, Message message)
    {
        if (s_feedback != null)
        {
            Debug.Log(s_feedback.m_canvas.scaleFactor);
        }
        if (s_feedback == null)
        {
            Canvas canvas = FindObjectOfType<Canvas>();
            s_feedback = canvas.gameObject.GetComponentInChildren<ContextualFeedback>();
        }
        if (s_feedback != null)
        {
            float scaleFactor = s_feedback.m_canvas.scaleFactor;
            // Dividing by the canvas scale factor puts the position in canvas units before it is
            // compared with the canvas and prefab widths.
            Vector3 worldPos = position / scaleFactor;
            float boxwidth = s_feedback.m_contextualFeedbackPrefab.GetComponent<RectTransform>().rect.width;
            
            float width = s_feedback.m_canvas.GetComponent<RectTransform>().rect.width;
            float leftMin = boxwidth / 2;
            float rightMax = width - (boxwidth / 2);

            

            // Example with a 200-wide box on a 1000-wide canvas: x 50 is below 100 and becomes 100
            // from the left edge. x 950 is above 900 and becomes -100 from the right edge, with
            // right alignment. x 500 stays 500, measured from the left anchor.
            s_feedback.m_contextualAlignment = Alignment.LeftAligned;
            float xValue = worldPos.x;
            if (worldPos.x < leftMin)
            {
                xValue = boxwidth / 2;
            }
            else if (worldPos.x > rightMax)
            {
                xValue = -boxwidth / 2;
                s_feedback.m_contextualAlignment = Alignment.RightAligned;
            }

            Vector3 spawnPosition = new Vector3(xValue, worldPos.y, worldPos.z);

            s_feedback.m_spawnLocation = spawnPosition;
            s_feedback.m_contextualFeedback = message;
            s_feedback.SpawnContextualFeedback();
        }
    }
}
