/*
 * Counts down from m_numberOfTurns on each global turn-end event and shows the remainder in an
 * optional text mesh. At zero it spawns an optional visual effect in the room, raises
 * OnCountdownToVanishExpired on its own responder, and destroys its object. The global
 * subscription is made in Start and removed in OnDestroy.
 */
using UnityEngine;

public class CountdownToVanish : MonoBehaviour
{
    public GameObject m_visualEffectPrefab;
    public TextMesh m_countdownText;
    public int m_numberOfTurns = 1;
    public bool m_countPlayersTurnOnly = true;

    private int m_numberOfTurnsLeft;

    private void Start()
    {
        m_numberOfTurnsLeft = m_numberOfTurns;
        if (m_countdownText != null)
        {
            m_countdownText.text = m_numberOfTurnsLeft.ToString();
        }

        GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
    }

    private void OnTurnEnd(GameObject source, GameEventArgs args)
    {
        // With m_countPlayersTurnOnly set, turn ends are ignored whenever the current player is
        // not the human player.
        if (m_countPlayersTurnOnly && Game.Get().currentPlayer != Game.Get().humanPlayer)
        {
            return;
        }

        m_numberOfTurnsLeft--;
        if (m_countdownText != null)
        {
            m_countdownText.text = m_numberOfTurnsLeft.ToString();
        }

        // Uses <= so a count set to 0 still vanishes on the first counted turn end, at -1.
        if (m_numberOfTurnsLeft <= 0)
        {
            if (m_visualEffectPrefab != null)
            {
                // The prefab's own position acts as an offset from this object, and its rotation
                // is kept.
                GameObject.Instantiate(m_visualEffectPrefab, gameObject.transform.position + m_visualEffectPrefab.transform.position,
                                       m_visualEffectPrefab.transform.rotation, Room.Get().transform);
            }

            GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnCountdownToVanishExpired, null, null);

            GameObject.Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, OnTurnEnd);
    }
};
