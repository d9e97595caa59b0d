/*
 * Builds the hero selection grid. On enable it destroys the existing child panels, loads every
 * HeroItem asset from Resources, uses the inventory's instance of each hero where one exists,
 * sorts the list and instantiates one panel per hero. A hero with a current amount of exactly 1
 * gets its level, attack and health (with equipment bonuses) and its training status, and its
 * panel opens the character sheet. Every other hero is greyed out, shows "???" and opens the
 * purchase sheet. Those heroes are also collected in display order in m_unownedHeroes, which
 * LoadNextUnownedHero cycles through with wrap-around.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CharacterSelectionManager : MonoBehaviour {

	public GameObject m_panel;
	public GameObject m_characterSheetManager;
	public GameObject m_characterSelectionCanvas;
	public GameObject m_characterSheetCanvas;
	public GameObject m_itemSheetCanvas;
	public GameObject m_trainingMenu;
	public TrainingManager m_trainingManager;

	public List<HeroItem> m_characterSheets;
	public BuyCharacterManager m_buyCharacterManager;
	/// <summary>
	/// Created only in UpdateHeroInfo, so unownedHeroes and both LoadNextUnownedHero overloads need
	/// that method to have run first.
	/// </summary>
	List<HeroItem> m_unownedHeroes;

	public int unownedHeroes
	{
		get{return m_unownedHeroes.Count;}
	}
		



	/// <summary>
	/// Sorts in place and returns the same list. Heroes with currentAmount 0 go last, ordered by
	/// name descending ("B" before "A"). All others go by level descending, then name ascending;
	/// for example level 5 precedes level 3, and two level 4 heroes "A" and "B" show as A, B.
	/// </summary>
	List<HeroItem> SortHeroesListByLevel(List<HeroItem> herosList)
	{
		herosList.Sort(delegate(HeroItem x, HeroItem y)
			{
				if (x.currentAmount == 0) //Unowned.  Order by name
				{
					if (y.currentAmount == 0)
					{
						return y.name.CompareTo(x.name);
					}
					else
					{
						return 1;
					}
				}
				else if (y.currentAmount == 0) //Unowned heroes go last
				{
					return -1;
				}
				else if (y.m_characterLevel.CompareTo(x.m_characterLevel) == 0)//No null checks as those all happen above
				{
					return x.name.CompareTo(y.name);
				}
				return  y.m_characterLevel.CompareTo(x.m_characterLevel);
			});
		return herosList;
	}

	/// <summary>
	/// Builds the list lazily on first use. Any position at or past the end returns null rather
	/// than throwing.
	/// </summary>
	public HeroItem GetHeroInPosition(int position)
	{
		if (m_characterSheets.Count == 0) { GetListOfHeroes();}
		if (position < m_characterSheets.Count)
		{
			return m_characterSheets[position];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Each loaded asset is replaced by the inventory's HeroItem of the same name when one exists,
	/// so the panels read the inventory's values. The asset itself is kept only as a fallback.
	/// </summary>
	void GetListOfHeroes()
	{
		InventoryManager inventoryManager = InventoryManager.Get ();
		m_characterSheets = new List<HeroItem> ();
		HeroItem[] heroItems = Resources.LoadAll<HeroItem>("InventoryItems/Heroes");

		foreach (HeroItem item in heroItems)
		{
			HeroItem itemInfo = inventoryManager.GetItemInfo<HeroItem>(item.name);
			if (itemInfo != null)
			{
				m_characterSheets.Add(itemInfo);
			}
			else
			{
				m_characterSheets.Add(item);
			}
		}
		m_characterSheets = SortHeroesListByLevel (m_characterSheets);
	}
		
	/// <summary>
	/// Loading happens in OnEnable instead, so the grid is rebuilt each time this object is
	/// activated.
	/// </summary>
	void Start () 
	{
		/* DONT LOAD UNTIL THE PLAYERDATACONTROLLER HAS FINISHED LOADING!!  See OnEnable*/
	}
	void OnEnable()
	{
		UpdateHeroInfo ();

		// Broadcast only after the panels exist, so listeners see the rebuilt grid.
		GameEventBroadcaster.Broadcast (GameEventTrigger.OnMenuStart, gameObject, null);
	}
		

	public void UpdateHeroInfo()
	{
		Debug.Log ("Updating Hero Information");
		// Destroy is deferred to the end of the frame, so removing children while iterating the
		// transform does not disturb the loop.
		foreach(Transform child in transform) {
			Debug.Log(child.gameObject);
			Destroy(child.gameObject);
		}
		GetListOfHeroes ();
		m_unownedHeroes = new List<HeroItem> ();
		int numberOfPanels = 0;
		foreach(HeroItem heroItem in m_characterSheets)
		{
			// Null entries get no panel and are not counted in numberOfPanels.
			if (heroItem == null)
			{
				continue;
			}
			bool owned = false;
			if (heroItem.m_currentAmount == 1)
			{
				owned = true;
			}
			GameObject newPanel = Instantiate(m_panel, transform);
			if (owned)
			{
				AddHeroInformation(newPanel, heroItem);
			}
			else
			{
				AddMysteryInformation(newPanel, heroItem);
			}
			Image portraitImage = newPanel.transform.FindChild("Portrait").GetComponent<Image>();
			portraitImage.sprite = heroItem.m_heroPrefab.GetComponent<Hero>().m_portraitImage;
			if (!owned)
			{
				portraitImage.color = new Color32(50,50,50,255);
			}
			Image cardGradientImage = newPanel.transform.FindChild("CardGradient").GetComponent<Image>();
			if (cardGradientImage != null)
			{
				newPanel.transform.FindChild("CardGradient").GetComponent<Image>().color = heroItem.m_heroColour;	
			}
			newPanel.transform.localScale = new Vector3(1f,1f,1f);
			Button newButton = newPanel.GetComponent<Button>();
			if (owned)
			{
				// The lambda captures this iteration's heroItem, so each button opens its own
				// hero.
				newButton.onClick.AddListener(() => {LoadCharacterSheet(heroItem.name);});
			}
			else
			{
				newButton.onClick.AddListener(() => {LoadCharacterPurchaseSheet(heroItem);});
			}
			Debug.Log("Loading in Panel for :" + heroItem.name);
			++numberOfPanels;
		}
		// Sizes the scroll container from the panels built here, excluding the old ones still
		// pending destruction.
		GetComponent<ScaleForScrollRect>().UpdateSizeOfContainerGridLayoutGroup(numberOfPanels);
	}
	//newPanel - the cloned copy of the panel for the heroItem
	//heroItem - hero data
	public void AddHeroInformation(GameObject newPanel, HeroItem heroItem)
	{
		//Hero Information
		if (heroItem == null)
		{
			Debug.LogError("AddHeroInformation called with a null heroItem");
			return;
		}
		newPanel.transform.FindChild("CharacterLevel").GetComponent<SuperTextMesh>().Text = heroItem.m_characterLevel.ToString();

		HeroBalanceController heroBalance = HeroBalanceController.Get ();
		SuperTextMesh attackText = newPanel.transform.FindChild("CharacterStrength").GetComponent<SuperTextMesh>();
		SuperTextMesh healthText = newPanel.transform.FindChild("CharacterHP").GetComponent<SuperTextMesh>();

		// Base stats come from the balance data at the hero's current level. Bonuses from up to
		// two equipped items are added to them below.
		int attack = heroBalance.GetMaxAttack (heroItem.name, heroItem.m_characterLevel);
		int health = heroBalance.GetMaxHealth (heroItem.name, heroItem.m_characterLevel);

		InventoryManager inventory = InventoryManager.Get ();
		string itemNameInSlot0 = heroItem.equipmentSlot0;
		string itemNameInSlot1 = heroItem.equipmentSlot1;

		// An empty name or "None" means the slot holds no item. A name the inventory does not know
		// is created on demand so its bonuses can still be read.
		if (itemNameInSlot0 != string.Empty && itemNameInSlot0 != "None")
		{
			InventoryItem itemInfo = inventory.GetItemInfo (itemNameInSlot0);
			if (itemInfo == null) //If can't find item, instantiate a new one
			{
				itemInfo = inventory.CreateInventoryItem (itemNameInSlot0);
			}
			if (itemInfo != null)
			{
				EquipmentItem equipment = itemInfo.GetComponent<EquipmentItem> ();
				attack += equipment.itemDamage;
				health += equipment.itemHealth;
			}
		}
		if (itemNameInSlot1 != string.Empty && itemNameInSlot1 != "None")
		{
			InventoryItem itemInfo = inventory.GetItemInfo (itemNameInSlot1);
			if (itemInfo == null) //If can't find item, instantiate a new one
			{
				itemInfo = inventory.CreateInventoryItem (itemNameInSlot1);
			}
			if (itemInfo != null)
			{
				EquipmentItem equipment = itemInfo.GetComponent<EquipmentItem> ();
				attack += equipment.itemDamage;
				health += equipment.itemHealth;
			}
		}

		// Totals are clamped to at least 1. For example, base attack 3 plus an item damage of -5
		// gives -2, which is shown as 1.
		if (attack <= 0)
		{
			attack = 1;
		}
		if (health <= 0)
		{
			health = 1;
		}
		attackText.Text = attack.ToString ();
		healthText.Text = health.ToString ();
	
		Transform buyNowButton = newPanel.transform.FindChild("BuyNowButton");
		if (buyNowButton != null )
		{
			buyNowButton.gameObject.SetActive (false);
		}
		// A positive timeSentToUpgrade means the hero is away. With upgradeType None the timer is
		// reset to -1 and the method returns, leaving the training button as the prefab has it.
		if (heroItem.timeSentToUpgrade > 0)
		{
			if (heroItem.upgradeType == HeroItem.UpgradeType.None)//Not Training.  Doing Questing
			{
				heroItem.timeSentToUpgrade = -1;
				return;
			}
			int slotNumber = PlayerInfo.Get ().HeroInTraining (heroItem.name);
			// A negative slot means PlayerInfo has no training slot for this hero, so the training
			// manager is asked to place it again.
			if (slotNumber <= -1)
			{
				Debug.LogWarning ("PlayerInfo has lost a reference of the hero.  Attempting to place it now");
				m_trainingManager.AttemptToAddToSlotDiscreetly (heroItem.upgradeType, heroItem);
			}

			GameObject inTrainingButton = newPanel.transform.FindChild ("InTrainingButton").gameObject;
			inTrainingButton.SetActive (true);
			int endTime = TrainingManager.GetTrainingEndTime (heroItem.name, heroItem.upgradeType);
			// The countdown runs to the end time looked up for this hero and upgrade type.
			inTrainingButton.GetComponentInChildren<CountDownToFinishTraining> ().targetTime = endTime;

			inTrainingButton.GetComponent<Button> ().onClick.AddListener (delegate 
				{
					m_trainingMenu.SetActive (true);
					m_trainingMenu.GetComponent<Animator>().Play("TrainingMenuIn");
				});
		}
		else
		{
			Transform trainingButton = newPanel.transform.FindChild("InTrainingButton");
			if (trainingButton != null )
			{
				trainingButton.gameObject.SetActive (false);
			}
		}
	}
	//newPanel - the cloned copy of the panel for the heroItem
	//heroItem - hero data
	public void AddMysteryInformation(GameObject newPanel, HeroItem heroItem)
	{
		// Level and stats are hidden for heroes the player does not have.
		newPanel.transform.FindChild("CharacterLV").GetComponent<SuperTextMesh>().Text = string.Empty;
		newPanel.transform.FindChild("CharacterLevel").GetComponent<SuperTextMesh>().Text = string.Empty;
		SuperTextMesh attackText = newPanel.transform.FindChild("CharacterStrength").GetComponent<SuperTextMesh>();
		SuperTextMesh healthText = newPanel.transform.FindChild("CharacterHP").GetComponent<SuperTextMesh>();
		attackText.Text = "???";
		healthText.Text = "???";

		GameObject buyNowButton = newPanel.transform.FindChild("BuyNowButton").gameObject;

		buyNowButton.SetActive (true);
		// The buy button opens the same purchase sheet as the panel's own click.
		buyNowButton.GetComponent<Button> ().onClick.AddListener (delegate 
			{
				LoadCharacterPurchaseSheet (heroItem);
			});
		newPanel.transform.FindChild("InTrainingButton").gameObject.SetActive(false);  //Shouldn't be possible, but just in case

		// Added in panel order, so cycling through unowned heroes follows the on-screen order.
		m_unownedHeroes.Add (heroItem);
	}

	/// <summary>
	/// Hides the selection canvas and shows the character sheet and item canvases before loading
	/// the named hero.
	/// </summary>
	public void LoadCharacterSheet(string heroName)
	{
		m_characterSheetCanvas.SetActive (true);
		m_characterSelectionCanvas.SetActive (false);
		m_characterSheetManager.SetActive (true);
		m_itemSheetCanvas.SetActive (true);
		m_characterSheetManager.GetComponent<CharacterSheetManager> ().LoadCharacterSheet (heroName);
	}

	public void LoadCharacterSheetTutorial(string heroName)
	{
		m_characterSheetCanvas.SetActive (true);
		m_characterSelectionCanvas.SetActive (false);
		m_characterSheetManager.SetActive (true);
		m_itemSheetCanvas.SetActive (true);
		CharacterSheetManager characterSheet = m_characterSheetManager.GetComponent<CharacterSheetManager> ();
		// Set before LoadCharacterSheet so the sheet loads in tutorial mode.
		characterSheet.SetTutorialState = true;
		characterSheet.LoadCharacterSheet (heroName);
	}

	public void LoadCharacterPurchaseSheet(HeroItem hero)
	{
		m_buyCharacterManager.SetHero (hero);
	}

	public void LoadNextUnownedHero(bool previousHero)
	{
		// The hero currently shown by the purchase manager is the starting point.
		HeroItem oldHero =  m_buyCharacterManager.activeHero;
		LoadNextUnownedHero (oldHero, previousHero);
	}
	public void LoadNextUnownedHero(HeroItem currentHero, bool previousHero)
	{
		// The shown hero is cleared before the neighbour is loaded.
		m_buyCharacterManager.DestroyHero ();

		int listCounter = 0;
		int currentHeroIndex = -1;
		// Matches by reference. If currentHero is not in the list, the index stays -1, so moving
		// forward loads entry 0.
		foreach(HeroItem hero in m_unownedHeroes)
		{
			if (hero == currentHero)
			{
				currentHeroIndex = listCounter;
				break;
			}
			++listCounter;
		}

		// Wraps at both ends. With 3 unowned heroes, forward from index 2 loads 0 and back from
		// index 0 loads 2.
		if (previousHero)
		{
			if (currentHeroIndex == 0)
			{
				LoadCharacterPurchaseSheet (m_unownedHeroes [m_unownedHeroes.Count - 1]); //Loop Around
			}
			else
			{
				LoadCharacterPurchaseSheet (m_unownedHeroes [currentHeroIndex - 1]);//Load Previous
			}
		}
		else
		{
			if (currentHeroIndex == m_unownedHeroes.Count - 1)
			{
				LoadCharacterPurchaseSheet (m_unownedHeroes [0]); //Loop Around
			}
			else
			{
				LoadCharacterPurchaseSheet (m_unownedHeroes [currentHeroIndex + 1]);//Load Next
			}
		}
	}
}
