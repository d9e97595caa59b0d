/*
 * Turns the first touch into responder calls each frame, reading real touches or, on Windows and
 * macOS when one is assigned, a mouse simulator. Update keeps one gesture state from touch start
 * to end. It stops early while touch is blocked by the counter or any active canvas blocker.
 * Otherwise it sphere-casts the touch ray against the TouchCollision layer, sorts hit responders
 * by the chosen pick method and lets each resolve focus in order until one blocks. Every
 * registered responder then gets the touch and state, hit or not. Tap and hold thresholds are
 * exposed statically, with the tap radius scaled to screen size.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Collections.Concurrent;
using UnityEngine.SceneManagement;


public class TouchSceneQuery : MonoBehaviour
{
    /// <summary>
    /// Static, so the pick method is shared by every instance; TogglePickMethod cycles it.
    /// </summary>
    public static QuerySortMethod s_sortMethod = QuerySortMethod.ClosestToScreenPoint;

    public enum QuerySortMethod
    {
        DistanceAlongCast,
        ClosestToPlaneIntersection,
        ClosestToScreenPoint
    }

    /// <summary>
    /// One sphere-cast hit with every sort key precomputed; squared distances skip square roots yet
    /// sort in the same order.
    /// </summary>
    struct TouchQueryResult
    {
        public float rayDistance;
        public float distanceToPlaneIntersectionSquared;
        public float distanceToScreenPointSquared;
        public Vector3 point;
        public TouchResponder responder;
    }

    private static TouchSceneQuery s_instance = null;

    public TouchMouseSimulator m_touchSimulator;
	/// <summary>
	/// World-space radius of the sphere cast, so objects near the ray can be hit without the ray
	/// crossing them exactly.
	/// </summary>
	public float m_touchRadius = 1;

	/// <summary>
	/// Together with the offset, builds the plane used by ClosestToPlaneIntersection; it is built
	/// once in Start, so later edits to these fields have no effect.
	/// </summary>
	public Vector3 m_touchPlaneNormal = Game.UP_AXIS;
	public float m_touchPlaneOffset;
	private Plane m_touchPlane;

	public float m_tapDuration = 0.2f;
	public float m_tapRadius = 70;
	public float m_doubleTapDuration = 0.4f;
	public float m_heldDuration = 2.0f;

	private TouchHandlerState m_touchHandlerState;
	private List<TouchResponder> m_registeredResponders = new List<TouchResponder>();
    private List<TouchQueryResult> m_sceneTouchResults = new List<TouchQueryResult>();
    private bool m_useSimulator;

    /// <summary>
    /// A counter, not a flag: each BlockTouch needs its own UnblockTouch before touches are
    /// processed again.
    /// </summary>
    private int m_activeTouchBlockers;

    /// <summary>
    /// Static, so canvas blockers can be added and removed independently of whether an instance has
    /// started.
    /// </summary>
    private static HashSet<TouchInputCanvasBlocker> s_canvasInputBlockers = new HashSet<TouchInputCanvasBlocker>();

    /// <summary>
    /// Shorter screen side divided by 1000, set in Start; a 1080x1920 screen gives 1.08.
    /// </summary>
    private static float s_pixelScaler;
    public static float pixelScalar
    {
        get
        {
            return s_pixelScaler;
        }
    }

    public static float tapDuration
    {
        get
        {
            // These static getters go through Get, which returns null until an instance has run
            // Start.
            return Get().m_tapDuration;
        }
    }

    public static float tapRadius
    {
        get
        {
            // Scaled to the screen: a radius of 70 with a scaler of 1.08 gives 75.6 pixels.
            return Get().m_tapRadius * s_pixelScaler;
        }
    }

    public static float tapRadiusSquared
    {
        get
        {
            return tapRadius * tapRadius;
        }
    }

    public static float doubleTapDuration
    {
        get
        {
            return Get().m_doubleTapDuration;
        }
    }

    public static float heldDuration
    {
        get
        {
            return Get().m_heldDuration;
        }
    }

	public static TouchSceneQuery Get()
	{
		return s_instance;
	}

	// Use this for initialization
	void Start ()
    {
        // Only the first instance to start is returned by Get and used by the static methods.
        if (s_instance != null)
        {
            Debug.LogError("Can only have one TouchSceneQuery in scene. remove one!");
            return;
        }

        s_instance = this;

        // The simulator is used only in desktop players and editors, and only when one is
        // assigned.
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            if (m_touchSimulator != null)
            {
                m_useSimulator = true;
            }
        }

        float screenMin = Mathf.Min(Screen.width, Screen.height);
        s_pixelScaler = screenMin / 1000.0f;

		m_touchPlane = new Plane(m_touchPlaneNormal, m_touchPlaneOffset);
	}

	// Update is called once per frame
	void Update () 
	{
        // Cleared first so a frame that returns early leaves no stale hits.
        m_sceneTouchResults.Clear();

		if (!HasTouch() || m_activeTouchBlockers > 0)
        {
			return;
        }
            

		Touch touch = GetTouch(0);
		// A fresh state starts on the first touch seen or whenever a touch begins; otherwise the
		// state ages by unscaled time, so changing the time scale doesn't alter tap or hold
		// timing.
		if (m_touchHandlerState == null || touch.phase == TouchPhase.Began)
		{
			m_touchHandlerState = new TouchHandlerState();
			m_touchHandlerState.startPosition = touch.position;
		}
		else
		{
			m_touchHandlerState.duration += Time.unscaledDeltaTime;
        }

        // Runs after the state is created or aged but before any responder is told, so the gesture
        // keeps its timing while a canvas blocks it.
        foreach(TouchInputCanvasBlocker blocker in s_canvasInputBlockers)
        {
            if(blocker.IsBlockingTouch(touch))
            {
                return;
            }
        }

		QueryScene(touch.position);

		// Get responders hit by raycast sorted by distance
        foreach(TouchQueryResult queryResult in m_sceneTouchResults)
		{
			// Responders resolve in sorted order and the first to set blocked stops the rest, so
			// the sort method decides who wins overlapping hits.
			queryResult.responder.ResolveTouchFocus(touch, m_touchHandlerState);
			if (m_touchHandlerState.blocked)
			{
				break;
			}
		}

		foreach(TouchResponder tr in m_registeredResponders)
		{
			// Every registered responder gets the update, whether or not the cast hit it or focus
			// was blocked.
			tr.UpdateTouchState(touch, m_touchHandlerState);
		}

		if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
		{
			// Clearing on end or cancel makes the next touch start with a fresh state.
			m_touchHandlerState = null;
		}
	}
		
	/// <summary>
	/// Ignored before an instance exists, and a responder already in the list is not added twice.
	/// </summary>
	public static void RegisterResponder(TouchResponder responder)
	{
		if (s_instance == null)
		{
			return;
		}

		if (s_instance.m_registeredResponders.Contains(responder))
		{
			return;
		}

		s_instance.m_registeredResponders.Add(responder);
	}

	public static void RemoveResponder(TouchResponder responder)
	{
		if (s_instance == null)
		{
			return;
		}

		s_instance.m_registeredResponders.Remove(responder);
	}

	private void QueryScene(Vector3 touchPos)
	{
		// Screen position goes to viewport coordinates and then to a ray from the main camera.
		var normalisedPosition = Camera.main.ScreenToViewportPoint(touchPos);
		Ray touchRay = Camera.main.ViewportPointToRay(normalisedPosition);

        float planeRaycastDistance;
        // Whether the plane was hit is not checked; the intersection point uses whatever distance
        // Raycast reports.
        m_touchPlane.Raycast(touchRay, out planeRaycastDistance);
        Vector3 planeIntersectionPt = touchRay.GetPoint(planeRaycastDistance);

        int touchLayerMask = LayerMask.GetMask("TouchCollision");
        // Casts up to 1000 units against the TouchCollision layer only; the hits are sorted below
        // by the chosen method.
        RaycastHit[] hitInfo = Physics.SphereCastAll(touchRay, m_touchRadius, 1000.0f, touchLayerMask);

        foreach (RaycastHit hit in hitInfo)
		{
            // Collision colliders sit on a child object, so the responder is looked up on the
            // collider's parent.
            Transform responderTransform = hit.collider.transform.parent;
            TouchResponder responder = responderTransform.GetComponent<TouchResponder>();
            
            if(responder == null)
            {
                Debug.LogError("Somehow hit an object'" + responderTransform.name + "' on the TouchCollision layer that isn't on a touch responder");
                continue;
            }

            Vector3 touchRayPointAtDistance = touchRay.GetPoint(hit.distance);
            // Measured from the physics hit point, not from the ray point stored in the result.
            Vector3 rayPoint2PlaneIntersection = planeIntersectionPt - hit.point;

            // Add checks for responder and save result
            float distanceToPlaneIntersectionSquared = rayPoint2PlaneIntersection.sqrMagnitude;

            // Find the distance between the collider head and the touch
            Vector3 responderScreenPoint;
            Character responderCharacter = responderTransform.GetComponent<Character>();
            if(responderCharacter == null)
            {
                // Non-character responders aim one unit along negative z from their origin.
                responderScreenPoint = responderTransform.position + new Vector3(0, 0, -1);
            }
            else
            {
                // Aim for halfway up between the characters origin and head
                responderScreenPoint = (responderTransform.position + responderCharacter.GetHeadNode().transform.position) * 0.5f;
            }

            // Screen gap between touch and aim point: a touch at (500,300) and an aim point at
            // (520,340) give 20² + 40² = 2000.
            Vector2 screenPoint = (Vector2)touchPos - (Vector2)Camera.main.WorldToScreenPoint(responderScreenPoint);
            float screenPointDistanceSquared = screenPoint.sqrMagnitude;

            TouchQueryResult result = new TouchQueryResult();
            result.rayDistance = hit.distance;
            result.distanceToPlaneIntersectionSquared = distanceToPlaneIntersectionSquared;
            result.distanceToScreenPointSquared = screenPointDistanceSquared;
            result.point = touchRayPointAtDistance;
            result.responder = responder;

            m_sceneTouchResults.Add(result);
        }

        switch(s_sortMethod)
        {
            case QuerySortMethod.DistanceAlongCast:
                m_sceneTouchResults.Sort((TouchQueryResult s1, TouchQueryResult s2) => { return s1.rayDistance.CompareTo(s2.rayDistance); });
                break;
            case QuerySortMethod.ClosestToPlaneIntersection:
                m_sceneTouchResults.Sort((TouchQueryResult s1, TouchQueryResult s2) => { return s1.distanceToPlaneIntersectionSquared.CompareTo(s2.distanceToPlaneIntersectionSquared); });
                break;
            case QuerySortMethod.ClosestToScreenPoint:
                m_sceneTouchResults.Sort((TouchQueryResult s1, TouchQueryResult s2) => { return s1.distanceToScreenPointSquared.CompareTo(s2.distanceToScreenPointSquared); });
                break;
            default:
                break;
        }

        List<string> hitTest = new List<string>();
        foreach (TouchQueryResult queryResult in m_sceneTouchResults)
        {
            hitTest.Add(queryResult.responder.name);
        }
    }

    void ResolveTouchPhase(TouchPhase phase)
    {

    }

    public bool HasTouch()
    {
        // Chosen once in Start, so the source of touches doesn't change while running.
        if (m_useSimulator)
        {
            return m_touchSimulator.GetTouchCount() > 0;
        }

        return Input.touchCount > 0;
    }

    public Touch GetTouch(int touch)
    {
        if (m_useSimulator)
        {
            return m_touchSimulator.GetTouch(touch);
        }

        return Input.GetTouch(touch);
    }

    public static void ActivateCanvasBlocker(TouchInputCanvasBlocker blocker)
    {
        s_canvasInputBlockers.Add(blocker);
    }

    public static void DeactivateCanvasBlocker(TouchInputCanvasBlocker blocker)
    {
        s_canvasInputBlockers.Remove(blocker);
    }

    public static void BlockTouch()
    {
        // Needs a started instance, since Get returns null before then.
        ++Get().m_activeTouchBlockers;
    }

    public static void UnblockTouch()
    {
        --Get().m_activeTouchBlockers;
    }

    public static void TogglePickMethod()
    {
        // Cycles Ray, then Plane, then Screen, then back to Ray, matching the labels from
        // GetPickMethodString.
        switch(s_sortMethod)
        {
            case QuerySortMethod.DistanceAlongCast:
                s_sortMethod = QuerySortMethod.ClosestToPlaneIntersection;
                break;
            case QuerySortMethod.ClosestToPlaneIntersection:
                s_sortMethod = QuerySortMethod.ClosestToScreenPoint;
                break;
            case QuerySortMethod.ClosestToScreenPoint:
                s_sortMethod = QuerySortMethod.DistanceAlongCast;
                break;
            default:
                break;
        }
    }

    public static string GetPickMethodString()
    {
        switch (s_sortMethod)
        {
            case QuerySortMethod.DistanceAlongCast:
                return "Ray";
            case QuerySortMethod.ClosestToPlaneIntersection:
                return "Plane";
            case QuerySortMethod.ClosestToScreenPoint:
                return "Screen";
            default:
                break;
        }

        return "???";
    }
}
