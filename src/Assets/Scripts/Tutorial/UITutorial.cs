/*
 * Start picks which tutorial overlay this menu shows. With no equip button assigned and exactly
 * one chest, it dims the screen and highlights the open-chests button. With an equip button
 * assigned, it runs the equip-item walkthrough, but only if no hero in the inventory has a filled
 * equipment slot. Each step is a highlighted GameObject whose button listener hides it and
 * activates the next, so steps advance only through clicks, in order. The character-upgrade
 * walkthrough follows the same pattern through select, level up and add-to-training.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorial : MonoBehaviour {

	public GameObject m_mainMenuButtomBar;
	public int m_numberOfTutorialLevels;
	public CharacterSelectionManager m_characterSelectionManager;
	public CharacterSheetManager m_characterSheetManager;
	public TrainingManager m_trainingManager;
	public TrainingSlot m_trainingSlot;

	public int m_characterUpgradeLevel = 4;
	public int m_chestOpenLevel = 6;

	[Header("Level Select Components")]
	public GameObject m_pressOpenChestsButton;
	public GameObject m_pressHeroGalleryButton;

	[Header("Character Upgrade Tutorial")]
	public GameObject m_darkBackground;
	public GameObject m_pressCharacterSelect;
	public GameObject m_pressCharacterLevelUp;
	public GameObject m_pressAddToTraining;
	public CountDownToFinishTraining m_timerForUpgrade;
	public GameObject m_tutorialTrainingSlot;
	public StorySystem m_upgradeTutorial1;
	public StorySystem m_upgradeTutorial2;
	public StorySystem m_upgradeTutorial3;
	public StorySystem m_upgradeTutorial4;
	public StorySystem m_upgradeTutorial5;
	public GameObject[] m_realLevelUpButtons;

	[Header("Equip Item Tutorial")]
	public GameObject m_chestMenuToItemMenu;
	public GameObject m_itemHeroPressButton;
	public GameObject m_itemMenuOpenButton;
	public GameObject m_itemEquipButton;
	public GameObject m_itemMenuCloseButton1;
	public GameObject m_itemMenuCloseButton2;
	public StorySystem m_itemTutorial1;
	public StorySystem m_itemTutorial2;
	public StorySystem m_itemTutorial3;
	public StorySystem m_itemTutorial4;
	public StorySystem m_itemTutorial5;
	public StorySystem m_itemTutorial6;
	public EquipmentManager m_equipmentManager;
	public GameObject m_trainingSlotPortrait;
	public GameObject m_sendToTrainingButton;

	public int characterUpgradeLevel { get { return m_characterUpgradeLevel; } }
	public int chestOpenLevel { get { return m_chestOpenLevel; } }

	void Start () {
		InventoryManager inventory = InventoryManager.Get();
		PlayerInfo player = PlayerInfo.Get();
		int maxLevel = player.unlockedRooms;
		// With no rooms unlocked, the main camera's Animator plays the zoom-around-tower clip.
		if( maxLevel == 0 ) {
			Camera.main.GetComponent<Animator>().Play("CameraZoomAroundTower");
		}

		int chestAmount = inventory.GetItemCount( "Chest" );
		// The equip button reference picks the branch. When it is absent, only the chest prompt
		// can show, and only for a count of exactly 1, not 0 or 2.
		if( m_itemEquipButton == null && chestAmount == 1 ) {
			PlayTutorialOpenChest();
		}
		else if( m_itemEquipButton != null ) {
			//If there are no items equipped, play the equip item tutorial
			foreach( Transform child in inventory.transform ) {
				HeroItem heroItem = child.GetComponent<HeroItem>();
				if( heroItem == null ) {
					continue;
				}
				// A slot counts as empty when it is null or "None". The first hero with any filled
				// slot returns from Start, so one equipped item anywhere skips the tutorial.
				bool slot0Empty = (heroItem.equipmentSlot0 == null || heroItem.equipmentSlot0 == "None" );
				bool slot1Empty = (heroItem.equipmentSlot1 == null || heroItem.equipmentSlot1 == "None" );
				if( !slot0Empty || !slot1Empty ) {
					return;
				}
			}
			PlayEquipItemTutorial();
		}
	}

	void PlayTutorialMainMenu() {
		m_darkBackground.SetActive(true);
		m_pressHeroGalleryButton.SetActive(true);
	}

	void PlayTutorialOpenChest() {
		m_darkBackground.SetActive(true);
		m_pressOpenChestsButton.SetActive(true);
	}

	void GoToEquipItemTutorial() {
		m_chestMenuToItemMenu.SetActive(true);
	}

	void PlayTutorialCharacterMenu() {
		// Stays set until the LevelUpButton listener below clears it.
		m_characterSheetManager.SetTutorialState = true;
		m_darkBackground.SetActive(true);
		m_pressCharacterSelect.SetActive(true);

		Button button = m_pressCharacterSelect.GetComponentInChildren<Button>();
		// Selecting opens the PyroMage sheet and moves the highlight to the level-up prompt.
		button.onClick.AddListener(
			() => {
				m_characterSelectionManager.LoadCharacterSheet("PyroMage");
				m_pressCharacterSelect.SetActive(false);
				m_pressCharacterLevelUp.SetActive(true);
			}
		);

		Button button2 = m_pressCharacterLevelUp.GetComponentInChildren<Button>();
		button2.onClick.AddListener( 
			() => {
				m_characterSheetManager.UpgradeCharacter(HeroItem.UpgradeType.CharacterLevel);
				m_pressCharacterLevelUp.SetActive(false);
				m_pressAddToTraining.SetActive(true);
				// The timer target is read after UpgradeCharacter has run for the PyroMage
				// character-level upgrade.
				m_timerForUpgrade.targetTime = TrainingManager.GetTrainingEndTime("PyroMage",HeroItem.UpgradeType.CharacterLevel);
				m_tutorialTrainingSlot.GetComponent<Animator>().Play("AnimateTrainingMenuIn");
			}
		);

		// The LevelUpButton child gets the same steps and also clears the sheet's tutorial state,
		// which the listener on button2 does not do.
		Button button3 = button2.transform.Find("LevelUpButton").GetComponent<Button>();
		button3.onClick.AddListener( 
			() => {
				m_characterSheetManager.UpgradeCharacter(HeroItem.UpgradeType.CharacterLevel);
				m_pressCharacterLevelUp.SetActive(false);
				m_pressAddToTraining.SetActive(true);
				m_timerForUpgrade.targetTime = TrainingManager.GetTrainingEndTime("PyroMage",HeroItem.UpgradeType.CharacterLevel);
				m_tutorialTrainingSlot.GetComponent<Animator>().Play("AnimateTrainingMenuIn");

				m_characterSheetManager.SetTutorialState = false;
			}
		);

		Button button4 = m_pressAddToTraining.GetComponentInChildren<Button>();
		// Final step: hide the prompt and background, then have the training manager finish the
		// character's training.
		button4.onClick.AddListener(
			() => {
				m_pressAddToTraining.SetActive(false);
				m_darkBackground.SetActive(false);
				m_trainingManager.FinishCharacterTraining();
			}
		);
	}

	/// <summary>
	/// Hides only the background and add-to-training prompt; the sheet's tutorial state is left as
	/// it is.
	/// </summary>
	public void BailOutOfCharacterUpgradeTutorial() {
		m_darkBackground.SetActive(false);
		m_pressAddToTraining.SetActive(false);
	}

	void PlayEquipItemTutorial() {

		// Without a character sheet manager, no part of the walkthrough is shown.
		if( m_characterSheetManager == null ) {
			return;
		}

		m_characterSheetManager.SetTutorialState = true;
		m_darkBackground.SetActive(true);
		m_itemHeroPressButton.SetActive(true);

		Button button = m_itemHeroPressButton.GetComponentInChildren<Button>();

		// Uses the hero at selection position 0. Its portrait and level are copied onto the
		// highlighted button, and the click listener captures it to load its sheet.
		HeroItem nextItem = m_characterSelectionManager.GetHeroInPosition(0);

		Image portrait = button.transform.Find("Portrait").GetComponent<Image>();
		portrait.sprite = nextItem.m_heroPrefab.m_portraitImage;

		SuperTextMesh charLevel = button.transform.Find("CharacterLevel").GetComponent<SuperTextMesh>();
		charLevel.Text = nextItem.heroLevel.ToString();

		Debug.Log( nextItem.name );

		button.onClick.AddListener(
			() => {
				m_characterSelectionManager.LoadCharacterSheet(nextItem.name);
				m_itemHeroPressButton.SetActive(false);
				m_itemMenuOpenButton.SetActive(true);
			}
		);

		Button openItemMenu = m_itemMenuOpenButton.GetComponentInChildren<Button>();
		// Opening the item menu hides the background and opens equipment slot 0. The first child
		// button of openItemMenu repeats the same steps.
		openItemMenu.onClick.AddListener(
			() => {
				m_itemMenuOpenButton.SetActive(false);
				m_itemEquipButton.SetActive(true);
				m_darkBackground.SetActive(false);
				m_equipmentManager.SetItemSlot( 0 );
				m_equipmentManager.OpenEquipmentMenu( 0 );
				Debug.Log( openItemMenu );
			}
		);

		Button openItemMenu2 = openItemMenu.transform.GetChild(0).GetComponent<Button>();
		openItemMenu2.onClick.AddListener(
			() => {
				m_itemMenuOpenButton.SetActive(false);
				m_itemEquipButton.SetActive(true);
				m_darkBackground.SetActive(false);
				m_equipmentManager.SetItemSlot( 0 );
				m_equipmentManager.OpenEquipmentMenu( 0 );
				Debug.Log( openItemMenu2 );
			}
		);

		// Both close buttons end the walkthrough the same way: hide the equip prompt and clear the
		// tutorial state.
		Button button2 = m_itemMenuCloseButton1.GetComponent<Button>();
		button2.onClick.AddListener(
			() => {
				m_itemEquipButton.SetActive(false);
				m_characterSheetManager.SetTutorialState = false;
			}
		);

		Button button4 = m_itemMenuCloseButton2.GetComponent<Button>();
		button4.onClick.AddListener(
			() => {
				m_itemEquipButton.SetActive(false);
				m_characterSheetManager.SetTutorialState = false;
			}
		);
	}

}
