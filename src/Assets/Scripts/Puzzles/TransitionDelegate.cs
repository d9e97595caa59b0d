using UnityEngine;
using UnityEngine.Events;

// The room transition: plays the tower's door zoom, and the animation's end event calls back
public class TransitionDelegate : MonoBehaviour
{
    private UnityAction m_onTransitionEnd;

    public void StartTransition(UnityAction onTransitionEnd)
    {
        // Stored before starting, because the animation's end event calls EndTransition, which
        // invokes whatever callback is stored then.
        m_onTransitionEnd = onTransitionEnd;
        ClimbTower.Get().EnterDoorAnimation();
    }

    //Called by an animation event at the end of the transition
    public void EndTransition()
    {
        if (m_onTransitionEnd != null)
        {
            m_onTransitionEnd.Invoke();
        }
    }
}
