/*
 * When the object is about to take lethal damage, cancels that death once. Health is adjusted by
 * the gap to 1, the object is set immortal, and an effect prefab is applied to either the room or
 * the object itself. Start subscribes to the object's GameEventResponder. After the first lethal
 * hit the component destroys itself, and OnDestroy removes the subscription.
 */
using UnityEngine;

public class BeforeDeathEffect : MonoBehaviour
{
    public Effect m_effectPrefab;
    public bool m_spawnToRoom = true;
    public bool m_spawnPrefabAtSameScale;

    private GameEventResponder m_responder;
    private HealthComponent m_health;

    private void Start()
    {
        Utility.GetRequiredComponent<GameEventResponder>(gameObject, ref m_responder, string.Empty);
        Utility.GetRequiredComponent<HealthComponent>(gameObject, ref m_health, string.Empty);

        m_responder.StartListening(GameEventTrigger.BeforeTakingLethalDamage, BeforeTakingLethalDamage);
    }

    private void BeforeTakingLethalDamage(GameObject source, GameEventArgs args)
    {
        if (m_effectPrefab != null)
        {
            // Passes the difference between 1 and the current health, for example -4 at 5 health.
            m_health.ModifyHealth(1 - m_health.currentHealth);
            m_health.SetIsImmortal(true);

            Effect spawnedEffect = null;

            if (m_spawnToRoom)
            {
                spawnedEffect = m_effectPrefab.ApplyToTarget(Room.Get().gameObject, gameObject);
            }
            else
            {
                spawnedEffect = m_effectPrefab.ApplyToTarget(gameObject, gameObject);
            }

            if (m_spawnPrefabAtSameScale)
            {
                spawnedEffect.transform.localScale = transform.localScale;
            }
        }

        // Runs even when no prefab is set, so this handler fires at most once per component.
        Destroy(this);
    }

    private void OnDestroy()
    {
        if (m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.BeforeTakingLethalDamage, BeforeTakingLethalDamage);
        }
    }
};
