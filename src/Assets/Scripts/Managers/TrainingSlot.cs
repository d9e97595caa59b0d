/*
 * Drives one training slot's UI through three states: locked (optionally with a store purchase
 * button), unlocked and vacant, and unlocked with a hero in training. The state setters switch the
 * locked, vacant and occupied folders on and off. The occupied path looks the hero up in
 * InventoryManager, takes its end time from TrainingManager, and passes that time to the countdown
 * timer and the rewarded-video label. Rewarded-video rewards come back through OnVideoRewarded,
 * which shortens the hero's training through ReduceTimer and sends the new end time to
 * TrainingManager and the timer. m_occupied holds the hero name, and an empty string means vacant.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class TrainingSlot : MonoBehaviour
{
		[Header ("SlotStatus")]
		public TrainingManager m_trainingManager;
    
		/// <summary>
		/// Name of the hero training in this slot; string.Empty marks a vacant slot.
		/// </summary>
		public string m_occupied;
    
		public bool m_locked;
    /// <summary>
    /// Setting true also switches the visuals to the plain locked state; setting false only clears
    /// the flag and leaves the visuals for a later SetToUnlocked call.
    /// </summary>
    public bool locked
    {
				get {
						return m_locked;
				}
        set
        {
						if (value) {
								SetToLocked ();
						}

						m_locked = value;
				}
    }

		public int m_slotNumber;
    [Header ("LockedComponents")]
		public GameObject m_lockedFolder;

		public GameObject m_lockedButton;

		public GameObject m_lockedButtonText;

		public GameObject m_lockedRegularText;

		public GameObject m_lockedButtonPriceText;
    [Header ("UnlockedComponents")]
		public GameObject m_unlockedVacantFolder;

		public GameObject m_unlockedOccupiedFolder;

		public SuperTextMesh m_unlockedOccupiedContextText;
    
		public Image m_heroImage;
    public Image m_heroGradient;
		public GameObject m_heroTimer;

    
		/// <summary>
		/// Unix-seconds time when the current training ends, or -1 while the slot is vacant.
		/// </summary>
		public int m_trainingFinishTime = -1;
    public int trainingFinishTime
    {
				get {
						return m_trainingFinishTime;
				}
    }
   
		public Button m_watchRewardedVideo;

		public SuperTextMesh m_rewardedVideoTextField;
		/// <summary>
		/// Seconds of training one rewarded video removes; SetRewardedVideoText picks its label
		/// from this value.
		/// </summary>
		public int m_rewardedVideoRewardTime;
		public RewardedVideoSpace m_adspace;

    
		void Start ()
    {
				
		}
		/// <summary>
		/// Whole seconds since 1970-01-01 UTC, compared against training end times in
		/// SetRewardedVideoText.
		/// </summary>
		static int GetCurrentTimestamp ()
		{
				return (int)(System.DateTime.UtcNow - new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
		}
		/// <summary>
		/// Plain locked look: the locked folder shows only its regular text, with no purchase
		/// button.
		/// </summary>
		public void SetToLocked ()
    {
				m_locked = true;
        
				m_unlockedVacantFolder.SetActive (false);
				m_unlockedOccupiedFolder.SetActive (false);
        
				m_lockedFolder.SetActive (true);
				m_lockedButton.SetActive (false);
				m_lockedButtonText.SetActive (false);
				m_lockedRegularText.gameObject.SetActive (true);
    }

		public void SetToLockedWithPurchaseOption ()
    {
				m_locked = true;
        
				m_unlockedVacantFolder.SetActive (false);
				m_unlockedOccupiedFolder.SetActive (false);
        
				m_lockedFolder.SetActive (true);
				m_lockedButton.SetActive (true);
				m_lockedButtonText.SetActive (true);
				m_lockedRegularText.SetActive (false);

				// With a store connection, the button shows this slot's product price and buys it
				// on click; the product id is "training_slot_" plus the slot number, so slot 2
				// gives "training_slot_2". Without a connection it falls back to the plain locked
				// look.
				IAPStoreManager storeManager = IAPStoreManager.Get ();
				bool connected = storeManager.IsConnected ();
				if (connected) {
						string price = storeManager.GetPriceString ("training_slot_" + m_slotNumber);
						m_lockedButtonPriceText.GetComponent<SuperTextMesh>().Text = price;


						m_lockedButton.GetComponent<Button> ().onClick.AddListener (delegate {
								IAPStoreManager.Get().BuyProduct ("training_slot_" + m_slotNumber);
						});
				} else {
						SetToLocked ();
				}
    }

		/// <summary>
		/// Assigning a name goes straight to SetToUnlockedAndOccupied without the entry animation;
		/// an unknown name leaves the slot vacant.
		/// </summary>
		public string occupied {
				get {
                
						return m_occupied;
				}
				set {
						SetToUnlockedAndOccupied (value);
				}
		}
    
    /// <summary>
    /// Only an exact empty string counts as vacant; any other value is shown as occupied by that
    /// hero.
    /// </summary>
    public void SetToUnlocked()
    {
				if (m_occupied == string.Empty) {
						SetToUnlockedAndVacant ();
				} else {
						SetToUnlockedAndOccupied (m_occupied);
				}
    }
		public void SetToUnlockedAndVacant()
    {
        
				m_unlockedVacantFolder.SetActive (true);
				m_unlockedOccupiedFolder.SetActive (false);
        
				m_lockedFolder.SetActive (false);
        
				// Clearing the name and the end time here makes SetHeroImage hide the portrait and
				// marks the slot as having no training.
				m_occupied = string.Empty;
				m_trainingFinishTime = -1;

				SetHeroImage ();
        
				m_watchRewardedVideo.gameObject.SetActive (false);

				// The timer's parent holds the countdown display, so hiding the parent hides the
				// whole timer.
				m_heroTimer.transform.parent.gameObject.SetActive (false);
    }

		public void SetToUnlockedAndOccupied (string heroName, bool animateIn = false)
    {
				InventoryManager inventoryManager = InventoryManager.Get ();
				HeroItem hero = inventoryManager.GetItemInfo<HeroItem> (heroName);
        
				// An unknown name is logged, and the slot falls back to vacant instead of showing
				// a broken entry.
				if (hero == null) {
						Debug.LogError ("Attempting to add an unknown hero: " + heroName);
						SetToUnlockedAndVacant ();
						return;
				}
        
				m_unlockedVacantFolder.SetActive (false);
				m_unlockedOccupiedFolder.SetActive (true);
        
				m_lockedFolder.SetActive (false);

				// A hero with no send time and no upgrade type is not training, so the saved slot
				// data is stale. The slot is shown vacant, every saved slot index from 0 to 3 that
				// holds this name is cleared, and the player data is flagged for saving.
				if (hero.timeSentToUpgrade == 0 && hero.upgradeType == HeroItem.UpgradeType.None) {
						Debug.LogError ("ERROR: Character training info found in PlayerInfo, but not in Inventory");
						SetToUnlockedAndVacant ();

						PlayerInfo playerInfo = PlayerInfo.Get ();
						for (int i = 0; i <= 3; i++) {
								string trainingSlotName = playerInfo.TrainingSlotGet (i);
								if (trainingSlotName == heroName) {
										playerInfo.TrainingSlotSet (i, string.Empty);
								}
						}
						playerInfo.FlagPlayerDataForSave ();
						return;
				}
        
				// The name must be set before SetHeroImage, which reads m_occupied to choose the
				// portrait.
				m_occupied = heroName;
				int endTime = TrainingManager.GetTrainingEndTime (heroName);
				m_trainingFinishTime = endTime;
        
				m_heroTimer.transform.parent.gameObject.SetActive (true);
				m_heroTimer.GetComponent<CountDownToFinishTraining> ().targetTime = endTime;

				SetHeroImage ();
				SetTrainingTypeText (heroName);

				m_heroImage.transform.parent.GetComponent<Animator> ().Play ("Waiting");
				
				if (m_watchRewardedVideo != null) {
						m_watchRewardedVideo.gameObject.SetActive (true);
						SetRewardedVideoText (endTime);
						// Earlier click listeners are removed; this method adds none of its own to
						// the video button.
						m_watchRewardedVideo.onClick.RemoveAllListeners ();
				}

				// The entry animation plays only when requested and only if the occupied folder
				// has an Animator.
				if (animateIn) {
						Animator animator = m_unlockedOccupiedFolder.GetComponent<Animator> ();
						if (animator != null) {
								animator.Play ("AnimateTrainingMenuIn");
						}
				}
    }

		public void SetTrainingTypeText (string heroName)
    {
				InventoryManager inventoryManager = InventoryManager.Get ();
				HeroItem hero = inventoryManager.GetItemInfo<HeroItem> (heroName);

				// Upgrade types other than the three listed leave the label empty.
				HeroItem.UpgradeType currentType = hero.upgradeType;
				string typeText = string.Empty;
				switch (currentType) {
				case HeroItem.UpgradeType.PassiveLevel:
						typeText = GetLocalization.GetString ("PASSIVE_CAPS");
						break;
				case HeroItem.UpgradeType.ActiveLevel:
						typeText = GetLocalization.GetString ("ACTIVE_CAPS");
						break;
				case HeroItem.UpgradeType.CharacterLevel:
						typeText = GetLocalization.GetString ("LEVEL_CAPS");
						break;
				}
				m_unlockedOccupiedContextText.Text = typeText;
    }
		public void SetRewardedVideoText (int endTime)
		{
				int currentTime = GetCurrentTimestamp ();
				string rewardedVideoText;

				// If the remaining time fits within one video's reward, the label says the video
				// finishes training. 1800 and 3600 seconds have their own labels. Otherwise whole
				// hours replace "%d": 7200 gives "2", and because the division is integer before
				// flooring, 5400 gives "1".
				if (endTime - currentTime <= m_rewardedVideoRewardTime) {
						rewardedVideoText = GetLocalization.GetString ("REWARDEDVIDEO_FINISH");
				} else if (m_rewardedVideoRewardTime == 1800) {
						rewardedVideoText = GetLocalization.GetString ("REWARDEDVIDEO_30MIN");
				} else if (m_rewardedVideoRewardTime == 3600) {
						rewardedVideoText = GetLocalization.GetString ("REWARDEDVIDEO_1HOUR");
				} else {
						int time = Mathf.FloorToInt (m_rewardedVideoRewardTime / 3600);
						rewardedVideoText = GetLocalization.GetString ("REWARDEDVIDEO_XHOURS");
						rewardedVideoText = rewardedVideoText.Replace ("%d", time.ToString ());
				}
				

				m_rewardedVideoTextField.Text = rewardedVideoText;
		}

		public void SetHeroImage ()
    {
				// A null or empty name hides the portrait; a name that is not a hero leaves the
				// image active but unchanged.
				if (m_occupied == null || m_occupied == string.Empty) {
						m_heroImage.gameObject.SetActive (false);
						return;
				}
				m_heroImage.gameObject.SetActive (true);
        
				InventoryManager inventoryManager = InventoryManager.Get ();
				HeroItem hero = inventoryManager.GetItemInfo<HeroItem> (m_occupied);
				if (hero == null) {
						Debug.LogError ("You have put something that isn't a hero into a training slot.  Well done.");
						return;
				}
        
				m_heroImage.sprite = hero.m_heroPrefab.m_portraitImage;
				m_heroGradient.color = hero.m_heroColour;
				
		}

		/// <summary>
		/// Subtracts the minutes, converted to seconds (30 becomes 1800), from the hero's
		/// timeSentToUpgrade. It then recomputes the end time through TrainingManager and sends it
		/// to both TrainingManager and the countdown. Does nothing when the slot's name is not an
		/// inventory hero.
		/// </summary>
		public void ReduceTimer (int timeReductionMinutes)
		{
				int timeReductionSeconds = timeReductionMinutes * 60;
				InventoryManager inventoryManager = InventoryManager.Get ();
				HeroItem hero = inventoryManager.GetItemInfo<HeroItem> (m_occupied);
				if (hero == null) {
						return;
				}
				hero.timeSentToUpgrade -= timeReductionSeconds;

				int endTime = TrainingManager.GetTrainingEndTime (m_occupied);
				m_trainingManager.UpdateTrainingTime (endTime);
				m_heroTimer.GetComponent<CountDownToFinishTraining> ().targetTime = endTime;
		}

		public void OnVideoRewarded (RewardedVideoSpace.AdReward reward)
		{
				if (m_occupied == null) {
						Debug.LogError ("Just watched a rewarded video for an empty slot!");
						return;
				}
				// Only a reward named "TrainingTimeReduceMin" is accepted, and its amount is
				// passed on as minutes.
				if (reward.name != "TrainingTimeReduceMin") {
						Debug.LogError ("Expected TrainingTimeReduceMin as the reward but instead got " + reward.name);
						return;
				}
				ReduceTimer (reward.amount);

		}

		/// <summary>
		/// Hides the whole ad space object if one is assigned.
		/// </summary>
		public void HideAdButon ()
		{
				if (m_adspace != null) {
						m_adspace.gameObject.SetActive (false);
				}
		}
}
