/*
 * Picks as its target the living enemy with the largest collider bounds area, breaking ties by the
 * shortest distance from this object. Potential targets are all characters of the enemy player,
 * minus any exclusions, cached until the next Update clears the cache. Picktarget returns through
 * currentTarget, so a remaining taunt target still takes precedence when the selector is affected
 * by taunt.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class LargestEnemySelector : TargetSelector
{
	public LargestEnemySelector() : base()
	{
	}
		
    private void Update()
    {
        m_cachedPotentialTargets = null;   // Always make sure we refresh our targets on updates
    }

    public override GameObject Picktarget(List<GameObject> exclusions = null)
    {
        m_currentTarget = null;
        
        // The taunt target is saved here and restored before returning, so an exclusion suppresses
        // it only for this call.
        GameObject tauntTarget = m_tauntTarget;

        if (exclusions != null)
        {
            if (exclusions.Contains(m_currentTarget))
            {
                m_currentTarget = null;
            }
            if (exclusions.Contains(m_tauntTarget))
            {
                m_tauntTarget = null;
            }
        }

        // Determine our target list
        List<GameObject> potentialTargets = GetPotentialTargets(exclusions);

        // Iterate through our list to determine our largest target
        Vector3 parentPosition = transform.position;
        // Area is width times height of the bounds. A 2 by 3 collider (area 6) beats a 2 by 2 one
        // (area 4) at any distance; between two of area 6, the one with the smaller squared
        // distance wins.
        float closestSquareDistance = Mathf.Infinity;
        float largestSize = 0;
        foreach (GameObject target in potentialTargets)
        {
            Collider2D col = target.GetComponent<Collider2D>();
            float size = col.bounds.size.x * col.bounds.size.y;

            // Because largestSize starts at 0, the first living target is always at least a tie
            // and gets picked.
            if (size < largestSize) 
            {
                continue;
            }

            HealthComponent health = target.GetComponent<HealthComponent>();
            // A dead or health-less target does not raise largestSize, because the assignment
            // comes after this check.
            if (health == null || health.IsDead())
            {
                continue;
            }

            Vector3 diffPosition = (target.transform.position - parentPosition);

            float distance = diffPosition.sqrMagnitude;
            if (size == largestSize)
            {
                if (distance < closestSquareDistance)
                {
                    m_currentTarget = target.gameObject;
                    largestSize = size;
                    closestSquareDistance = distance;
                }
                continue;
            }

            m_currentTarget = target.gameObject;
            largestSize = size;
            closestSquareDistance = distance;
        }
		
		// Read through the property, so a taunt target still set is returned instead of the
		// computed one.
		GameObject retTarget = currentTarget;
        
        m_tauntTarget = tauntTarget;

        return retTarget;
    }
	
	public override List<GameObject> GetPotentialTargets(List<GameObject> exclusions = null)
    {
        // Case Cached
        if (m_cachedPotentialTargets != null)
        {
            if (exclusions != null)
            {
                // Exclusions are removed from the cached list itself, so they stay out for later
                // calls until the cache is cleared.
                m_cachedPotentialTargets = m_cachedPotentialTargets.Except(exclusions).ToList();
            }
            return m_cachedPotentialTargets;
        }

        // Not Cached
        m_cachedPotentialTargets = new List<GameObject>();
        // Enemy characters matching an exclusion are skipped before being cached.
        List<Character> enemies = Game.Get().enemyPlayer.characters;
        foreach (Character enemy in enemies)
        {
            if ((exclusions != null) && (exclusions.Contains(enemy.gameObject)))
            {
                continue;
            }

            m_cachedPotentialTargets.Add(enemy.gameObject);
        }
        return m_cachedPotentialTargets;
    }
}
