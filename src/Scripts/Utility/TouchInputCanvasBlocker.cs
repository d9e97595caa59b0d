/*
 * While enabled, registers its RectTransform's screen area with TouchSceneQuery so touches inside
 * it can be treated as blocked.
 */
using UnityEngine;

public class TouchInputCanvasBlocker : MonoBehaviour
{
    #region Member Variables

    // Private Variables.
    private RectTransform m_canvasRect;

	#endregion

    #region Implimentation

    void Start()
    {
        Utility.GetRequiredComponent<RectTransform>(gameObject, ref m_canvasRect);
    }

    public bool IsBlockingTouch(Touch touch)
    {
        // No camera is passed, which matches a screen-space overlay canvas.
        return RectTransformUtility.RectangleContainsScreenPoint(m_canvasRect, touch.position);
    }

    void OnEnable()
    {
        TouchSceneQuery.ActivateCanvasBlocker(this);
    }

    void OnDisable()
    {
        TouchSceneQuery.DeactivateCanvasBlocker(this);
    }

	#endregion
}
