/*
 * Fakes touch input from the left mouse button with a list of Touch structs that callers read
 * through GetTouchCount and GetTouch. Each Update first drops touches that ended earlier. A press
 * then adds a Began touch at the mouse position, a release marks the first touch Ended, and
 * holding sets every touch to Moved or Stationary. An Ended touch stays readable until the next
 * Update removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchMouseSimulator : MonoBehaviour
{
    // Public Variables.
    public float m_stationaryThreshold;
    public TouchType m_touchType = TouchType.Direct; // Defaults to being a direct touch on the screen.
    public float m_pressure = 1.0f;
    public float m_radius = 1.0f;

    // Private variables.
    private List<Touch> m_touches = new List<Touch>();
    /// <summary>
    /// Squared once in Start so it can be compared with sqrMagnitude; changing
    /// m_stationaryThreshold later has no effect.
    /// </summary>
    private float m_stationaryThresholdSquared;
    private Vector3 m_lastMousePos;
    private Vector3 m_mouseDelta;

    #region Implementation

    // Use this for initialization
    void Start()
    {
        m_stationaryThresholdSquared = m_stationaryThreshold * m_stationaryThreshold;
    }

    // Update is called once per frame
    void Update()
    {
        m_touches.RemoveAll(touch => { return touch.phase == TouchPhase.Ended; });

        if (Input.GetMouseButtonDown(0))
        {
            Touch touch = new Touch();
            touch.phase = TouchPhase.Began;
            touch.pressure = m_pressure;
            touch.radius = m_radius;
            touch.tapCount = 1;
            // The id is the list count at creation, so it is 0 when the list is empty.
            touch.fingerId = m_touches.Count; // Hack - unique IDs!
            touch.type = m_touchType;
            touch.position = Input.mousePosition;
            touch.deltaTime = 0;

            // First time we've selected!
            m_lastMousePos = Input.mousePosition;

            m_touches.Add(touch);
        }
        else if (m_touches.Count > 0)
        {
            m_mouseDelta = Input.mousePosition - m_lastMousePos;
            m_lastMousePos = Input.mousePosition;

            // Releasing input
            if (!Input.GetMouseButton(0))
            {
                // Only index 0 is ended, which is the touch added by the press when the list held
                // nothing else.
                Touch releaseTouch = m_touches[0];
                releaseTouch.position = Input.mousePosition;
                releaseTouch.rawPosition = Input.mousePosition;
                releaseTouch.deltaPosition = m_mouseDelta;
                releaseTouch.deltaTime = Time.deltaTime;
                releaseTouch.phase = TouchPhase.Ended;
                m_touches[0] = releaseTouch;
            }
            else
            {
                // Touch was held.
                bool isMoving = false;
                // With a threshold of 2 (squared 4), a delta of (1, 1) has sqrMagnitude 2 and
                // stays Stationary, while (3, 0) gives 9 and becomes Moved.
                if (m_mouseDelta.sqrMagnitude > m_stationaryThresholdSquared)
                {
                    isMoving = true;
                }

                // Update all touch phases to be in correct state.
                for (int touchIndex = 0, touchEnd = m_touches.Count; touchIndex < touchEnd; ++touchIndex)
                {
                    // Touch is a struct, so each copy is changed and written back into the list.
                    Touch touch = m_touches[touchIndex];
                    if (isMoving)
                    {
                        touch.phase = TouchPhase.Moved;
                    }
                    else
                    {
                        touch.phase = TouchPhase.Stationary;
                    }

                    touch.deltaTime = Time.deltaTime;
                    touch.deltaPosition = m_mouseDelta;
                    touch.position = Input.mousePosition;
                    touch.rawPosition = Input.mousePosition;
                    m_touches[touchIndex] = touch;
                }
            }
        }
    }

    public int GetTouchCount()
    {
        return m_touches.Count;
    }

    public Touch GetTouch(int index)
    {
        return m_touches[index];
    }

    #endregion
}
