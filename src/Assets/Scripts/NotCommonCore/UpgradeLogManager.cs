/*
 * Fills the upgrade panel for one hero's active or passive ability. LoadCharacterAbility stores
 * the hero name, ability kind and current level in fields. The load steps then build localization
 * keys from those fields to fill the level rows, the title, the description and the upgrade
 * button. Clicking the button upgrades through the character sheet manager, reloads this panel at
 * the new level, may play a closing animation, and refreshes the sheet.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradeLogManager : MonoBehaviour {
    public GameObject[] m_levels;
    public GameObject m_title;
    public GameObject m_abilityText;
    public GameObject m_upgradeButton;
    public GameObject m_upgradeCost;
    public GameObject m_upgradeLevel;
    public CharacterSheetManager m_characterSheetManager;


    string keySuffix;//Active or Passive
    string heroName;
    /// <summary>
    /// The ability level read from the hero. It decides which rows are unlocked, the number on the
    /// button and the cost lookup.
    /// </summary>
    int level;

    HeroItem m_activeHero;
    
     public void LoadCharacterAbility(HeroItem hero, bool activeAbility)
    {
        heroName = hero.m_heroPrefab.m_name;
        m_activeHero = hero;
        if (activeAbility)
        {
            keySuffix = "ACTIVE";
            level = hero.m_activeAbilityLevel;
        }
        else
        {
            keySuffix = "PASSIVE";
            level = hero.m_passiveAbilityLevel;
        }

        // The fields above must be set before these calls, because each one reads heroName,
        // keySuffix and level.
        LoadAbilityLevels();

        LoadHeaderText();

        LoadAbilityText();

        LoadUpgradeButton();
    }
    void LoadHeaderText()
    {
        string key = heroName + "_" + keySuffix + "_NAME";

        SuperTextMesh stextMesh = m_title.GetComponent<SuperTextMesh>();
        string abilityName = GetLocalization.GetString(key);
        stextMesh.Text = abilityName;

    }

    void LoadAbilityText()
    {
        string key = heroName + "_" + keySuffix + "_ABILITYDESCRIPTION";

        SuperTextMesh stextMesh = m_abilityText.GetComponent<SuperTextMesh>();
        string abilityDescription = GetLocalization.GetString(key);

        stextMesh.Text = abilityDescription;

    }

    void LoadAbilityLevels()
    {
        // Row keys append a 1-based index, so with the PASSIVE suffix row 0 reads heroName +
        // "_NEXTPASSIVE_LVL1".
        string levelKey = heroName + "_NEXT" + keySuffix + "_LVL";

        for (int i = 0; i < m_levels.Length; i++)
        {
            // Rows up to and including level get their description. Rows below level show as
            // unlocked, with a border and white text. Row level shows the next upgrade in a muted
            // colour. Later rows show ???. Example with level 2: rows 0 and 1 are unlocked, row 2
            // is described but muted, and rows 3 and up show ???.
            if (i <= level)
            {
                // Each row must have children named LevelUpText and UnlockedBorder, because the
                // result of FindChild is used without a null check.
                Transform levelUpTextTransform = m_levels[i].transform.FindChild("LevelUpText");
                SuperTextMesh stextMesh = levelUpTextTransform.GetComponent<SuperTextMesh>();

                string levelDescription = GetLocalization.GetString(levelKey + (i + 1).ToString());
                stextMesh.Text = levelDescription;


                Transform borderImageTransform = m_levels[i].transform.FindChild("UnlockedBorder");
                Image borderImage = borderImageTransform.GetComponent<Image>();
                if (i < level)
                {

                    borderImage.enabled = true;
                    stextMesh.color = new Color32( 255,255,255,255);

                }
                else
                {
                    borderImage.enabled = false;
                    stextMesh.color = new Color32( 153,140,125,255);
                }

            }
            else
            {

                Transform levelUpTextTransform = m_levels[i].transform.FindChild("LevelUpText");
                SuperTextMesh stextMesh = levelUpTextTransform.GetComponent<SuperTextMesh>();
                stextMesh.Text = "???";
                 stextMesh.color = new Color32( 153,140,125,255);

                Transform borderImageTransform = m_levels[i].transform.FindChild("UnlockedBorder");
                Image borderImage = borderImageTransform.GetComponent<Image>();
                borderImage.enabled = false;

            }
        }
    }


    void LoadUpgradeButton()
    {
        // Level 6 is treated as the cap: the button is hidden and no cost is looked up.
        if(level == 6)
        {
            m_upgradeButton.SetActive(false);
            return;
        }
        m_upgradeButton.SetActive(true);

        Text levelNumber = m_upgradeLevel.GetComponent<Text>();
        levelNumber.text = level.ToString();

        UpgradeBalanceController upgradeController = UpgradeBalanceController.Get();

        InventoryManager invManager = InventoryManager.Get();
       


        int cost;
        // The cost lookup takes "Active" or "Passive" and the HeroItem object's own name, not the
        // prefab m_name used for the localization keys.
        if(keySuffix == "ACTIVE")
        {
            cost = upgradeController.GetLevelCost("Active", level, m_activeHero.name);
        }
        else
        {
            cost = upgradeController.GetLevelCost("Passive", level, m_activeHero.name);

        }

        SuperTextMesh supCost = m_upgradeCost.GetComponent<SuperTextMesh>();
        
            // The n0 format adds group separators and no decimals, e.g. 12500 shows as 12,500
            // under an English culture.
            supCost.Text = cost.ToString("n0");
        
        Button upgradeButton = m_upgradeButton.GetComponent<Button>();
        // This method runs again after every upgrade, so the listeners are cleared first to stop
        // click handlers piling up.
        upgradeButton.onClick.RemoveAllListeners();

        var logAnimator = GetComponent<Animator>();
        // The handler keeps the cost from this load. After upgrading and reloading, it plays the
        // closing animation only when gold still exceeds that cost.
        upgradeButton.onClick.AddListener(delegate
        {
            if (keySuffix == "ACTIVE")
            {
                m_characterSheetManager.UpgradeCharacter(HeroItem.UpgradeType.ActiveLevel);
                LoadCharacterAbility(m_activeHero, true);
                if(cost < invManager.GetItemCount("Gold"))
                {
                    logAnimator.Play("UpgradeLogOut");
                }
            }
            else
            {
                 m_characterSheetManager.UpgradeCharacter(HeroItem.UpgradeType.PassiveLevel);
                LoadCharacterAbility(m_activeHero, false);
                if(cost < invManager.GetItemCount("Gold"))
                {
                    logAnimator.Play("UpgradeLogOut");
                }
            }
            // Runs after this panel has reloaded, so the sheet shows the new level too.
            m_characterSheetManager.LoadCharacterSheet();

        });
    }
}
