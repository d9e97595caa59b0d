/*
 * Shows aim feedback (an arrow, a dead-zone disc and a target reticule) as three child objects of
 * a single scene instance reached through Get(). Start registers the first instance and finds the
 * children by name, while later copies destroy themselves. Show moves the assistant to a world
 * position and enables each child whose Game feedback flag is set, and Hide disables all three.
 * While aiming, callers resize the dead zone, stretch and turn the arrow toward a target, and
 * recolor the dead zone according to whether the aim has left it.
 */
using UnityEngine;

public class AimAssistant : MonoBehaviour
{
    #region Member Variables

    private GameObject m_aimArrow;
    private GameObject m_deadZone;
    private GameObject m_targetReticule;
    private bool m_isShowing = false;

    private Color m_outOfDeadZoneColor = Color.green;
    private Color m_inDeadZoneColor = Color.yellow;

    /// <summary>
    /// Set only by the first instance's Start; Get returns null before that, and every other method
    /// needs Start to have filled the child fields.
    /// </summary>
    private static AimAssistant s_instance;

	#endregion // Member Variables

    #region Implimentation

    public static AimAssistant Get()
    {
        return s_instance;
    }

    public bool isShowing
    {
        get { return m_isShowing; }
    }

    void Start()
    {
        if (s_instance != null)
        {
            Debug.LogError("You can't have more than one AimAssist script in the scene, removing duplicate");
            Destroy(gameObject);
            // Returning keeps the duplicate from replacing s_instance or looking up children.
            return;
        }

        s_instance = this;

        // The children must carry exactly these names; FindChild returns null otherwise, and
        // reading gameObject from it throws.
        m_aimArrow = transform.FindChild("AimArrow").gameObject;
        m_deadZone = transform.FindChild("DeadZone").gameObject;
        m_targetReticule = transform.FindChild("TargetReticule").gameObject;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Hide()
    {
        m_isShowing = false;

        m_aimArrow.SetActive(false);
        m_deadZone.SetActive(false);
        m_targetReticule.SetActive(false);
    }

    public void Show(Vector3 position)
    {
        m_isShowing = true;

        transform.position = position;

        // Show only enables children, so it relies on Hide having switched off any whose flag is
        // off.
        if (Game.Get().showAimArrowFeedback)
        {
            m_aimArrow.SetActive(true);
        }

        if (Game.Get().showAimDeadZoneFeedback)
        {
            m_deadZone.SetActive(true);
        }

        if (Game.Get().showAimTargetReticuleFeedback)
        {
            m_targetReticule.SetActive(true);
        }
    }

    public void SetDeadZoneRadius(float radius)
    {
        // The disc is scaled on x and y only, so a radius of 1.5 gives a scale of (3, 3, 1).
        float diameter = radius * 2f;
        m_deadZone.transform.localScale = new Vector3(diameter, diameter, 1f);
    }

    public void SetTargetReticule(GameObject prefab)
    {
        // Purge the target reticule of anything present.
        foreach(Transform child in m_targetReticule.transform) 
        {
            // Destroy is deferred to the end of the frame, so the old children stay in the
            // hierarchy while this loop runs.
            Destroy(child.gameObject);
        }

        if (prefab == null)
        {
            return;
        }
        
        // The prefab's own position acts as an offset from the reticule, and parenting it there
        // makes it move and hide with the reticule.
        Object.Instantiate<GameObject>(prefab, m_targetReticule.transform.position + prefab.transform.position, prefab.transform.rotation, m_targetReticule.transform);
    }

    public void SetOutOfDeadZone(bool outOfDeadZone)
    {
        Renderer deadZoneRenderer = m_deadZone.GetComponent<Renderer>();

        if (outOfDeadZone)
        {
            deadZoneRenderer.material.color = m_outOfDeadZoneColor;
            // Outside the dead zone the reticule is shown whatever its flag says, while the arrow
            // still obeys its flag; inside, both are hidden and only the disc stays.
            if (Game.Get().showAimArrowFeedback)
            {
                m_aimArrow.SetActive(true);
            }
            m_targetReticule.SetActive(true);
        }
        else
        {
            deadZoneRenderer.material.color = m_inDeadZoneColor;
            m_aimArrow.SetActive(false);
            m_targetReticule.SetActive(false);
        }
    }

    public void SetAimArrowLength(float length)
    {
        Vector3 arrowScale = m_aimArrow.transform.localScale;
        // Only y is scaled, so the arrow's length runs along its local y axis and its width is
        // kept.
        arrowScale.y = length;
        m_aimArrow.transform.localScale = arrowScale;
    }

    // Point at a position on the field.
    // Takes a world position assuming forward is the local z axis.
    public void AimArrowTowards(Vector3 lookTarget)
    {
        // Target is set to only move in x - y.
        // This is for the fact that hands can't move up/down, 
        // so reticule should only scale on x - y.
        m_targetReticule.transform.position = new Vector3(lookTarget.x, lookTarget.y, m_targetReticule.transform.position.z);
        
        Vector3 ourPosition = transform.position;
        Vector3 targetDirection = lookTarget - ourPosition;

        // Vector3.Angle is unsigned (0 to 180), so a target 30 degrees off on the lower-x side
        // becomes -30 after the check below.
        float angle = Vector3.Angle(Game.FORWARD_AXIS, targetDirection);
        if (lookTarget.x < ourPosition.x)
        {
            angle *= -1f;
        } 

        Quaternion rotation = Quaternion.AngleAxis(angle, Game.UP_AXIS);
        m_aimArrow.transform.rotation = rotation;
    }

	#endregion // Implimentation
}
