/*
 * Tracks heroes upgrading in four training slots: it charges gold when a hero is sent, stamps the
 * start time on the hero, and levels the hero up once a duration from the balance tables has
 * passed. Start and OnEnable rebuild the slot UI from the owned "TrainingSlotN" items and the hero
 * names PlayerInfo stores per slot, then cache the earliest finish time across all heroes. Update
 * compares Unix time against that cached time and finishes one hero when it passes.
 * m_waitingLevelUp stops further checks until GetNextLevelUpTime runs again. m_upgradeType is
 * shared state: it is chosen before a send and reset to None after the send or when the menu
 * closes.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public class TrainingManager : UnityEngine.MonoBehaviour 
{
    [Header ("Character Upgrade Items")]
    public TrainingSlot[] m_trainingSlots;
    /// <summary>
    /// Unix-seconds finish time of the earliest-finishing hero, or -1 when no hero is training;
    /// Update does nothing while it is negative.
    /// </summary>
    public int m_nextLevelUpTime;
    public CharacterSheetManager m_characterSheetManager;
    public CharacterSelectionManager m_characterSelectionManager;
	public LevelUpNotificationSpawner m_levelUpNotification;
	public SuperTextMesh m_trainingMenuInstruction;
	public NoAvailableTrainingSlots m_noFreeTrainingSlot;
	public UITutorial m_UITutorial;
	public GameObject m_characterSheetCanvas;
	public GameObject m_characterSelectionCanvas;
	public NoAvailableTrainingSlots m_watchAdPrompts;
	public GameObject m_trainingMenu;

    [Header ("Main Menu Items")]
    public CountDownToFinishTraining m_mainPageTimer;
    public GameObject m_mainPageTimerCountingDown;
    public GameObject m_mainPageTimerReady;

    /// <summary>
    /// Track the next send will train; None means no send is pending, and AttemptToAddToSlot then
    /// does nothing.
    /// </summary>
    public HeroItem.UpgradeType m_upgradeType;

	public bool m_debugEnabled;

    public bool debugEnabled
    {
        get { return m_debugEnabled; }
        set { m_debugEnabled = value; }
    }

    public int nextLevelUpTime
    {
        get { return m_nextLevelUpTime; }
    }

	public TrainingSpeedUpController m_trainingSpeedUpController;

	public HeroItem.UpgradeType upgradeType 
	{
		get{ return m_upgradeType; }
		set{ m_upgradeType = value; }
	}

	/// <summary>
	/// Set only through SetTrainingMenuStatus; AttemptToAddToSlot places a hero only while this is
	/// true.
	/// </summary>
	private bool m_trainingMenuOpen;

	/// <summary>
	/// Count of unlocked slots holding a hero, recounted from zero on every SetTrainingSlots pass.
	/// </summary>
	private int m_numberOfHeroesInTraining;

    private int m_currentTime;

    /// <summary>
    /// Slot index of the hero behind m_nextLevelUpTime, or -1 when there is none or PlayerInfo has
    /// that hero in no slot.
    /// </summary>
    private int m_nextLevelUpSlot;

    /// <summary>
    /// Set by Update when it starts a finish and cleared only at the top of GetNextLevelUpTime, so
    /// at most one finish starts per recompute.
    /// </summary>
    private bool m_waitingLevelUp;

    private void Awake()
    {
        // Any successful purchase reruns the slot layout, so a newly bought slot unlocks without
        // reopening the menu.
        GameEventBroadcaster.StartListening(GameEventTrigger.OnSuccessfulPurchase, new UnityAction<GameObject, GameEventArgs>(SlotPurchased));
        // Runs before Start, so the slot items it grants are already present when SetTrainingSlots
        // first reads them.
        ConvertOldTrainingSlots();
    }

    public static int GetTrainingEndTime(string heroName)
    {
        InventoryManager im = InventoryManager.Get();
        HeroItem hi = im.GetItemInfo<HeroItem>(heroName);
        return GetTrainingEndTime(heroName, hi.upgradeType);
    }

    public static int GetTrainingEndTime(string heroName, HeroItem.UpgradeType upgradeType)
    {
        InventoryManager im = InventoryManager.Get();
        HeroItem hi = im.GetItemInfo<HeroItem>(heroName);
        if (hi.timeSentToUpgrade <= 0)
        {
            return 0;
        }

        UpgradeBalanceController ubc = UpgradeBalanceController.Get();

        if (upgradeType == HeroItem.UpgradeType.CharacterLevel)
        {
            return hi.timeSentToUpgrade + ubc.GetLevelTime("Stats", hi.heroLevel);
        }
        else if (upgradeType == HeroItem.UpgradeType.PassiveLevel)
        {
            return hi.timeSentToUpgrade + ubc.GetLevelTime("Passive", hi.passiveAbilityLevel);
        }
        else if (upgradeType == HeroItem.UpgradeType.ActiveLevel)
        {
            return hi.timeSentToUpgrade + ubc.GetLevelTime("Active", hi.activeAbilityLevel);
        }
        else
        {
            // An unknown track gives 5, a positive time long in the past, so callers that accept
            // any value above zero see it as already due.
            Debug.LogError("UPGRADE TYPE NOT SPECIFIED!");
            return 5;
        }
    }

    public static int GetCurrentTimestamp()
    {
        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        return (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
    }

    void Start()
    {
        SetTrainingSlots();
        GetNextLevelUpTime();

		// Runs only at startup, not on each OnEnable, so the free boost is checked once per load.
		CheckTrainingSpeedup();
    }

    void OnEnable()
    {
        SetTrainingSlots();
        GetNextLevelUpTime();
    }

	private void CheckTrainingSpeedup()
	{
		//Give free boost for having one character in training
		InventoryManager im = InventoryManager.Get ();
		if (im == null)
		{
			Debug.LogError ("Inventory Manager Not Found!");
			return;
		}

		InventoryItem boost = im.GetItem ("TrainingSpeedup");
		if(boost != null)
		{
			return;
		}

		if (m_trainingSlots.Length == 0)
		{
			return;
		}

		foreach (TrainingSlot trainingSlot in m_trainingSlots)
		{
			if (trainingSlot == null)
			{
				continue;
			}

			int endTime = trainingSlot.trainingFinishTime;

			int currentTime = GetCurrentTimestamp ();

			int difference = endTime - currentTime;

			if (difference >= 29 * 60)
			{
				im.CreateInventoryItem ("TrainingSpeedup");
				if (m_trainingSpeedUpController != null)
				{
					m_trainingSpeedUpController.UpdateButtons ();
				}
				// Stops after the first qualifying slot, so at most one item is created.
				break;
			}
		}
	}

    void Update()
    {
        if (m_nextLevelUpTime < 0 || m_waitingLevelUp)
        {
            return;
        }

        m_currentTime = GetCurrentTimestamp();

        if (m_currentTime > m_nextLevelUpTime)
        {
            // Set before finishing so that later frames skip the check until a recompute clears
            // it.
            m_waitingLevelUp = true;

            FinishCharacterTraining();
            // Rebuilds the slot UI so the freed slot shows as vacant.
            SetTrainingSlots();
        }
    }

    public void SetTrainingMenuStatus(bool isOpen)
    {
        m_trainingMenuOpen = isOpen;

        if (!isOpen)
        {
            m_upgradeType = HeroItem.UpgradeType.None;
        }
    }

    public void SetTrainingSlots()
    {
		// Without the character sheet canvas the slot UI is not laid out at all.
		if (m_characterSheetCanvas == null)
		{
			return;
		}

        InventoryManager im = InventoryManager.Get();
        PlayerInfo pi = PlayerInfo.Get();

        m_numberOfHeroesInTraining = 0;

		bool lockedSlotExists = false;

        for (int i = 0; i <= 3; i++)
        {
            if (m_trainingSlots[i] == null)
            {
				Debug.LogError("Training Slot " + i.ToString() + " Not Found");
                // Returns immediately, leaving later slots unchanged and skipping the auto-place
                // step below.
                return;
            }

            int trainingSlotCount = im.GetItemCount("TrainingSlot" + i.ToString());
            if (trainingSlotCount >= 1)
            {
                m_trainingSlots[i].locked = false;
            }
			else
			{
				if (!lockedSlotExists)
				{
					m_trainingSlots [i].SetToLockedWithPurchaseOption ();
					lockedSlotExists = true;
				}
				else
				{
					m_trainingSlots [i].locked = true;
				}
				// Locked slots skip the occupancy check, so only unlocked slots are counted or
				// filled.
				continue;
			}

            string heroInSlot = pi.TrainingSlotGet(i);
			if (heroInSlot != null && heroInSlot != string.Empty)
            {
                m_trainingSlots[i].SetToUnlockedAndOccupied(heroInSlot, false);
                m_numberOfHeroesInTraining++;
            }
            else
            {
                m_trainingSlots[i].SetToUnlockedAndVacant();
            }
        }

        // After the rebuild, a pending send with the menu open goes straight into the first free
        // slot.
        AttemptToAddToSlot();
    }

    public void GetNextLevelUpTimePublic()
    {
        GetNextLevelUpTime();
    }

    public int GetNextLevelUpTime()
    {
        // Clearing this lets Update resume checking against the new time.
        m_waitingLevelUp = false;

        int currentNextTime = -1;

        int nextSlot = -1;

        PlayerInfo pi = PlayerInfo.Get();
        InventoryManager im = InventoryManager.Get();
        List<HeroItem> heroList = im.GetAllItemsOfType<HeroItem>();
        foreach (HeroItem h in heroList)
        {   //Get min value for finish training time to know when the next finishing upgrade is
            int heroTrainingFinish = GetTrainingEndTime(h.name, h.upgradeType);
            
            // The -1 seed means the first positive end time is always taken; zero end times, for
            // heroes not in training, are skipped.
            if ( (currentNextTime <= -1 || heroTrainingFinish < currentNextTime) && heroTrainingFinish > 0)
            {
                currentNextTime = heroTrainingFinish;
                nextSlot = pi.HeroInTraining(h.name);
            }
        }

        m_nextLevelUpSlot = nextSlot;

        m_nextLevelUpTime = currentNextTime;

        if (m_mainPageTimer != null)
        {
            if (m_nextLevelUpTime <= 0)
            {
                m_mainPageTimerReady.SetActive(true);
                m_mainPageTimerCountingDown.SetActive(false);
            }
            else
            {
                m_mainPageTimerReady.SetActive(false);
                m_mainPageTimerCountingDown.SetActive(true);
            }
            // The countdown gets the raw value, including -1 when nothing is training.
            m_mainPageTimer.targetTime = m_nextLevelUpTime;
        }

		return m_nextLevelUpTime;
    }

	public void AttemptToAddToSlot()
	{
		if (m_upgradeType == HeroItem.UpgradeType.None)
		{
			return;
		}

		//If training menu is open and an upgrade is in progress, attempt to add hero to a slot
		if (m_trainingMenuOpen)
		{
			// Tracks the array index by hand, because foreach does not provide one.
			int slotNum = 0;
			foreach(TrainingSlot slot in m_trainingSlots)
			{
				//If n/a or occupied, increment slotNum
				if(slot.locked || slot.occupied != string.Empty)
				{
					slotNum++;
				}
				else
				{
					//If valid slot is found, send to training
					SendHeroToTraining(slotNum);

					// Clears any earlier "no free slot" notice once a placement succeeds.
					m_noFreeTrainingSlot.DisableAllNotifications ();
					return;
				}
			}
			//If no valid slot is found, show the no free slot notification
			m_noFreeTrainingSlot.LoadTrainingSlotNotification();
		}
	}

	//Used To Send Off Daily Hero Training
	public void AttemptToAddToSlotDiscreetly(HeroItem.UpgradeType upgradeType, HeroItem heroItem)
	{
		// Fills the first PlayerInfo slot whose name is empty, without charging gold or setting
		// timeSentToUpgrade. It judges slots only by the stored names, not by lock state. If all
		// four are filled, nothing changes. m_upgradeType is left set to the given track
		// afterwards.
		PlayerInfo pi = PlayerInfo.Get ();
		m_upgradeType = upgradeType;
		//Check through training slots until an empty one is found
		int slotNum = 0;
		for (int i = 0; i <= 3; i++)
		{
			string slotText = pi.TrainingSlotGet (i);
			if (slotText != string.Empty)
			{
				// slotNum rises in step with i, so it always equals the index being checked.
				slotNum++;
			}
			else
			{
				pi.TrainingSlotSet (slotNum, heroItem.name);
				m_trainingSlots [slotNum].SetToUnlockedAndOccupied (heroItem.name, true);
				return;
			}
		}

		//No free training slot found :(
	}

	public void SetTrainingMenuInstruction()
	{
		if (m_trainingMenuInstruction == null)
		{
			return;
		}

		bool emptySlot = false;
		foreach(TrainingSlot slot in m_trainingSlots)
		{
			if (slot == null)
			{
				break;
			}
			if(slot.occupied == string.Empty && !slot.locked)
			{
				emptySlot = true;
				break;
			}
		}

		string instructions = string.Empty;
		if (emptySlot)
		{
			instructions = GetLocalization.GetString ("ADD_HERO_INSTRUCTION");
		}
		else
		{
			instructions = GetLocalization.GetString ("WATCH_AD_INSTRUCTION");
		}

		m_trainingMenuInstruction.Text = instructions;
	}

	public void SendHeroToTraining(int trainingSlot)
	{
		SendHeroToTraining (trainingSlot, m_characterSheetManager.activeCharacter);
	}

	public void SendHeroToTraining(int trainingSlot, string heroName)
	{
        InventoryManager im = InventoryManager.Get();
        HeroItem hi = im.GetItemInfo<HeroItem>(heroName);
        SendHeroToTraining(trainingSlot, hi);
	}

	public void SendHeroToTraining(int trainingSlot, HeroItem heroItem)
	{
		if (heroItem == null)
		{
			return;
		}

		PlayerInfo pi = PlayerInfo.Get();

		//If Hero aready in training, replace their data
		int heroSlot = pi.HeroInTraining(heroItem.name);

		if (heroSlot != -1)
		{
			if (heroItem.timeSentToUpgrade <= 0)
			{//If training has stopped, just override data, no penalties
				heroItem.timeSentToUpgrade = 0;
				heroItem.upgradeType = m_upgradeType;
				// Frees the stale slot entry so the hero is not listed in two slots once placed in
				// the new one.
				pi.SetTrainingSlot (heroSlot, string.Empty);
			}
			else
			{
				ReturnToCharacterSelection ();
				return;
			}
		}

		InventoryManager im = InventoryManager.Get();

		//Calculations to see if the hero is affordable to upgrade
		long currentGold = (long)(im.GetItemCount("Gold"));

		UpgradeBalanceController ubc = UpgradeBalanceController.Get ();

		int upgradeCost;
		int currentLevel;

		if (m_upgradeType == HeroItem.UpgradeType.CharacterLevel)
		{
			currentLevel = heroItem.heroLevel;
			upgradeCost = ubc.GetLevelCost ("Stats", heroItem.heroLevel, heroItem.name);
		}
		else if (m_upgradeType == HeroItem.UpgradeType.PassiveLevel)
		{
			currentLevel = heroItem.passiveAbilityLevel;
			upgradeCost = ubc.GetLevelCost ("Passive", heroItem.passiveAbilityLevel, heroItem.name);
		}
		else if (m_upgradeType == HeroItem.UpgradeType.ActiveLevel)
		{
			currentLevel = heroItem.activeAbilityLevel;
			upgradeCost = ubc.GetLevelCost ("Active", heroItem.activeAbilityLevel, heroItem.name);
		}
		else
		{
			ReturnToCharacterSelection();
			return;
		}

		if (currentGold < upgradeCost)
		{
			return; //Not used, since button is disabled when not affordable
		}

        //Remove Gold from wallet
        im.RemoveItemAmount("Gold", upgradeCost);

        GameEventBroadcaster.Broadcast(GameEventTrigger.OnCoinTransaction, null, null);

		//Adding Training Information to hero
		heroItem.timeSentToUpgrade = GetCurrentTimestamp ();
		heroItem.upgradeType = m_upgradeType;

		//Setting Training-related info
		m_trainingSlots [trainingSlot].SetToUnlockedAndOccupied (heroItem.name, true);
		pi.SetTrainingSlot (trainingSlot, heroItem.name);
		pi.FlagPlayerDataForSave ();
        im.FlagDataForSave();

        // Recomputes because the new hero may now finish before the cached time.
        GetNextLevelUpTime();

		m_characterSheetManager.SetTrainingStatus (true);

		SetTrainingMenuInstruction();

		//If training speed up no items, give one for free if hero is in training too long
		InventoryItem boost = im.GetItemInfo("TrainingSpeedup");
		if(boost == null)
		{
			int endTime = GetTrainingEndTime (heroItem.name, m_upgradeType);
			int currentTime = GetCurrentTimestamp ();

			int difference = endTime - currentTime;

			if (difference > 29 * 60)
			{
				im.GiveItem ("TrainingSpeedup", 1);
				m_trainingSpeedUpController.FirstItemGiven ();
			}
		}

		// Reset so later slot refreshes don't send again; heroItem.upgradeType still holds the
		// track for the analytics below.
		m_upgradeType = HeroItem.UpgradeType.None;
		m_characterSelectionManager.UpdateHeroInfo ();

        GameSparksManager gsm = GameSparksManager.Get();
        if (gsm != null)
        {
            // Reports currentLevel + 1, the level being trained toward.
            gsm.FireTrainingAnalytics(heroItem.name, heroItem.upgradeType.ToString(), (currentLevel + 1).ToString(), false);
            string analyticWallet = heroItem.name + heroItem.upgradeType.ToString();
            gsm.FireCoinSpendAnalytics(analyticWallet, currentLevel + 1, upgradeCost);
        }

	}

	private void ReturnToCharacterSelection()
	{
		Debug.Log("Return To Character Select");
		m_characterSelectionCanvas.SetActive(true);
		m_characterSheetCanvas.SetActive(false);
		m_watchAdPrompts.DisableAllNotifications ();
		m_trainingMenu.SetActive(false);

		SetTrainingMenuStatus (false);
	}

    public void FinishCharacterTraining()
    {
        Debug.Log ("FinishCharacterTraining");

		PlayerInfo pi = PlayerInfo.Get();
        InventoryManager im = InventoryManager.Get();

        string heroName = string.Empty;

        if (m_nextLevelUpSlot >= 0)
        {
            heroName = pi.TrainingSlotGet(m_nextLevelUpSlot);
        }

		if (heroName == null || heroName == string.Empty)
        {
            List<HeroItem> heroList = im.GetAllItemsOfType<HeroItem>();
            foreach (HeroItem h in heroList)
            {
                int training = GetTrainingEndTime(h.name, h.upgradeType);
                // timeSentToUpgrade > 0 is required because idle heroes have an end time of 0,
                // which would always count as passed.
                if (h.timeSentToUpgrade > 0 && GetCurrentTimestamp() >= training)
                {
                    heroName = h.name;
                    m_nextLevelUpSlot = pi.HeroInTraining(heroName);
                    break;
                }
            }
        }

		if (heroName == null || heroName == string.Empty)
        {
            // Nothing is due, so recompute; this also clears m_waitingLevelUp so Update resumes.
            GetNextLevelUpTime();
            return;
        }

        FinishCharacterTraining(heroName);
    }

	public void FinishCharacterTraining(string heroName)
	{
        InventoryManager im = InventoryManager.Get();
        PlayerInfo pi = PlayerInfo.Get();

        //Level Up and clear hero from training
        HeroItem hi = im.GetItemInfo<HeroItem>(heroName);

        hi.timeCompletedUpgrade = GetCurrentTimestamp();
        int amount;

        if (hi.upgradeType == HeroItem.UpgradeType.CharacterLevel)
        {
            hi.LevelUpHero();
            amount = hi.heroLevel;
        }
        else if (hi.upgradeType == HeroItem.UpgradeType.PassiveLevel)
        {
            hi.LevelUpPassiveAbility();
            amount = hi.passiveAbilityLevel;
        }
        else if (hi.upgradeType == HeroItem.UpgradeType.ActiveLevel)
        {
            hi.LevelUpActiveAbility();
            amount = hi.activeAbilityLevel;
        }
        else
        {
            // An unknown track just stops the timer and frees the slot, with no level-up or
            // notification.
            hi.timeSentToUpgrade = 0;
            hi.upgradeType = HeroItem.UpgradeType.None;

            if (m_nextLevelUpSlot >= 0)
            {
                pi.SetTrainingSlot(m_nextLevelUpSlot, string.Empty);
                pi.SavePartyData();
            }
            return;
        }

        if (m_nextLevelUpSlot >= 0)
        {
            pi.SetTrainingSlot(m_nextLevelUpSlot, string.Empty);
            pi.SavePartyData();
            TrainingSlot slot = m_trainingSlots[m_nextLevelUpSlot];
            if (slot != null)
            {
                slot.SetToUnlockedAndVacant();
            }
        }

        // Copied before the reset below, because the notification and analytics need the finished
        // track.
        HeroItem.UpgradeType type = hi.upgradeType;

        hi.timeSentToUpgrade = 0;
        hi.upgradeType = HeroItem.UpgradeType.None;

        m_levelUpNotification.SpawnLevelUpNotification(heroName, type);

		if (m_characterSheetManager != null)
		{
			m_characterSheetManager.LoadCharacterSheet ();
			m_characterSelectionManager.UpdateHeroInfo ();
		}

        im.FlagDataForSave();

        SetTrainingMenuInstruction();

        //Analytics sent to GameDash
        GameSparksManager gsm = GameSparksManager.Get();
        if (gsm != null)
        {
            gsm.FireTrainingAnalytics(hi.name, type.ToString(), amount.ToString(), true);
        }

		if (m_UITutorial != null)
		{
			m_UITutorial.BailOutOfCharacterUpgradeTutorial ();
		}
	}

	public void UpdateTrainingTime(int endTime)
	{
		Debug.Log ("UpdatingTrainingTime");
		m_characterSheetManager.SetTrainingTimeRemaining(endTime);
	    GetNextLevelUpTime();
	}

	private void SlotPurchased(GameObject source = null, GameEventArgs args = null)
	{
		SetTrainingSlots ();
		return;
	}

	public void HideRewardedVideoButtons()
	{
		foreach (TrainingSlot slot in m_trainingSlots)
		{
			slot.HideAdButon ();
		}
	}

	public void ApplyTimeReduction(int timeReduction)
	{
		for (int i = 0; i <= 3; i++)
		{
			ApplyTimeReduction (timeReduction, i);
		}
		GetNextLevelUpTime ();
	}

	public void ApplyTimeReduction(int timeReduction, int trainingSlotNumber)
	{
		m_trainingSlots [trainingSlotNumber].ReduceTimer (timeReduction);
	}

	private void ConvertOldTrainingSlots()
	{
		//Convert old training slots to new ones
		InventoryManager im = InventoryManager.Get ();
		if (im == null)
		{
			return;
		}

		int maxSlotNum = im.GetItemCount ("TrainingSlots");
		for (int i = 1; i < maxSlotNum; i++)
		{

			string slotText = "TrainingSlot" + i;

			int trainingSlotCount = im.GetItemCount(slotText);
			if (trainingSlotCount == 0)
			{
				im.GiveItem (slotText, 1);
			}
		}
	}
}
