/*
 * Animation events calling TriggerAnimationEvent invoke the assigned UnityEvent, skipped when
 * null.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventDelegate : MonoBehaviour {

	public UnityEvent m_onAnimationEventTriggered;

	void TriggerAnimationEvent () {
	
		if( m_onAnimationEventTriggered != null ) {
			m_onAnimationEventTriggered.Invoke();
		}
	}
}
