using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ClosestEnemySelector : TargetSelector 
{
	void Update()
	{
		// Dropping the cache every frame means the candidate list is rebuilt at most once per
		// frame.
		m_cachedPotentialTargets = null;
	}

	public override GameObject Picktarget(List<GameObject> exclusions = null)
	{
		m_currentTarget = null;
		// Exclusions can clear the taunt target only for this call; it is restored before
		// returning.
		GameObject ogTauntTarget = m_tauntTarget; //for when we exit

		//Taunt invalidates all exclusions;
		if(exclusions != null)
		{
			if(exclusions.Contains(m_currentTarget))
			{
				m_currentTarget = null;
			}

			if(exclusions.Contains(m_tauntTarget))
			{
				m_tauntTarget = null;
			}
		}


		List<GameObject> potentialTargets = GetPotentialTargets(exclusions);
		Vector3 worldPosition = transform.position; //The character's position
		float closestDistance = float.PositiveInfinity;

		//Loop throughout them, check if any of them are closeer than the distance of the last
		//target
	
		foreach(GameObject character in potentialTargets) 
		{
			Vector3 distanceToCharacter = character.transform.position - worldPosition;
			// Squared distances keep the same order without a square root; closestDistance
			// therefore holds squared values too.
			float magSqr = distanceToCharacter.sqrMagnitude; 

			//smallest distance gets value, set that to the currentTarget
			//else do not change it	
			if(magSqr < closestDistance)
			{
				HealthComponent healthComponent = character.GetComponent<HealthComponent>();
				// Dead or healthless candidates are skipped and never become the target.
				if(healthComponent == null || healthComponent.IsDead())
					continue;

				m_currentTarget = character.gameObject;
				closestDistance = magSqr;
			}
		}

		GameObject retval = currentTarget;
		Debug.Log(currentTarget);
		m_tauntTarget = ogTauntTarget;
		return retval;
	}

	public override List<GameObject> GetPotentialTargets(List<GameObject> exclusions = null)
	{
		//Cache once per use
		if(m_cachedPotentialTargets != null)
		{
			if(exclusions != null)
			{
				//Subtract are exclusions from the present collection
				m_cachedPotentialTargets = m_cachedPotentialTargets.Except(exclusions).ToList();
			}

			return m_cachedPotentialTargets;
		}

		m_cachedPotentialTargets = new List<GameObject>();
		// Candidates are the enemy player's characters, minus ourselves and exclusions.
		List<Character> characters = Game.Get().enemyPlayer.characters;

		Character self = GetComponent<Character>();
		//Add all available characters
		foreach(Character character in characters)
		{
			//Skip for any exclusions
			if(exclusions != null && exclusions.Contains(character.gameObject))
				continue;

			if(character == self)
				continue;

			m_cachedPotentialTargets.Add(character.gameObject);
		}

		return m_cachedPotentialTargets;
	}
}
