/*
 * Base class for per-character AI behaviours. A driver assigns the selected and finished callbacks
 * and then calls PerfomAction. Each subclass reports progress through ActionSelected and
 * ActionFinished, and each of these fires its callback at most once per assignment.
 */
using UnityEngine;
using UnityEngine.Events;


public abstract class AIController : MonoBehaviour
{
	public int m_priority = 0;
	public float m_delayMin = 0.0f;
	public float m_delayMax;

	protected UnityAction m_onSelectedAction;
	protected UnityAction m_onFinishedAction;
	protected Character m_character = null;
	protected GameEventResponder m_eventResponder;

	public UnityAction onSelectedAction{ set { m_onSelectedAction = value; } }
	public UnityAction onFinishedAction{ set { m_onFinishedAction = value; } }
	public int priority { get { return m_priority; } }

	protected virtual void Start()
	{
		Utility.GetRequiredComponent(gameObject, ref m_character);
		Utility.GetRequiredComponent(gameObject, ref m_eventResponder);
	}

	void Update()
	{}

	/// <summary>
	/// Destroying the object still fires any pending callbacks, so a driver waiting on them is not
	/// left hanging.
	/// </summary>
	void OnDestroy()
	{
		ActionSelected();
		ActionFinished();
	}

	public abstract void PerfomAction();

	public void ActionSelected()
	{
		if (m_onSelectedAction == null) return;

		m_onSelectedAction.Invoke();
		m_onSelectedAction = null;
	}

	public void ActionFinished()
	{
		if (m_onFinishedAction == null) return;

		m_onFinishedAction.Invoke();
		m_onFinishedAction = null;
	}

	/// <summary>
	/// Used when there is nothing to act on: it selects, exhausts the character and finishes in a
	/// single call.
	/// </summary>
	public void DoNothing()
	{
		ActionSelected();
		m_character.Exhaust();
		ActionFinished();
	}

	public float GetRandomDelayTime()
	{
		return Random.Range(m_delayMin, m_delayMax);
	}
}
