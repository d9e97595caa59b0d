/*
 * Extends DurationEffect with a second end condition that runs only after the first one finishes.
 * The base countdown goes first. When it reaches zero, the effect switches to a countdown set from
 * m_secondLife and fed by m_secondEndTrigger, plus m_altSecondEndTrigger if that is set. Start
 * only picks the responder that will deliver second-stage events; listening for them begins when
 * the stage changes. Both stages share m_lifeCountDown, and m_onSecondLife tells RenewLife which
 * stage to refill. For example, with a first-stage countdown of 2 and m_secondLife 1, two
 * first-stage events move to stage two, and one second-stage event removes the effect and destroys
 * its object.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class ComplexDurationEffect : DurationEffect
{
	[Header ("Second End Condition")]
	public DurationEffect.ResponderSource m_secondResponderSource;
	[Tooltip ("This second trigger will only start once the first is complete (Use a simple DurationEffect if you don't want a 2-stage end trigger)")]
	public GameEventTrigger m_secondEndTrigger;
	public GameEventTrigger m_altSecondEndTrigger;
	public GameObject m_secondEndTriggerVFXPrefab;
	/// <summary>
	/// Stays null when the source is Broadcast. A null value sends second-stage listening to the
	/// global GameEventBroadcaster instead.
	/// </summary>
	private GameEventResponder m_secondResponder;
	private bool m_onSecondLife;
	/// <summary>
	/// Copied into m_lifeCountDown when the stage switches, and again whenever RenewLife runs
	/// during stage two.
	/// </summary>
	[Tooltip ("The number of times the second end trigger can occur before the effect actually ends")]
	public int m_secondLife = 1;

	protected override void Start ()
	{
		base.Start ();
		if (m_secondEndTrigger != GameEventTrigger.None)
			SetUpSecondResponder ();
	}

	private void SetUpSecondResponder ()
	{
		// Target and Source fetch the responder component from that object. Broadcast leaves
		// m_secondResponder null.
		switch (m_secondResponderSource)
		{
			case DurationEffect.ResponderSource.Target:
				Utility.GetRequiredComponent (m_target, ref m_secondResponder, string.Empty);
				break;
			case DurationEffect.ResponderSource.Source:
				Utility.GetRequiredComponent (m_source, ref m_secondResponder, string.Empty);
				break;
			case DurationEffect.ResponderSource.Broadcast:
				break;
		}
	}

	/// <summary>
	/// Must choose between responder and broadcaster in the same way as RemoveSecondListener, so
	/// the handlers removed later are the same ones added here.
	/// </summary>
	private void SetUpSecondEndCondition ()
	{
		if (m_secondResponder == null)
		{
			GameEventBroadcaster.StartListening (m_secondEndTrigger, OnSecondTriggerEndCondition);
			if (m_altSecondEndTrigger != GameEventTrigger.None)
				GameEventBroadcaster.StartListening (m_altSecondEndTrigger, OnSecondTriggerEndCondition);
		}
		else
		{
			m_secondResponder.StartListening (m_secondEndTrigger, OnSecondTriggerEndCondition);
			if (m_altSecondEndTrigger != GameEventTrigger.None)
				m_secondResponder.StartListening (m_altSecondEndTrigger, OnSecondTriggerEndCondition);
		}
	}

	public override void OnTriggerEndCondition (GameObject sender, GameEventArgs args = null)
	{
		DecrementLife ();
		if (m_lifeCountDown > 0)
			return;
		// Unsubscribes the first-stage trigger before the countdown is reused, so later
		// first-stage events cannot use up the second life.
		RemoveListener ();
		m_onSecondLife = true;
		m_lifeCountDown = m_secondLife;
		if (m_secondEndTrigger != GameEventTrigger.None)
		{
			SetUpSecondEndCondition ();
		}
		else
		{
			// With no second trigger set, the effect ends as soon as the first stage completes.
			RemoveEffect ();
			Destroy (gameObject);
		}
	}

	public void OnSecondTriggerEndCondition (GameObject sender, GameEventArgs args = null)
	{
		DecrementLife ();
		if (m_lifeCountDown > 0)
			return;
		RemoveSecondListener ();
		RemoveEffect ();
		Destroy (gameObject);
	}

	protected void RemoveSecondListener ()
	{
		if (m_secondResponder == null)
		{
			GameEventBroadcaster.StopListening (m_secondEndTrigger, OnSecondTriggerEndCondition);
			if (m_altSecondEndTrigger != GameEventTrigger.None)
				GameEventBroadcaster.StopListening (m_altSecondEndTrigger, OnSecondTriggerEndCondition);
		}
		else
		{
			m_secondResponder.StopListening (m_secondEndTrigger, OnSecondTriggerEndCondition);
			if (m_altSecondEndTrigger != GameEventTrigger.None)
				m_secondResponder.StopListening (m_altSecondEndTrigger, OnSecondTriggerEndCondition);
		}
	}

	public override void RenewLife ()
	{
		// Refills the countdown for the active stage, so renewing during stage two does not
		// restart stage one.
		if (m_onSecondLife)
			m_lifeCountDown = m_secondLife;
		else
			m_lifeCountDown = m_life;
		UpdateVisual ();
	}
}
