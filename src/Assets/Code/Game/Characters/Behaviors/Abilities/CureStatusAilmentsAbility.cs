/*
 * Shows a visual effect on an ally when the owner collides with it, at most once per ally per
 * turn. Ally collisions arrive through the owner's responder, with the ally under the args key
 * target. Each ally is recorded in a list that the global OnTurnEnd broadcast clears, so the next
 * turn starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class CureStatusAilmentsAbility : MonoBehaviour 
{
    public GameObject m_visualEffectPrefab = null;

    private AbilityComponent m_ability;
    private Character m_abilityCharacter;
    private GameEventResponder m_responder;

    /// <summary>
    /// Allies already handled this turn; emptied by OnTurnEnd.
    /// </summary>
    private List<GameObject> m_curedThisTurn = new List<GameObject>();

    // Use this for initialization
    void Start()
    {
        Utility.GetRequiredComponent<AbilityComponent>(this.gameObject, ref m_ability);
        Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent<GameEventResponder>(this.transform.parent.gameObject, ref m_responder);

        m_responder.StartListening(GameEventTrigger.OnCollideWithAlly, AllyWasCollidedWith);
        GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
    }
    private void OnDestroy()
    {
        if (m_responder == null)
        {
            return;
        }
        m_responder.StopListening(GameEventTrigger.OnCollideWithAlly, AllyWasCollidedWith);
        GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void AllyWasCollidedWith(GameObject source, GameEventArgs args)
    {
        GameObject target = null;
        args.GetValue("target", ref target);

        // A second collision with the same ally in the same turn does nothing.
        if (m_curedThisTurn.Contains(target))
        {
            return;
        }

        m_curedThisTurn.Add(target);

        if (m_visualEffectPrefab != null)
        {
            // Instantiated as a child of the ally with worldPositionStays false, so the prefab's
            // local offset is applied relative to the ally.
            GameObject.Instantiate(m_visualEffectPrefab, target.transform, false);
        }
    }

    private void OnTurnEnd(GameObject source, GameEventArgs args)
    {
        m_curedThisTurn.Clear();
    }
}
