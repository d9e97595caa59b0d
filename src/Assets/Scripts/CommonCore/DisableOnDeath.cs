/*
 * Destroys or deactivates this object when its owning Character reports death. Awake uses the
 * assigned owner or the nearest parent Character and subscribes to that owner's GameEventResponder
 * for OnDeath. The handler unsubscribes first, then destroys or hides the object according to
 * m_destroyGameObject.
 */
using UnityEngine;

public class DisableOnDeath : MonoBehaviour {
    public Character m_owner;
    public bool m_destroyGameObject = true;
    GameEventResponder m_eventResponder;
    void Awake()
    {
        if (m_owner == null)
        {
            m_owner = GetComponentInParent<Character>();
            if (m_owner == null)
            {
                // With no owner or no responder, nothing subscribes and the death event never
                // affects this object.
                return;
            }
        }
        m_eventResponder = m_owner.GetComponent<GameEventResponder>();
        if(m_eventResponder == null)
        {
            return;

        }
        m_eventResponder.StartListening(GameEventTrigger.OnDeath, DisableGameObject);
    }

    void DisableGameObject(GameObject sender, GameEventArgs args)
    {
        m_eventResponder.StopListening(GameEventTrigger.OnDeath, DisableGameObject);
        if(m_destroyGameObject)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }

    }
}
