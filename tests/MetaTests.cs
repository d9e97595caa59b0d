using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Core;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MetaTests
{
	public MetaTests() { Engine.Reset(); GSBackend.Reset(); }

	// An inventory item as the game's Resources hold it ("InventoryItems/<category>/<name>"), or a child of the scene's InventoryManager
	internal static T Item<T>(string name, string category, GameObject inventory = null) where T : InventoryItem
	{
		GameObject go = inventory == null ? Engine.Prefab(name) : new GameObject(name);
		if (inventory == null) Engine.RegisterResource("InventoryItems/" + category + "/" + name, go);
		else go.transform.SetParent(inventory.transform);
		go.AddComponent<GameEventResponder>();
		T item = go.AddComponent<T>();
		HeroItem hero = item as HeroItem;
		if (hero != null)
		{
			hero.m_maxItemCount = hero.m_characterLevel = hero.m_activeAbilityLevel = hero.m_passiveAbilityLevel = 1;
			hero.m_heroPrefab = Engine.Prefab(name).AddComponent<Hero>();
			hero.m_heroPrefab.m_name = name;
		}
		return item;
	}

	// The menu scene's persistent managers, brought up as the scene loads them; starter heroes are children of the InventoryManager
	internal static void Menu(Action<GameObject> more = null, params string[] starterHeroes)
	{
		Engine.RegisterScene("Menu", () =>
		{
			GameObject bus = new GameObject("GameEventBroadcaster");
			bus.AddComponent<GameEventBroadcaster>().m_responder = bus.AddComponent<GameEventResponder>();
			GameObject inventory = new GameObject("InventoryManager");
			inventory.AddComponent<InventoryManager>().m_itemCategories = new List<string> { "Currency", "Consumables", "Equipment", "Heroes" };
			foreach (string hero in starterHeroes) Item<HeroItem>(hero, null, inventory);
			GameObject player = new GameObject("PlayerInfo");
			player.AddComponent<HeroParty>();
			player.AddComponent<PlayerInfo>();
			new GameObject("GameSparksManager").AddComponent<GameSparksManager>();
			new GameObject("AudioManager").AddComponent<AudioManager>().m_sharedAudioClips = new AudioClip[0];
			if (more != null) more(inventory);
		});
		SceneManager.LoadScene("Menu");
		Engine.Frame();
	}

	// The same save folder in a new run of the game (a new cloud account, so only the files carry the data)
	internal static void Restart(string folder) { Engine.Reset(); GSBackend.Reset(); Engine.SetPersistentDataPath(folder); }

	internal static readonly string[] Starters = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	// The balance prefabs of the game's Resources folder
	internal static void Balance()
	{
		GameObject heroes = Table<HeroBalanceController>();
		foreach (string name in Starters)
		{
			HeroBalanceValues v = heroes.AddComponent<HeroBalanceValues>();
			v.m_name = name; v.m_minDamage = new Vector3(4, 1, 1); v.m_maxDamage = new Vector3(10, 2, 1); v.m_health = new Vector3(50, 0, 1.1f); v.m_levelPassive = 2f;
		}
		GameObject upgrades = Table<UpgradeBalanceController>();
		foreach (string name in new[] { "Stats", "Passive", "Active" })
		{
			UpgradeBalanceValues v = upgrades.AddComponent<UpgradeBalanceValues>();
			v.m_name = name; v.m_levelCost = new Vector2(100, 1); v.m_levelTime = new[] { 60, 3600, 7200 };
		}
		GameObject rooms = Table<RoomBalanceController>();
		RoomBalanceValues late = rooms.AddComponent<RoomBalanceValues>(), early = rooms.AddComponent<RoomBalanceValues>();
		late.m_minLevel = 10; late.m_enemyStatScale = new Vector2(3, 1); late.m_goldEarnedScale = new Vector2(50, 1);
		early.m_enemyStatScale = new Vector2(1, 2); early.m_goldEarnedScale = new Vector2(10, 1.1f);
		GameObject chests = Table<ChestBalanceController>();
		chests.AddComponent<ChestBalanceValues>().m_idealNumberOfHeroes = 4;
		ChestBalanceValues more = chests.AddComponent<ChestBalanceValues>();
		more.m_minChestsOpened = 5; more.m_idealNumberOfHeroes = 6;
		EnemyBalanceValues slime = Table<EnemyBalanceController>().AddComponent<EnemyBalanceValues>();
		slime.m_name = "Slime"; slime.m_health = new Vector2(10, 30); slime.m_minDamage = new Vector2(2, 4); slime.m_maxDamage = new Vector2(5, 7);
	}

	static GameObject Table<T>() where T : Component
	{
		GameObject go = Engine.Prefab(typeof(T).Name);
		go.AddComponent<T>();
		Engine.RegisterResource(typeof(T).Name, go);
		return go;
	}

	static void Currency()
	{
		Item<InventoryItem>("Gold", "Currency");
		Item<CollectableItem>("Chest", "Currency");
	}

	// M1: items given, counted and removed by name, created from their prefabs, OnItemValueChanged raised, saved encrypted
	// under Inventory/ and loaded back with their counts in a new run; a bundle opens into its contents
	[Fact]
	public void InventoryGivesRemovesSavesAndLoads()
	{
		string folder = Application.persistentDataPath;
		Currency();
		BundleItem pack = Item<BundleItem>("StarterPack", "Currency");
		pack.m_oneShotConsume = true;
		pack.m_bundleContents = new List<BundleItem.BundleContents> {
			new BundleItem.BundleContents { bundleItem = Resources.Load<InventoryItem>("InventoryItems/Currency/Gold"), itemCountToAdd = 100 },
			new BundleItem.BundleContents { bundleItem = Resources.Load<InventoryItem>("InventoryItems/Currency/Chest"), itemCountToAdd = 1 } };
		Menu();
		InventoryManager inventory = InventoryManager.Get();

		Assert.True(inventory.GiveItem("Gold", 500));
		Assert.True(inventory.GiveItem("Chest", 2));
		Assert.False(inventory.GiveItem("Diamond"));
		Assert.Equal(-1, inventory.GetItemCount("Diamond"));
		Engine.Frame();
		int changed = 0;
		inventory.GetItem("Gold").GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnItemValueChanged, (s, a) => { int d = 0; a.GetValue("amount", ref d); changed += d; });
		Assert.True(inventory.GiveItem("Gold", 250));
		Assert.Equal(250, changed);
		Assert.True(inventory.GiveItem("StarterPack"));
		inventory.GetItem("StarterPack").OnPurchased();
		Assert.Equal(0, inventory.GetItemCount("StarterPack"));
		Assert.True(inventory.RemoveItemAmount("Chest", 5));
		Assert.False(inventory.RemoveItemAmount("Chest", 1));
		Assert.Equal(new[] { 850, 0 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });

		Engine.Run(5.1f);
		string gold = Path.Combine(folder, "Inventory", "Gold.dat");
		Assert.True(File.Exists(gold));
		Assert.DoesNotContain("currentAmount", File.ReadAllText(gold));

		Restart(folder);
		Currency();
		Menu();
		inventory = InventoryManager.Get();
		Assert.Equal(new[] { 850, 0 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });
		Assert.Equal(3, ((CollectableItem)inventory.GetItem("Chest")).GetNumberConsumed());
		Assert.Empty(Engine.Exceptions);
	}

	// M2: rooms unlocked, the current room, the volumes and the party are saved and load back in a new run; ResetData clears the rooms
	[Fact]
	public void PlayerProgressSavesLoadsAndResets()
	{
		string folder = Application.persistentDataPath;
		Menu(null, Starters);
		PlayerInfo player = PlayerInfo.Get();
		Assert.True(player.UnlockRoom(3));
		Assert.False(player.UnlockRoom(2));
		Assert.Equal(3, player.SetCurrentRoomIndex(9));
		Assert.Equal(2, player.SetCurrentRoomIndex(2));
		ChangeAudioSettings settings = new GameObject("Settings").AddComponent<ChangeAudioSettings>();
		settings.SetSFXVolume(0.3f);
		settings.SetMusicVolume(0.6f);
		HeroParty party = player.GetComponent<HeroParty>();
		string[] order = { "Genie", "HamKnight", "Shaman", "PyroMage" };
		for (int i = 0; i < 4; i++) party.SetHeroAtIndex(order[i], i);
		player.SavePartyData();
		Engine.Frame();

		Restart(folder);
		Menu(null, Starters);
		player = PlayerInfo.Get();
		party = player.GetComponent<HeroParty>();
		Assert.Equal(new[] { 3, 2 }, new[] { player.unlockedRooms, player.currentRoom });
		Assert.Equal(new[] { 0.3f, 0.6f }, new[] { player.sfxVolume, player.musicVolume });
		Assert.Equal(0.6f, AudioManager.Get().musicVolume);
		Assert.Equal(order, new[] { party.m_hero0.name, party.m_hero1.name, party.m_hero2.name, party.m_hero3.name });

		player.ResetData();
		Restart(folder);
		Menu(null, Starters);
		Assert.Equal(new[] { 0, 0 }, new[] { PlayerInfo.Get().unlockedRooms, PlayerInfo.Get().currentRoom });
		Assert.Empty(Engine.Exceptions);
	}

	// M7: each balance table, read from its Resources prefab, gives its values; the balance targets apply them to a hero and an enemy
	[Fact]
	public void BalanceTablesGiveValuesAndApplyThem()
	{
		Balance();
		Menu(null, Starters);
		PlayerInfo.Get().UnlockRoom(12);
		PlayerInfo.Get().SetCurrentRoomIndex(2);
		HeroBalanceController heroes = HeroBalanceController.Get();
		Assert.Equal(new[] { 14, 60, 0 }, new[] { heroes.GetMaxAttack("Genie", 3), heroes.GetMaxHealth("Genie", 3), heroes.GetMaxAttack("Nobody", 3) });
		Assert.Equal(2f, heroes.GetCostMultiplier("Genie", "Passive"));
		UpgradeBalanceController upgrades = UpgradeBalanceController.Get();
		Assert.Equal(new[] { 300, 600, 7200, 0 }, new[] { upgrades.GetLevelCost("Stats", 3, "Genie"), upgrades.GetLevelCost("Passive", 3, "Genie"), upgrades.GetLevelTime("Stats", 9), upgrades.GetLevelCost("Nothing", 1, "Genie") });
		RoomBalanceController rooms = RoomBalanceController.Get();
		Assert.Equal(new[] { 12, 50 }, new[] { rooms.GetGoldEarned(2), rooms.GetGoldEarned(12) });
		Assert.Equal(40f, rooms.ScaleEnemyStat(10f));
		Assert.Equal(new[] { 4, 6 }, new[] { ChestBalanceController.Get().GetIdealNumberOfHeroes(0), ChestBalanceController.Get().GetIdealNumberOfHeroes(7) });
		Assert.Equal(10, EconomyController.Get().GetGoldCostForRoomComplete(1));

		// a level 3 hero and an enemy of size 1.75 come out of their prefabs balanced
		InventoryManager.Get().GetItemInfo<HeroItem>("Genie")._SetHeroLevel(3);
		GameObject hero = InventoryManager.Get().GetItemInfo<HeroItem>("Genie").m_heroPrefab.gameObject;
		hero.AddComponent<FlickAttack>(); hero.AddComponent<HealthComponent>(); hero.AddComponent<HeroBalanceTarget>().m_name = "Genie";
		hero = UnityEngine.Object.Instantiate(hero);
		Assert.Equal(new[] { 6, 14, 60, 60 }, new[] { hero.GetComponent<FlickAttack>().m_minDamage, hero.GetComponent<FlickAttack>().m_damage, hero.GetComponent<HealthComponent>().maxHealth, hero.GetComponent<HealthComponent>().currentHealth });
		GameObject enemy = Engine.Prefab("Slime");
		enemy.transform.localScale = new Vector3(1.75f, 1.75f, 1f);
		enemy.AddComponent<FlickAttack>(); enemy.AddComponent<HealthComponent>(); enemy.AddComponent<EnemyBalanceTarget>().m_name = "Slime";
		enemy = UnityEngine.Object.Instantiate(enemy);
		Assert.Equal(new[] { 12, 24, 80 }, new[] { enemy.GetComponent<FlickAttack>().m_minDamage, enemy.GetComponent<FlickAttack>().m_damage, enemy.GetComponent<HealthComponent>().maxHealth });
		Assert.Empty(Engine.Exceptions);
	}
}
