/*
 * Runs the character sheet screen for the heroes the player owns. It builds a list of those heroes
 * sorted by level, lets the player step through it, and fills the sheet's widgets with stats,
 * ability levels, localized texts, equipment images and upgrade costs. Every way of picking a hero
 * sets m_activeCharacter and m_characterSheetsIndex, then calls the parameterless
 * LoadCharacterSheet. That method clears runtime click listeners, redraws each panel and rewires
 * the upgrade buttons to match the hero's training state. An upgrade click goes to
 * UpgradeCharacter, which compares gold against the upgrade cost and then either shows a shortage
 * notice or opens the training screen. The pulsing purchase animations follow whether the player
 * can afford each upgrade, and they are held on a "Waiting" state while a tutorial or training is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSheetManager : MonoBehaviour
{
    public enum UpgradeType
    {
        CharacterLevel,
        PassiveAbility,
        ActiveAbility
    }
    [System.Serializable]
    public struct CharacterSheetInformation
    {
        public string characterClassName;
    }
    /// <summary>
    /// Prefab spawned under this object's grandparent each time an upgrade is attempted without
    /// enough gold; a new copy is created per failed attempt.
    /// </summary>
    public GameObject m_insufficientCoinsNotification;

    [Header("Other UI Menus")]
    public GameObject m_upgradeLog;
    public GameObject m_characterSelectList;
    public GameObject m_trainingScreen;
    public TrainingManager m_trainingManager;
    public BuyCharacterManager m_buyCharacterManager;

    [Header("Character Name/Portrait and EquipmentItems")]
    public GameObject m_heroName;
    public GameObject m_heroPortrait;
    public GameObject m_heroPortraitGradient;
    /// <summary>
    /// For both equipment slots, the slot's third child (GetChild(2)) must carry the Image that
    /// shows the equipped item.
    /// </summary>
    public GameObject m_item0;
    public GameObject m_item1;

    [Header("Character Stat Information")]
    public GameObject m_characterLevel;
    public GameObject m_nextCharacterLevel;
    public GameObject m_nextLevelUnlockCost;
    public GameObject m_nextLevelExtraStrength;
    public GameObject m_nextLevelExtraHealth;
    public GameObject m_currentStrength;
    public GameObject m_currentHealth;
    public GameObject m_levelUpButton;
    /// <summary>
    /// Carries a Button that starts a level-up and an Animator that plays the level-up purchase
    /// pulse, so both components must be present.
    /// </summary>
    public GameObject m_levelUpBacking;
    public GameObject m_levelUpButtonIcons;
    public GameObject m_levelUpToTrainingButton;
    public GameObject m_inTrainingNotification;
    public GameObject m_trainingTimeRemaining;

    [Header("Passive Ability Information")]
    public GameObject m_passiveName;
    public GameObject m_passiveText;
    public GameObject m_passiveLevel;
    public GameObject m_passivePips;
    public GameObject m_passiveNextLevel;
    public GameObject m_passiveNextLevelCost;
    public GameObject m_passiveAbilityButton;
    public GameObject m_passiveInfoButton;
    public GameObject m_passiveButtonIcons;
    public GameObject m_passiveButtonToTrainingMessage;
    public GameObject m_passiveNextLevelDescription;

    [Header("Active Ability Information")]
    public GameObject m_activeName;
    public GameObject m_activeText;
    public GameObject m_activeLevel;
    public GameObject m_activePips;
    public GameObject m_activeNextLevel;
    public GameObject m_activeNextLevelCost;
    public GameObject m_activeAbilityButton;
    public GameObject m_activeInfoButton;
    public GameObject m_activeButtonIcons;
    public GameObject m_activeButtonToTrainingMessage;
    public GameObject m_activeNextLevelDescription;

    public Color32 m_positiveColor;
    public Color32 m_negativeColor;
    public Color32 m_zeroColor;

    /// <summary>
    /// Filled by the parameterless LoadCharacterSheet and read by SetPurchaseBarAnimation, so the
    /// purchase animations can only be evaluated after a sheet has loaded.
    /// </summary>
    InventoryManager invManager;

    List<HeroItem> m_characterSheets; //Overall list of heroes that have been unlocked by the player
    HeroItem m_activeCharacter; //The current character item that the player is viewing the stats of
    int m_characterSheetsIndex; //The current index of the character sheet list (prev/next buttons on character sheet)

    private bool m_tutorialIsActive;

    public HeroItem activeCharacter
    {
        get
        {
            return m_activeCharacter;
        }
    }

    /// <summary>
    /// Write-only: assigning it re-evaluates the purchase animations at once, so turning the
    /// tutorial on silences all three bars immediately.
    /// </summary>
    public bool SetTutorialState
    {
        set
        {
            m_tutorialIsActive = value;
            SetPurchaseBarAnimation();
        }
    }

    /// <summary>
    /// Builds the hero list once when the object wakes; LoadCharacterSheet(string) rebuilds it if
    /// it is still null when called.
    /// </summary>
    private void Awake()
    {
        GetListOfHeroes();
    }

    /// <summary>
    /// Keeps only non-null heroes whose currentAmount is above zero, meaning the player owns at
    /// least one, and stores them sorted. This local lookup does not fill the invManager field.
    /// </summary>
    private void GetListOfHeroes()
    {
        InventoryManager invManager = InventoryManager.Get();
        m_characterSheets = new List<HeroItem>();
        List<HeroItem> heroItems = invManager.GetAllItemsOfType<HeroItem>();

        foreach (var hero in heroItems)
        {
            if (hero != null && hero.currentAmount > 0)
            {
                m_characterSheets.Add(hero);
            }
        }

        m_characterSheets = SortHeroesListByLevel(m_characterSheets);
    }

    /// <summary>
    /// Sorts in place and returns the same list. Heroes with currentAmount 0 go last, the rest by
    /// m_characterLevel from highest to lowest, and equal levels by name in ascending order.
    /// Example: A at level 5, B at 3, C at 5 come out as A, C, B.
    /// </summary>
    private List<HeroItem> SortHeroesListByLevel(List<HeroItem> herosList)
    {
        herosList.Sort((HeroItem x, HeroItem y) =>
        {
            // After the filtering in GetListOfHeroes no entry has currentAmount 0, so these two
            // branches matter only for lists passed in from elsewhere.
            if (x.currentAmount == 0)
            {
                return 1;
            }
            else if (y.currentAmount == 0)
            {
                return -1;
            }
            else
            {
                // CompareTo is called with y first so that higher levels sort ahead of lower ones.
                if (y.m_characterLevel.CompareTo(x.m_characterLevel) == 0)
                {
                    return x.name.CompareTo(y.name);
                }
                return (y.m_characterLevel.CompareTo(x.m_characterLevel));
            }
        });
        return herosList;
    }

    /// <summary>
    /// Only moves the countdown's target time; whether the countdown is shown or running is
    /// controlled by SetTrainingTimeRemaining's caller and SetTrainingStatus(bool).
    /// </summary>
    public void SetTrainingTimeRemaining(int endTime)
    {
        if (m_trainingTimeRemaining != null)
        {
            m_trainingTimeRemaining.GetComponent<CountDownToFinishTraining>().targetTime = endTime;
        }
    }

    /// <summary>
    /// Passes the current hero to the purchase/model view and hides this sheet's parent object, so
    /// the sheet is no longer visible.
    /// </summary>
    public void ViewCharacterModel()
    {
        m_buyCharacterManager.SetHero(m_activeCharacter);
        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Searches the list by hero name, counting positions so the index stays in step with the
    /// chosen hero. If no hero matches, nothing changes and no sheet is drawn.
    /// </summary>
    public void LoadCharacterSheet(string inputClassName)
    {
        int index = 0;
        if (m_characterSheets == null)
        {
            GetListOfHeroes();
        }
        foreach (HeroItem item in m_characterSheets)
        {
            if (item.name == inputClassName)
            {
                m_activeCharacter = item;
                m_characterSheetsIndex = index;
                LoadCharacterSheet();
                return;
            }
            index++;
        }
    }

    /// <summary>
    /// Only the upper bound is checked; a negative index reaches List indexing, which throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void LoadCharacterSheet(int index)
    {
        if (index >= m_characterSheets.Count)
        {
            Debug.LogError("Trying to load character sheet index > character sheet list size");
            return;
        }
        m_activeCharacter = m_characterSheets[index];
        m_characterSheetsIndex = index;
        LoadCharacterSheet();
    }

    /// <summary>
    /// Wraps to the start: with four heroes at index 3, the next hero is index 0.
    /// </summary>
    public void LoadNextCharacter()
    {
        if (m_activeCharacter.name == null)
        {
            LoadCharacterSheet(0);
            return;
        }
        if ((m_characterSheetsIndex + 1) >= m_characterSheets.Count)
        {
            LoadCharacterSheet(0);
            return;
        }
        LoadCharacterSheet(m_characterSheetsIndex + 1);
    }

    public void LoadPreviousCharacter()
    {
        // Wraps to the end: at index 0 with four heroes it loads index 3. This test runs before
        // the name check, so index 0 always wraps.
        if (m_characterSheetsIndex == 0)
        {
            LoadCharacterSheet(m_characterSheets.Count - 1);
            return;
        }
        if (m_activeCharacter.name == null)
        {
            LoadCharacterSheet(0);
            return;
        }
        LoadCharacterSheet(m_characterSheetsIndex - 1);
    }

    /// <summary>
    /// Validates gold against the cost of the chosen upgrade and opens the training screen
    /// configured for it. Any type that is not one of the three level types, such as None, costs 0,
    /// so the gold check always passes and the menu opens without changing the training manager's
    /// upgradeType.
    /// </summary>
    public void UpgradeCharacter(HeroItem.UpgradeType upgradeType)
    {
        //Checking to see if the player has enough currency to upgrade the character stats to for the current level.
        Debug.Log("Opening Upgrade Menu");
        InventoryManager invManager = InventoryManager.Get();
        UpgradeBalanceController upgradeManager = UpgradeBalanceController.Get();
        int nextLevelCost;
        if (upgradeType == HeroItem.UpgradeType.CharacterLevel)
        {
            // Each cost lookup is keyed by a category string plus the hero's current level in that
            // category and the hero's name; the same keys are used in SetCoinCosts and
            // SetPurchaseBarAnimation.
            nextLevelCost = upgradeManager.GetLevelCost("Stats", m_activeCharacter.heroLevel, m_activeCharacter.name);
        }
        else if (upgradeType == HeroItem.UpgradeType.PassiveLevel)
        {
            nextLevelCost = upgradeManager.GetLevelCost("Passive", m_activeCharacter.passiveAbilityLevel, m_activeCharacter.name);
        }
        else if (upgradeType == HeroItem.UpgradeType.ActiveLevel)
        {
            nextLevelCost = upgradeManager.GetLevelCost("Active", m_activeCharacter.activeAbilityLevel, m_activeCharacter.name);
        }
        else
        {
            nextLevelCost = 0;
        }
        int currentCoins = invManager.GetItemCount("Gold");
        if (currentCoins < nextLevelCost)
        {
            Debug.LogError("Insufficient funds");
            // The notification copy is parented to the grandparent transform so it shows outside
            // this sheet; the reference is not used afterwards.
            GameObject insertNotification = Instantiate(m_insufficientCoinsNotification, transform.parent.parent);
            return;
        }
        // The screen is activated before its Animator plays, because an inactive object's Animator
        // cannot play the entry animation.
        m_trainingScreen.SetActive(true);
        m_trainingScreen.GetComponent<Animator>().Play("TrainingMenuIn");
        GameEventBroadcaster.Broadcast(GameEventTrigger.OnTrainingMenuOpened, gameObject, null);
        m_trainingManager.SetTrainingMenuStatus(true);
        // Only the three level types are copied over; for None the manager keeps whatever type it
        // already held.
        if (upgradeType == HeroItem.UpgradeType.CharacterLevel)
        {
            m_trainingManager.upgradeType = HeroItem.UpgradeType.CharacterLevel;
        }
        else if (upgradeType == HeroItem.UpgradeType.PassiveLevel)
        {
            m_trainingManager.upgradeType = HeroItem.UpgradeType.PassiveLevel;
        }
        else if (upgradeType == HeroItem.UpgradeType.ActiveLevel)
        {
            m_trainingManager.upgradeType = HeroItem.UpgradeType.ActiveLevel;
        }
        // The instruction text and the slots are set after upgradeType, so they are built for the
        // type just assigned.
        m_trainingManager.SetTrainingMenuInstruction();
        m_trainingManager.SetTrainingSlots();
    }

    /// <summary>
    /// Redraws the whole sheet for m_activeCharacter. Listeners are cleared first because the
    /// button setters below use AddListener, and a reload without clearing would stack listeners so
    /// that one click would call UpgradeCharacter several times.
    /// </summary>
    public void LoadCharacterSheet()
    {
        ClearButtonListeners();
        invManager = InventoryManager.Get();
        // With no hero selected, the sheet closes itself and shows the character select list
        // again.
        if (m_activeCharacter == null)
        {
            Debug.LogError("Active Character not set, shutting down character sheet");
            m_characterSelectList.SetActive(true);
            gameObject.SetActive(false);
            return;
        }
        SetCoinCosts();
        SetStats();
        SetClassName();
        SetPortrait();
        SetAbilityNames();
        // SetTrainingStatus wires the upgrade buttons and may silence the purchase animations.
        // SetPurchaseBarAnimation runs later and returns early for a hero with m_timeSentToUpgrade
        // above zero, so the state set here stays in place.
        SetTrainingStatus();
        SetPassiveAbilityLevel();
        SetActiveAbilityLevel();
        SetPassiveAbilityText();
        SetActiveAbilityText();
        SetUpgradeInfoLogButtons();
        // Pips are scaled from the ability levels that have just been shown in text, so bar and
        // number agree.
        SetPips(m_activePips, m_activeCharacter.activeAbilityLevel);
        SetPips(m_passivePips, m_activeCharacter.passiveAbilityLevel);
        SetUpgradeInfoLogButtons();
        SetPurchaseBarAnimation();
        SetEquipmentImages(m_activeCharacter.equipmentSlot0, 0);
        SetEquipmentImages(m_activeCharacter.equipmentSlot1, 1);

        // Other listeners receive the hero's prefab under the key "hero" once every panel has been
        // filled.
        GameEventArgs args = new GameEventArgs();
        args.Add("hero", m_activeCharacter.m_heroPrefab);
        GameEventBroadcaster.Broadcast(GameEventTrigger.OnCharacterSheetLoaded, gameObject, args);
    }

    /// <summary>
    /// Writes the next-level cost of each of the three upgrades. The "n0" format adds group
    /// separators and no decimals, so 12500 shows as "12,500" in an English culture.
    /// </summary>
    private void SetCoinCosts()
    {
        if (m_activeCharacter == null)
        {
            return;
        }

        UpgradeBalanceController upgradeController = UpgradeBalanceController.Get();

        int nextActiveLevelCost = upgradeController.GetLevelCost("Active", m_activeCharacter.activeAbilityLevel, m_activeCharacter.name);
        int nextPassiveLevelCost = upgradeController.GetLevelCost("Passive", m_activeCharacter.passiveAbilityLevel, m_activeCharacter.name);
        int nextCharacterLevelCost = upgradeController.GetLevelCost("Stats", m_activeCharacter.heroLevel, m_activeCharacter.name);
        SuperTextMesh activeCostText = m_activeNextLevelCost.GetComponent<SuperTextMesh>();
        activeCostText.Text = nextActiveLevelCost.ToString("n0");
        SuperTextMesh passiveCostText = m_passiveNextLevelCost.GetComponent<SuperTextMesh>();
        passiveCostText.Text = nextPassiveLevelCost.ToString("n0");
        SuperTextMesh heroCostText = m_nextLevelUnlockCost.GetComponent<SuperTextMesh>();
        heroCostText.Text = nextCharacterLevelCost.ToString("n0");
    }

    /// <summary>
    /// With true, all three purchase animators cross-fade to their "Waiting" state using a 0.5
    /// transition; with false, the normal affordability check decides each animation again.
    /// </summary>
    public void SilencePurchaseBarAnimations(bool silence)
    {
        Animator activeUpAnimator = m_activeAbilityButton.GetComponent<Animator>();
        Animator passiveUpAnimator = m_passiveAbilityButton.GetComponent<Animator>();
        Animator heroUpAnimator = m_levelUpBacking.GetComponent<Animator>();

        if (silence)
        {
            activeUpAnimator.CrossFade("Waiting", 0.5f);
            passiveUpAnimator.CrossFade("Waiting", 0.5f);
            heroUpAnimator.CrossFade("Waiting", 0.5f);
        }
        else
        {
            SetPurchaseBarAnimation();
        }
    }

    /// <summary>
    /// Checks each upgrade button separately. An affordable one has its Animator enabled and
    /// "PurchaseWithCoinButton" restarted from time 0. Otherwise the Animator is disabled and the
    /// transform's rotation and scale are reset, because a disabled Animator leaves the object in
    /// its last animated pose.
    /// </summary>
    private void SetPurchaseBarAnimation()
    {
        // While the tutorial is active, the tutorial's silenced state always wins over
        // affordability.
        if (m_tutorialIsActive)
        {
            SilencePurchaseBarAnimations(true);
            return;
        }

        if (activeCharacter.m_timeSentToUpgrade > 0)
        {
            return;
        }

        // A cost equal to the gold held counts as affordable: with 500 gold, a 500 cost animates
        // and a 501 cost does not.
        int currentCoins = invManager.GetItemCount("Gold");

        UpgradeBalanceController upgradeController = UpgradeBalanceController.Get();
        int nextActiveLevelCost = upgradeController.GetLevelCost("Active", m_activeCharacter.activeAbilityLevel, m_activeCharacter.name);
        int nextPassiveLevelCost = upgradeController.GetLevelCost("Passive", m_activeCharacter.passiveAbilityLevel, m_activeCharacter.name);
        int nextCharacterLevelCost = upgradeController.GetLevelCost("Stats", m_activeCharacter.heroLevel, m_activeCharacter.name);

        Animator activeUpAnimator = m_activeAbilityButton.GetComponent<Animator>();
        Animator passiveUpAnimator = m_passiveAbilityButton.GetComponent<Animator>();
        Animator heroUpAnimator = m_levelUpBacking.GetComponent<Animator>();

        if (nextActiveLevelCost <= currentCoins && activeUpAnimator != null)
        {
            activeUpAnimator.enabled = true;
            // Layer -1 tells the Animator to use the first layer that has this state; a normalized
            // time of 0f restarts the pulse from its beginning on every refresh.
            activeUpAnimator.Play("PurchaseWithCoinButton", -1, 0f);
        }
        else
        {
            activeUpAnimator.enabled = false;
            activeUpAnimator.transform.eulerAngles = new Vector3(0, 0, 0);
            activeUpAnimator.transform.localScale = new Vector3(1, 1, 1);
        }

        if (nextPassiveLevelCost <= currentCoins && passiveUpAnimator != null)
        {
            passiveUpAnimator.enabled = true;
            passiveUpAnimator.Play("PurchaseWithCoinButton", -1, 0f);
        }
        else
        {
            passiveUpAnimator.enabled = false;
            passiveUpAnimator.transform.eulerAngles = new Vector3(0, 0, 0);
            passiveUpAnimator.transform.localScale = new Vector3(1, 1, 1);
        }

        if (nextCharacterLevelCost <= currentCoins && heroUpAnimator != null)
        {
            heroUpAnimator.enabled = true;
            heroUpAnimator.Play("PurchaseWithCoinButton", -1, 0f);
        }
        else
        {
            heroUpAnimator.enabled = false;
            heroUpAnimator.transform.eulerAngles = new Vector3(0, 0, 0);
            heroUpAnimator.transform.localScale = new Vector3(1, 1, 1);

        }
    }

    /// <summary>
    /// The portrait sprite comes from the hero prefab, while the gradient behind it takes the hero
    /// item's own colour.
    /// </summary>
    private void SetPortrait()
    {
        Image portrait = m_heroPortrait.GetComponent<Image>();
        portrait.sprite = m_activeCharacter.m_heroPrefab.m_portraitImage;
        Image portraitColor = m_heroPortraitGradient.GetComponent<Image>();
        portraitColor.color = m_activeCharacter.m_heroColour;
    }

    /// <summary>
    /// Outside training, both level-up buttons start a CharacterLevel upgrade. During training,
    /// they and the extra to-training button send None, which opens the training menu without
    /// changing its type.
    /// </summary>
    private void SetLevelUpButton(bool inTraining = false)
    {
        Button levelUpButton = m_levelUpButton.GetComponent<Button>();
        Button levelUpBacking = m_levelUpBacking.GetComponent<Button>();
        Button levelUpToTrainingButton = m_levelUpToTrainingButton.GetComponent<Button>();

        if (!inTraining)
        {
            levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.CharacterLevel));
            levelUpBacking.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.CharacterLevel));
        }
        else
        {
            levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.None));
            levelUpBacking.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.None));
            levelUpToTrainingButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.None));
        }

    }

    /// <summary>
    /// Works out whether the active hero is in training. A timeSentToUpgrade of zero or less means
    /// not training. Otherwise the hero's training slot and the current timestamp decide the state,
    /// as the comments below describe.
    /// </summary>
    public void SetTrainingStatus()
    {
        if (activeCharacter.timeSentToUpgrade <= 0)
        {
            SetTrainingStatus(false);
        }
        else
        {
            PlayerInfo info = PlayerInfo.Get();
            // HeroInTraining returns -1 when no training slot holds this hero's name.
            int slotIndex = info.HeroInTraining(activeCharacter.name);
            int currentTime = TrainingManager.GetCurrentTimestamp();
            // Account for known bug where characters get stuck in training even though they have finished and not been added
            // into a slot properly
            if (slotIndex == -1 && currentTime > activeCharacter.timeSentToUpgrade)
            {
                // make sure the correct training status data is loaded into the slot object
                m_trainingManager.AttemptToAddToSlotDiscreetly(activeCharacter.upgradeType, activeCharacter);
                SetTrainingStatus(false);
            }
            else
            {
                SetTrainingStatus(true);
            }
        }
    }

    /// <summary>
    /// Switches every upgrade control between its training and normal layout and rewires the
    /// buttons to match. In training mode it also starts the countdown toward the end time that
    /// TrainingManager reports for this hero and upgrade type.
    /// </summary>
    public void SetTrainingStatus(bool inTraining)
    {
        if (inTraining)
        {
            m_inTrainingNotification.SetActive(true);
            int endtime = TrainingManager.GetTrainingEndTime(m_activeCharacter.name, m_activeCharacter.upgradeType);
            CountDownToFinishTraining countDownComp = m_trainingTimeRemaining.GetComponent<CountDownToFinishTraining>();
            countDownComp.enabled = true;
            countDownComp.targetTime = endtime;
            m_trainingTimeRemaining.SetActive(true);
            m_levelUpBacking.SetActive(false);
            m_levelUpToTrainingButton.SetActive(true);
            m_activeButtonIcons.SetActive(false);
            m_passiveButtonIcons.SetActive(false);
            m_passiveButtonToTrainingMessage.SetActive(true);
            m_activeButtonToTrainingMessage.SetActive(true);
            SetActiveLevelUpButton(true);
            SetPassiveLevelUpButton(true);
            SetLevelUpButton(true);
            // Silencing here, after the buttons have been rewired, keeps the purchase pulse off
            // for the whole training period, since SetPurchaseBarAnimation returns early for a
            // hero in training.
            SilencePurchaseBarAnimations(true);
        }
        else
        {
            // The countdown component is disabled as well as hidden, so it stops running while the
            // hero is not training.
            CountDownToFinishTraining countDownComp = m_trainingTimeRemaining.GetComponent<CountDownToFinishTraining>();
            countDownComp.enabled = false;
            m_inTrainingNotification.SetActive(false);
            m_trainingTimeRemaining.SetActive(false);
            m_levelUpButtonIcons.SetActive(true);
            m_activeButtonIcons.SetActive(true);
            m_passiveButtonIcons.SetActive(true);
            m_levelUpToTrainingButton.SetActive(false);
            m_levelUpBacking.SetActive(true);
            m_passiveButtonToTrainingMessage.SetActive(false);
            m_activeButtonToTrainingMessage.SetActive(false);
            SetActiveLevelUpButton();
            SetPassiveLevelUpButton();
            SetLevelUpButton();
        }
    }

    /// <summary>
    /// At ability level 6 or above the button is hidden and no listener is added, so the ability
    /// cannot be upgraded past 6.
    /// </summary>
    private void SetActiveLevelUpButton(bool inTraining = false)
    {
        Button levelUpButton = m_activeAbilityButton.GetComponent<Button>();
        if (m_activeCharacter.activeAbilityLevel >= 6)
        {
            m_activeAbilityButton.SetActive(false);
        }
        else
        {
            m_activeAbilityButton.SetActive(true);
            if (!inTraining)
            {
                levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.ActiveLevel));
            }
            else
            {
                levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.None));
            }
        }
    }


    /// <summary>
    /// Same rule as the active button: level 6 or above hides the button, otherwise the listener
    /// matches the training state.
    /// </summary>
    private void SetPassiveLevelUpButton(bool inTraining = false)
    {
        Debug.Log("Adding Listener");
        Button levelUpButton = m_passiveAbilityButton.GetComponent<Button>();
        if (m_activeCharacter.passiveAbilityLevel >= 6)
        {
            m_passiveAbilityButton.SetActive(false);
        }
        else
        {
            m_passiveAbilityButton.SetActive(true);
            if (!inTraining)
            {
                levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.PassiveLevel));
            }
            else
            {
                levelUpButton.onClick.AddListener(() => UpgradeCharacter(HeroItem.UpgradeType.None));
            }
        }
    }

    /// <summary>
    /// The localization key is the prefab's m_name followed by "_CLASSNAME"; for example, a prefab
    /// named "Knight" reads the key "Knight_CLASSNAME".
    /// </summary>
    private void SetClassName()
    {
        string name = m_activeCharacter.m_heroPrefab.m_name;
        SuperTextMesh heroText = m_heroName.GetComponent<SuperTextMesh>();
        heroText.Text = GetLocalization.GetString(name + "_CLASSNAME");
    }

    /// <summary>
    /// Shows the hero's level and the gain at the next level. Example: attack 10 at level 3 and 13
    /// at level 4 displays "+3". The current values written here are then replaced by
    /// UpdateItemStatBonuses, which adds equipment bonuses.
    /// </summary>
    private void SetStats()
    {
        int level = m_activeCharacter.heroLevel;
        HeroBalanceController balanceController = HeroBalanceController.Get();
        int attack = balanceController.GetMaxAttack(m_activeCharacter.name, level);
        int health = balanceController.GetMaxHealth(m_activeCharacter.name, level);

        m_currentStrength.GetComponent<Text>().text = attack.ToString();
        m_currentHealth.GetComponent<Text>().text = health.ToString();
        m_characterLevel.GetComponent<SuperTextMesh>().Text = level.ToString();

        int nextLevelAttack = balanceController.GetMaxAttack(m_activeCharacter.name, level + 1);
        int nextLevelHealth = balanceController.GetMaxHealth(m_activeCharacter.name, level + 1);

        m_nextLevelExtraStrength.GetComponent<Text>().text = "+" + (nextLevelAttack - attack).ToString();
        m_nextLevelExtraHealth.GetComponent<Text>().text = "+" + (nextLevelHealth - health).ToString();

        m_nextCharacterLevel.GetComponent<Text>().text = (level + 1).ToString();


        UpdateItemStatBonuses();
    }

    /// <summary>
    /// Both ability names come from the same prefab m_name with different suffixes: "_PASSIVE_NAME"
    /// and "_ACTIVE_NAME".
    /// </summary>
    private void SetAbilityNames()
    {
        string passive = m_activeCharacter.m_heroPrefab.m_name;
        SuperTextMesh passiveText = m_passiveName.GetComponent<SuperTextMesh>();
        passiveText.Text = GetLocalization.GetString(passive + "_PASSIVE_NAME");

        string active = m_activeCharacter.m_heroPrefab.m_name;
        SuperTextMesh activeText = m_activeName.GetComponent<SuperTextMesh>();
        activeText.Text = GetLocalization.GetString(active + "_ACTIVE_NAME");
    }

    /// <summary>
    /// Any level above the cap still displays as "6" and hides the next-level label; for example, a
    /// stored level of 7 shows "6".
    /// </summary>
    private void SetPassiveAbilityLevel()
    {
        SuperTextMesh levelText = m_passiveLevel.GetComponent<SuperTextMesh>();
        levelText.Text = m_activeCharacter.passiveAbilityLevel.ToString();

        if (m_activeCharacter.passiveAbilityLevel >= 6)
        {
            m_passiveNextLevel.SetActive(false);
            levelText.Text = "6";
        }
        else
        {
            Text nextLevelText = m_passiveNextLevel.GetComponent<Text>();
            nextLevelText.text = (m_activeCharacter.passiveAbilityLevel + 1).ToString();
        }
    }

    /// <summary>
    /// Below the cap, the next-level key is built from level + 1. For passive level 2 it is m_name
    /// + "_NEXTPASSIVE_LVL3", shown after the localized "NEXT_LEVEL" text and a space. At the cap
    /// the next-level line is emptied.
    /// </summary>
    private void SetPassiveAbilityText()
    {
        SuperTextMesh descriptionText = m_passiveText.GetComponent<SuperTextMesh>();
        string pullAbilityLine = m_activeCharacter.m_heroPrefab.m_name + "_PASSIVE_ABILITYDESCRIPTION";
        string abilityDetail = GetLocalization.GetString(pullAbilityLine);
        descriptionText.Text = abilityDetail;

        SuperTextMesh descriptionNextText = m_passiveNextLevelDescription.GetComponent<SuperTextMesh>();
        if (m_activeCharacter.passiveAbilityLevel < 6)
        {
            string pullNextAbilityLine = m_activeCharacter.m_heroPrefab.m_name + "_NEXTPASSIVE_LVL" + (m_activeCharacter.passiveAbilityLevel + 1).ToString();
            string nextAbilityDetail = GetLocalization.GetString(pullNextAbilityLine);
            string nextLevelAppend = GetLocalization.GetString("NEXT_LEVEL");
            descriptionNextText.Text = nextLevelAppend + " " + nextAbilityDetail;
        }
        else
        {
            descriptionNextText.Text = string.Empty;
        }
    }

    /// <summary>
    /// Mirrors SetPassiveAbilityLevel for the active ability, including the display cap of 6.
    /// </summary>
    private void SetActiveAbilityLevel()
    {
        SuperTextMesh levelText = m_activeLevel.GetComponent<SuperTextMesh>();
        levelText.Text = m_activeCharacter.activeAbilityLevel.ToString();
        if (m_activeCharacter.activeAbilityLevel >= 6)
        {
            m_activeNextLevel.SetActive(false);
            levelText.Text = "6";
        }
        else
        {
            Text nextLevelText = m_activeNextLevel.GetComponent<Text>();
            nextLevelText.text = (m_activeCharacter.activeAbilityLevel + 1).ToString();
        }
    }

    /// <summary>
    /// Mirrors SetPassiveAbilityText, using the "_ACTIVE_ABILITYDESCRIPTION" and "_NEXTACTIVE_LVL"
    /// keys.
    /// </summary>
    private void SetActiveAbilityText()
    {
        SuperTextMesh descriptionText = m_activeText.GetComponent<SuperTextMesh>();
        string pullAbilityLine = m_activeCharacter.m_heroPrefab.m_name + "_ACTIVE_ABILITYDESCRIPTION";
        string abilityDetail = GetLocalization.GetString(pullAbilityLine);
        descriptionText.Text = abilityDetail;

        SuperTextMesh descriptionNextText = m_activeNextLevelDescription.GetComponent<SuperTextMesh>();
        if (m_activeCharacter.activeAbilityLevel < 6)
        {
            string pullNextAbilityLine = m_activeCharacter.m_heroPrefab.m_name + "_NEXTACTIVE_LVL" + (m_activeCharacter.activeAbilityLevel + 1).ToString();
            string nextAbilityDetail = GetLocalization.GetString(pullNextAbilityLine);
            string nextLevelAppend = GetLocalization.GetString("NEXT_LEVEL");
            descriptionNextText.Text = nextLevelAppend + " " + nextAbilityDetail;
        }
        else
        {
            descriptionNextText.Text = string.Empty;
        }
    }

    /// <summary>
    /// Converts an ability level into the pip bar's horizontal scale, keeping y and z at 1. For
    /// example, level 4 gives an x scale of 0.69, and any level outside 0 to 5, including negative
    /// ones, fills the bar completely.
    /// </summary>
    private void SetPips(GameObject pipObject, int level)
    {
        float pipsLevel;
        switch (level)
        {
            case 0:
                pipsLevel = 0f;
                break;
            case 1:
                pipsLevel = 0.17f;
                break;
            case 2:
                pipsLevel = 0.341f;
                break;
            case 3:
                pipsLevel = 0.521f;
                break;
            case 4:
                pipsLevel = 0.69f;
                break;
            case 5:
                pipsLevel = 0.85f;
                break;
            case 6:
                pipsLevel = 1f;
                break;
            default:
                pipsLevel = 1f;
                break;
        }
        pipObject.transform.localScale = new Vector3(pipsLevel, 1, 1);
    }

    /// <summary>
    /// Shows the sprite of the item in slot 0 or 1; any other slot number does nothing. The item is
    /// looked up in the inventory first and then loaded from Resources under
    /// "InventoryItems/Equipment/" followed by the item name.
    /// </summary>
    private void SetEquipmentImages(string itemName, int slotNumber)
    {
        Image item;
        if (slotNumber == 0)
        {
            item = m_item0.transform.GetChild(2).GetComponent<Image>();
        }
        else if (slotNumber == 1)
        {
            item = m_item1.transform.GetChild(2).GetComponent<Image>();
        }
        else
        {
            return;
        }

        // Null, empty and "None" all mean the slot is empty, so the image is hidden rather than
        // left showing a previous hero's item.
        if (itemName == null || itemName == "None" || itemName == string.Empty)
        {
            item.enabled = false;
        }
        else
        {
            InventoryManager invManager = InventoryManager.Get();
            InventoryItem thisItem = invManager.GetItemInfo(itemName);
            if (thisItem == null)
            {
                GameObject itemObj = Resources.Load("InventoryItems/Equipment/" + itemName, typeof(GameObject)) as GameObject;
                if (itemObj == null)
                {
                    // When the item cannot be found anywhere, the image keeps its previous enabled
                    // state and sprite.
                    Debug.LogError("ERROR FINDING ITEM: " + itemName);
                    return;
                }
                thisItem = itemObj.GetComponent<InventoryItem>();
            }
            EquipmentItem equipment = thisItem.GetComponent<EquipmentItem>();

            item.enabled = true;
            item.sprite = equipment.m_itemImage;
        }
    }

    /// <summary>
    /// Replaces the displayed strength and health with the base values plus the damage and health
    /// of both equipped items. A total of zero or below shows as "1"; for example, base attack 10
    /// with an item giving -15 totals -5 and displays "1".
    /// </summary>
    public void UpdateItemStatBonuses()
    {
        int level = m_activeCharacter.m_characterLevel;
        HeroBalanceController balanceController = HeroBalanceController.Get();
        // Without a balance controller the texts are left as SetStats wrote them.
        if (balanceController == null)
        {
            return;
        }
        int baseAttack = balanceController.GetMaxAttack(m_activeCharacter.name, level);
        int baseHealth = balanceController.GetMaxHealth(m_activeCharacter.name, level);

        InventoryManager invMan = InventoryManager.Get();

        string item0 = m_activeCharacter.equipmentSlot0;
        string item1 = m_activeCharacter.equipmentSlot1;

        int buffDmg = 0;
        int buffHealth = 0;

        if (item0 != string.Empty && item0 != null && item0 != "None")
        {
            InventoryItem thisItem = invMan.GetItemInfo(item0);
            // The Resources path is tried only when the inventory has no entry for the item name.
            EquipmentItem equipment = thisItem != null ? thisItem.GetComponent<EquipmentItem>() : Resources.Load<EquipmentItem>("InventoryItems/Equipment/" + item0);
            if (equipment == null)
            {
                // An equipped name that resolves to no EquipmentItem is removed from the hero, and
                // it adds nothing to the totals.
                m_activeCharacter.UnequipItem0();
            }
            else
            {
                buffDmg += equipment.itemDamage;
                buffHealth += equipment.itemHealth;
            }
        }
        if (item1 != string.Empty && item1 != null && item1 != "None")
        {
            InventoryItem thisItem = invMan.GetItemInfo(item1);
            EquipmentItem equipment = thisItem != null ? thisItem.GetComponent<EquipmentItem>() : Resources.Load<EquipmentItem>("InventoryItems/Equipment/" + item1);
            if (equipment == null)
            {
                m_activeCharacter.UnequipItem1();
            }
            else
            {
                buffDmg += equipment.itemDamage;
                buffHealth += equipment.itemHealth;
            }
        }

        Text strengthText = m_currentStrength.GetComponent<Text>();
        Text healthText = m_currentHealth.GetComponent<Text>();

        if ((baseAttack + buffDmg) <= 0)
        {
            strengthText.text = "1";
        }
        else
        {
            strengthText.text = (baseAttack + buffDmg).ToString();
        }

        if ((baseHealth + buffHealth) <= 0)
        {
            healthText.text = "1";
        }
        else
        {
            healthText.text = (baseHealth + buffHealth).ToString();
        }
    }

    /// <summary>
    /// Each info button opens the upgrade log for the current hero; the passive button passes false
    /// and the active button passes true to LoadCharacterAbility. The lambdas read
    /// m_activeCharacter at click time, not when the listener is added.
    /// </summary>
    private void SetUpgradeInfoLogButtons()
    {
        Button passiveButton = m_passiveInfoButton.GetComponent<Button>();
        Button activeButton = m_activeInfoButton.GetComponent<Button>();

        passiveButton.onClick.AddListener(() =>
        {
            m_upgradeLog.SetActive(true);
            UpgradeLogManager manager = m_upgradeLog.GetComponent<UpgradeLogManager>();
            manager.LoadCharacterAbility(m_activeCharacter, false);
            Animator anim = m_upgradeLog.GetComponent<Animator>();
            anim.Play("UpgradeLogIn");
        });

        activeButton.onClick.AddListener(() =>
        {
            m_upgradeLog.SetActive(true);
            UpgradeLogManager manager = m_upgradeLog.GetComponent<UpgradeLogManager>();
            manager.LoadCharacterAbility(m_activeCharacter, true);
            Animator anim = m_upgradeLog.GetComponent<Animator>();
            anim.Play("UpgradeLogIn");
        });
    }

    /// <summary>
    /// RemoveAllListeners drops only listeners added in code, so any listeners set in the Inspector
    /// stay. This clears the runtime listeners on the two level-up buttons, the two ability buttons
    /// and the two info buttons before LoadCharacterSheet wires them again.
    /// </summary>
    private void ClearButtonListeners()
    {
        Button levelUpBacking = m_levelUpBacking.GetComponent<Button>();
        levelUpBacking.onClick.RemoveAllListeners();

        Button levelUpButton = m_levelUpButton.GetComponent<Button>();
        levelUpButton.onClick.RemoveAllListeners();

        Button activeButton = m_activeAbilityButton.GetComponent<Button>();
        activeButton.onClick.RemoveAllListeners();

        Button passiveButton = m_passiveAbilityButton.GetComponent<Button>();
        passiveButton.onClick.RemoveAllListeners();

        Button passiveInfoButton = m_passiveInfoButton.GetComponent<Button>();
        passiveInfoButton.onClick.RemoveAllListeners();

        Button activeInfoButton = m_activeInfoButton.GetComponent<Button>();
        activeInfoButton.onClick.RemoveAllListeners();
    }
}
