/*
 * Passes the source and target of each RegisterHit call on to the listeners assigned in the
 * inspector, through a serializable UnityEvent.
 */
using UnityEngine;

public class DummyHitReceiver : MonoBehaviour
{
	[System.Serializable]
	public class OnDummyHitEvent : UnityEngine.Events.UnityEvent<GameObject, GameObject>{}
	public OnDummyHitEvent m_onDummyHit;

	void Update ()
	{
	}

	public void RegisterHit(GameObject hitSource, GameObject hitTarget)
	{
		m_onDummyHit.Invoke(hitSource, hitTarget);
	}

}
