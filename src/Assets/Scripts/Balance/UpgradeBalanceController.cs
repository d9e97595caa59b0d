/*
 * Singleton mapping upgrade names to UpgradeBalanceValues, found or loaded and indexed on the
 * first Get in the same way as the other balance controllers. It answers cost and time queries for
 * an upgrade level. Unknown names log an error and return 0.
 */
using UnityEngine;
using System.Collections.Generic;


public class UpgradeBalanceController : MonoBehaviour
{
	private Dictionary<string, UpgradeBalanceValues> m_values = new Dictionary<string, UpgradeBalanceValues>();
	
	private static UpgradeBalanceController s_instance = null;
	
	public static UpgradeBalanceController Get()
	{
		if(s_instance == null)
		{
			s_instance = GameObject.FindObjectOfType<UpgradeBalanceController>();
			
			if(s_instance == null)
			{
				s_instance = Resources.Load<UpgradeBalanceController>("UpgradeBalanceController");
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
		UpgradeBalanceValues[] valuesInChildren = GetComponents<UpgradeBalanceValues>();
		
		foreach(UpgradeBalanceValues values in valuesInChildren)
		{
			// When names are duplicated, the last component found is kept.
			m_values[values.m_name] = values;
		}
	}
	
	private void Awake()
	{
		Debug.LogError("Do not add a UpgradeBalanceController to the scene - it should exist in one place only: the UpgradeBalanceController prefab in the Resources folder!");
	}

	public int GetLevelCost(string name, int level, string heroName)
	{
		UpgradeBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find UpgradeBalanceValues for " + name);
		}
		else
		{		
			// The upgrade name also serves as the stat name for the hero multiplier, so only
			// "Stats", "Passive" and "Active" get a non-zero multiplier; any other name costs 0.
			float cost = (values.GetLevelCost(level)) * HeroBalanceController.Get().GetCostMultiplier(heroName, name);

			return Utility.RoundToSignificantFiguresAndZeroes(cost, 2, 1);
		}
		
		return 0;
	}

	public int GetLevelTime(string name, int level)
	{
		UpgradeBalanceValues values;
		bool success = m_values.TryGetValue(name, out values);
		
		if(!success)
		{
			Debug.LogError("Cannot find UpgradeBalanceValues for " + name);
		}
		else
		{
			return values.GetLevelTime(level);
		}

		return 0;
	}
}
