/*
 * Targets one assigned object. When none is assigned, it can fall back to a ClosestHeroSelector on
 * the same object, creating that component the first time it is needed, or it can return null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleTargetTargetSelector : TargetSelector
{
    public enum AlternativeTargetSelectors
    {
        ClosestHeroSelector,
        None
    }

    public GameObject m_target;
    public AlternativeTargetSelectors m_alternativeSelector = AlternativeTargetSelectors.ClosestHeroSelector;
    
    public SingleTargetTargetSelector() : base()
    {
    }

    public override GameObject Picktarget(List<GameObject> exclusions = null)
    {
        if (m_target == null)
        {
            if (m_alternativeSelector == AlternativeTargetSelectors.ClosestHeroSelector)
            {
                ClosestHeroSelector altSelector = this.gameObject.GetComponent<ClosestHeroSelector>();

                if (altSelector == null)
                {
                    // Added on first use and found by GetComponent on later calls, so only one
                    // fallback component is created.
                    altSelector = this.gameObject.AddComponent<ClosestHeroSelector>();
                }
                return altSelector.Picktarget(exclusions);
            } 
            else if (m_alternativeSelector == AlternativeTargetSelectors.None)
            {
                return null;
            }
        }
        // An assigned target is returned even if it appears in the exclusions.
        return m_target;
    }

    public override List<GameObject> GetPotentialTargets(List<GameObject> exclusions = null)
    {
        // Always a one-element list, which holds null when nothing is assigned; exclusions are
        // ignored.
        return new List<GameObject> { m_target  };
    }
}
