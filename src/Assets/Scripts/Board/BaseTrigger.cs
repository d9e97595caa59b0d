/*
 * Base for board triggers: subclasses decide when Trigger or Untrigger fires. Both calls invoke
 * their UnityEvent and count toward one shared repetition limit, after which the component removes
 * itself. Subclasses reset their own state through ResetTrigger.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class BaseTrigger : MonoBehaviour
{
    [Tooltip("The number of times this will trigger (0 = Repeat forever)")]
    public int m_numRepetitions = 1;
    public UnityEvent m_onTriggered;
    public bool m_registerUntriggers = false;
    public UnityEvent m_onUntriggered;

    private int m_currentRepetitions;

    void Awake()
    {
        // Remove the editor visual.
        Transform editorVisual = transform.FindChild("EditorVisual");
        if (editorVisual != null)
        {
            Destroy(editorVisual.gameObject);
        }
    }

    protected virtual void Start()
    {
        m_currentRepetitions = 0;
        ResetTrigger();
    }

    protected abstract void ResetTrigger();

    public virtual void Trigger()
    {
        m_onTriggered.Invoke();
        ++m_currentRepetitions;
        // With m_numRepetitions 2, the first call leaves the count at 1 and resets. The second
        // call reaches 2 and destroys only this component, not its GameObject.
        if (m_numRepetitions == 0 || m_currentRepetitions < m_numRepetitions)
        {
            ResetTrigger();
        }
        else
        {
            Destroy(this);
        }
    }

    public virtual void Untrigger()
    {
        m_onUntriggered.Invoke();
        ++m_currentRepetitions;
        if (m_numRepetitions == 0 || m_currentRepetitions < m_numRepetitions)
        {
            ResetTrigger();
        }
        else
        {
            Destroy(this);
        }
    }
}
