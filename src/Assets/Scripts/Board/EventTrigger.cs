/*
 * Fires the base trigger whenever any listed game event is raised, either by a specific
 * GameEventResponder or, when none is set, by the global GameEventBroadcaster. Subscriptions are
 * made in Start and removed in OnDestroy against the same source. OnDestroy also runs when the
 * base removes this component after its last repetition.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class EventTrigger : BaseTrigger
{
    [Header("Event Trigger")]
    public GameEventResponder m_sourceResponder;
    public List<GameEventTrigger> m_triggers;
    public int m_useHeroNumber = -1; // Ignore unless source is set in inspector

    protected override void Start()
    {
        if (m_sourceResponder != null && m_sourceResponder.transform.parent == null) {
            Debug.LogError("You can't use a prefab as as trigger source for EventTrigger!");
        }

        // When no source is assigned, a hero index from 0 up to the third party slot selects that
        // hero's object in the current Room by name, and this trigger listens to that object's
        // responder instead.
        if (m_sourceResponder == null && m_useHeroNumber >= 0 && m_useHeroNumber <= (int)HeroParty.PartySlot.PARTY_SLOT_3) {
            HeroParty party = PlayerInfo.Get().GetComponent<HeroParty>();
            Hero hero = party.GetHero(m_useHeroNumber);
            GameObject heroInLevel = Room.Get().transform.Find(hero.name).gameObject;
            m_sourceResponder = heroInLevel.GetComponent<GameEventResponder>();
        }

        foreach (GameEventTrigger trigger in m_triggers) {
            if (m_sourceResponder != null) {
                m_sourceResponder.StartListening(trigger, OnEventTriggered);
            }
            else {
                GameEventBroadcaster.StartListening(trigger, OnEventTriggered);
            }
        }

        base.Start();
    }

    /// <summary>
    /// Nothing to reset: each event simply calls Trigger.
    /// </summary>
    protected override void ResetTrigger()
    {

    }

    private void OnEventTriggered(GameObject source, GameEventArgs args) {
        Trigger();
    }

    private void OnDestroy()
    {
        // The source is chosen by the same test as in Start, so each registration made there is
        // matched here.
        foreach (GameEventTrigger trigger in m_triggers) {
            if (m_sourceResponder != null) {
                m_sourceResponder.StopListening(trigger, OnEventTriggered);
            }
            else {
                GameEventBroadcaster.StopListening(trigger, OnEventTriggered);
            }
        }
    }

    protected virtual void OnValidate()
    {
        Transform labelTrans = transform.FindChild("EditorVisual/Texture/Label");
        if (labelTrans != null)
        {
            TextMesh textMesh = labelTrans.GetComponent<TextMesh>();
            if (textMesh != null)
            {
                if (m_triggers.Count == 0)
                {
                    textMesh.text = "None";
                }
                else if (m_triggers.Count > 1)
                {
                    textMesh.text = "Multi";
                }
                else
                {
                    // A leading "On" is stripped before cutting to five characters, so a trigger
                    // named OnTurnEnd is labelled "TurnE".
                    string text = m_triggers[0].ToString();
                    if (text.Substring(0,2).Equals("On")) {
                        text = text.Substring(2);
                    }
                    textMesh.text = text.Length <= 5 ? text : text.Substring(0, 5);
                }
            }
        }
    }
}
