/*
 * Applies a duration effect to every ally of the owning character except the owner itself, and
 * parents a visual effect under each applied effect. This can run once at Start. Each effect is
 * spawned through Spawnable when the prefab has one; otherwise it is applied directly, with the
 * owner as the source.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffAllAllies : MonoBehaviour 
{
    public DurationEffect m_applyEffectPrefab;
    public GameObject m_visualEffectPrefab;

	private Character m_abilityCharacter;
    public bool m_applyOnStart = false;
    // Use this for initialization
    void Start()
    {
		Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        if (m_applyOnStart)
        {
            Activate();
        }
	}
	
    public void Activate()
    {
        // The ally list comes from the owner's character; if it contains the owner, the owner is
        // skipped below.
        List <Character> allies = m_abilityCharacter.GetAllAllies();

        // Apply to all Allies
        foreach (Character ally in allies)
        {
            // Skip self
            if (ally == m_abilityCharacter)
            {
                continue;
            }

            Effect spawnedEffect = null;
            Spawnable spawnable = m_applyEffectPrefab.GetComponent<Spawnable>();
            if (spawnable != null)
            {
                spawnedEffect = Spawnable.Spawn(m_abilityCharacter.gameObject, spawnable, ally.gameObject).GetComponent<Effect>();
            } else {
                spawnedEffect = m_applyEffectPrefab.ApplyToTarget(ally.gameObject, m_abilityCharacter.gameObject);
            }

            // The visual is placed at the spawned effect's position plus the prefab's own
            // position, as a child of that effect.
            if (m_visualEffectPrefab != null)
            {
                GameObject.Instantiate(m_visualEffectPrefab,
                    spawnedEffect.transform.position + m_visualEffectPrefab.transform.position,
                    m_visualEffectPrefab.transform.localRotation,
                    spawnedEffect.transform);
            }

        }
    }
}
