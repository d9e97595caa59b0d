/*
 * Moves a child button down when a Character enters the trigger and raises m_onTriggered. Unless
 * the plate is OneShot, it raises the button again and fires m_onUntriggered once every tracked
 * Character has left. Occupants are kept in a list, and each is also subscribed to its own
 * collider-disable event so that disabling a collider counts as leaving. Button motion is a 0.2
 * second local-position lerp driven from Update.
 */
using UnityEngine;
using UnityEngine.Events;

/***************************************
 * Pressure plate behavior.
 * 
 * One Shot: triggers activate once when stepped on/ picked up/ etc.
 * While Triggered: activates while stepped on (glow pad, gate control)
 **************************************/

public class PressurePlate:MonoBehaviour
{
	public enum PressurePlateType
	{
		OneShot,
		WhileTriggered
	}

	public PressurePlateType m_pressurePlateType;
    public UnityEvent m_onTriggered;
    public UnityEvent m_onUntriggered;

	private GameObject m_button = null;
	private bool m_isButtonUp;
	private float m_animationTime = 0.2f;

	private Vector3 m_targetPosition;
	private Vector3 m_currentPosition;
	private Vector3 m_startposition;
	private float m_elapsedTime;

	private bool m_isAnimating = false;

    private float m_startZ;

	private System.Collections.Generic.List<GameObject> m_objectsinTrigger;

    public Vector3 currentPosition
    {
        get { return m_currentPosition; }
    }

	void Awake()
	{
		m_button = transform.FindChild("PressurePlateButton").gameObject;
		m_isButtonUp = true;
        m_startZ = m_button.transform.localPosition.z;
        m_objectsinTrigger = new System.Collections.Generic.List<GameObject>();
	}

	/// <summary>
	/// List.Remove drops only the first entry equal to null, so such entries are cleared one per
	/// frame; this path raises the button without checking whether it is already up.
	/// </summary>
	void Update()
	{
        // Remove destroyed objects
        if (m_objectsinTrigger.Remove(null) && m_pressurePlateType != PressurePlateType.OneShot && m_objectsinTrigger.Count == 0)
        {
            // Down to up animation;
            AnimateUp();

            // Trigger on untrigger event
            m_onUntriggered.Invoke();
        }

		if (m_isAnimating)
		{
			// Sampled before this frame's move and in world space, so the public property lags the
			// button by one frame.
			m_currentPosition = m_button.transform.position;
			// Lerp clamps t to 1: at 0.1 s elapsed the button is halfway, and from 0.2 s on it
			// stays on its target.
			m_button.transform.localPosition = Vector3.Lerp(m_startposition, m_targetPosition, m_elapsedTime / m_animationTime);
			m_elapsedTime += Time.deltaTime;
		}
	}

	void OnTriggerEnter2D(Collider2D collidedObject)
	{
		Character character = collidedObject.GetComponent<Character>();


        if (character == null)
            return;
        
		if (!m_objectsinTrigger.Contains(collidedObject.gameObject))
        {
			m_objectsinTrigger.Add(collidedObject.gameObject);

            // Stop tracking the object when its collider gets disabled.
            var responder = collidedObject.GetComponent<GameEventResponder>();

            if (responder != null)
                responder.StartListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);
		}

        // While the button is already down, further Characters only join the list and raise no
        // event.
        if (m_isButtonUp)
        {
            // Up to down animation;
            AnimateDown();

            // Trigger on triggered event
            m_onTriggered.Invoke();
        }
	}

    /// <summary>
    /// Requires both components, unsubscribes, then reuses the normal exit path.
    /// </summary>
    void OnTriggerExit2DGameEventTrigger(GameObject sender, GameEventArgs args)
    {
        var col = sender.GetComponent<Collider2D>();
        var responder = sender.GetComponent<GameEventResponder>();

        if (col != null && responder != null)
        {
            responder.StopListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);
            OnTriggerExit2D(col);
        }
    }

	void OnTriggerExit2D(Collider2D collidedObject)
	{
		Character character = collidedObject.GetComponent<Character>();

		if (character == null)
			return;

        var responder = collidedObject.GetComponent<GameEventResponder>();
        if(responder != null)
            responder.StopListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);

		// A OneShot plate keeps the button down and the list unchanged after an exit; only
		// ResetPressurePlate raises it again.
		if (m_pressurePlateType == PressurePlateType.OneShot)
			return;

		if(m_objectsinTrigger.Contains(collidedObject.gameObject))
		{
			m_objectsinTrigger.Remove(collidedObject.gameObject);
		}

		if (!m_isButtonUp && m_objectsinTrigger.Count == 0)
        {
            // Down to up animation;
            AnimateUp();
            
            // Trigger on untrigger event
            m_onUntriggered.Invoke();
        }
	}

	void AnimateDown()
	{
		m_startposition = m_button.transform.localPosition;
        // The pressed position is the local origin; AnimateUp likewise zeroes x and y and only
        // restores the z recorded in Awake.
        m_targetPosition = new Vector3(0, 0, 0);
		m_isButtonUp = false;
		m_isAnimating = true;
		m_elapsedTime = 0.0f;
	}

	void AnimateUp()
	{
		m_startposition = m_button.transform.localPosition;
        m_targetPosition = new Vector3(0, 0, m_startZ);
		m_isButtonUp = true;
		m_isAnimating = true;
		m_elapsedTime = 0.0f;
	}

    /// <summary>
    /// Raises the button without clearing the occupant list or firing m_onUntriggered.
    /// </summary>
    public void ResetPressurePlate()
    {
        AnimateUp();
        m_isButtonUp = true;
    }
}
