using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

// Accepts flick inputs and flicks the character.

public class FlickController : MonoBehaviour
{
	[Header("Fast Flick")]
    public float m_minFastFlickPower = 1.0f;
    public float m_maxFastFlickPower = 20.0f;
    public float m_flickVelocityForMinPower = 50.0f;
    public float m_flickVelocityForMaxPower = 250f;
    public float m_backwardFlickForceAssistance = 0f;

    [Header("Aim Flick")]
    public float m_powerScale = 1.5f;
    public float m_powerSquaredScale = 0.5f;

    // Actions are invoked with ( Vector3 flickDirection, float flickPower, Vector3 worldPosition ); the most recently added action is the active one.
    // Added actions can be removed by RemoveFlickAction with the same action - useful for toggling specific actions.
    private List<UnityAction<Vector3, float, Vector3>> m_flickActionSet = new List<UnityAction<Vector3, float, Vector3>>();

    // The duration that the player has held their finger down to stay within a flick.
    private float m_flickDuration = -1f;

    // Screen position of initial touch. 
    private Vector2 m_screenStartPos;

    // Screen position of dragged position.
    private Vector2 m_screenEndPos;

    // World space position of starting flick.
    private Vector3 m_flickStartPos;

    // World space position of current point in the flick.
    private Vector3 m_flickCurrentPos;

    // World space position of ending flick.
    private Vector3 m_flickEndPos;

    private bool m_leftDeadZone = false;

    private TouchResponder m_responder;
    private Character m_character;

    // Constants.
    private const float m_minAimFlickPower = 1.0f;
    private const float m_maxAimFlickPower = 200.0f;

    /// <summary>
    /// m_maxAimForce also serves as the segment extension factor in GetScreenFlickRatio.
    /// </summary>
    private const float m_minAimForce = 130.0f; // Roughly how far the character can flick from a standstill.
    private const float m_maxAimForce = 10000.0f;

    private const float m_minQuickFlickDuration = 0.05f;
    private const float m_maxQuickFlickDuration = 0.5f;

    private const float m_minQuickFlickMagnitude = 0.0f;
    private const float m_maxQuickFlickMagnitude = 20.0f;

    private const float m_minQuickFlickMultiplier = 1.0f;
    private const float m_maxQuickFlickMultiplier = 6.0f;

    // Hack - defines when a flick has gone off the screen.
    private const float m_maxScreenHeightForFlickRatio = 0.5f;

    /// <summary>
    /// A horizontal plane through the origin. Every screen touch is projected onto it.
    /// </summary>
    public static Plane s_floorPlane = new Plane(Game.UP_AXIS, 0.0f);

    #region implementation

    void Start()
    {
        Utility.GetRequiredComponent<TouchResponder>(gameObject, ref m_responder);
        Utility.GetRequiredComponent<Character>(gameObject, ref m_character);
        
        m_responder.RegisterAction(TouchEvent.Down, OnFlickStart);
        m_responder.RegisterAction(TouchEvent.DragEnd, OnFlickEnd);
        m_responder.RegisterAction(TouchEvent.Dragged, OnFlickMove);
    }

    void Update()
    {
        // Time only accumulates while the drag is outside the dead zone, so time spent inside it
        // never counts toward aim mode.
        if (m_flickDuration < 0f || !m_leftDeadZone)
        {
            return;
        }

        Game game = Game.Get();

        m_flickDuration += Time.deltaTime;
        if ( m_flickDuration >= game.aimFlickTriggerDuration )
        {
            // Once aim mode starts, the flick origin becomes the character's position rather than
            // the touched point. This repeats every frame.
            m_flickStartPos = transform.position;

            AimAssistant aimAssist = AimAssistant.Get();
            aimAssist.Show(m_flickStartPos);
            aimAssist.SetDeadZoneRadius(game.flickDeadZoneRadius);
            UpdateAimFeedback();
        }
    }

    UnityAction<Vector3, float, Vector3> GetActiveAction()
    {
        // Throws if no action has been added. At least one must be present before a flick ends
        // outside the dead zone.
        return m_flickActionSet[m_flickActionSet.Count - 1];
    }

    public bool HasQueuedFlickAction()
    {
        // More than one entry means an action is stacked on top of the base action.
        return m_flickActionSet.Count > 1;
    }
    
    public void OnFlickStart(Touch touch, TouchHandlerState handlerState)
    {
        // An exhausted character can be flicked only while a queued action exists.
        if (m_character.isExhausted && !HasQueuedFlickAction())
        {
            return;
        }

        m_screenStartPos = touch.position;

        float enter;
        Ray screenRay = Camera.main.ScreenPointToRay(m_screenStartPos);
        s_floorPlane.Raycast(screenRay, out enter);
        m_flickStartPos = screenRay.GetPoint(enter);

        m_flickDuration = 0f;

        handlerState.handled = true;
    }

    public void OnFlickEnd(Touch touch, TouchHandlerState handlerState)
    {
        if (m_flickDuration < 0f)
        {
            // Ignores releases of touches that OnFlickStart rejected.
            return;
        }

        if (m_leftDeadZone == true)
        {
            // Only handled if we know we've flicked someone. Also, flicking the character.
            // This stops UI etc from getting blocked.
            handlerState.handled = true;

            // Final drag was released, so we update it one more time.
            m_screenEndPos = touch.position;

            float enter;
            Ray screenRay = Camera.main.ScreenPointToRay(m_screenEndPos);
            s_floorPlane.Raycast(screenRay, out enter);
            m_flickEndPos = screenRay.GetPoint(enter);
            
            Game game = Game.Get();
            Vector3 flickDirection = m_flickEndPos - m_flickStartPos;
            float flickMagnitude = flickDirection.magnitude;

            float screenFlickRatio = GetScreenFlickRatio(m_screenStartPos, m_screenEndPos);
            // Scales the 20-unit cap by how far the drag went toward the screen edge. A ratio of
            // 0.5 gives a cap of 10.
            float maxQuickMagnitude = m_maxQuickFlickMagnitude * screenFlickRatio;

            // Only trigger the flick if it is away from where their initial flick was.
            // Also, determine what type of flick this is!
            bool isQuickFlick = m_flickDuration < game.aimFlickTriggerDuration;

            float flickMagnitudeScaled = flickMagnitude;
            if (!isQuickFlick)
            {
                // Aim flicks are scaled before the dead zone test. With the default scales, a
                // magnitude of 4 gives 4*1.5 + 16*0.5 = 14.
                flickMagnitudeScaled = CalculateScaledFlickMagnitude( flickMagnitude );
            }

            if ( flickMagnitudeScaled > game.flickDeadZoneRadius )
            {
                // Normalized by the raw magnitude, which is nonzero here whenever the dead zone
                // radius is not negative.
                flickDirection = flickDirection / flickMagnitude;
                float flickPower = 0.0f;
                if (isQuickFlick)
                {
                    // This check is added for children who can only 
                    // generate flick power in the direction they are facing.
                    if (m_backwardFlickForceAssistance > 0.0f)
                    {
                        Vector3 forwardAxis = Game.FORWARD_AXIS;
                        float angleToForwardAxis = Vector3.Angle(forwardAxis, flickDirection);
                        if (angleToForwardAxis > 90.0f)
                        {
                            // 90 degrees gives 0 and 180 gives 1. At 135 degrees with assistance
                            // 1, the magnitude grows by half.
                            float percent = (angleToForwardAxis - 90f) / 90f;
                            flickMagnitudeScaled += (percent * m_backwardFlickForceAssistance) * flickMagnitudeScaled;
                        }
                    }

                    // The screen-based cap drives the quick multiplier, and the scaled world
                    // magnitude drives the base aim power.
                    flickPower = GetQuickFlickPower(maxQuickMagnitude, flickMagnitudeScaled);
                }
                else
                {
                    flickPower = GetAimFlickPower(flickMagnitudeScaled);
                }

                GetActiveAction().Invoke(flickDirection, flickPower, m_flickEndPos);

                Game.Get().RegisterCheckForEndOfTurn();
            }
        }

        // Runs on every tracked release, including ones inside the dead zone, so the aid is always
        // hidden.
        ResetFlick();
    }

    /// <summary>
    /// Returns drag length divided by the distance from the start to the screen edge along the drag
    /// direction. That distance is capped at half the screen height. For example, on a
    /// 1000-pixel-high screen, a 250-pixel drag from the center gives 250/500 = 0.5.
    /// </summary>
    float GetScreenFlickRatio(Vector2 startPos, Vector2 endPos)
    {
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);

        Vector2 screenFlickDir = endPos - startPos;
        Vector2 screenBoundedFlickEnd;
        // Extending the drag by 10000 times makes the segment reach the screen edge.
        Utility.LineRectIntersect(startPos, startPos + screenFlickDir * m_maxAimForce, screenBounds, out screenBoundedFlickEnd);
        Vector2 boundedScreenFlickDir = (screenBoundedFlickEnd - startPos);

        float screenFlickMagnitude = screenFlickDir.magnitude;    
        float boundedScreenFlickMagnitude = Mathf.Min(boundedScreenFlickDir.magnitude, Screen.height * m_maxScreenHeightForFlickRatio);

        if (boundedScreenFlickMagnitude == 0.0f)
        {
            // Avoids dividing by zero when no bounded distance exists.
            return 0f;
        }

        return Mathf.Clamp(screenFlickMagnitude / boundedScreenFlickMagnitude, 0f, 1f);
    }

    float CalculateScaledFlickMagnitude(float flickMagnitude)
    {
        return (flickMagnitude * m_powerScale) + (flickMagnitude * flickMagnitude) * m_powerSquaredScale;
    }

    public void OnTouchUp(Touch touch, TouchHandlerState handlerState)
    {
    }

    public void OnFlickMove(Touch touch, TouchHandlerState handlerState)
    {
        // Moves are still consumed while an action is queued, even when no flick is in progress.
        if ( m_flickDuration < 0f && !HasQueuedFlickAction() )
        {
            return;
        }

        handlerState.handled = true;

        float enter;
        Ray screenRay = Camera.main.ScreenPointToRay(touch.position);
        s_floorPlane.Raycast(screenRay, out enter);
        m_flickCurrentPos = screenRay.GetPoint(enter);

        UpdateAimFeedback();
    }

    public Vector3 GetCurrentPos()
    {
        return m_flickCurrentPos;
    }

    public void UpdateAimFeedback()
    {
        Vector3 flickDirection = m_flickCurrentPos - m_flickStartPos;
        float flickMagnitude = flickDirection.magnitude;

        Game game = Game.Get();
        // This flag gates the aim timer in Update.
        m_leftDeadZone = flickMagnitude > game.flickDeadZoneRadius;

        AimAssistant aimAssist = AimAssistant.Get();
        if (aimAssist.isShowing)
        {
            aimAssist.AimArrowTowards(m_flickCurrentPos);
            aimAssist.SetAimArrowLength(CalculateScaledFlickMagnitude(flickMagnitude));
            aimAssist.SetOutOfDeadZone(m_leftDeadZone);
        }
    }

    void ResetFlick()
    {
        m_leftDeadZone = false;
        m_flickDuration = -1f;

        AimAssistant.Get().Hide();
    }

    public bool IsBeingFlicked()
    {
        return m_flickDuration >= 0f;
    }

    public float GetFastFlickPower(float magnitude)
    {
        float velocity = magnitude / m_flickDuration;

        // Maps velocity 50 to 250 onto 0 to 1. For example, 150 units per second gives 0.5, a
        // multiplier of 10.5, and 1050 before drag adjustment.
        float velocityPowerPercent = Mathf.Clamp((velocity - m_flickVelocityForMinPower) / (m_flickVelocityForMaxPower - m_flickVelocityForMinPower), 0, 1);
        float powerMultiplierRange = (m_maxFastFlickPower - m_minFastFlickPower);

        float powerMultiplier = m_minFastFlickPower + (powerMultiplierRange * velocityPowerPercent);
        return powerMultiplier * 100f * GetDragAdjustment();
    }

    public float GetQuickFlickPower(float magnitude, float aimMagnitude)
    {
        float aimPower = GetAimFlickPower(aimMagnitude);
        // Equals 1 at 0.05 s or less and 0 at 0.5 s or more. For example, at 0.275 s with
        // magnitude 10: 0.5 * 0.5 = 0.25, and the multiplier is 1 + 0.25*5 = 2.25 times aim power.
        float percentTowardsQuickFlick = 1 - Mathf.Clamp((m_flickDuration - m_minQuickFlickDuration) / (m_maxQuickFlickDuration - m_minQuickFlickDuration), 0, 1);
        float flickMagnitudePct = Mathf.Clamp((magnitude / m_maxQuickFlickMagnitude), 0, 1);
        
        float multiplyerRange = (m_maxQuickFlickMultiplier - m_minQuickFlickMultiplier);

        float flickMagnitudePctModified = percentTowardsQuickFlick * flickMagnitudePct;

        float powerMultiplier = aimPower * ( m_minQuickFlickMultiplier + (flickMagnitudePctModified * multiplyerRange));
        return powerMultiplier;
    }

    // To fix flicks getting exponentially 'TOO MUCH' stronger with low drags, we add a magic value.
    // This magic value is here to make sure we're a bit more consistent with power.
    // Character power is relative to their drag.
    public float GetDragAdjustment()
    {
        float drag = GetComponent<Rigidbody2D>().drag;
        if (drag < 0.3)
        {
            // Halves drag below 0.3 and adds 0.15, so 0.1 becomes 0.2. At 0.3 both branches give
            // 0.3, so there is no jump.
            drag = 0.15f + drag / 2;
        }

        return drag;
    }

    public float GetAimFlickPower(float magnitude)
    {
        // Power of flick correct.
        float aimFlickRange = m_maxAimFlickPower - m_minAimFlickPower;
        float flickPercent = (magnitude - m_minAimFlickPower) / aimFlickRange;
        flickPercent = Mathf.Clamp(flickPercent, 0f, 1f);

        // Linear from 130 at magnitude 1 to 10000 at magnitude 200. For example, 100.5 gives 5065
        // before drag adjustment.
        return (m_minAimForce + flickPercent * (m_maxAimForce - m_minAimForce)) * GetDragAdjustment();
    }

    public void AddFlickAction( UnityAction<Vector3, float, Vector3> action, GameObject targetReticulePrefab )
    {
        // The last added action is the active one. Duplicates are allowed, and List.Remove drops
        // only the first match.
        m_flickActionSet.Add( action );

        if (targetReticulePrefab != null)
        {
            // Change the aim's target reticule.
            AimAssistant aim = AimAssistant.Get();
            aim.SetTargetReticule(targetReticulePrefab);
        }
    }

    public void RemoveFlickAction( UnityAction<Vector3, float, Vector3> action )
    {
        m_flickActionSet.Remove( action );

        // Change the aim's target reticule.
        AimAssistant aim = AimAssistant.Get();
        // Clears the reticule even when other actions remain.
        aim.SetTargetReticule(null);
    }

    #endregion       
}
