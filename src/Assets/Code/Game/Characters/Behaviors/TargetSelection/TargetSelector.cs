/*
 * Base for target-picking components. Subclasses choose a current target and list potential
 * targets, while this class holds the taunt override and the cache field they share. currentTarget
 * returns the taunt target when one is set and taunt applies, and otherwise returns the picked
 * target.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TargetSelector : MonoBehaviour
{
    protected GameObject m_tauntTarget;
    protected GameObject m_currentTarget;
    protected List<GameObject> m_cachedPotentialTargets;

    public GameObject currentTarget
    {
        get 
        {
            if (m_tauntTarget != null && m_affectedByTaunt)
            {
                return m_tauntTarget;
            }
            return m_currentTarget;
        }
    }

    public GameObject tauntTarget
    {
        get { return m_tauntTarget; }
        set {
            // Selectors with m_affectedByTaunt off ignore writes, so the taunt target keeps its
            // previous value.
            if (!m_affectedByTaunt) { return ; }

            m_tauntTarget = value;
        }
    }
    
    public abstract GameObject Picktarget(List<GameObject> exclusions = null);
    public abstract List<GameObject> GetPotentialTargets(List<GameObject> exclusions = null);

    public bool m_affectedByTaunt = true;

    public bool IsPotentialTarget(GameObject target)
    {
        // Called without exclusions, so a caching subclass may build or reuse its cache here.
        List<GameObject> potentialTargets = GetPotentialTargets();
        return potentialTargets.Contains(target);
    }
    public void ClearPotentialTargetCache()
    {
        // A subclass that checks this field rebuilds its list on the next GetPotentialTargets
        // call.
        m_cachedPotentialTargets = null;
    }
}
