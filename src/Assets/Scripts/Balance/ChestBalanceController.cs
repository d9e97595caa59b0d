using System;
using System.Collections.Generic;
using UnityEngine;

public class ChestBalanceController : MonoBehaviour
{
    private static ChestBalanceController s_instance = null;

    /// <summary>
    /// Found in the scene or loaded from the Resources prefab. Initialize then builds the tier list
    /// once.
    /// </summary>
    public static ChestBalanceController Get()
    {
        if (s_instance == null)
        {
            s_instance = FindObjectOfType<ChestBalanceController>();
            if (s_instance == null)
            {
                s_instance = Resources.Load<ChestBalanceController>("ChestBalanceController");
            }
            s_instance.Initialize();
            return s_instance;
        }
        return s_instance;
    }

    private void Initialize()
    {
        // Setup the list based on how many scripts we've got attached to us:
        ChestBalanceValues[] valueComponents = GetComponents<ChestBalanceValues>();
        foreach (ChestBalanceValues valueComp in valueComponents)
        {
            m_values.Add(valueComp);
        }
        // Sort the values based on min opened chests:
        m_values.Sort(delegate(ChestBalanceValues lhs, ChestBalanceValues rhs)
        {
            return lhs.m_minChestsOpened.CompareTo(rhs.m_minChestsOpened);
        });
    }

    /// <summary>
    /// Awake runs for scene instances only; loading the prefab asset from Resources does not
    /// trigger it.
    /// </summary>
    private void Awake()
    {
        Debug.LogError("Do not add a ChestBalanceController to the scene - it should exist in one place only: the ChestBalanceController prefab in the Resources folder!");
    }

    public int GetIdealNumberOfHeroes(int chestsOpened)
    {
        // Find the applicable values (work backwards through the list):
        int currentValue = m_values.Count - 1; // set to the last element
        // Tiers are sorted by m_minChestsOpened. Walk back to the last one whose minimum is
        // reached, falling back to the first, e.g. minimums 0, 5, 10 and 7 chests pick the 5 tier.
        // At least one tier must be attached.
        while ((chestsOpened < m_values[currentValue].m_minChestsOpened) && (currentValue > 0))
        {
            currentValue--;
        }
        return m_values[currentValue].GetIdealNumberOfHeroes();
    }

    
    private List<ChestBalanceValues> m_values = new List<ChestBalanceValues>();
}
