/*
 * Holds up to four hero prefabs by slot and turns them into live heroes. Prefab slots are filled
 * through SetHero, or through SetHeroAtIndex by inventory name. CreateHero instantiates the prefab
 * under the Room, sets its ability levels, equips two item slots, stores the instance in heroes
 * and notifies OnHeroChanged listeners. GetHeroDirect returns the prefab in a slot; GetHero
 * returns the live instance.
 */
using UnityEngine;
using UnityEngine.Events;

public class HeroParty : MonoBehaviour 
{
	public enum PartySlot
	{
		PARTY_SLOT_0,
		PARTY_SLOT_1,
		PARTY_SLOT_2,
		PARTY_SLOT_3
	}

	public Hero m_hero0;
	public Hero m_hero1;
	public Hero m_hero2;
	public Hero m_hero3;

	[Header("Debug Options")]
	public int m_hero0LevelOverride = -1;
	public int m_hero1LevelOverride = -1;
	public int m_hero2LevelOverride = -1;
	public int m_hero3LevelOverride = -1;

	private Hero[] m_heros = new Hero[4];
	public Hero[] heroes
	{
		get { return m_heros; }
	}

	public class OnHeroChangedEvent : UnityEvent<Hero, int> { };
	private OnHeroChangedEvent m_heroChangedEvent = new OnHeroChangedEvent();

	void Start () {
		
	}

	void Update () {
		
	}

	/// <summary>
	/// Indices outside 0-3 are ignored without an error.
	/// </summary>
	public void SetHero(int index, Hero hero) {
		if (index == 0)
		{
			m_hero0 = hero;
		}
		else if (index == 1)
		{
			m_hero1 = hero;
		}
		else if (index == 2)
		{
			m_hero2 = hero;
		}
		else if (index == 3)
		{
			m_hero3 = hero;
		}
	}

	/// <summary>
	/// Returns null for a slot whose hero has not been created yet.
	/// </summary>
	public Hero GetHero(int index)
	{
		if (index < 0 || index > 3)
		{
			Debug.LogError("Tried to get a hero with an out of range index needs: 0-3, was given:" + index);
			return null;
		}

		return m_heros[index];
	}

	public Hero GetHeroDirect(int index)
	{
		if (index == 0)
		{
			return m_hero0;
		}
		else if (index == 1)
		{
			return m_hero1;
		}
		else if (index == 2)
		{
			return m_hero2;
		}
		else if (index == 3)
		{
			return m_hero3;
		}
		return null;
	}

	public Hero CreateHero(int index)
	{
		if (index < 0 || index > 3)
		{
			Debug.LogError("Tried to create a hero with an out of range index needs: 0-3, was given:" + index);
			return null;
		}

		Hero prefabHero = GetHeroPrefabAtIndex(index);

		return CreateHero(prefabHero, index );
	}

	// Hero Creation
	public Hero CreateHero( Hero heroPrefab, int targetSlot ) 
	{
		// An empty prefab slot yields null, with no hero spawned and no event fired.
		if( heroPrefab == null )
		{
			return null;
		}

		Hero hero= Instantiate( heroPrefab, Room.Get().transform, false );
		// Copying the prefab name keeps the "(Clone)" suffix that Instantiate adds off the hero's
		// name.
		hero.name= heroPrefab.name;

		int heroLevel = GetHeroLevelAtIndex(targetSlot);
		if (heroLevel > 0)
		{
			LeveledAbilityList[] abilityLists = hero.GetComponents<LeveledAbilityList>();
			foreach( LeveledAbilityList abilityList in abilityLists )
			{
				abilityList.SetLevel( heroLevel );
			}
		}
		else
		{
			SetAbilitiesFromHeroItem(hero);
		}

		EquipItemsToHero(hero, 0);
		EquipItemsToHero(hero, 1);
		m_heros[targetSlot] = hero;

		m_heroChangedEvent.Invoke(hero, targetSlot);
		return hero;
	}

	/// <summary>
	/// Item slot 0 reads equipmentSlot0 and slot 1 reads equipmentSlot1. A null, empty or "None"
	/// entry means nothing is equipped. A missing inventory item is created on demand.
	/// </summary>
	private void EquipItemsToHero(Hero hero, int itemSlot)
	{
		HeroItem heroItemData = hero.GetInventoryHeroItem();

		string equipmentString = string.Empty;
		if (itemSlot == 0)
		{
			equipmentString = heroItemData.equipmentSlot0;
		}
		else if (itemSlot == 1)
		{
			equipmentString = heroItemData.equipmentSlot1;
		}

		if (equipmentString == null || (equipmentString == string.Empty) || (equipmentString =="None"))
		{
			return;
		}

		InventoryManager inventoryManager = InventoryManager.Get();
		InventoryItem equipInventoryItem = inventoryManager.GetItem(equipmentString);
		if (equipInventoryItem == null)
		{
			equipInventoryItem = inventoryManager.CreateInventoryItem(equipmentString);
			if (equipInventoryItem == null)
			{
				Debug.Log("Equipment Item " + equipmentString + " Not Found in Inventory Manager, and could not be created manually");
				return;
			}
		}
		EquipmentItem equipmentItem = equipInventoryItem.GetComponent<EquipmentItem>();

		// The item prefab's own position acts as an offset from the hero. Its rotation is used as
		// given, and the copy is parented to the hero.
		Vector3 position = hero.transform.position + equipmentItem.m_itemPrefab.transform.position;
		Instantiate(equipmentItem.m_itemPrefab, position, equipmentItem.m_itemPrefab.transform.rotation, hero.transform);
	}

	/// <summary>
	/// Passive lists take m_passiveAbilityLevel and active lists take m_activeAbilityLevel; any
	/// other type is only logged.
	/// </summary>
	private void SetAbilitiesFromHeroItem(Hero hero)
	{
		HeroItem heroItemData = hero.GetInventoryHeroItem();
		LeveledAbilityList[] abilityLists = hero.GetComponents<LeveledAbilityList>();
		foreach (LeveledAbilityList abilityList in abilityLists)
		{
			if(abilityList.m_abilityType == AbilityComponent.AbilityType.Passive)
			{
				abilityList.SetLevel(heroItemData.m_passiveAbilityLevel);
			}
			else if(abilityList.m_abilityType == AbilityComponent.AbilityType.Active)
			{
				abilityList.SetLevel(heroItemData.m_activeAbilityLevel);
			}
			else
			{
				Debug.Log("New ability type, update SetAbilitiesFromHeroItem");
			}
		}
	}

	public void SetHeroAtIndex(string heroName, int index )
	{
		Hero selectedHero= null;
		InventoryItem inventoryItem = InventoryManager.Get().GetItem(heroName);
		// An unknown name, or an item whose type is not exactly HeroItem, leaves selectedHero
		// null, which clears the slot.
		if (inventoryItem != null && inventoryItem.GetType() == typeof(HeroItem))
		{
			HeroItem selectedHeroItem = (HeroItem)inventoryItem;
			selectedHero = selectedHeroItem.m_heroPrefab;
		}

		switch( index )
		{
			case 0:
				m_hero0= selectedHero;
				break;
			case 1: 
				m_hero1= selectedHero;
				break;
			case 2:
				m_hero2= selectedHero;
				break;
			case 3:
				m_hero3= selectedHero;
				break;
		}
	}

	private Hero GetHeroPrefabAtIndex(int index)
	{
		switch (index)
		{
		case 0:
				return m_hero0;
		case 1:
			return m_hero1;
		case 2:
			return m_hero2;
		case 3:
			return m_hero3;
		default:
			return null;
		}
	}

	private int GetHeroLevelAtIndex(int index)
	{
		switch (index)
		{
		case 0:
			return m_hero0LevelOverride;
		case 1:
			return m_hero1LevelOverride;
		case 2:
			return m_hero2LevelOverride;
		case 3:
			return m_hero3LevelOverride;
		default:
			// An out-of-range slot gives -1, so no override is applied.
			return -1;
		}
	}

	public void AddOnHeroChangedListenter(UnityAction<Hero, int> onHeroChangedAction)
	{
		m_heroChangedEvent.AddListener(onHeroChangedAction);
	}

	public void RemoveOnHeroChangedListenter(UnityAction<Hero, int> onHeroChangedAction)
	{
		m_heroChangedEvent.RemoveListener(onHeroChangedAction);
	}

}
