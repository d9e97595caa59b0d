/*
 * For each object with a HealthComponent that enters this trigger, applies a main effect and each
 * extra effect and plays an entry sound. Surface enter and exit events are raised on the object's
 * GameEventResponder when it has one. The surface also listens for that object's OnColliderDisable
 * event and runs the same exit logic from there. Either exit path removes that listener.
 */
using UnityEngine;

public class EffectSurface : MonoBehaviour
{
    public DurationEffect m_effectPrefab;
    public DurationEffect[] m_additionEffectPrefabs;
    public AudioClip m_onEnterSound;

    private void OnTriggerEnter2D(Collider2D collidedObject)
    {
        HealthComponent health = collidedObject.GetComponent<HealthComponent>();
        
        if (health == null)
        {
            return;
        }

        GameEventResponder ger = collidedObject.GetComponent<GameEventResponder>();

        if (ger != null)
        {
            ger.TriggerEvent(GameEventTrigger.OnEnterSurface, gameObject);
            ger.StartListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);
        }

        // Applied even when the object has no responder. m_effectPrefab and
        // m_additionEffectPrefabs must both be set.
        m_effectPrefab.ApplyToTarget(collidedObject.gameObject, gameObject);
        
        for (int i = 0; i < m_additionEffectPrefabs.Length; i++)
        {
            m_additionEffectPrefabs[i].ApplyToTarget(collidedObject.gameObject, gameObject);
        }

        AudioManager.PlaySound(m_onEnterSound);
    }

    private void OnTriggerExit2DGameEventTrigger(GameObject sender, GameEventArgs args)
    {
        // The sender's own collider is passed to the normal exit handler in place of a
        // trigger-exit argument. Nothing happens if it lacks a collider or a responder.
        Collider2D collidedObject = sender.GetComponent<Collider2D>();
        GameEventResponder responder = sender.GetComponent<GameEventResponder>();

        if (collidedObject != null && responder != null)
        {
            responder.StopListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);
            OnTriggerExit2D(collidedObject);
        }
    }

    private void OnTriggerExit2D(Collider2D collidedObject)
    {
        GameEventResponder ger = collidedObject.GetComponent<GameEventResponder>();

        if (ger != null)
        {
            ger.StopListening(GameEventTrigger.OnColliderDisable, OnTriggerExit2DGameEventTrigger);
            ger.TriggerEvent(GameEventTrigger.OnExitSurface, gameObject);
        }
    }
};
