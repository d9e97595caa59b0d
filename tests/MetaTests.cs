/*
 * Tests the meta game around battles: the inventory and its save files, player progress, the
 * balance tables, and the hero and equipment menus. Item, Goods, Equipment and Table register
 * prefabs under Resources paths. Menu opens a single scene with the persistent managers, Open adds
 * a scene built by a delegate, and HeroMenu assembles the hero screens, with Wire filling the UI
 * fields left empty. Prefabs must be registered before Menu brings up the managers. Restart begins
 * a new run on the same save folder, so later checks see only what the files carry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MetaTests
{
	/// <summary>
	/// Both resets run for each test, so every test starts with a fresh engine and a fresh
	/// GSBackend.
	/// </summary>
	public MetaTests() { Engine.Reset(); GSBackend.Reset(); }

	// An inventory item as the game's Resources hold it ("InventoryItems/<category>/<name>"), and a copy under the scene's InventoryManager if given
	internal static T Item<T>(string name, string category, GameObject inventory = null) where T : InventoryItem
	{
		// Registering under "InventoryItems/<category>/<name>" lets Resources.Load find the
		// prefab, as the bundle contents in the inventory test do.
		GameObject go = Engine.Prefab(name);
		Engine.RegisterResource("InventoryItems/" + category + "/" + name, go);
		// Items raise events through a GameEventResponder on their own object; the inventory test
		// listens there for OnItemValueChanged.
		go.AddComponent<GameEventResponder>();
		T item = go.AddComponent<T>();
		if (item is EquipmentItem) (item as EquipmentItem).m_itemId = name;
		HeroItem hero = item as HeroItem;
		if (hero != null)
		{
			// The chained assignment sets all four counts and levels to 1; at level 1 the
			// equipment test reads Genie's strength as 10.
			hero.m_maxItemCount = hero.m_characterLevel = hero.m_activeAbilityLevel = hero.m_passiveAbilityLevel = 1;
			hero.m_purchaseName = "hero_" + name;
			hero.m_heroPrefab = Engine.Prefab(name).AddComponent<Hero>();
			hero.m_heroPrefab.m_name = name;
			hero.m_heroPrefab.m_portraitImage = new Sprite();
		}
		// With no inventory, the registered prefab itself is returned, and callers such as
		// Equipment configure it further.
		if (inventory == null) return item;
		item = UnityEngine.Object.Instantiate(item, inventory.transform);
		// Unity names a copy "<name>(Clone)"; setting the name back keeps lookups by item name
		// working on the copy.
		item.name = name;
		return item;
	}

	// The game's persistent managers, brought up as their scene loads them; starter heroes are copies under the InventoryManager
	internal static void Menu(params string[] starterHeroes)
	{
		// Single mode replaces any open scene. Heroes are added after the InventoryManager exists,
		// so they can go under its transform.
		Open(() =>
		{
			GameObject bus = new GameObject("GameEventBroadcaster");
			bus.AddComponent<GameEventBroadcaster>().m_responder = bus.AddComponent<GameEventResponder>();
			GameObject inventory = new GameObject("InventoryManager");
			// These names match the category part of the Resources paths Item registers under.
			inventory.AddComponent<InventoryManager>().m_itemCategories = new List<string> { "Currency", "Consumables", "Equipment", "Heroes" };
			foreach (string hero in starterHeroes) Item<HeroItem>(hero, "Heroes", inventory);
			GameObject player = new GameObject("PlayerInfo");
			player.AddComponent<HeroParty>();
			player.AddComponent<PlayerInfo>();
			new GameObject("GameSparksManager").AddComponent<GameSparksManager>();
			new GameObject("AudioManager").AddComponent<AudioManager>();
		}, LoadSceneMode.Single);
	}

	// Loads a scene made by the builder (added to the open one by default) and runs its first frame
	internal static void Open(Action builder, LoadSceneMode mode = LoadSceneMode.Additive)
	{
		// The scene is registered under a name built from the frame count, then loaded, and a
		// frame runs so the caller sees it after its first frame.
		string name = "Scene" + Engine.s_frame;
		Engine.RegisterScene(name, builder);
		SceneManager.LoadScene(name, mode);
		Engine.Frame();
	}

	// The same save folder in a new run of the game (a new cloud account, so only the files carry the data)
	internal static void Restart(string folder) { Engine.Reset(); GSBackend.Reset(); Engine.SetPersistentDataPath(folder); }

	/// <summary>
	/// The four starter heroes. Balance adds a fifth row for Ninja, and Menu(Starters) gives all
	/// four.
	/// </summary>
	internal static readonly string[] Starters = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	// The balance prefabs of the game's Resources folder
	internal static void Balance()
	{
		// Every hero row shares the same values, so any of the five names reads alike; a name with
		// no row, such as "Nobody" in the balance test, gives 0.
		GameObject heroes = Table<HeroBalanceController>();
		foreach (string name in Starters.Concat(new[] { "Ninja" }))
		{
			HeroBalanceValues v = heroes.AddComponent<HeroBalanceValues>();
			v.m_name = name; v.m_minDamage = new Vector3(4, 1, 1); v.m_maxDamage = new Vector3(10, 2, 1); v.m_health = new Vector3(50, 0, 1.1f); v.m_levelPassive = 2f;
		}
		GameObject upgrades = Table<UpgradeBalanceController>();
		foreach (string name in new[] { "Stats", "Passive", "Active" })
		{
			UpgradeBalanceValues v = upgrades.AddComponent<UpgradeBalanceValues>();
			// m_levelTime has three entries; the balance test asks for level 9 and expects the
			// last one, 7200.
			v.m_name = name; v.m_levelCost = new Vector2(100, 1); v.m_levelTime = new[] { 60, 3000, 7200 };
		}
		GameObject rooms = Table<RoomBalanceController>();
		// The late row, from level 10, is added first; the balance test expects room 2 to use the
		// early row's gold scale (12) and room 12 the late row's (50).
		RoomBalanceValues late = rooms.AddComponent<RoomBalanceValues>(), early = rooms.AddComponent<RoomBalanceValues>();
		late.m_minLevel = 10; late.m_enemyStatScale = new Vector2(3, 1); late.m_goldEarnedScale = new Vector2(50, 1);
		early.m_enemyStatScale = new Vector2(1, 2); early.m_goldEarnedScale = new Vector2(10, 1.1f);
		GameObject chests = Table<ChestBalanceController>();
		// The first row keeps the default minimum; with 7 chests opened the row from 5 applies, so
		// the ideal count is 6 instead of 4.
		chests.AddComponent<ChestBalanceValues>().m_idealNumberOfHeroes = 4;
		ChestBalanceValues more = chests.AddComponent<ChestBalanceValues>();
		more.m_minChestsOpened = 5; more.m_idealNumberOfHeroes = 6;
		EnemyBalanceValues slime = Table<EnemyBalanceController>().AddComponent<EnemyBalanceValues>();
		slime.m_name = "Slime"; slime.m_health = new Vector2(10, 30); slime.m_minDamage = new Vector2(2, 4); slime.m_maxDamage = new Vector2(5, 7);
	}

	/// <summary>
	/// Makes a prefab holding controller T, registered under T's bare type name, e.g.
	/// "HeroBalanceController"; callers add value rows to the returned object.
	/// </summary>
	static GameObject Table<T>() where T : Component
	{
		GameObject go = Engine.Prefab(typeof(T).Name);
		go.AddComponent<T>();
		Engine.RegisterResource(typeof(T).Name, go);
		return go;
	}

	internal static EquipmentItem Equipment(string name, int value, EquipmentItem.Rarity rarity, int damage)
	{
		EquipmentItem item = Item<EquipmentItem>(name, "Equipment");
		item.m_value = value; item.m_rarity = rarity;
		item.m_itemPrefab = Engine.Prefab(name + "Model");
		// The buff on the model prefab is the item's damage bonus: the Sword's 3 lifts Genie's
		// strength from 10 to 13 in the equipment test, and the Axe's 2 lifts it to 12.
		item.m_itemPrefab.AddComponent<MaxDamageBuff>().buffAmount = damage;
		return item;
	}

	// A UI object with the usual parts (texts, image, button, animator), in the scene or inside a prefab
	internal static GameObject Ui(string name, GameObject parent = null)
	{
		// When the parent's root is an asset, the child is made as part of that prefab so it is
		// copied with it; otherwise it is a plain scene object.
		GameObject go = parent != null && parent.transform.root.gameObject.m_asset ? Engine.Prefab(name, parent) : new GameObject(name);
		// Prefab may already parent the child, so only an object still without a parent is
		// attached here.
		if (parent != null && go.transform.parent == null) go.transform.SetParent(parent.transform);
		// Each UI object carries all the usual parts, so any field type that Wire fills can be
		// taken from it.
		go.AddComponent<Text>(); go.AddComponent<SuperTextMesh>(); go.AddComponent<Image>(); go.AddComponent<Button>(); go.AddComponent<Animator>();
		return go;
	}

	// Links what the inspector would: each empty GameObject or UI field gets a UI object of its own
	internal static T Wire<T>(T target) where T : Component
	{
		// Type.GetFields returns only public fields. Casting to UnityEngine.Object lets Unity's
		// null check decide whether a field is empty, so fields already linked by the caller stay
		// as they are.
		foreach (FieldInfo f in typeof(T).GetFields())
			if ((f.FieldType == typeof(GameObject) || f.FieldType.Namespace == "UnityEngine.UI" || f.FieldType.Namespace == "TMPro" || f.FieldType == typeof(SuperTextMesh)) && f.GetValue(target) as UnityEngine.Object == null)
			{
				// Inside a prefab the new object goes under the target; in a scene it stands alone
				// at the root.
				GameObject go = Ui(f.Name, target.transform.root.gameObject.m_asset ? target.gameObject : null);
				// A GameObject field takes the object itself; a component field takes the matching
				// part, which is added if the object lacks it.
				f.SetValue(target, f.FieldType == typeof(GameObject) ? (object)go : go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType));
			}
		return target;
	}

	internal class HeroMenus { public CharacterSelectionManager list; public CharacterSheetManager sheet; public EquipmentManager items; public UndoItemPurchase undo; public BuyCharacterManager buy; }

	// The main menu's hero screens as the scene holds them: the hero list; the character sheet and the item list on closed canvases; the buy screen
	internal static HeroMenus HeroMenu()
	{
		HeroMenus m = new HeroMenus();
		// The hero list takes this prefab as its panel; the equipment test reads CharacterStrength
		// from the list's first child.
		GameObject panel = Engine.Prefab("HeroPanel");
		panel.AddComponent<Button>();
		foreach (string child in new[] { "Portrait", "CardGradient", "CharacterLevel", "CharacterLV", "CharacterStrength", "CharacterHP", "BuyNowButton" }) Ui(child, panel);
		Ui("Timer", Ui("InTrainingButton", panel)).AddComponent<CountDownToFinishTraining>();
		GameObject sheetCanvas = Ui("CharacterSheetCanvas"), itemCanvas = Ui("ItemSheetCanvas");
		m.sheet = Ui("CharacterSheet", Ui("SheetPanel", sheetCanvas)).AddComponent<CharacterSheetManager>();
		m.sheet.m_item0 = Ui("Item0"); m.sheet.m_item1 = Ui("Item1");
		// Each equipped-item slot on the sheet gets three parts, Part0 to Part2.
		for (int i = 0; i < 3; i++) { Ui("Part" + i, m.sheet.m_item0); Ui("Part" + i, m.sheet.m_item1); }
		(m.sheet.m_trainingTimeRemaining = Ui("TrainingTimeRemaining")).AddComponent<CountDownToFinishTraining>();
		UpgradeLogManager log = Ui("UpgradeLog").AddComponent<UpgradeLogManager>();
		log.m_levels = Enumerable.Range(1, 6).Select(i => { GameObject level = Ui("Level" + i); Ui("LevelUpText", level); Ui("UnlockedBorder", level); return level; }).ToArray();
		log.m_characterSheetManager = m.sheet;
		// Wire fills the log's remaining fields before the log's object is handed to the sheet.
		m.sheet.m_upgradeLog = Wire(log).gameObject;

		GameObject list = new GameObject("CharacterList"), itemList = new GameObject("ItemList");
		// Both grids get three tiles per row; the equipment test lowers the item grid to one.
		foreach (GameObject grid in new[] { list, itemList }) { grid.AddComponent<RectTransform>(); grid.AddComponent<GridLayoutGroup>(); grid.AddComponent<ScaleForScrollRect>().m_elementsInRow = 3; }
		itemList.transform.SetParent(itemCanvas.transform);
		m.list = list.AddComponent<CharacterSelectionManager>();
		m.list.m_panel = panel; m.list.m_characterSheetManager = m.sheet.gameObject; m.list.m_characterSheetCanvas = sheetCanvas; m.list.m_itemSheetCanvas = itemCanvas;

		GameObject display = Engine.Prefab("ItemDisplay");
		EquipmentDisplay d = display.AddComponent<EquipmentDisplay>();
		d.m_unselectedBackground = Ui("Unselected", display); d.m_selectedBackground = Ui("Selected", display); d.m_itemImage = Ui("ItemImage", display);
		d.m_itemCount = Ui("ItemCount", Ui("ItemCountBackground", display)).GetComponent<Text>();
		m.items = itemList.AddComponent<EquipmentManager>();
		m.items.m_itemPrefab = display; m.items.m_characterSheet = m.sheet; m.items.m_characterSelection = m.list;
		m.items.m_itemSlot0 = Ui("ItemSlot0"); m.items.m_itemSlot1 = Ui("ItemSlot1"); m.items.m_equipButton = Ui("EquipButton");
		Ui("EquippedItem", m.items.m_itemSlot0); Ui("EquippedItem", m.items.m_itemSlot1); Ui("Label", m.items.m_equipButton);
		m.undo = Ui("UndoSale").AddComponent<UndoItemPurchase>();
		// Wire returns the UndoItemPurchase itself, which becomes the manager's undo button.
		m.undo.m_equipmentManager = m.items; m.items.m_undoSaleButton = Wire(m.undo);

		m.buy = Ui("BuyCharacter").AddComponent<BuyCharacterManager>();
		m.buy.gameObject.AddComponent<SceneLoadDelegate>().m_sceneName = "Menu";
		m.buy.m_characterSelectionManager = m.list; m.sheet.m_buyCharacterManager = m.list.m_buyCharacterManager = m.buy;
		m.buy.m_nextHeroButtons = new[] { Ui("NextHero"), Ui("PreviousHero") };
		m.buy.m_heroAnimationToApply = Engine.Prefab("HeroTurntable");
		// The managers are wired after all the explicit links, so Wire adds objects only for the
		// fields that are still empty.
		Wire(m.buy); Wire(m.items); Wire(m.list); Wire(m.sheet);
		// The sheet and item canvases are built in full before they are turned off, so both start
		// hidden.
		sheetCanvas.SetActive(false); itemCanvas.SetActive(false);
		return m;
	}

	// Gold, chests, the battle consumables and the training goods
	internal static void Goods()
	{
		// Chest is a CollectableItem, so it counts what has been consumed, which the inventory
		// test reads back with GetNumberConsumed.
		Item<InventoryItem>("Gold", "Currency");
		Item<CollectableItem>("Chest", "Currency");
		foreach (string name in new[] { "ChargeAbility", "HealingPotion", "BoostDamage", "TrainingSpeedup", "TrainingSlots", "TrainingSlot0", "TrainingSlot1", "TrainingSlot2", "TrainingSlot3" }) Item<InventoryItem>(name, "Consumables");
	}

	// Items given, counted and removed by name, created from their prefabs, OnItemValueChanged raised, saved encrypted
	// under Inventory/ and loaded back with their counts in a new run; a bundle opens into its contents
	[Fact]
	public void InventoryGivesRemovesSavesAndLoads()
	{
		// The folder is kept so that Restart can point each new run at the same save files.
		string folder = Application.persistentDataPath;
		Goods();
		// The bundle's contents load from Resources paths that Goods has just registered, so Goods
		// must come first.
		BundleItem pack = Item<BundleItem>("StarterPack", "Currency");
		Item<HeroItem>("Ninja", "Heroes"); Item<HeroItem>("Witch", "Heroes");
		pack.m_oneShotConsume = true;
		pack.m_bundleContents = new List<BundleItem.BundleContents> {
			new BundleItem.BundleContents { bundleItem = Resources.Load<InventoryItem>("InventoryItems/Currency/Gold"), itemCountToAdd = 100 },
			new BundleItem.BundleContents { bundleItem = Resources.Load<InventoryItem>("InventoryItems/Currency/Chest"), itemCountToAdd = 1 } };
		// Menu comes after every item is registered, so all of them exist when the
		// InventoryManager comes up.
		Menu();
		InventoryManager inventory = InventoryManager.Get();

		Assert.True(inventory.GiveItem("Gold", 500));
		Assert.True(inventory.GiveItem("Chest", 2));
		// No heroes yet, because Menu() was given no starters.
		Assert.Empty(inventory.GetAllItemsOfType<HeroItem>());
		Assert.False(inventory.GiveItem("Diamond"));
		Assert.Equal(-1, inventory.GetItemCount("Diamond"));
		Engine.Frame();
		int changed = 0;
		inventory.GetItem("Gold").GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnItemValueChanged, (s, a) => { int d = 0; a.GetValue("amount", ref d); changed += d; });
		Assert.True(inventory.GiveItem("Gold", 250));
		Assert.Equal(250, changed);
		// The one-shot pack adds 100 Gold (500 + 250 + 100 = 850) and 1 Chest, and its own count
		// drops to 0.
		Assert.True(inventory.GiveItem("StarterPack"));
		inventory.GetItem("StarterPack").OnPurchased();
		Assert.Equal(0, inventory.GetItemCount("StarterPack"));
		// Chests stand at 3 here (2 given plus 1 from the pack); removing 5 still succeeds and
		// leaves 0, and the next removal fails.
		Assert.True(inventory.RemoveItemAmount("Chest", 5));
		Assert.False(inventory.RemoveItemAmount("Chest", 1));
		Assert.Equal(new[] { 850, 0 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });
		// a hero given while fewer than four are owned: its own level with none, else the average of those owned
		Assert.True(inventory.GiveItem("Ninja"));
		// Ninja, the first hero, keeps its own level, set to 3 here; Witch then takes the average
		// of the one owned, which is 3.
		inventory.GetItemInfo<HeroItem>("Ninja")._SetHeroLevel(3);
		Assert.True(inventory.GiveItem("Witch"));
		Assert.Equal(new[] { 3, 3 }, inventory.GetAllItemsOfType<HeroItem>().Select(h => h.heroLevel));

		// Runs a little over five seconds of frames, after which the test expects the item files
		// to have been written.
		Engine.Run(5.1f);
		string gold = Path.Combine(folder, "Inventory", "Gold.dat");
		Assert.True(File.Exists(gold));
		Assert.DoesNotContain("currentAmount", File.ReadAllText(gold));

		Restart(folder);
		Goods();
		Menu();
		inventory = InventoryManager.Get();
		Assert.Equal(new[] { 850, 0 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });
		// The 3 Chests that reached the inventory come back in the new run as consumed.
		Assert.Equal(3, ((CollectableItem)inventory.GetItem("Chest")).GetNumberConsumed());
		Assert.Empty(Engine.Exceptions);

		// a truncated item file drops that item at the start, out of the type lists too; the others still load
		File.WriteAllBytes(Path.Combine(folder, "Inventory", "Chest.dat"), new byte[5]);
		Restart(folder);
		Goods();
		Menu();
		inventory = InventoryManager.Get();
		// The dropped Chest reads -1, like the unknown Diamond earlier.
		Assert.Equal(new[] { 850, -1 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });
		Assert.Empty(inventory.GetAllItemsOfType<CollectableItem>());
		Assert.Empty(Engine.Exceptions);
	}

	// Rooms unlocked, the current room, the volumes and the party are saved and load back in a new run; ResetData clears the rooms
	[Fact]
	public void PlayerProgressSavesLoadsAndResets()
	{
		string folder = Application.persistentDataPath;
		Menu(Starters);
		PlayerInfo player = PlayerInfo.Get();
		// Unlocking only goes upward: room 2 fails once 3 rooms are unlocked, and a current index
		// of 9 comes back as 3.
		Assert.True(player.UnlockRoom(3));
		Assert.False(player.UnlockRoom(2));
		Assert.Equal(3, player.SetCurrentRoomIndex(9));
		Assert.Equal(2, player.SetCurrentRoomIndex(2));
		ChangeAudioSettings settings = new GameObject("Settings").AddComponent<ChangeAudioSettings>();
		settings.SetSFXVolume(0.3f);
		settings.SetMusicVolume(0.6f);
		HeroParty party = player.GetComponent<HeroParty>();
		string[] order = { "Genie", "HamKnight", "Shaman", "PyroMage" };
		// The party is set in an order unlike Starters, so the reload check shows the saved order
		// rather than the default one.
		for (int i = 0; i < 4; i++) party.SetHeroAtIndex(order[i], i);
		player.SavePartyData();
		Engine.Frame();

		Restart(folder);
		Goods();
		Menu(Starters);
		player = PlayerInfo.Get();
		party = player.GetComponent<HeroParty>();
		Assert.Equal(new[] { 3, 2 }, new[] { player.unlockedRooms, player.currentRoom });
		Assert.Equal(new[] { 0.3f, 0.6f }, new[] { player.sfxVolume, player.musicVolume });
		// The reloaded music volume also reaches the AudioManager.
		Assert.Equal(0.6f, AudioManager.Get().musicVolume);
		Assert.Equal(order, new[] { party.m_hero0.name, party.m_hero1.name, party.m_hero2.name, party.m_hero3.name });

		InventoryManager.Get().GiveItem("Gold", 900);
		Engine.Run(5.1f);
		// The 900 Gold were saved before the reset; the reload below expects 0 Gold, so the reset
		// clears the inventory as well.
		player.ResetData();
		Assert.Equal(new[] { 0, 0 }, new[] { player.unlockedRooms, player.currentRoom });
		Assert.Equal(new[] { 0.3f, 0.6f }, new[] { player.sfxVolume, player.musicVolume });   // the settings stay
		Engine.Run(5.1f);   // the inventory saves the reset items
		Restart(folder);
		Goods();
		Menu(Starters);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { PlayerInfo.Get().unlockedRooms, PlayerInfo.Get().currentRoom, InventoryManager.Get().GetItemCount("Gold") });
		Assert.Empty(Engine.Exceptions);

		// truncated player and party files read as no save: the start goes on
		foreach (string file in new[] { player.playerDataSaveFilePath, player.partyDataSaveFilePath }) File.WriteAllBytes(file, File.ReadAllBytes(file).Take(30).ToArray());
		Restart(folder);
		Menu(Starters);
		Assert.False(PlayerInfo.Get().LoadPartyData());
		Assert.Empty(Engine.Exceptions);
	}

	// Each balance table, read from its Resources prefab, gives its values; the balance targets apply them to a hero and an enemy
	[Fact]
	public void BalanceTablesGiveValuesAndApplyThem()
	{
		Balance();
		Menu(Starters);
		// With 12 rooms unlocked, the current index 2 is kept rather than cut down, as the
		// progress test shows.
		PlayerInfo.Get().UnlockRoom(12);
		PlayerInfo.Get().SetCurrentRoomIndex(2);
		HeroBalanceController heroes = HeroBalanceController.Get();
		Assert.Equal(new[] { 14, 60, 0 }, new[] { heroes.GetMaxAttack("Genie", 3), heroes.GetMaxHealth("Genie", 3), heroes.GetMaxAttack("Nobody", 3) });
		// Genie's row has m_levelPassive 2, and the Passive cost checked next, 600, is twice the
		// Stats cost of 300.
		Assert.Equal(2f, heroes.GetCostMultiplier("Genie", "Passive"));
		UpgradeBalanceController upgrades = UpgradeBalanceController.Get();
		// A Stats upgrade at level 3 costs 300 from a base of 100, and "Nothing" has no row, so it
		// costs 0.
		Assert.Equal(new[] { 300, 600, 7200, 0 }, new[] { upgrades.GetLevelCost("Stats", 3, "Genie"), upgrades.GetLevelCost("Passive", 3, "Genie"), upgrades.GetLevelTime("Stats", 9), upgrades.GetLevelCost("Nothing", 1, "Genie") });
		RoomBalanceController rooms = RoomBalanceController.Get();
		Assert.Equal(new[] { 12, 50 }, new[] { rooms.GetGoldEarned(2), rooms.GetGoldEarned(12) });
		Assert.Equal(40f, rooms.ScaleEnemyStat(10f));
		Assert.Equal(new[] { 4, 6 }, new[] { ChestBalanceController.Get().GetIdealNumberOfHeroes(0), ChestBalanceController.Get().GetIdealNumberOfHeroes(7) });
		Assert.Equal(10, EconomyController.Get().GetGoldCostForRoomComplete(1));

		// a level 3 hero and an enemy of size 1.75 (its collider with no physics material) come out of their prefabs balanced
		InventoryManager.Get().GetItemInfo<HeroItem>("Genie")._SetHeroLevel(3);
		GameObject hero = InventoryManager.Get().GetItemInfo<HeroItem>("Genie").m_heroPrefab.gameObject;
		hero.AddComponent<FlickAttack>(); hero.AddComponent<HealthComponent>(); hero.AddComponent<HeroBalanceTarget>().m_name = "Genie";
		// The balance is applied when the prefab is copied: the copy's 14 attack and 60 health
		// match the level 3 table values above, with current health filled to the maximum.
		hero = UnityEngine.Object.Instantiate(hero);
		Assert.Equal(new[] { 6, 14, 60, 60 }, new[] { hero.GetComponent<FlickAttack>().m_minDamage, hero.GetComponent<FlickAttack>().m_damage, hero.GetComponent<HealthComponent>().maxHealth, hero.GetComponent<HealthComponent>().currentHealth });
		GameObject enemy = Engine.Prefab("Slime");
		enemy.transform.localScale = new Vector3(1.75f, 1.75f, 1f);
		enemy.AddComponent<CircleCollider2D>();
		enemy.AddComponent<FlickAttack>(); enemy.AddComponent<HealthComponent>(); enemy.AddComponent<EnemyBalanceTarget>().m_name = "Slime";
		enemy = UnityEngine.Object.Instantiate(enemy);
		Assert.Equal(new[] { 12, 24, 80 }, new[] { enemy.GetComponent<FlickAttack>().m_minDamage, enemy.GetComponent<FlickAttack>().m_damage, enemy.GetComponent<HealthComponent>().maxHealth });
		Assert.Empty(Engine.Exceptions);
	}

	// An item is equipped on a hero's slot and taken off; selling it gives its value in Gold and takes it; the undo button takes the sale back
	[Fact]
	public void EquipUnequipSellAndUndo()
	{
		Balance();
		Goods();
		// Equipment returns the registered prefab, not the copy that the inventory holds.
		EquipmentItem sword = Equipment("Sword", 4, EquipmentItem.Rarity.Common, 3);
		Equipment("Shield", 2, EquipmentItem.Rarity.Basic, 0);
		HeroMenus m = null;
		Menu(Starters);
		Open(() => m = HeroMenu());
		InventoryManager items = InventoryManager.Get();
		items.GiveItem("Sword"); items.GiveItem("Shield"); items.GiveItem("Gold", 10);
		// With one tile per row, the Sword and the Shield make two rows, which the height check
		// below relies on.
		m.items.GetComponent<ScaleForScrollRect>().m_elementsInRow = 1;
		// Finds an item tile by the item name it shows.
		Func<string, EquipmentDisplay> display = name => m.items.GetComponentsInChildren<EquipmentDisplay>().First(e => e.GetItemName() == name);

		m.list.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		HeroItem genie = m.sheet.activeCharacter;
		Assert.Equal("Genie", genie.name);
		Assert.Equal(200f, m.items.GetComponent<RectTransform>().sizeDelta.y);   // a row for each of the two tiles
		m.items.SetItemSlot(0);
		display("Sword").PressItemButton();
		m.items.EquipHero();
		// The equip count lives on the inventory's own item, so the Sword is fetched again from
		// the inventory before its count is read.
		sword = items.GetItemInfo<EquipmentItem>("Sword");
		Assert.Equal("Sword", genie.equipmentSlot0);
		Assert.Equal(1, sword.currentlyEquipedCount);
		Assert.Equal("13", m.sheet.m_currentStrength.GetComponent<Text>().text);
		// The sheet's text changed at once, but the list panel's strength text is checked only
		// after a frame.
		Engine.Frame();
		Assert.Equal("13", m.list.transform.GetChild(0).Find("CharacterStrength").GetComponent<SuperTextMesh>().text);

		m.items.SetItemSlot(0);
		// EquipHero on the same filled slot takes the Sword off again, bringing strength back to
		// 10.
		m.items.EquipHero();
		Assert.Equal("None", genie.equipmentSlot0);
		Assert.Equal(0, sword.currentlyEquipedCount);
		Assert.Equal("10", m.sheet.m_currentStrength.GetComponent<Text>().text);

		display("Shield").PressItemButton();
		// Sellitem runs twice while only one Shield is held; the Shield count ends at 0 and Gold
		// goes from 10 to 110.
		m.items.Sellitem();
		m.items.Sellitem();
		Assert.Equal(new[] { 0, 110 }, new[] { items.GetItemCount("Shield"), items.GetItemCount("Gold") });
		Assert.True(m.undo.m_undoItemPurchaseButton.activeSelf);
		m.undo.m_undoItemPurchaseButton.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { 1, 10 }, new[] { items.GetItemCount("Shield"), items.GetItemCount("Gold") });
		Assert.False(m.undo.m_undoItemPurchaseButton.activeSelf);
		// A frame lets the tile show the restored count.
		Engine.Frame();
		Assert.Equal("1", display("Shield").m_itemCount.text);
		Equipment("Axe", 3, EquipmentItem.Rarity.Basic, 2);
		genie.m_equipmentSlot1 = "Axe";   // worn but not in the inventory: its stats come from its prefab, as its picture does
		m.sheet.UpdateItemStatBonuses();
		Assert.Equal(new[] { "12", "Axe" }, new[] { m.sheet.m_currentStrength.GetComponent<Text>().text, genie.equipmentSlot1 });
		Assert.Empty(Engine.Exceptions);
	}
}
