/*
 * Keeps one GameEvent per trigger and passes each TriggerEvent call to the listeners registered
 * for that trigger. Its methods are virtual so that a subclass can forward them elsewhere.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;


//
// Implementation of an Event Resolver that dispatches the events to their relevant listeners
//
public class GameEventResponder : MonoBehaviour 
{
	GameEventTrigger m_currentEventTrigger;
	public GameEventTrigger currentEventTrigger 
	{
		get {return m_currentEventTrigger;}
	}

	private Dictionary<GameEventTrigger, GameEvent> m_eventRegistry = new Dictionary<GameEventTrigger, GameEvent>();

	protected virtual void Update () 
	{
	}

	public virtual void StartListening( GameEventTrigger eventTrigger, UnityAction<GameObject, GameEventArgs> listener )
    {
		GameEvent thisEvent = null;
		if( !m_eventRegistry.TryGetValue( eventTrigger, out thisEvent ) )
		{
			thisEvent = new GameEvent();
			m_eventRegistry.Add( eventTrigger, thisEvent );
		}
		else
		{
			// Removing before adding keeps each delegate registered at most once per trigger.
			thisEvent.RemoveListener( listener );
		}

		thisEvent.AddListener( listener );
    }

    public virtual void StopListening( GameEventTrigger eventName, UnityAction<GameObject, GameEventArgs> listener)
    {
		GameEvent thisEvent = null;
		if( m_eventRegistry.TryGetValue( eventName, out thisEvent ) )
		{
			thisEvent.RemoveListener( listener );
		}
    }

    /// <summary>
    /// Triggers that have no listeners are ignored. currentEventTrigger holds the trigger only
    /// while listeners run. A broadcast made from inside a listener resets it to None before the
    /// outer dispatch finishes.
    /// </summary>
    public virtual void TriggerEvent( GameEventTrigger eventTrigger, GameObject sender= null, GameEventArgs eventArgs= null )
    {
		GameEvent thisEvent = null;
		if( m_eventRegistry.TryGetValue( eventTrigger, out thisEvent ) )
		{
			m_currentEventTrigger = eventTrigger;
			thisEvent.Invoke( sender, eventArgs );
			m_currentEventTrigger = GameEventTrigger.None;
		}
    }
}
