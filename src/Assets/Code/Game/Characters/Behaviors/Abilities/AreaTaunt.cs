/*
 * Forces enemies that enter this object's circle trigger to target the ability owner, and can
 * apply an extra duration effect to each one while it stays inside. On entry, the taunt target is
 * set on the entering object's TargetSelector if the owner is among its potential targets. On
 * exit, the taunt is cleared only if it still points at the owner, and the effect recorded for
 * that selector is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaTaunt : MonoBehaviour 
{
    public DurationEffect m_additionalEffectPrefab;

    private CircleCollider2D m_trigger;
    private AbilityComponent m_ability;
    private Character m_abilityCharacter;

    /// <summary>
    /// Keyed by the taunted object's selector, so exit can find and destroy the effect that entry
    /// applied.
    /// </summary>
    private Dictionary<TargetSelector, Effect> m_activeAdditionalEffects = new Dictionary<TargetSelector, Effect>();

    // Use this for initialization
    void Awake()
    {
        Utility.GetRequiredComponent<AbilityComponent>(this.gameObject, ref m_ability);
        Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent<CircleCollider2D>(this.gameObject, ref m_trigger);
    }

    void Start()
    {
        // Enabling the trigger here means the overlap callbacks start only after Awake has cached
        // the components they use.
        m_trigger.enabled = true;
    }

    private void Update()
    {
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        GameObject collisionObject = collision.gameObject;

        TargetSelector collisionSelector = collisionObject.GetComponent<TargetSelector>();
        if (collisionSelector == null)
        {
            return ;
        }

        if (collisionSelector.IsPotentialTarget(m_ability.abilityOwner))
        {
            // The tauntTarget setter ignores this write when the selector is not affected by
            // taunt.
            collisionSelector.tauntTarget = m_ability.abilityOwner;

            // An object that re-enters while its effect is still recorded does not receive a
            // second one.
            if (!m_activeAdditionalEffects.ContainsKey(collisionSelector))
            {
                if (m_additionalEffectPrefab != null)
                {
                    Character collisionCharacter = collision.GetComponent<Character>();
                    // Without a Character the extra effect is skipped, but the taunt set above
                    // stays in place.
                    if (collisionCharacter == null) { return ; }

                    Effect newActiveAdditionalEffect = m_additionalEffectPrefab.ApplyToTarget(collisionCharacter.gameObject, m_abilityCharacter.gameObject);
                    m_activeAdditionalEffects[collisionSelector] = newActiveAdditionalEffect;
                }
            }
        }
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        GameObject collisionObject = collision.gameObject;

        TargetSelector collisionSelector = collisionObject.GetComponent<TargetSelector>();
        if (collisionSelector == null)
        {
            return;
        }

        // A selector taunted by a different owner is left unchanged.
        if (collisionSelector.tauntTarget == m_ability.abilityOwner)
        {
            collisionSelector.tauntTarget = null;
            if (m_activeAdditionalEffects.ContainsKey(collisionSelector)) {
                Effect additionaLEffect = m_activeAdditionalEffects[collisionSelector];
                m_activeAdditionalEffects.Remove(collisionSelector);
                if (additionaLEffect != null)
                    Destroy(additionaLEffect.gameObject);

            }
        }
    }
}
