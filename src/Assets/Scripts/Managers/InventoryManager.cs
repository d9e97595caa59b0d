/*
 * Keeps a single inventory that survives scene loads. Each InventoryItem is a child object,
 * registered by its GameObject name and also grouped by its exact runtime type. In Awake the first
 * instance registers the items already under it. It then gets or creates an item for each file in
 * the save folder and fills it, loading prefabs from Resources by searching the category folders
 * in order. Changes made through _AddItemAmount and RemoveItemAmount flag a save. Update performs
 * that save once m_saveRetryFrequency seconds have passed since the last attempt, writing only
 * items that report unsaved data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class InventoryManager : MonoBehaviour
{
	/// <summary>
	/// Names of the subfolders under the Resources prefab folder, rebuilt by OnValidate; their
	/// order is the search order used by CreateInventoryItem.
	/// </summary>
	public List<string> m_itemCategories;

	private static InventoryManager s_instance;
	/// <summary>
	/// Keyed by GameObject name, so item names must be unique: Dictionary.Add in AddItem throws on
	/// a repeated name.
	/// </summary>
	private Dictionary<string, InventoryItem> m_items = new Dictionary<string, InventoryItem>();
	/// <summary>
	/// Keyed by GetType(), so an item is listed only under its own class, never under a base class.
	/// </summary>
	private Dictionary<Type, List<InventoryItem>> m_itemsByType = new Dictionary<Type, List<InventoryItem>>();

	private bool m_dataNeedSave;
	private float m_timeSinceLastSave;
	/// <summary>
	/// Counts save passes started since the last flag or the last successful save. A pass that
	/// throws before finishing leaves m_dataNeedSave set and this count raised, so Update retries
	/// until m_maxSaveAttempts is reached.
	/// </summary>
	private int m_saveAttempts;

	[Header("File")]
	public string m_invetorySaveDirectory = "Inventory";
	public string m_inventoryPrefabsFolderName = "InventoryItems";
	public float m_saveRetryFrequency = 5.0f;
	public int m_maxSaveAttempts = 3;

	//-------------------------------
	public string inventorySaveDirectory
	{
		// LoadInventoryData reads item files from here and takes each file name, without its
		// extension, as the item name.
		get { return (Application.persistentDataPath + "/" + m_invetorySaveDirectory + "/"); }
	}
	//-------------------------------
	public string inventoryResourcesDirectory
	{
		// Project asset folder, used only by OnValidate to list the category subfolders.
		get { return (Application.dataPath + "/Resources/" + m_inventoryPrefabsFolderName + "/"); }
	}
	//-------------------------------
	void Awake()
	{
		if (s_instance == null)
		{
			DontDestroyOnLoad(gameObject);
			s_instance = this;

			//Add all the InventoryItem children to the inventory instantly so that they're all accesible
			InventoryItem[] children = GetComponentsInChildren<InventoryItem>();
			foreach (InventoryItem child in children)
			{
				AddItem(child);
			}

			// Loading runs after the children are registered, so a save file for an existing child
			// fills that child rather than creating a second item.
			LoadInventoryData();
			return;
		}
		else if (s_instance != this)
		{
			// A second manager removes its whole object, including any item children under it, and
			// leaves s_instance unchanged.
			Destroy(gameObject);
		}
	}
	//-------------------------------
	public static InventoryManager Get()
	{
		return s_instance;
	}
	//-------------------------------
	void Update()
	{
		// The timer runs even while nothing is flagged, so a save flagged after 5 or more quiet
		// seconds happens on the next frame.
		m_timeSinceLastSave += Time.deltaTime;

		if (m_dataNeedSave && m_timeSinceLastSave >= m_saveRetryFrequency && m_saveAttempts < m_maxSaveAttempts)
		{
			SaveInventoryData();
		}
	}
	//-------------------------------
	/**
	 * Flags the data as needing a save, it will be saved once either the app is suspended
	 * or every m_saveRetryFrequency seconds
	 */
	public void FlagDataForSave()
	{
		m_dataNeedSave = true;
		// Each new change gives the save a fresh set of attempts.
		m_saveAttempts = 0;
	}
	//-------------------------------
	public InventoryItem GetItem(string itemName)
	{
		InventoryItem item;
		m_items.TryGetValue(itemName, out item);
		return item;
	}
	//-------------------------------
	public int GetItemCount(string itemName)
	{
		InventoryItem item;
		if (m_items.TryGetValue(itemName, out item))
		{
			return item.currentAmount;
		}

		// -1 tells an unknown name apart from an item held zero times.
		return -1;
	}
	//-------------------------------
	public InventoryItem GetItemInfo(string itemName)
	{
		InventoryItem item;
		if (m_items.TryGetValue(itemName, out item))
		{
			return item;
		}

		return null;
	}
	//-------------------------------
	public T GetItemInfo<T>(string itemName) where T : class
	{
		return (GetItemInfo(itemName) as T);
	}
	//-------------------------------
	public List<T> GetAllItemsOfType<T>() where T : class
	{
		List<InventoryItem> typeList = GetAllItemsOfType(typeof(T));

		// Returns an empty list rather than null when no item of that exact type is registered.
		if (typeList == null || typeList.Count == 0)
		{
			return new List<T>();
		}

		List<T> gatheredItems = new List<T>();
		foreach(InventoryItem item in typeList)
		{
			T casted = item as T;
			if (casted == null)
			{
				continue;
			}

			gatheredItems.Add(casted);
		}

		return gatheredItems;
	}
	//-------------------------------
	public List<InventoryItem> GetAllItemsOfType(Type itemType)
	{
		List<InventoryItem> typeList;
		m_itemsByType.TryGetValue(itemType, out typeList);
		// Null when no item of exactly this type is registered; the generic overload turns that
		// into an empty list.
		return typeList;
	}
	//-------------------------------
	public bool GiveItem(string itemName, int amount = 1)
	{
		// A registered item takes the amount here. A false result sends the name on to
		// CreateInventoryItem, which returns the registered item if there is one or loads its
		// prefab.
		if (_AddItemAmount(itemName, amount))
		{
			return true;
		}

		//If we didn't successfuly get an item to add, we should create a new item

		//Create the item first
		InventoryItem createdItem = CreateInventoryItem(itemName);
		if (createdItem == null)
		{
			return false;
		}

		createdItem.AddItem(amount);
		return true;
	}
	//-------------------------------
	public InventoryItem CreateInventoryItem(string itemName)
	{
		//If the item already exists, return it.
		if (m_items.ContainsKey(itemName))
		{
			return m_items[itemName];
		}

		//Otherwise we should attempt to find the prefab for it
		InventoryItem originalPrefab = null;
		// Categories are tried in list order and the first folder holding a prefab of that name
		// wins. With categories Equipment then Heroes, item X is looked up at
		// InventoryItems/Equipment/X before InventoryItems/Heroes/X.
		foreach (string category in m_itemCategories)
		{
			string prefabLocation = m_inventoryPrefabsFolderName + "/" + category + "/" + itemName;
			originalPrefab = Resources.Load<InventoryItem>(prefabLocation);
			if (originalPrefab != null)
			{
				break;
			}
		}

		if (originalPrefab == null)
		{
			return null;
		}

		InventoryItem createdItemPrefab = Instantiate(originalPrefab, transform);
		// Renaming drops the "(Clone)" suffix that Instantiate adds, so the object name matches
		// the key that GetItem and LoadInventoryData use.
		createdItemPrefab.name = itemName;
		AddItem(createdItemPrefab);
		return createdItemPrefab;
	}
	//-------------------------------
	private void AddItem(InventoryItem inventoryItem)
	{
		if (inventoryItem == null)
		{
			Debug.LogError("Attempted to add a null item to the inventory, something whent wrong");
			return;
		}

		//Add to the map
		m_items.Add(inventoryItem.name, inventoryItem);

		//Add to the catagory list
		List<InventoryItem> typeList;
		Type itemType = inventoryItem.GetType();
		if (!m_itemsByType.TryGetValue(itemType, out typeList))
		{
			typeList = new List<InventoryItem>();
			m_itemsByType.Add(itemType, typeList);
		}

		typeList.Add(inventoryItem);

		//Notify the item that it's been added
		inventoryItem.OnAdded();
	}
	//-------------------------------
	public void DestroyInventoryItem(GameObject item)
	{
		m_items.Remove(item.name);
		InventoryItem inventoryItem = item.GetComponent<InventoryItem>();
		// Assumes the item was registered; for an unregistered type GetAllItemsOfType returns null
		// and this line throws.
		GetAllItemsOfType(inventoryItem.GetType()).Remove(inventoryItem);
		Destroy(item);
	}
	//-------------------------------
	public bool _AddItemAmount(string itemName, int amount)
	{
		InventoryItem item;

		if (m_items.TryGetValue(itemName, out item))
		{
			bool success = item.AddItem(amount);
			if (success)
			{
				FlagDataForSave();
			}

			return success;
		}

		return false;
	}
	//-------------------------------
	public bool RemoveItemAmount(string itemName, int amount)
	{
		InventoryItem item;

		if (m_items.TryGetValue(itemName, out item))
		{
			// Counts as a success only when RemoveItem returns a positive number.
			bool success = item.RemoveItem(amount) > 0;
			if (success)
			{
				FlagDataForSave();
			}

			return success;
		}

		return false;

	}
	//-------------------------------
	private void SaveInventoryData()
	{
		// The counter goes up before any writing and is reset only after every item is written, so
		// an exception part-way through leaves the pass counted as a failed attempt.
		m_saveAttempts++;
		m_timeSinceLastSave = 0f;

		//Loop through all the inventory items and save them
		InventoryItem[] children = GetComponentsInChildren<InventoryItem>();
		foreach (InventoryItem item in children)
		{
			// Each item reports for itself whether it has unsaved changes; the manager only walks
			// its children.
			if (!item.dataNeedsSaving)
			{
				continue;
			}

			Debug.Log("Saving item to file: " + item.name);
			item.SaveToFile();
		}

		m_dataNeedSave = false;
		m_saveAttempts = 0;
	}
	//-------------------------------
	public bool LoadInventoryData()
	{
		if (Directory.Exists(inventorySaveDirectory))
		{
			//Do a direcotry listing and load every file
			string[] itemFileNames = Directory.GetFiles(inventorySaveDirectory);
			foreach (string itemFile in itemFileNames)
			{
				// Every path through the loop closes this stream, including both failure branches.
				FileStream file = File.Open(itemFile, FileMode.Open, FileAccess.Read);

				string itemName = Path.GetFileNameWithoutExtension(itemFile);

				InventoryItem item = CreateInventoryItem(itemName);
				if (item == null)
				{
					Debug.LogError("Failed to load item, failed to create " + itemFile);
					file.Close();
					continue;
				}

				if (!item.LoadFromSerializedData(file))
				{
					Debug.LogError("Failed to load item, serialization failed");
					// A file that fails to deserialize removes the item entirely, even one that
					// was registered from the children in Awake.
					DestroyInventoryItem(item.gameObject);
					file.Close();
					continue;
				}

				file.Close();
			}

			// True only means the folder existed; some files may still have failed to load.
			return true;
		}

		return false;
	}

	//EDITOR ONLY FUNCTIONS
	//**********************************************************************

	//-------------------------------
	void OnValidate()
	{
		// Rebuilds the list from the folders on disk each time OnValidate runs, so a new category
		// folder is used only after the next validation.
		m_itemCategories.Clear();

		//Get our directory location
		DirectoryInfo directory = new DirectoryInfo(inventoryResourcesDirectory);
		DirectoryInfo[] subDirectories = directory.GetDirectories();
		foreach(DirectoryInfo subDirectory in subDirectories)
		{
			m_itemCategories.Add(subDirectory.Name);
		}
	}
	//-------------------------------
	public void DebugGiveItems()
	{
		UnityEngine.Object[] items = Resources.LoadAll("InventoryItems/Equipment");

		// Gives 99 of every prefab in the Equipment folder, looked up by prefab name.
		int amountsToGive = 99;
		foreach (UnityEngine.Object item in items)
		{
			GameObject itemGameObject = (GameObject)item;
			GiveItem(itemGameObject.name, amountsToGive);
		}
	}
	//-------------------------------
	public void DebugGiveHeroes()
	{
		UnityEngine.Object[] items = Resources.LoadAll("InventoryItems/Heroes");

		int amountsToGive = 1;
		foreach (UnityEngine.Object item in items)
		{
			GameObject itemGameObject = (GameObject)item;
			GiveItem(itemGameObject.name, amountsToGive);
		}
	}
	//-------------------------------
	public void DebugLevelAllAbilities()
	{
		InventoryManager manager = Get();
		List<HeroItem> list = manager.GetAllItemsOfType<HeroItem>();
		foreach (HeroItem item in list)
		{
			// Levels each hero's passive ability, then its active ability, until each reaches 6.
			while (item.passiveAbilityLevel < 6)
			{
				item.LevelUpPassiveAbility();
			}

			while (item.activeAbilityLevel < 6)
			{
				item.LevelUpActiveAbility();
			}
		}
	}
	//-------------------------------
	public List<string> GetCategories()
	{
		// Returns the live list, so changes made by the caller alter the search order.
		return m_itemCategories;
	}
}
