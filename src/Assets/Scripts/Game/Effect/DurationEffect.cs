using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Ongoing effect that ends after its end trigger fires m_life times; with ResponderSource.None it
/// never ends by trigger.
/// </summary>
public abstract class DurationEffect : OngoingEffect
{
    public enum ResponderSource
    {
        None = -1,          // Doesn't use a game event trigger to end
        Target,             // Listens on the effect target
        Source,             // Listens on the effect source
        Broadcast,          // Listens to the broadcast object
        Effect              // Listens on the effect itself
    }

    [Tooltip("The number of times the end trigger can occur before the effect actually ends")]
    public int m_life = 1;

	[Header("End Condition")]
    public ResponderSource m_responderSource;
    public GameEventTrigger m_endTrigger;

    public bool m_senderMustBeSource = false;
    public GameObject m_endTriggerVFXPrefab;

    /// <summary>
    /// Counts down from m_life on each end trigger; RenewLife resets it.
    /// </summary>
    protected int m_lifeCountDown;

    protected GameEventResponder m_responder;

    protected override void Start()
    {
        m_target = transform.parent.gameObject;
        if (m_target.GetComponent<Effect>() != null)
        {
            // if we are applying an effect to an effect, we weirdly end up instantiating the other effect as well onto this one?
            // this means we end up with no target or source, so this is a way to sidestep around that
            return;
        }

        // Set before base.Start, which applies the effect, so apply-time code already sees the
        // full count.
        m_lifeCountDown = m_life;
        base.Start();
        
        SetUpResponder();
        SetUpEndCondition();

        // Plays the animator state for the starting count.
        UpdateVisual();
    }

    private void SetUpResponder()
    {
        switch (m_responderSource)
        {
            // Broadcast and None leave m_responder null; for Broadcast that null selects
            // GameEventBroadcaster below.
            case ResponderSource.Target:
                Utility.GetRequiredComponent(m_target, ref m_responder);
                break;
            case ResponderSource.Source:
                Utility.GetRequiredComponent(m_source, ref m_responder);
                break;
            case ResponderSource.Effect:
                Utility.GetRequiredComponent(gameObject, ref m_responder);
                break;
        }
    }

    private void SetUpEndCondition()
    {
        if (m_responderSource == ResponderSource.None)
            return;

        if (m_responder == null)
        {
            GameEventBroadcaster.StartListening(m_endTrigger, OnTriggerEndCondition);            
        }
        else
        {
            m_responder.StartListening(m_endTrigger, OnTriggerEndCondition);
        }
    }

    public virtual void OnTriggerEndCondition(GameObject sender, GameEventArgs args = null)
    {
        // Triggers from other senders neither count down nor end the effect.
        if (m_senderMustBeSource && sender != m_source)
            return;

        DecrementLife();
        // Using <= means an m_life of 0 or less still ends at the first trigger.
        if (m_lifeCountDown <= 0)
        {
            // The listener goes first so no more triggers reach this effect; the later OnDestroy
            // call to RemoveEffect is a no-op because m_active is already false.
            RemoveListener();
            RemoveEffect();
            Destroy(gameObject);
        }
    }

    protected void RemoveListener()
    {
        if (m_responderSource == ResponderSource.None)
            return;

        if (m_responder == null)
        {
            GameEventBroadcaster.StopListening(m_endTrigger, OnTriggerEndCondition);
        }
        else
        {
            m_responder.StopListening(m_endTrigger, OnTriggerEndCondition);
        }
    }

    public virtual void DecrementLife()
    {
        m_lifeCountDown--;
        UpdateVisual();
    }

    public virtual void RenewLife()
    {
        m_lifeCountDown = m_life;
        UpdateVisual();
    }

    public int GetLifeCountDown()
    {
        return m_lifeCountDown;
    }

    protected void UpdateVisual()
    {
        if (m_lifetimeVFX == null)
            return;

        foreach (GameObject temp in m_lifetimeVFX)
        {
            // OnTriggerEndCondition is wonky
            if (temp == null)
                continue;

            Animator animator = temp.GetComponent<Animator>();            
            // We want some effects to not react at all, so they shouldn't have an animator
            if (animator != null)
            {
                // The state name follows the count, e.g. count 2 plays "Life2"; counts without a
                // matching state are skipped.
                int state = Animator.StringToHash("Life" + m_lifeCountDown);
                int layer = animator.GetLayerIndex("Base Layer");
                if (animator.HasState(layer, state))
                {
                    animator.Play(state);
                }                
            }
        }
    }
}
