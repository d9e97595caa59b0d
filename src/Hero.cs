/*
 * Marks the object with the "Hero" tag when a MultiTag exists and picks out its one active and one
 * passive ability list. It can also locate its own entry in the inventory by matching names.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Hero : MonoBehaviour
{
    public string	m_name;
	public Sprite	m_portraitImage;

    private LeveledAbilityList m_activatedAbilityList;
    private LeveledAbilityList m_pasiveAbilityList;

    public LeveledAbilityList activatedAbilityList { get { return m_activatedAbilityList; } }
    public LeveledAbilityList pasiveAbilityList { get { return m_pasiveAbilityList; } }

    private void Awake()
    {
        MultiTag tag = GetComponent<MultiTag>();
        if (tag != null && !tag.HasTag("Hero"))
        {
            tag.AddTag("Hero");
        }

        LeveledAbilityList[] abilityLists = GetComponents<LeveledAbilityList>();

        foreach(LeveledAbilityList abilityList in abilityLists)
        {
            if (abilityList.m_abilityType == AbilityComponent.AbilityType.Active)
            {
                // A duplicate list of the same type is logged and ignored, so the first one
                // GetComponents returns is kept.
                if (m_activatedAbilityList != null)
                {
                    Debug.LogError("A hero (" + gameObject.name + ") should only have one active ability list");
                }
                else
                {
                    m_activatedAbilityList = abilityList;
                }
            }
            else if(abilityList.m_abilityType == AbilityComponent.AbilityType.Passive)
            {
                if (m_pasiveAbilityList != null)
                {
                    Debug.LogError("A hero (" + gameObject.name + ") should only have one passive ability list");
                }
                else
                {
                    m_pasiveAbilityList = abilityList;
                }
            }
        }
    }

    public HeroItem GetInventoryHeroItem()
    {
        InventoryManager manager = InventoryManager.Get();
        List<HeroItem> heroItems = manager.GetAllItemsOfType<HeroItem>();

        foreach (var item in heroItems)
        {
            // Matching is by m_name against each item's prefab Hero. The first match wins, and no
            // match logs an error and returns null.
            if (m_name == item.m_heroPrefab.GetComponent<Hero>().m_name)
            {
                return item;
            }
        }

        Debug.LogError("Cannot find HeroItem in Inventory Manager");
        return null;
    }
}
