using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TouchResponder : MonoBehaviour
{
    // All actions in this dictionary are listeners for the c# event TriggerTouchEvent.
    public Dictionary<TouchEvent, UnityAction<Touch, TouchHandlerState>> m_eventMap = new Dictionary<TouchEvent, UnityAction<Touch, TouchHandlerState>>();

    // Currently not calibrated.
    public float m_moveUpdateFrequency = 0.1f; // Time between hover events!
    /// <summary>
    /// Both thresholds default to 0, which allows drags from the first moved frame.
    /// </summary>
    public float m_moveHeldThreshold; // Amount of time a responder will have the touch held for before we treat it as a drag.
    public float m_moveDistanceThreshold; // Amount of distance a responder will have to check on move.

    // Adjusts the touch bounds that surround this touch responder.
    // 1 is the default of the application for your device.
    // A touch bounds scale of 2 will be twice the default size of the touch bounds.
    public float m_touchBoundsScale = 1.0f;

    // This enumeration defines behavior regarding input touches that are handled and blocked by this touch responder.
    // This change might seem arbitrary, but it is done to support blocking behavior of more finally detailed responders.
    public enum BlockingMode
    {
        NeverBlocksInput, // Simple case where this responder never blocks any touches that overlap it.
        BlocksOnHandle, // Advanced case where this responder will block touches that are handled by this particular responder.
        BlocksIfEventTriggered, // Complex case where this responder will block touches that result in input events being triggered.
        AlwaysBlocks, // Case where this responder always blocks input.
    }

    // Whether or not we block while being touched ( within the touch bounds ).
    public BlockingMode m_blockingMode = BlockingMode.NeverBlocksInput;

    // State for current touch.
    private bool m_beganInFocus;
    private bool m_isTouchOver = false;
    private bool m_isInFocusThisFrame;
    private bool m_isHeld;
    /// <summary>
    /// Advances every frame in Update, touched or not. It throttles Hover events.
    /// </summary>
    private float m_timeSinceLastMoveUpdate = 0f;
    private float m_touchDownDuration;
    private Vector2 m_firstTouchPos;

    #region Implementation

    public float touchBoundsScale
    {
        get { return m_touchBoundsScale; }
    }

    void Start()
    {
        TouchSceneQuery.RegisterResponder(this);
    }

    void OnDestroy()
    {
        TouchSceneQuery.RemoveResponder(this);
    }

    void Update()
    {
        m_timeSinceLastMoveUpdate += Time.deltaTime;
    }

    /// <summary>
    /// Handles events that don't need the touch to be over this responder: Held, Dragged, Left and
    /// DragEnd. Handled is cleared so blocking reflects only this call's events, then restored.
    /// </summary>
    public void UpdateTouchState(Touch touch, TouchHandlerState handlerState)
    {
        // Always store previous handled state.
        bool hadHandledEvents = handlerState.handled;
        handlerState.handled = false;

        // Handle any touches we may have registered having +duration
        if (IsTouchHolding(touch))
        {
           // Down time accumulates only here. It is reset when the touch ends.
           m_touchDownDuration += Time.deltaTime;
            // m_isHeld makes Held fire once per touch.
            if (m_touchDownDuration >= TouchSceneQuery.heldDuration && !m_isHeld)
            {
                TriggerTouchEvent(TouchEvent.Held, touch, handlerState);
                if (m_isTouchOver == true)
                {
                    TriggerTouchEvent(TouchEvent.HeldOver, touch, handlerState);
                }

                m_isHeld = true;
            }
        }

        // Check for dragging.
        if (touch.phase == TouchPhase.Moved &&
            m_touchDownDuration >= m_moveHeldThreshold &&
            m_beganInFocus)
        {
            Vector2 dragDir = touch.position - m_firstTouchPos;
            // Scaled to screen density. For example, a threshold of 10 with a scalar of 2 gives 20
            // pixels, compared as 400 squared.
            float moveThreshold = TouchSceneQuery.pixelScalar * m_moveDistanceThreshold;
            float moveThresholdSquared = moveThreshold * moveThreshold;

            if (dragDir.SqrMagnitude() > moveThresholdSquared)
            {
                // Measured from the first touch position. It fires on every moved frame past the
                // threshold, not once.
                TriggerTouchEvent(TouchEvent.Dragged, touch, handlerState);
            }
        }

        // Check for left event.
        if (!m_isInFocusThisFrame && m_beganInFocus)
        {
            // Expects ResolveTouchFocus to have run earlier in the frame while the touch is over
            // this responder. Otherwise Left fires every frame.
            TriggerTouchEvent(TouchEvent.Left, touch, handlerState);
        }

        // Reset State!
        if (touch.phase == TouchPhase.Ended)
        {
            if (m_beganInFocus)
            {
                // Fires on any release of a touch that began here, even one that never dragged.
                // FlickController ends flicks on this.
                TriggerTouchEvent(TouchEvent.DragEnd, touch, handlerState);
            }

            m_isTouchOver = false;
            m_beganInFocus = false;
            m_isHeld = false;

            // Duration for this touch.
            m_touchDownDuration = 0;
        }

        // Frame dependent.
        m_isInFocusThisFrame = false;

        if (m_blockingMode == BlockingMode.BlocksOnHandle && handlerState.handled == true)
        {
            handlerState.blocked = true;
        }
        
        // Restore previous state.
        handlerState.handled = hadHandledEvents;
    }
       
    /// <summary>
    /// Handles events for a touch currently over this responder.
    /// </summary>
    public void ResolveTouchFocus(Touch touch, TouchHandlerState handlerState)
    {
        // We're still being touched!
        m_isInFocusThisFrame = true;

        // Always store previous handled state.
        bool hadHandledEvents = handlerState.handled;
        handlerState.handled = false;

        // Set us as always blocking if we're configured as such.
        if (m_blockingMode == BlockingMode.AlwaysBlocks)
        {
            handlerState.blocked = true;
        }

        // Always trigger a downed event.
        if (touch.phase == TouchPhase.Began)
        {
            m_beganInFocus = true;
            m_firstTouchPos = touch.position;

            TriggerTouchEvent(TouchEvent.Down, touch, handlerState);
        }
        // Handle holding and moving.
        else if (IsTouchHolding(touch))
        {
            // Entered fires only for touches that started elsewhere, and only once.
            if (!m_beganInFocus && m_isTouchOver == false)
            {
                m_isTouchOver = true;
                TriggerTouchEvent(TouchEvent.Entered, touch, handlerState);
            }

            if (m_timeSinceLastMoveUpdate >= m_moveUpdateFrequency)
            {
                TriggerTouchEvent(TouchEvent.Hover, touch, handlerState);
                m_timeSinceLastMoveUpdate = 0f;
            }
        }
        // Handle releasing/tapping/drag events.
        if (touch.phase == TouchPhase.Ended)
        {
            // First trigger up!
            TriggerTouchEvent(TouchEvent.Up, touch, handlerState);

            if (m_beganInFocus)
            {
                TriggerTouchEvent(TouchEvent.Released, touch, handlerState);
            }

            // Then determine whether or not it was a tap!
            Vector2 dragDir = touch.position - m_firstTouchPos;
            // A tap must be shorter than tapDuration and end within tapRadius of its first
            // position.
            if (m_touchDownDuration < TouchSceneQuery.tapDuration &&
                dragDir.sqrMagnitude <= TouchSceneQuery.tapRadiusSquared)
            {
                TriggerTouchEvent(TouchEvent.Tapped, touch, handlerState);
            }
        }

        // Configure whether or not we block based on the actions we took.
        if (m_blockingMode == BlockingMode.BlocksOnHandle && handlerState.handled == true)
        {
            handlerState.blocked = true;
        }

        // Restore previous handled state.
        handlerState.handled = hadHandledEvents;
	}

    public void TriggerTouchEvent(TouchEvent touchEvent, Touch touch, TouchHandlerState handlerState)
    {
        // Unregistered events do nothing and never block, even in BlocksIfEventTriggered.
        if (!m_eventMap.ContainsKey(touchEvent))
        {
            return;
        }

        m_eventMap[touchEvent].Invoke(touch, handlerState);

        bool alreadyHandled = handlerState.handled;

        // If we're configured as blocking if an event was triggered, we set this up.
        if (m_blockingMode == BlockingMode.BlocksIfEventTriggered)
        {
            handlerState.blocked = true;
        }

        // Second instance since events after may not be handled!
        if (m_blockingMode == BlockingMode.BlocksOnHandle && alreadyHandled == false && handlerState.handled == true)
        {
            handlerState.blocked = true;
        }
    }

    public void RegisterAction(TouchEvent touchEvent, UnityAction<Touch, TouchHandlerState> touchAction)
    {
        // One action per event. Registering again replaces the earlier action.
        m_eventMap[touchEvent] = touchAction;
    }


    #endregion

    #region Helpers

    /// <summary>
    /// Began and Ended do not count as holding.
    /// </summary>
    public static bool IsTouchHolding(Touch touch)
    {
        return touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved;
    }

    #endregion
}
