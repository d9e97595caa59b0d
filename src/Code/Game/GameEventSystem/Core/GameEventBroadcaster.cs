using UnityEngine;
using UnityEngine.Events;


//
// Private Singleton for Event System
//
public class GameEventBroadcaster : MonoBehaviour
{
    public GameEventResponder m_responder;
	
	static GameEventBroadcaster s_instance = null;

	public static GameEventBroadcaster instance
	{
		get
		{
            return s_instance;
		}
	}

	void Awake()
	{
        // A second broadcaster destroys its whole GameObject, and the first instance stays.
        if( s_instance != null ) 
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
	}

    /// <summary>
    /// Only the registered instance clears the static, so a destroyed duplicate cannot unset the
    /// live one.
    /// </summary>
    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
	}

    /// <summary>
    /// StartListening is the primary method of interfacing with the Event System.
    ///   I'd highly recommend you use this as it doesn't tie you into anything in particular. 
    ///   You may want to use a singluar Event Responder object for everything or maybe you 
    ///   would prefer that every event is sent through it's own relevent object.  This method
    ///   will allow you to switch either way with no changes to any code in the classes this is called.     
    /// </summary>
    /// <param name="trigger">The event type and/or name you want to listen to</param>
    /// <param name="listener">Callback function of who's signature is void ( GameObject sender, GameEventArgs eventArgs ) </param>
    public static void StartListening( GameEventTrigger trigger, UnityAction<GameObject, GameEventArgs> listener )
    {
		// Without a broadcaster or responder this silently does nothing. Listeners added before
		// the broadcaster's Awake are never registered.
		if( s_instance == null || instance.m_responder == null )
		{
            return;
		}

		instance.m_responder.StartListening( trigger, listener );
    }

    /// <summary>
    /// StopListening is particularly useful to reset the Event System to blank.  This can be used in combination
    ///   of the GameEventFlags object to initiate the application to a new state.
    /// </summary>
    /// <param name="trigger">The event type and/or name you want to remove</param>
    /// <param name="listener">Callback function you wish to remove</param>
    public static void StopListening( GameEventTrigger trigger, UnityAction<GameObject, GameEventArgs> listener )
    {
        if( s_instance == null || instance.m_responder == null )
		{
            return;
		}
        instance.m_responder.StopListening( trigger, listener );
    }

    /// <summary>
    /// Broadcast wakes up all Class methods that are listeninng for a particular event trigger
    /// </summary>
    /// <param name="trigger">The event type and/or name that you'd like to initiate</param>
	/// <param name="sender">The object initiating the event</param>
    /// <param name="eventArgs">Event specific data contained in a dictionary to act as the in and out parameters</param>
    public static void Broadcast( GameEventTrigger trigger, GameObject sender= null, GameEventArgs eventArgs= null )
    {
         // No-op when nothing is set up or nobody listens. Sender and args may be null.
         if( s_instance == null || instance.m_responder == null )
		{
            return;
		}
        instance.m_responder.TriggerEvent( trigger, sender, eventArgs );
    }

	void Update () 
	{
    }
}
