/*
 * A trigger zone that grows from m_minScale to m_maxScale over m_duration seconds and then
 * destroys itself. Objects that enter and pass the source filters get m_onCollide once right away.
 * At each turn end, while the effect is applied, every object already inside gets it again, and
 * newcomers join the inside list for the following turn.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public class AreaEffect : OngoingEffect
{
	[Serializable]
	public class OnCollisionEvent : UnityEvent<GameObject, GameObject> { }
	[Serializable]
	public class OnDestroyedEvent : UnityEvent<AreaEffect> { }

	private List<GameObject> m_enteredThisTurn = new List<GameObject>();
	private List<GameObject> m_objectsInside = new List<GameObject>();

	public float m_duration = 1;
	private float m_elapsedTime = 0;
	public Vector3 m_minScale = new Vector3(1, 1, 1);
	public Vector3 m_maxScale = new Vector3(1, 1, 1);

	public bool m_affectSource = true;
	public bool m_affectAlliesOfSource = true;

	public OnCollisionEvent m_onCollide = null;
	public OnDestroyedEvent m_onDestroyed = null;

	protected override void Start()
	{
		base.Start();
		transform.localScale = m_minScale;
	}

	private void Update()
	{
		m_elapsedTime += Time.deltaTime;

		float durationPercentage = GetDurationPercentage();
		// Lerp clamps its factor, so the scale stays at max. For example, a duration of 2 and
		// elapsed time of 1 gives the halfway scale.
		Vector3 currentScale = Vector3.Lerp(m_minScale, m_maxScale, durationPercentage);
		transform.localScale = currentScale;

		if (m_elapsedTime >= m_duration)
		{
			Destroy(gameObject);
		}
	}

	public float GetDurationPercentage()
	{
		return m_elapsedTime / m_duration;
	}

	private bool ValidToAffect(GameObject target)
	{
		if (m_source == null)
			return true;

		if (!m_affectSource && target == m_source)
			return false;

		if (!m_affectAlliesOfSource)
		{
			Character sourceChar = m_source.GetComponent<Character>();
			Character targetChar = target.GetComponent<Character>();

			// Allies are any two Characters with the same owner.
			if (sourceChar != null && targetChar != null && targetChar.owner == sourceChar.owner)
				return false;
		}

		return true;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Stops a second application when an object re-enters within the same turn.
		if (m_enteredThisTurn.Contains(collision.gameObject))
			return;

		if (!ValidToAffect(collision.gameObject))
			return;

		m_enteredThisTurn.Add(collision.gameObject);
		ApplyEffect(collision.gameObject);
	}

	private void OnTriggerExit2D (Collider2D collison)
	{
		// Leaving clears the object from both lists, so it no longer gets turn-end applications.
		m_enteredThisTurn.Remove(collison.gameObject);
		m_objectsInside.Remove(collison.gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_onDestroyed != null)
		{
			m_onDestroyed.Invoke(this);
		}
	}

	private void ChangeTurn(GameObject sender = null, GameEventArgs eventArgs = null)
	{
		// update all of the currently "inside" objects
		foreach (GameObject go in m_objectsInside)
		{
			ApplyEffect(go);
		}

		// add all of the newly-entered objects to the list of "inside"
		// they will be updated on the NEXT turn
		foreach(GameObject go in m_enteredThisTurn)
		{
			m_objectsInside.Add(go);
		}
		// Newcomers were already hit on entry, so their next application is at the following turn
		// end.
		m_enteredThisTurn.Clear();
	}

	private void ApplyEffect(GameObject target)
	{
		if (m_onCollide != null)
		{
			m_onCollide.Invoke(target, gameObject);
		}
	}

	public void AddOnCollisonAction(UnityAction<GameObject, GameObject> action)
	{
		if (m_onCollide == null) m_onCollide = new OnCollisionEvent();
		m_onCollide.AddListener(action);
	}

	public void AddOnDestroyAction(UnityAction<AreaEffect> action)
	{
		if (m_onDestroyed == null) m_onDestroyed = new OnDestroyedEvent();
		m_onDestroyed.AddListener(action);
	}

	protected override void OnApplyEffect()
	{
		// The turn-end listener exists only between OnApplyEffect and OnRemoveEffect.
		GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, ChangeTurn);
	}

	protected override void OnRemoveEffect()
	{
		GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, ChangeTurn);
	}

	public override bool IsBuff()
	{
		return false;
	}
}
