/*
 * Binds an ability object, placed as a child of its owner, to one game event trigger. When that
 * trigger fires, the configured activation event is invoked and a sound is played. Awake caches
 * the parent object and its responder, character and charge components. OnEnable and OnDisable
 * then subscribe and unsubscribe Activate, either on the parent's responder or on the global
 * broadcaster, depending on the trigger source. Because Awake runs before OnEnable, the parent
 * responder is already cached when listening starts.
 */
using UnityEngine;

public class AbilityComponent : MonoBehaviour 
{
    public enum AbilityType
    {
        Passive,
        Active,
        Item
    }

    public enum TriggerSource
    {
        Parent,
        Activator,
        Broadcast
    }

    public AbilityType m_abilityType;
    public bool m_freeAction = true;

    public GameEventTrigger m_trigger;
    public TriggerSource m_triggerSource = TriggerSource.Parent;

    [Header("Activation Actions")]
    [SerializeField()]
    public GameEvent m_baseActivation;

    [Header("Sound Effect")]
    public AudioClip m_activateSound;
    public float m_activeSoundVolume = 1f;

    private GameObject m_parentObject = null;               // Who is this ability for
    protected Character m_parentCharacter = null;

    private GameEventResponder m_parentResponder = null;        // This might be a broadcaster
    private AbilityChargeComponent m_charge = null;

    public AbilityChargeComponent chargeComponent 
    {
        get { return m_charge; }
    }
    public GameObject abilityOwner
    {
        get {return m_parentObject; }
    }
    public bool freeAction
    {
        get { return m_freeAction; }
    }
    void Awake()
    {
        // The ability must sit under a parent transform; that parent object is the owner exposed
        // through abilityOwner.
        m_parentObject = this.transform.parent.gameObject;
        if (m_parentObject != null)
        {
            m_parentResponder = m_parentObject.GetComponent<GameEventResponder>();
        }
        // These lookups return null when the owner lacks the component, in which case
        // chargeComponent also returns null.
        m_parentCharacter = m_parentObject.GetComponent<Character>();
        m_charge = m_parentObject.GetComponent<AbilityChargeComponent>();
    }
    
	// Use this for initialization
	void Start () 
    {
		
	}

	private void OnEnable()
	{
		StartListening();
	}

	private void OnDisable()
	{
		StopListening();
	}

	// Update is called once per frame
	void Update () 
    {
		
	}

    /// <summary>
    /// Runs in the editor when values change. An Active ability is always forced to listen on its
    /// parent, and a None trigger is replaced with OnActivate so the ability has an event to
    /// respond to.
    /// </summary>
    private void OnValidate()
    {
        if (m_abilityType == AbilityType.Active)
        {
            m_triggerSource = TriggerSource.Parent;
            if (m_trigger == GameEventTrigger.None)
            {
                m_trigger = GameEventTrigger.OnActivate;
            }
        }
    }

    /// <summary>
    /// Matches the responder and broadcaster callback signature; the sender and args of the
    /// triggering event pass straight through to the activation event.
    /// </summary>
    private void Activate(GameObject sender, GameEventArgs args = null)
    {
        // Do things
        m_baseActivation.Invoke(sender, args);

        // Play a sound
        AudioManager.PlaySound(m_activateSound, m_activeSoundVolume);
    }
    

    private void StartListening()
    {
        // With no parent responder, only the Broadcast source can subscribe. The switch below has
        // no Activator case, so an Activator source never subscribes here.
        if (m_parentResponder == null && m_triggerSource != TriggerSource.Broadcast)
        {
            return;
        }

        switch (m_triggerSource)
        {
            case TriggerSource.Broadcast:
            {
                GameEventBroadcaster.StartListening(m_trigger, Activate);
                break;
            }
            case TriggerSource.Parent:
            {
                if (m_parentResponder != null)
                    m_parentResponder.StartListening(m_trigger, Activate);
                break;
            }
        }
		
    }

	private void StopListening()
	{
        // Uses the same conditions as StartListening, so the unsubscribe reaches the same listener
        // that was added.
        if (m_parentResponder == null && m_triggerSource != TriggerSource.Broadcast)
        {
            return;
        }

        switch (m_triggerSource)
        {
            case TriggerSource.Broadcast:
            {
                GameEventBroadcaster.StopListening(m_trigger, Activate);
                break;

            }
            case TriggerSource.Parent:
            {
                if (m_parentResponder != null)
                    m_parentResponder.StopListening(m_trigger, Activate);
                break ;

            }
        }
	}

}
