/*
 * Listens for m_selfEvent on the GameEventResponder of the parent's own Character. Each time the
 * event fires, it applies the optional instant effect to that character with the event source,
 * spawns an optional visual prefab as a child, and forwards the event through m_onTriggeredEvent.
 * The responder is stored at apply so removal unsubscribes the same handler.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerOnSelfEvent : PermanentEffect
{
    [Header("Trigger")]
    public GameEventTrigger m_selfEvent;
    public InstantEffect m_triggerEffect;
    public GameObject m_visualTriggerPrefab;
    public GameEvent m_onTriggeredEvent;

    private Character m_character;
    private GameEventResponder m_responder;

    /// <summary>
    /// The character must be resolved first, because the responder is looked up on the character's
    /// object.
    /// </summary>
    protected override void OnApplyEffect()
    {
        // Get Associated character
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_character, string.Empty);

        // Listen for event
        Utility.GetRequiredComponent(m_character.gameObject, ref m_responder, string.Empty);
        m_responder.StartListening(m_selfEvent, OnEventTriggered);
    }

    protected override void OnRemoveEffect()
    {
        // Covers removal before a successful apply, and a responder whose object has already been
        // destroyed.
        if (m_responder != null)
        {
            m_responder.StopListening(m_selfEvent, OnEventTriggered);
        }
    }

    protected void OnEventTriggered(GameObject source, GameEventArgs args)
    {
        if (m_triggerEffect != null)
        {
            m_triggerEffect.ApplyToTarget(m_character.gameObject, source);
        }

        // The prefab's position acts as a local offset from this effect, and the effect becomes
        // the visual's parent.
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
        // Defers to the triggered effect, so m_triggerEffect must not be null here.
        return m_triggerEffect.IsBuff();
    }
}
