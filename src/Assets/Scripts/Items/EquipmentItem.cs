/*
 * Describes a piece of equipment: rarity, value, image, localised name and description, and a
 * prefab whose damage and health buff components supply its stats. Rarity sets both a spawn level
 * window and a weight that halves with each step from 256 for Basic down to 4 for Mythic. It also
 * counts equipped copies. OnEquipped refuses an equip that would push that count past the amount
 * held, and OnUnequipped won't let it fall below zero.
 */
using UnityEngine;

public class EquipmentItem : InventoryItem 
{
	public enum Rarity
	{
		Basic,
		Common,
		Uncommon,
		Rare,
		Heroic,
		Epic,
		Mythic,

		/// <summary>
		/// Not a real rarity; the switches below send it to their default cases.
		/// </summary>
		MAX_Rarity
	}

	public string m_itemId;
    public string m_itemDescription;
    public GameObject m_itemPrefab;
    public Rarity m_rarity;
    public int m_value;
    public Sprite m_itemImage;

    private int m_currentlyEquippedCount = 0;


    public int currentlyEquipedCount
    {
        get
        {
            return m_currentlyEquippedCount;
        }
    }

    public Sprite itemImage
    {
        get
        {
            return m_itemImage;
        }
    }

    public string itemFlavorName
    {
        get
        {
            return GetLocalization.GetString( m_localisedName );
        }
    }

    public string itemDescription
    {
        get
        {
            // An empty key returns empty text instead of being looked up.
            if (m_itemDescription == string.Empty)
            {
                return string.Empty;
            }

            return GetLocalization.GetString(m_itemDescription);
        }
    }

    public int itemDamage
    {
        get
        {
            // Reads the buff from the prefab asset itself; yields 0 when there is no prefab or no
            // such component.
            if (m_itemPrefab != null)
            {
                MaxDamageBuff damageBuff = m_itemPrefab.GetComponent<MaxDamageBuff>();
                if(damageBuff != null)
                {
                    return damageBuff.buffAmount;
                }                
            }

            return 0;
        }
    }

    public int itemHealth
    {
        get
        {
            if (m_itemPrefab != null)
            {
                // Same lookup as itemDamage, using the health buff component instead.
                MaxHealthBuff healthBuff = m_itemPrefab.GetComponent<MaxHealthBuff>();
                if (healthBuff != null)
                {
                    return healthBuff.buffAmount;
                }
            }

            return 0;
        }
    }

	public int itemCurrentAmount 
	{
		get
		{
			return m_currentAmount;
		}
	}

    public Rarity rarity
    {
        get
        {
            return m_rarity;
        }
    }

    public int goldValue
    {
        get
        {
            // Five times m_value: a value of 12 gives 60 gold.
            return m_value * 5;
        }
    }

    public int spawnLevelMin
    {
        get
        {
            // Windows overlap: a Rare item (25 to 500) and a Mythic item (250 to 5000) can both
            // spawn at level 300.
            switch (m_rarity)
            {
                case Rarity.Basic:          return 0;
                case Rarity.Common:         return 0;
                case Rarity.Uncommon:       return 10;
                case Rarity.Rare:           return 25;
                case Rarity.Heroic:         return 50;
                case Rarity.Epic:           return 100;
                case Rarity.Mythic:         return 250;
                default:                    return 0;
            }
        }
    }

    public int spawnLevelMax
    {
        get
        {
            switch (m_rarity)
            {
                case Rarity.Basic:          return 50;
                case Rarity.Common:         return 100;
                case Rarity.Uncommon:       return 250;
                case Rarity.Rare:           return 500;
                case Rarity.Heroic:         return 1000;
                case Rarity.Epic:           return 2500;
                case Rarity.Mythic:         return 5000;
                default:                    return 50;
            }
        }
    }

    public bool SpawnsAtLevel(int level)
    {
        // Both bounds are inclusive, so an Uncommon item spawns at level 10 and at level 250.
        return ((level >= spawnLevelMin) && (level <= spawnLevelMax));
    }

    public static float GetRarityWeighting(Rarity rarity)
    {
        // Each step up halves the weight, so Basic's 256 is 64 times Mythic's 4.
        switch (rarity)
        {
            case Rarity.Basic:          return 256;
            case Rarity.Common:         return 128;
            case Rarity.Uncommon:       return 64;
            case Rarity.Rare:           return 32;
            case Rarity.Heroic:         return 16;
            case Rarity.Epic:           return 8;
            case Rarity.Mythic:         return 4;
            default:                    return 256;
        }
    }

    public bool OnEquipped()
    {
        // Example: holding 2 with 2 equipped, futureEquipped is 3, which exceeds 2, so the count
        // is left as is and false is returned.
        int futureEquipped = m_currentlyEquippedCount + 1;
        if (futureEquipped > m_currentAmount)
        {
            return false;
        }

        m_currentlyEquippedCount = futureEquipped;
        return true;
    }

    public void OnUnequipped()
    {
        // Clamped so an unequip with nothing equipped leaves the count at zero.
        m_currentlyEquippedCount = Mathf.Max(0, m_currentlyEquippedCount - 1);
    }
}
