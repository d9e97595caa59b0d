/*
 * On apply, gathers the GameEventResponder of each ally of the parent's Character and subscribes
 * OnEventTriggered to m_alliedEvent on every one. The character itself is included only when
 * m_includeSelf is set. When any of them raises the event, the optional instant effect is applied
 * with the event's source, an optional visual is spawned, and the event is forwarded through
 * m_onTriggeredEvent. Removal unsubscribes from every stored responder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TriggerOnAlliedEvent : PermanentEffect
{
    [Header("Trigger")]
    public GameEventTrigger m_alliedEvent;
    public bool m_includeSelf;
    public InstantEffect m_triggerEffect;
    public GameObject m_visualTriggerPrefab;
    public GameEvent m_onTriggeredEvent;

    private Character m_character;
    /// <summary>
    /// Kept so OnRemoveEffect unsubscribes from the same objects that were subscribed at apply,
    /// even if the set of allies changes later.
    /// </summary>
    private List<GameEventResponder> m_responders = new List<GameEventResponder>();

    protected override void OnApplyEffect()
    {
        // Get Allied Characters
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_character, string.Empty);
        List<Character> allies = m_character.GetAllAllies();

        // Get responders for each ally
        foreach (Character ally in allies)
        {
            if (ally == m_character && !m_includeSelf) continue;
            m_responders.Add(ally.GetComponent<GameEventResponder>());
        }

        // Listen for event on each responder
        foreach (GameEventResponder responder in m_responders)
        {
            responder.StartListening(m_alliedEvent, OnEventTriggered);
        }
    }

    protected override void OnRemoveEffect()
    {
        foreach (GameEventResponder responder in m_responders)
        {
            // Skips responders whose objects were destroyed before this effect was removed.
            if (responder != null)
                responder.StopListening(m_alliedEvent, OnEventTriggered);
        }
    }

    protected void OnEventTriggered(GameObject source, GameEventArgs args)
    {
        if (m_triggerEffect != null)
        {
            // Every ally's event applies the effect to this effect's own character, not to the
            // ally, and passes the event's source along.
            m_triggerEffect.ApplyToTarget(m_character.gameObject, source);
        }

        // The prefab's own position serves as an offset from this effect. Parenting to this
        // transform makes the visual follow the effect and get destroyed with it.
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
        // IsBuff defers to the triggered effect, so m_triggerEffect must be assigned even though
        // OnEventTriggered tolerates null.
        return m_triggerEffect.IsBuff();
    }
}
