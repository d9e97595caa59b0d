using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/* HeroItem
 * Description: Used to store data for collectible heros. meta data shows up in the store, but is not save to file.
 *  Data is serialized to file 
 */

public class HeroItem : CloudMetaDataItem
{
    ///////////////// MetaData /////////////////

    [Header("Hero meta data")]
    public Hero m_heroPrefab;

    /// <summary>
    /// Serialized by both BinaryFormatter and JsonUtility. Fields added in later versions carry
    /// OptionalField so older binary data still loads.
    /// </summary>
    [System.Serializable]
    private struct HeroItemData
    {
        public int characterLevel;
        public int activeAbilityLevel;
        public int passiveAbilityLevel;
        public int timeSentToUpgrade;
        public UpgradeType upgradeType;
        public bool savedToCloud;

        /// <summary>
        /// Missing in older data, so it reads as 0. Any value below 2 triggers the migration in
        /// LoadDataIntoItem.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        public int heroItemDataVersion; // used to migrate data between versions

        [OptionalField(VersionAdded = 3)]
        public int timeCompletedUpgrade;

        public string equipmentSlot0;
        public string equipmentSlot1;
    }

    ///////////////// File Data /////////////////

    [Header("Hero file data")]
    public int m_characterLevel;
    public int m_activeAbilityLevel;
    public int m_passiveAbilityLevel;
    public int m_timeSentToUpgrade;
    public int m_timeCompletedUpgrade;
    public UpgradeType m_upgradeType;
    public string m_equipmentSlot0;
    public string m_equipmentSlot1;
    public string m_purchaseName;

    // Visual things that we can't cloud store for now
    public Color32 m_heroColour;

    public int heroLevel { get { return m_characterLevel; } }
    public int activeAbilityLevel { get { return m_activeAbilityLevel; } }
    public int passiveAbilityLevel { get { return m_passiveAbilityLevel; } }
    /// <summary>
    /// These setters flag a save. The level properties are read-only and change only through the
    /// LevelUp and _Set methods.
    /// </summary>
    public int timeSentToUpgrade { get { return m_timeSentToUpgrade; } set { m_timeSentToUpgrade = value; FlagDataForSave(); } }
    public int timeCompletedUpgrade { get { return m_timeCompletedUpgrade; } set { m_timeCompletedUpgrade = value; FlagDataForSave(); } }
    public UpgradeType upgradeType { get { return m_upgradeType; } set { m_upgradeType = value; FlagDataForSave(); } }
    public string equipmentSlot0 { get { return m_equipmentSlot0; } }
    public string equipmentSlot1 { get { return m_equipmentSlot1; } }

    /// <summary>
    /// Equips read from saved data wait here until Update, because EquipItem needs the equipment to
    /// be present in the inventory.
    /// </summary>
    string m_pendingEquipSlot0;
    string m_pendingEquipSlot1;

    public enum UpgradeType
    {
        None,
        CharacterLevel,
        PassiveLevel,
        ActiveLevel
    }

    public enum Rarity
    {
        Starter,
        Common,
        Rare,
        SuperRare
    }
    public Rarity m_rarity;

    protected override void Start()
    {
        // A hero is either owned or not, so the amount is fixed at 1 on Start.
        base.Start();

        // can't have more than 1 of a hero in the inventory
        m_currentAmount = 1;
    }

    protected override void Update()
    {
        base.Update();

        // delay equipping until stuff has been loaded
        if(!string.IsNullOrEmpty(m_pendingEquipSlot0))
        {
            EquipItem0(m_pendingEquipSlot0);
            m_pendingEquipSlot0 = null;
        }
        if(!string.IsNullOrEmpty(m_pendingEquipSlot1))
        {
            EquipItem1(m_pendingEquipSlot1);
            m_pendingEquipSlot1 = null;
        }
    }

    HeroItemData GetHeroData()
    {
        // Always stamps the current version, so data written here never re-runs the legacy
        // migration when loaded.
        HeroItemData data = new HeroItemData()
        {
            characterLevel = m_characterLevel,
            activeAbilityLevel = m_activeAbilityLevel,
            passiveAbilityLevel = m_passiveAbilityLevel,
            timeSentToUpgrade = m_timeSentToUpgrade,
            timeCompletedUpgrade = m_timeCompletedUpgrade,
            upgradeType = m_upgradeType,
            savedToCloud = m_savedToCloud,
            equipmentSlot0 = m_equipmentSlot0,
            equipmentSlot1 = m_equipmentSlot1,
            heroItemDataVersion = CURRENT_HERO_ITEM_DATA_VERSION
        };

        return data;
    }

    public override void SerializeDataToStream(Stream stream)
    {
        HeroItemData data = GetHeroData();

        // nail the data in a format that can be serialised
        BinaryFormatter formatter = new BinaryFormatter();

        // serialise
        formatter.Serialize(stream, data);
    }

    public override string SerialiseToJson()
    {
        HeroItemData data = GetHeroData();

        // json
        return JsonUtility.ToJson(data);
    }

    public override bool LoadDataIntoItem(string jsonString)
    {
        try
        {
            //Data from file
            HeroItemData data = JsonUtility.FromJson<HeroItemData>(jsonString);
            return LoadDataIntoItem(data);
        }
        catch
        {
            Debug.LogError("Failed to load json data to hero item " + name + ". json: " + jsonString);
        }

        return false;
    }

    public override bool LoadDataIntoItem(object data)
    {
        if(data.GetType() != typeof(HeroItemData))
        {
            Debug.LogError("Failed to load data because it is a " + data.GetType() + " not an HeroItemData");
            return false;
        }

        HeroItemData heroData = (HeroItemData)data;

        // pick highest amounts (can't use this to remove things because they have to be spent to upgrade!)
        m_characterLevel = Math.Max(heroData.characterLevel, m_characterLevel);
        m_activeAbilityLevel = Math.Max(heroData.activeAbilityLevel, m_activeAbilityLevel);
        m_passiveAbilityLevel = Math.Max(heroData.passiveAbilityLevel, m_passiveAbilityLevel);

        // Unlike the other fields, this one is taken from the incoming data as is.
        m_savedToCloud = heroData.savedToCloud;
        
        m_timeSentToUpgrade = Math.Max(heroData.timeSentToUpgrade, m_timeSentToUpgrade);
        m_timeCompletedUpgrade = Math.Max(heroData.timeCompletedUpgrade, m_timeCompletedUpgrade);
        // A completion time later than the send time means the upgrade has finished. For example,
        // sent at 100 and completed at 150 means the hero is no longer upgrading.
        if(m_timeCompletedUpgrade > m_timeSentToUpgrade)
        {
            // mark as no longer upgrading if the upgrade is complete
            m_timeSentToUpgrade = 0;
            m_upgradeType = UpgradeType.None;
        }
        else
        {
            m_upgradeType = heroData.upgradeType;
        }
        
        // Incoming slots are only adopted when this hero has nothing equipped locally, and they
        // are applied in the next Update.
        if (! IsEquipedSlot0())
        {
            m_pendingEquipSlot0 = heroData.equipmentSlot0;
        }

        if (! IsEquipedSlot1())
        {
            m_pendingEquipSlot1 = heroData.equipmentSlot1;
        }

        // migrate old save file to new with equiped items in inventory instead
        if(heroData.heroItemDataVersion < 2)
        {
            RestoreItemsFromDepreciatedVerion(heroData.equipmentSlot0, heroData.equipmentSlot1);
        }
        else
        {
            // Data already in the current format matches what is stored, so the flag set by the
            // merge above is cleared.
            m_dataNeedsSaving = false;
        }

        return true;
    }

    /// <summary>
    /// Grants one inventory copy for each legacy slot that holds a real name, then flags a save so
    /// the converted state persists.
    /// </summary>
    private void RestoreItemsFromDepreciatedVerion(string legacyEquipmentSlot0, string legacyEquipmentSlot1)
    {
        // old versions of the hero item file stored equiped cards allowing 0 cost swapping of equipment
        // we now want to allow the user to only equipment cards they have in the inventory, so convert stored slots into inventory items
        if (legacyEquipmentSlot0 != string.Empty && legacyEquipmentSlot0 != "None")
        {
            InventoryManager inventoryManager = InventoryManager.Get();
            inventoryManager.GiveItem(legacyEquipmentSlot0, 1);
        }
        if (legacyEquipmentSlot1 != string.Empty && legacyEquipmentSlot1 != "None")
        {
            InventoryManager inventoryManager = InventoryManager.Get();
            inventoryManager.GiveItem(legacyEquipmentSlot1, 1);
        }

        // store data
        FlagDataForSave();
    }

    public override bool AddItem(int amount)
    {
        // A hero that is already owned can't be added a second time.
        if(currentAmount == 1)
        {
            Debug.LogError("Adding a hero that you already own!");
            return false;
        }

        // Adjust hero levels, we will start our hero at an average of the top 4 levels,
        // rewards you for aggregating multiple heroes, makes the combat experience context dependent and keeps draw within a certain amount of consistency.
        var inventoryManager = InventoryManager.Get();
        // The new hero starts at the integer average of the four highest owned levels. For
        // example, levels 10, 8, 7, 5 and 3 give (10+8+7+5)/4 = 7. With no owned heroes, the
        // current level is kept.
        var allPlayerHeros = inventoryManager.GetAllItemsOfType<HeroItem>();

        int numberOfOwnedHeroes = 0;

        List<int> heroLevels = new List<int>();
        foreach(var hero in allPlayerHeros)
        {
            if (hero == null)
                continue; // have seen this become null somewhere for some reason

            // Only heroes with a nonzero amount count as owned.
            if (hero.currentAmount == 0)
                continue; // hero is not owned

            numberOfOwnedHeroes++;
            heroLevels.Add(hero.heroLevel);
        }

        // Descending order, so the first four entries are the highest levels.
        heroLevels.Sort(delegate (int a, int b) { return b - a;});

        const int maxLevelAverages = 4;
        int levelsAveraged = Math.Min(maxLevelAverages, heroLevels.Count);
        int levelTotal = 0;
        for (int i = 0; i < levelsAveraged; i++)
        {
            levelTotal += heroLevels[i];
        }

        int newHeroLevel = levelsAveraged > 0 ? levelTotal / levelsAveraged : m_characterLevel;

        // Set our level to the new max
        _SetHeroLevel(newHeroLevel);

        return base.AddItem(amount);
    }

    /// <summary>
    /// Returns false and leaves the slot unchanged on a null name, an unknown item, or when
    /// OnEquipped refuses. It does not release the item already in the slot.
    /// </summary>
    public bool EquipItem0(string equipmentName)
    {
        if (equipmentName == null)
            return false;

        InventoryManager inventoryManager = InventoryManager.Get();
        EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(equipmentName);

        if (item == null)
            return false;

        if (! item.OnEquipped())
            return false;

        m_equipmentSlot0 = equipmentName;

        FlagDataForSave();
        return true;
    }

    public bool EquipItem1(string equipmentName)
    {
        if (equipmentName == null)
            return false;

        InventoryManager inventoryManager = InventoryManager.Get();
        EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(equipmentName);

        if (item == null)
            return false;

        if (! item.OnEquipped())
           return false;

        m_equipmentSlot1 = equipmentName;

        FlagDataForSave();
        return true;
    }

    public void UnequipItem0()
    {
        InventoryManager inventoryManager = InventoryManager.Get();
        EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(m_equipmentSlot0);

        if (item != null)
        {
            item.OnUnequipped();
        }

        // An empty slot is written as "None", which IsEquipedSlot0 treats as unequipped, just like
        // an empty string.
        m_equipmentSlot0 = "None"; // pass token back to server for 'nothing'
    }

    public void UnequipItem1()
    {
        InventoryManager inventoryManager = InventoryManager.Get();
        EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(m_equipmentSlot1);

        if (item != null)
        {
            item.OnUnequipped();
        }

        m_equipmentSlot1 = "None"; // pass token back to server for 'nothing'
    }

    public bool IsEquipedSlot0()
    {
        if (equipmentSlot0 == string.Empty || equipmentSlot0 == "None")
            return false;

        return true;
    }

    public bool IsEquipedSlot1()
    {
        if (equipmentSlot1 == string.Empty || equipmentSlot1 == "None")
            return false;

        return true;
    }

    public void LevelUpHero()
    {
        m_characterLevel++;
        FlagDataForSave();
    }
    public void LevelUpActiveAbility()
    {
        m_activeAbilityLevel++;
        FlagDataForSave();
    }
    public void LevelUpPassiveAbility()
    {
        m_passiveAbilityLevel++;
        FlagDataForSave();
    }
    public void _SetHeroLevel(int level)
    {
        m_characterLevel = level;
        FlagDataForSave();
    }
    public void _SetActiveAbilityLevel(int level)
    {
        m_activeAbilityLevel = level;
        FlagDataForSave();
    }
    public void _SetPassiveAbiliyLevel(int level)
    {
        m_passiveAbilityLevel = level;
        FlagDataForSave();
    }

    /// <summary>
    /// Runs in the editor and pins the inventory limit to one copy per hero.
    /// </summary>
    private void OnValidate()
    {
        m_maxItemCount = 1; // you can only have 1 of a hero in the inventory
    }
    
    /// <summary>
    /// Written into every save. Loads below 2 trigger the legacy equipment migration.
    /// </summary>
    static int CURRENT_HERO_ITEM_DATA_VERSION = 3;
}
