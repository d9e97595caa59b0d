using UnityEngine;
using UnityEngine.Events;


//
// This object acts as a Proxy for the GameEventResponder for objects that are attached to child or prefab objects
//
public class GameEventResponderProxy : GameEventResponder
{
	/// <summary>
	/// Forwards to the linked responder. Its own registry stays empty, and calls before
	/// LinkResponder are dropped.
	/// </summary>
	public GameEventResponder m_responder;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	protected override void Update () 
	{
	}

	public void LinkResponder( GameEventResponder responder )
	{
		m_responder = responder;
	}

	public override void StartListening( GameEventTrigger eventTrigger, UnityAction<GameObject, GameEventArgs> listener)
	{
		if( m_responder != null )
		{
			m_responder.StartListening( eventTrigger, listener );
		}
    }

    public override void StopListening( GameEventTrigger eventTrigger, UnityAction<GameObject, GameEventArgs> listener)
    {
		if( m_responder != null )
		{
			m_responder.StopListening( eventTrigger, listener );
		}
    }

    public override void TriggerEvent( GameEventTrigger eventTrigger, GameObject sender= null, GameEventArgs eventArgs= null )
    {
		if( m_responder != null )
		{
			m_responder.TriggerEvent( eventTrigger, sender, eventArgs );
		}
    }
}
