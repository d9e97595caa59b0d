/*
 * Raises a configurable event on any 2D collision and, depending on the switch type, turns a
 * target on or off by spawning enable or disable animation prefabs under it. Start hides a target
 * marked as initially off. Both animation helpers do nothing while any direct child of the target
 * has an AnimationQueue, and they only flip m_switchTargetEnabled when they do start an animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class OnHitSwitch:MonoBehaviour
{
    public enum SwitchTypes
    {
        Toggle,
        OnceOnly,
        /// <summary>
        /// Has no branch of its own in OnCollisionEnter2D, so every hit only raises
        /// m_switchTrigger.
        /// </summary>
        EventAlways,
        EventOnce
    }

    public SwitchTypes m_switchType;
    public bool m_switchTargetEnabled= true;
    public GameObject m_switchTarget;
    public GameObject m_onEnableAnimation;
    public GameObject m_onDisableAnimation;

    public UnityEvent m_switchTrigger;

	void Start () {

        if (!m_switchTargetEnabled && m_switchTarget != null)
        {
            m_switchTarget.SetActive(false);

            m_switchTarget.transform.position += new Vector3(0, 0, -12);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        m_switchTrigger.Invoke();

        if(m_switchType == SwitchTypes.EventOnce)
        {
            // Removes only this component, so the GameObject stays but later hits do nothing.
            Destroy(this);
        }
        else if(m_switchType == SwitchTypes.OnceOnly)
        {
            if (m_switchTargetEnabled)
            {
                PlayDisableAnimation();
            }
            else
            {
                PlayEnableAnimation();
            }

            // Runs even if the helper skipped its animation, so the switch is spent either way.
            Destroy(this);
        }
        else if (m_switchType == SwitchTypes.Toggle)
        {
            if (m_switchTargetEnabled)
            {
                PlayDisableAnimation();
            }
            else
            {
                PlayEnableAnimation();
            }
        }
    }

    private void PlayDisableAnimation()
    {
        bool isPlaying = false;

        foreach(Transform child in m_switchTarget.transform)
        {
            AnimationQueue aQueue = child.GetComponent<AnimationQueue>();

            if(aQueue != null)
            {
                isPlaying = true;
            }
        }


        if (!isPlaying)
        {
            GameObject animation = Instantiate(m_onDisableAnimation);
            animation.transform.parent = m_switchTarget.transform;
            m_switchTargetEnabled = false;
        }
    }

    private void PlayEnableAnimation()
    {
        bool isPlaying = false;

        foreach (Transform child in m_switchTarget.transform)
        {
            AnimationQueue aQueue = child.GetComponent<AnimationQueue>();

            if (aQueue != null)
            {
                isPlaying = true;
            }
        }


        if (!isPlaying)
        {
            // Only the enable path activates the target; the disable path leaves it active and
            // spawns the prefab under it.
            m_switchTarget.SetActive(true);
            GameObject animation = Instantiate(m_onEnableAnimation);
            animation.transform.parent = m_switchTarget.transform;
            m_switchTargetEnabled = true;
        }
    }
}
