/// <summary>
/// SlideBySniperAbility: This script attacks any enemies it collides with while flicking
/// </summary>
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Collects enemies that leave the trigger, or are still inside it when movement stops, and shoots
/// each one with this ability's prefabs.
/// </summary>
public class SlideBySniperAbility : MonoBehaviour
{
	public bool m_allowMultis;
	public bool m_snipeCollidedEnemiesToo;
	public Projectile m_projectilePrefab;
	public Warhead m_warheadPrefab;
	public int m_maxArrows = 1;
	public bool m_yourFlickOnly = true;

	private AbilityComponent m_ability;
	private Character m_abilityCharacter;
	private GameEventResponder m_responder;
	private RangedAttack m_rangedAttack;
	private List<GameObject> m_intersectingGameObjects = new List<GameObject>();
	private List<GameObject> m_targetGameObjects = new List<GameObject>();
	private CircleCollider2D m_collider;
	private bool m_isFlicked;

	//Called when the object is initialized
	private void Start()
	{
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		Utility.GetRequiredComponent<Character>(transform.parent.gameObject, ref m_abilityCharacter);
		Utility.GetRequiredComponent<GameEventResponder>(transform.parent.gameObject, ref m_responder);
		Utility.GetRequiredComponent<RangedAttack>(transform.parent.gameObject, ref m_rangedAttack);
		Utility.GetRequiredComponent<CircleCollider2D>(gameObject, ref m_collider);

		//Only active on flick by default, so that it doesn't trigger on Idle or Move
		m_collider.enabled = !m_yourFlickOnly;

		if(m_projectilePrefab == null)
		{
			Debug.LogError("FireballAbility needs an assigned projectile prefab");
		}

		if(m_yourFlickOnly)
			m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);
		// When collided enemies are not to be sniped, a direct collision removes them from the
		// intersecting list.
		if(!m_snipeCollidedEnemiesToo)
			m_responder.StartListening(GameEventTrigger.OnCollideWithEnemy, OnCollideWithEnemy);
		m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
	}

	private void OnDestroy()
	{
		if(m_responder == null)
			return;
		
		m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
		if(!m_snipeCollidedEnemiesToo)
			m_responder.StopListening(GameEventTrigger.OnCollideWithEnemy, OnCollideWithEnemy);
		m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
	}

	private void OnFlick(GameObject source, GameEventArgs args)
	{
		m_isFlicked = true;
		m_collider.enabled = true;
	}

	//Trigger Box Collider for sniping around the herd
	private void OnTriggerEnter2D(Collider2D collider) 
	{
		Character character = collider.gameObject.GetComponent<Character>();

		// ignore allies
		if (character == null || character.IsAllied(m_abilityCharacter))
			return;

		//Add the game objects to the list
		if (m_intersectingGameObjects.Contains(collider.gameObject))
			return;

		m_intersectingGameObjects.Add(collider.gameObject);
	}

	private void OnTriggerExit2D(Collider2D collider) 
	{
		Character character = collider.gameObject.GetComponent<Character>();

		// ignore allies
		if (character == null || character.IsAllied(m_abilityCharacter))
			return;

		//Do not shoot the game objects that we're *leaving*
		if(!m_intersectingGameObjects.Contains(collider.gameObject))
			return;

		//These game objects aren't being intersected anymore
		m_intersectingGameObjects.Remove(collider.gameObject);
		
		//Shoot Game Object IFF we have later determined we want it collected and sniped
		if(!m_targetGameObjects.Contains(collider.gameObject) || m_allowMultis)
		{
			m_targetGameObjects.Add(collider.gameObject);
		}
	}

	//Remove collided game objects from being considered (since they were hit)
	private void OnCollideWithEnemy(GameObject source, GameEventArgs args)
	{
		GameObject target = null;
		args.GetValue("target", ref target);

		//Make sure it isn't still in the Intersecting objects
		m_intersectingGameObjects.Remove(target);
	}

	//Shoot the ones we collected as targets because they're no longer  being collided with
	private void OnStopMoving(GameObject source, GameEventArgs args)
	{
		// Only flick-only mode needs a prior flick. The other mode reacts to any stop.
		if(!m_isFlicked && m_yourFlickOnly)
			return;


		int arrows = 0;
		foreach(GameObject g in m_intersectingGameObjects)
		{
			if(g == null)
				continue;
			
			Character character = g.GetComponent<Character>();
			// ignore allies
			if (character == null || character.IsAllied(m_abilityCharacter))
				continue;

			//Shoot Game Object IFF we haven't already shot it 
			if(!m_targetGameObjects.Contains(g) || m_allowMultis)
			{
				m_targetGameObjects.Add(g);
				arrows++;
				// The cap applies only to enemies still inside the trigger, not to those collected
				// on exit. Because the check comes after incrementing, an m_maxArrows of 0 or less
				// sets no limit. Example: with a cap of 1 and 3 inside, only the first is added.
				if(arrows == m_maxArrows)
					break;
			}
		}

		// RangedAttack's own prefabs are swapped out only for these shots and then restored.
		Projectile oldProjectile = m_rangedAttack.GetProjectilePrefab();
		Warhead oldWarhead = m_rangedAttack.GetWarheadPrefab();

		m_rangedAttack.SetProjectilePrefab(m_projectilePrefab);
		m_rangedAttack.SetWarheadPrefab(m_warheadPrefab);
		//Loop through all the targets and snipe
		foreach(GameObject gameObject in m_targetGameObjects)
		{
			if(gameObject != null)
			{
				//Snipe the enemy
				m_rangedAttack.Shoot(gameObject);
			}
		}
		m_rangedAttack.SetProjectilePrefab(oldProjectile);
		m_rangedAttack.SetWarheadPrefab(oldWarhead);

		//Reset our internal state variables
		m_targetGameObjects.Clear();
		m_isFlicked = false;

		//remove listeners state variables
		if(m_yourFlickOnly)
		{
			m_collider.enabled = false;
			m_intersectingGameObjects.Clear();
		}
	}
}
