/*
 * While applied, subscribes through the static GameEventBroadcaster to m_globalEvent, so the
 * reaction fires no matter who raises it. Each trigger applies the optional instant effect to the
 * parent's Character with the event source, spawns an optional visual as a child, and forwards the
 * event through m_onTriggeredEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerOnGlobalEvent : PermanentEffect
{
    [Header("Trigger")]
    public GameEventTrigger m_globalEvent;
    public InstantEffect m_triggerEffect;
    public GameObject m_visualTriggerPrefab;
    public GameEvent m_onTriggeredEvent;

    private Character m_character;

    protected override void OnApplyEffect()
    {
        // Get Associated character
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_character, string.Empty);

        // Listen for global event
        GameEventBroadcaster.StartListening(m_globalEvent, OnEventTriggered);
    }

    protected override void OnRemoveEffect()
    {
        // Passes the same method group used at apply, so the handler registered then is the one
        // removed.
        GameEventBroadcaster.StopListening(m_globalEvent, OnEventTriggered);
    }

    protected void OnEventTriggered(GameObject source, GameEventArgs args)
    {
        if (m_triggerEffect != null)
        {
            m_triggerEffect.ApplyToTarget(m_character.gameObject, source);
        }

        // For example, with the effect at (2,0,0) and the prefab authored at (0,1,0), the visual
        // spawns at (2,1,0).
        if (m_visualTriggerPrefab != null)
        {
            // Instantiate prefab with proper offset
            Instantiate(m_visualTriggerPrefab,
                        transform.position + m_visualTriggerPrefab.transform.position,
                        m_visualTriggerPrefab.transform.localRotation,
                        transform);
        }

        if (m_onTriggeredEvent != null)
        {
            m_onTriggeredEvent.Invoke(source, args);
        }
    }

    public override bool IsBuff()
    {
        // Returns whatever the triggered effect reports, so m_triggerEffect must be set for this
        // call.
        return m_triggerEffect.IsBuff();
    }
}
