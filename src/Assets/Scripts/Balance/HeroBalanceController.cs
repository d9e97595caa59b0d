/*
 * Singleton that maps hero names to their HeroBalanceValues and forwards balance queries to them.
 * Get locates the instance once, first in the loaded scenes and otherwise as a prefab loaded from
 * Resources. It builds the name lookup on that first call. Each query logs an error and returns 0
 * when the name has no entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroBalanceController : MonoBehaviour
{
	private Dictionary<string, HeroBalanceValues> m_values = new Dictionary<string, HeroBalanceValues>();

	/// <summary>
	/// Cached after the first Get; Initialize runs only on the call that fills it.
	/// </summary>
	private static HeroBalanceController s_instance = null;
	
	public static HeroBalanceController Get()
	{
		if(s_instance == null)
		{
			s_instance = GameObject.FindObjectOfType<HeroBalanceController>();

			if(s_instance == null)
			{
				s_instance = Resources.Load<HeroBalanceController>("HeroBalanceController");
			}

			s_instance.Initialize();

			return s_instance;
		}
		else
		{
			return s_instance;
		}
	}
	
	private void Initialize()
	{
		// Reads the HeroBalanceValues components on the controller's own GameObject; when two
		// share an m_name, the later one replaces the earlier.
		HeroBalanceValues[] valuesInChildren = GetComponents<HeroBalanceValues>();
		
		foreach(HeroBalanceValues values in valuesInChildren)
		{
			m_values[values.m_name] = values;
		}
	}
	
	private void Awake()
	{
		// The prefab returned by Resources.Load is used without being instantiated, so this runs
		// only for a copy placed in a scene.
		Debug.LogError("Do not add a HeroBalanceController to the scene - it should exist in one place only: the HeroBalanceController prefab in the Resources folder!");
	}
	
	public void ApplyTo(HeroBalanceTarget target)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(target.m_name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + target.m_name);
		}
		else
		{
			values.ApplyTo(target);
		}
	}

	public int GetMaxAttack(string name, int level)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + name);
		}
		else
		{
			return values.GetMaxAttack(level);
		}

		return 0;
	}

	public int GetMaxHealth(string name, int level)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + name);
		}
		else
		{
			return values.GetMaxHealth(level);
		}
		
		return 0;
		
	}
	
	private float GetLevelStatCostMultiplier(string name)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + name);
		}
		else
		{
			return values.GetLevelStatCostMultiplier();
		}
		
		return 0f;
	}
	
	private float GetLevelPassiveCostMultiplier(string name)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + name);
		}
		else
		{
			return values.GetLevelPassiveCostMultiplier();
		}
		
		return 0f;
	}
	
	private float GetLevelActiveCostMultiplier(string name)
	{
		HeroBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find HeroBalanceValues for " + name);
		}
		else
		{
			return values.GetLevelActiveCostMultiplier();
		}
		
		return 0f;
	}

	/// <summary>
	/// statName selects which per-hero multiplier to use; any other name yields 0, as an unknown
	/// hero does.
	/// </summary>
	public float GetCostMultiplier(string heroName, string statName)
	{
		if(statName.CompareTo("Stats") == 0)
		{
			return GetLevelStatCostMultiplier(heroName);
		}
		else if(statName.CompareTo("Passive") == 0)
		{
			return GetLevelPassiveCostMultiplier(heroName);
		}
		else if(statName.CompareTo("Active") == 0)
		{
			return GetLevelActiveCostMultiplier(heroName);
		}
		return 0f;
	}
}
