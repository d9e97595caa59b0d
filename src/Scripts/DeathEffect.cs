/*
 * On the object's OnDeath event, spawns an optional visual effect parented to the room and then
 * destroys the object. The subscription is made in Start and removed in OnDestroy.
 */
using UnityEngine;

public class DeathEffect : MonoBehaviour
{
    public GameObject m_visualEffectPrefab;
    public bool m_spawnPrefabAtSameScale;

    private GameEventResponder m_responder;

	// Use this for initialization
	private void Start () 
	{
        Utility.GetRequiredComponent<GameEventResponder>(gameObject, ref m_responder);

        m_responder.StartListening(GameEventTrigger.OnDeath, OnDeath);
	}

    private void OnDeath(GameObject source, GameEventArgs args)
    {
        if (m_visualEffectPrefab != null)
        {
            // Prefabs carrying a Spawnable component are not instantiated here, but the object is
            // still destroyed.
            if (m_visualEffectPrefab.GetComponent<Spawnable>() == false)
            {
                // The prefab's own position is an offset from this object. Its rotation is kept,
                // and the instance is parented to the room.
                GameObject g = GameObject.Instantiate(m_visualEffectPrefab, gameObject.transform.position + m_visualEffectPrefab.transform.position, 
                    m_visualEffectPrefab.transform.rotation, Room.Get().transform);

                if (m_spawnPrefabAtSameScale)
                {
                    g.transform.localScale = transform.localScale;
                }
            }
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
        }
    }
};
