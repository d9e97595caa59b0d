/*
 * Applies a configured effect to the character that owns this object's parent, optionally on
 * Start, and attaches one visual effect under the resulting effect. A prefab carrying a Spawnable
 * is created through Spawnable.Spawn; any other prefab goes through the effect's own
 * ApplyToTarget. In both cases the character is both the target and the source.
 */
using UnityEngine;

public class ApplyEffect : MonoBehaviour {
    public Effect m_applyEffectPrefab = null;
    public GameObject m_visualEffectPrefab = null;
    public bool m_applyOnStart = false;

    private GameObject m_visualEffect = null;
    
    // Use this for initialization
    void Start ()
    {
        if (m_applyOnStart)
        {
            Debug.Log("NOTE: This is not necessary - you can just add the effect as a child to apply on Start.");
            Apply();
        }
	}


    public void Apply()
    {
        // If the parent is not a character, Apply stops silently and nothing is spawned.
        Character parentChar = transform.parent.GetComponent<Character>();
        if (parentChar == null)
        {
            return;
        }

        Effect spawnedEffect = null;
        Spawnable spawnable = m_applyEffectPrefab.GetComponent<Spawnable>();
        if (spawnable != null)
        {
            spawnedEffect = Spawnable.Spawn(parentChar.gameObject, spawnable, parentChar.gameObject).GetComponent<Effect>();
        } else {
            spawnedEffect = m_applyEffectPrefab.ApplyToTarget(parentChar.gameObject, parentChar.gameObject);
        }

        if (spawnedEffect == null)
        {
            
            return;
        }

        // Only the first successful Apply with a prefab creates a visual; later calls add none
        // while it exists. The prefab's own position acts as an offset from the spawned effect.
        if (m_visualEffect == null && m_visualEffectPrefab != null)
        {
            m_visualEffect = GameObject.Instantiate(m_visualEffectPrefab,
                spawnedEffect.transform.position + m_visualEffectPrefab.transform.position,
                m_visualEffectPrefab.transform.localRotation,
                spawnedEffect.transform);
        }        
    }
}
