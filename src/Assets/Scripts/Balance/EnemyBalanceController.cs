/*
 * Supplies enemy values by name from a single controller, found in the scene or loaded as a prefab
 * from Resources. Initialize maps each attached EnemyBalanceValues component by its m_name, and a
 * later component with the same name replaces an earlier one. EnemyBalanceTarget calls ApplyTo
 * from its Awake. ApplyTo looks up the target's name and passes the target to the matching values,
 * or logs an error if there is no match.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyBalanceController : MonoBehaviour
{
    private static EnemyBalanceController s_instance = null;

    public static EnemyBalanceController Get()
    {
        if (s_instance == null)
        {
            s_instance = FindObjectOfType<EnemyBalanceController>();
            if (s_instance == null)
            {
                s_instance = Resources.Load<EnemyBalanceController>("EnemyBalanceController");
            }
            // Runs only on the first Get, while s_instance is null. Later calls return the cached
            // instance unchanged.
            s_instance.Initialize();
            return s_instance;
        }
        return s_instance;
    }

    private void Initialize()
    {
        // Setup the dictionary based on how many scripts we've got attached to us:
        EnemyBalanceValues[] valueComponents = GetComponents<EnemyBalanceValues>();
        foreach (EnemyBalanceValues valueComp in valueComponents)
        {
            m_values[valueComp.m_name] = valueComp;
        }
    }
    
    private void Awake()
    {
        // Resources.Load does not instantiate the prefab, so Awake never runs for it; only a copy
        // placed in a scene logs this error.
        Debug.LogError("Do not add an EnemyBalanceController to the scene - it should exist in one place only: the EnemyBalanceController prefab in the Resources folder!");
    }

    public void ApplyTo(EnemyBalanceTarget target)
    {
        EnemyBalanceValues values;
        bool valuesFound = m_values.TryGetValue(target.m_name, out values);
	    if (!valuesFound)
	    {
            Debug.LogError("Cannot find EnemyBalanceValues for " + target.m_name);
            return;
	    }
        values.ApplyTo(target);
    }

    private Dictionary<string, EnemyBalanceValues> m_values = new Dictionary<string, EnemyBalanceValues>();
}
