using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameSparks.Core;
using StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Cloud login and sync, analytics, in-app purchases and rewarded ads on the GameSparks, Google Play, IAP and IronSource stand-ins
public class OnlineTests
{
	/// <summary>
	/// Each test starts from an empty scene, backend and ad network, with a store that declines
	/// payment unless a test switches it on.
	/// </summary>
	public OnlineTests() { Engine.Reset(); GSBackend.Reset(); IronSource.Reset(); UnityPurchasing.storePays = false; }

	/// <summary>
	/// World adds the HeroItems in this order, and SetParty(s_heroes) fills the party slots in the
	/// same order.
	/// </summary>
	static readonly string[] s_heroes = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	// An item prefab at the Resources path InventoryManager loads, "InventoryItems/<category>/<name>"
	static T Item<T>(string category, string name, string localisedName = "") where T : InventoryItem
	{
		GameObject prefab = Engine.Prefab(name);
		prefab.AddComponent<GameEventResponder>();
		T item = prefab.AddComponent<T>();
		item.m_localisedName = localisedName;
		Engine.RegisterResource("InventoryItems/" + category + "/" + name, prefab);
		return item;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Only the last event recorded with this key counts, so a repeated event is checked by its
	/// latest data; with no such event Last throws and the test fails.
	/// </summary>
	static JsonNode Sent(string key) { return GSBackend.Recorded.Last(d => d.GetString("key") == key).m_data["data"]; }

	// The kept managers as the first scene holds them: the inventory with the heroes as its children, player info and party,
	// the event bus, and last GameSparksManager, whose Awake logs in
	static GameSparksManager World(RuntimePlatform platform)
	{
		Engine.SetPlatform(platform);
		Item<InventoryItem>("Currency", "Gold");
		Item<InventoryItem>("Consumables", "HealingPotion", "CONSUMABLE_HEALPARTY");
		Item<CollectableItem>("Chests", "Chest");
		// The object stays inactive while its components are added, so their Awake calls run
		// together at SetActive(true), after every manager is attached.
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<InventoryManager>().m_itemCategories = new List<string> { "Currency", "Consumables", "Chests", "Equipment", "Bundles" };
		foreach (string name in s_heroes)
		{
			Hero hero = Engine.Prefab(name).AddComponent<Hero>();
			hero.m_name = name;
			HeroItem item = Add<HeroItem>(name, managers.transform);
			item.m_heroPrefab = hero;
			// Every hero is level 2; the LevelEnd event's heroStats reports this level below.
			item.m_characterLevel = 2;
		}
		managers.AddComponent<HeroParty>();
		managers.AddComponent<PlayerInfo>();
		managers.AddComponent<GameEventBroadcaster>().m_responder = managers.AddComponent<GameEventResponder>();
		GameSparksManager sparks = managers.AddComponent<GameSparksManager>();
		managers.SetActive(true);
		Engine.Run(0.1f);   // the backend's answers arrive over the next frames
		return sparks;
	}

	static void SetParty(params string[] heroes)
	{
		// The party has four slots and this needs four names; extra names are ignored.
		for (int i = 0; i < 4; i++) PlayerInfo.Get().GetComponent<HeroParty>().SetHeroAtIndex(heroes[i], i);
	}

	// On a device Google Play refuses, so GameSparksManager logs in by device; the items gained and used, the player data
	// saved on leaving the end panel, the party and the chest's metadata all come back from the backend into a fresh world
	[Fact]
	public void CloudLoginSyncsItemsPlayerAndPartyIntoAFreshWorld()
	{
		GameSparksManager sparks = World(RuntimePlatform.Android);
		Assert.True(sparks.IsAuthenticated());
		string userId = sparks.userId;
		// This stays null if the callback never comes, and then the assert fails.
		bool? relicLoaded = null;
		sparks.SaveItemMetadataToCloud("Relic", "{}");
		sparks.LoadItemMetadataFromCloud("Relic", ok => relicLoaded = ok);   // cloud metadata of an item this inventory does not hold
		Engine.Run(0.1f);
		Assert.True(relicLoaded);
		InventoryManager inventory = InventoryManager.Get();
		inventory.GiveItem("Gold", 120);
		inventory.GiveItem("HealingPotion", 3);
		// 3 given less 1 used leaves 2, as checked after the reload.
		inventory.RemoveItemAmount("HealingPotion", 1);
		inventory.GiveItem("Chest", 2);
		((CollectableItem)inventory.GetItem("Chest")).CollectItem(3);
		Assert.False(inventory.GiveItem("Dragon", 1));   // no such item: nothing given, nothing sent
		PlayerInfo player = PlayerInfo.Get();
		player.UnlockRoom(4);
		player.currentRoomLevel = 2;
		player.openedRoomChests = 8;
		SetParty("Shaman", "Genie", "HamKnight", "PyroMage");
		sparks.SavePartyDataToCloud();   // no caller in the code: a menu's button would call it
		Engine.Run(5.5f);   // InventoryManager saves the changed items, the chest also to the cloud
		// A snapshot of the chest file holding only collection 3, for the older device below.
		string chestFile = Path.Combine(Application.persistentDataPath, "Inventory", "Chest.dat");
		byte[] olderChest = File.ReadAllBytes(chestFile);
		((CollectableItem)inventory.GetItem("Chest")).CollectItem(5);
		Engine.Run(5.5f);
		Add<AdvertisingManager>("Advertising");
		Add<AppController>("App").m_mainMenuScene = "MainMenu";
		Add<EndGamePanel>("Victory").ReturnToMenu();   // no delayed ads: back to the menu, the player data saved

		// GSBackend is not reset, so the new world logs in as the same user and its items must
		// come from that user's cloud data.
		Engine.Reset();
		sparks = World(RuntimePlatform.Android);
		inventory = InventoryManager.Get();
		player = PlayerInfo.Get();
		HeroParty party = player.GetComponent<HeroParty>();
		Assert.Equal(userId, sparks.userId);
		// GetItemCount gives -1 for an item that was never given.
		Assert.Equal(new[] { 120, 2, 2, -1 }, new[] { "Gold", "HealingPotion", "Chest", "Dragon" }.Select(inventory.GetItemCount));
		Assert.True(((CollectableItem)inventory.GetItem("Chest")).HasCollected(3));
		// UnlockRoom(4) shows as unlockedRooms 4.
		Assert.Equal(new long[] { 4, 2, 8 }, new long[] { player.unlockedRooms, player.currentRoomLevel, player.openedRoomChests });
		Assert.Equal(new[] { "Shaman", "Genie", "HamKnight", "PyroMage" }, new[] { party.m_hero0, party.m_hero1, party.m_hero2, party.m_hero3 }.Select(h => h.m_name));
		Assert.Empty(Engine.Exceptions);

		// a device with an older chest file saves before its chest has synced: the cloud's newer chest is kept, not overwritten
		Engine.Reset();
		Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Inventory"));
		// The older file is written before World, so the new inventory starts from it.
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "Inventory", "Chest.dat"), olderChest);
		World(RuntimePlatform.Android);
		// This runs past the time InventoryManager waits before saving, so a save of the older
		// chest would already have happened.
		Engine.Run(5.5f);
		Assert.True(((CollectableItem)InventoryManager.Get().GetItem("Chest")).HasCollected(5));
		Assert.Empty(Engine.Exceptions);
	}

	// The end of the human's turn, a won battle and an opened chest each send their analytics event with its data
	[Fact]
	public void TurnEndVictoryAndChestSendAnalytics()
	{
		// A fixed seed keeps the random rolls, and so the sent events, the same on every run.
		Engine.Seed(3);
		World(RuntimePlatform.Android);
		SetParty(s_heroes);
		Add<AudioManager>("Audio").m_sharedAudioClips = new AudioClip[0];
		Add<GameCanvas>("GameCanvas");
		GameObject battle = new GameObject("Battle");
		battle.SetActive(false);
		Game game = battle.AddComponent<Game>();
		game.m_turnOrder = new[] { game.m_human = Add<Player>("Human", battle.transform), game.m_enemy = Add<Player>("Enemy", battle.transform) };
		GameObject panel = Engine.Prefab("VictoryPanel");
		panel.AddComponent<Animator>();
		game.m_victoryPanel = panel.AddComponent<EndGamePanel>();
		game.m_victoryPanel.m_victoryBanner = Engine.Prefab("Banner", panel);
		game.m_victoryPanel.m_winTextObject = Engine.Prefab("WinText", panel);
		game.m_victoryPanel.m_coinRewardText = Engine.Prefab("Coins", panel).AddComponent<SuperTextMesh>();
		game.m_victoryPanel.m_coinRewardText.gameObject.AddComponent<TweenText>();
		Room room = Add<Room>("Room", battle.transform);
		// With the minimum equal to the maximum the reward is exactly 40 Gold, so 90 held plus 40
		// earned gives 130.
		room.m_rewards = new[] { new Room.RoomReward { rewardId = "Gold", minAmount = 40, maxAmount = 40 } };
		Character hero = Add<Character>("Genie", room.transform);
		hero.gameObject.AddComponent<Hero>().m_name = "Genie";
		Character enemy = Add<Character>("Goblin", room.transform);
		enemy.gameObject.AddComponent<Enemy>();
		enemy.gameObject.AddComponent<HealthComponent>().m_deathSoundSecondary = new AudioClip[0];
		battle.SetActive(true);
		Engine.Frame();
		Add<BeginGameDelegate>("Intro").BeginGame();   // the room's intro animation calls it
		Engine.Frame();
		InventoryManager.Get().GiveItem("Gold", 90);
		hero.Exhaust();
		Engine.Frame();
		JsonNode turn = Sent("EndTurn");
		// Only Genie stands in the room, so the other three party heroes are reported as dead.
		Assert.Equal("[\"Genie\"] [\"HamKnight\",\"PyroMage\",\"Shaman\"]", turn["survivingHeroes"].ToJsonString() + " " + turn["deadHeroes"].ToJsonString());
		Assert.Equal(new[] { 0, 1, 0, 90 }, new[] { "numberOfTurns", "enemiesInLevel", "enemiesKilled", "currentGold" }.Select(k => (int)turn[k]));

		enemy.GetComponent<HealthComponent>().Kill();
		Engine.Run(0.1f);   // the end-of-turn check, then the end-of-game check
		JsonNode end = Sent("LevelEnd");
		Assert.Equal(new[] { "Win", "Win" }, new[] { "gameState", "levelEndCondition" }.Select(k => (string)end[k]));
		Assert.Equal(40, (int)end["goldEarned"]);
		// The 2 is the character level World gave every hero.
		Assert.Equal(2, (int)end["heroStats"]["Shaman"]);
		Assert.Equal(130, InventoryManager.Get().GetItemCount("Gold"));

		// the chest menu: its open button calls OpenChest only while a chest is owned
		InventoryManager inventory = InventoryManager.Get();
		// Giving and using one chest leaves the Chest item known but at count 0, which is the case
		// the open button must refuse.
		inventory.GiveItem("Chest", 1);
		inventory.RemoveItemAmount("Chest", 1);
		// Sword is the only Equipment item, so the guaranteed first slot of the chest can only be
		// EquipmentSword.
		Item<EquipmentItem>("Equipment", "Sword").m_itemId = "Sword";
		GameObject balance = Engine.Prefab("RoomBalanceController");
		balance.AddComponent<RoomBalanceController>();
		balance.AddComponent<RoomBalanceValues>().m_goldEarnedScale = new Vector2(100f, 1f);
		Engine.RegisterResource("RoomBalanceController", balance);
		balance = Engine.Prefab("ChestBalanceController");
		balance.AddComponent<ChestBalanceController>();
		balance.AddComponent<ChestBalanceValues>();
		Engine.RegisterResource("ChestBalanceController", balance);
		ChestOpenCard card = Engine.Prefab("Card").AddComponent<ChestOpenCard>();
		card.m_itemImage = card.gameObject.AddComponent<Image>();
		card.m_itemDescription = card.gameObject.AddComponent<SuperTextMesh>();
		ChestGeneration chests = Add<Animator>("ChestMenu").gameObject.AddComponent<ChestGeneration>();
		chests.m_uiCanvas = chests.m_chestObject = chests.m_background = chests.gameObject;
		chests.m_openChestButton = Add<Button>("Open");
		chests.m_doneButton = Add<Button>("Done");
		chests.m_closeChestButton = Add<Button>("Close");
		chests.m_fingerTap = Add<Animator>("FingerTap").gameObject;
		Add<Animator>("Hand", chests.m_fingerTap.transform);
		chests.m_unopenedChestText = Add<SuperTextMesh>("Unopened");
		chests.m_unopenedChestTextBox = chests.m_unopenedChestText.gameObject;
		chests.m_items = Enumerable.Range(0, 5).Select(i => new GameObject("Item" + i)).ToArray();
		chests.m_itemBackgroundCards = Enumerable.Repeat(card, 4).ToArray();
		chests.m_coinTextures = new Sprite[5];
		chests.m_consumableTextures = new Sprite[4];
		Engine.Frame();
		chests.m_openChestButton.onClick.Invoke();   // no chest: nothing opens
		Assert.DoesNotContain(GSBackend.Recorded, d => d.GetString("key") == "chestContents");
		inventory.GiveItem("Chest", 1);
		chests.m_openChestButton.onClick.Invoke();
		JsonArray contents = Sent("chestContents")["chestContents"].AsArray();
		Assert.Equal(5, contents.Count);
		Assert.Equal("EquipmentSword", (string)contents[0]);
		Assert.Equal(1, (int)Sent("chestContents")["maxLevelReached"]);
		Assert.True(inventory.GetItemCount("Sword") >= 1);
		SetParty("Genie", "Genie", "Dragon", "Dragon");   // one hero in two slots, two slots empty
		GameSparksManager.Get().FireStartLevelAnalytics();
		// Genie fills two slots but is counted once, with its level 2; the "Dragon" slots have no
		// HeroItem and leave no entry.
		Assert.Equal("{\"Genie\":2}", Sent("LevelStart")["heroStats"].ToJsonString());
		Assert.Empty(Engine.Exceptions);
	}

	static IAPStorePanel Panel(string productId)
	{
		IAPStorePanel panel = Add<IAPStorePanel>(productId);
		panel.m_productId = productId;
		// The labels get an empty product id; the count texts below show they then follow their
		// panel's product.
		Add<SuperTextMesh>("Price", panel.transform).gameObject.AddComponent<IAPPriceLabel>().m_productId = "";
		Add<SuperTextMesh>("Count", panel.transform).gameObject.AddComponent<IAPCountLabel>().m_productId = "";
		Add<Image>("Icon", panel.transform).gameObject.AddComponent<IAPIcon>().m_productId = "";
		return panel;
	}

	// The store lists the configured products with their labels; an unknown product and the unpaid store give nothing;
	// only where the test makes the store pay are the items given, OnSuccessfulPurchase raised and the bundle opened
	[Fact]
	public void StoreGrantsOnlyPaidPurchases()
	{
		World(RuntimePlatform.Android);
		InventoryItem potion = Resources.Load<InventoryItem>("InventoryItems/Consumables/HealingPotion");
		BundleItem bundle = Item<BundleItem>("Bundles", "StarterPack", "CONSUMABLE_ONEOFEACH");
		bundle.m_bundleContents = new List<BundleItem.BundleContents> {
			new BundleItem.BundleContents { bundleItem = potion, itemCountToAdd = 3 },
			new BundleItem.BundleContents { bundleItem = Resources.Load<InventoryItem>("InventoryItems/Currency/Gold"), itemCountToAdd = 100 } };
		Sprite icon = new Sprite();
		GameObject store = new GameObject("Store");
		store.SetActive(false);
		// The store is filled while inactive, so its Awake finds the catalogue.
		store.AddComponent<IAPStoreManager>().m_productCatalouge = new List<IAPStoreManager.IAPProductItemBinding> {
			new IAPStoreManager.IAPProductItemBinding { productId = "potions_5", linkedItem = potion, amountToGive = 5, uiImage = icon },
			new IAPStoreManager.IAPProductItemBinding { productId = "starter_pack", linkedItem = bundle, amountToGive = 1, productType = ProductType.NonConsumable } };
		store.SetActive(true);
		IAPStorePanel potions = Panel("potions_5"), starter = Panel("starter_pack");
		GameObject offer = new GameObject("StarterOffer");
		// The offer is set up while inactive, so DisableIfItemOwned knows its item before it first
		// runs.
		offer.SetActive(false);
		offer.AddComponent<DisableIfItemOwned>().m_item = bundle;
		offer.SetActive(true);
		GameObject offline = Add<EnableIfDisconnected>("Offline").gameObject;
		Engine.Frame();
		Assert.Equal(new[] { "5 x Heal Party", "1 x One of Each" }, new[] { potions, starter }.Select(p => p.GetComponentInChildren<IAPCountLabel>().m_labelText.Text));
		Assert.Equal("", potions.GetComponentInChildren<IAPPriceLabel>().m_priceText.Text);   // the stand-in store has no price metadata
		Assert.Same(icon, potions.GetComponentInChildren<IAPIcon>().m_iconImage.sprite);
		// The backend logged in during World, so the offline notice stays hidden.
		Assert.False(offline.activeSelf);

		int purchases = 0;
		GameEventBroadcaster.StartListening(GameEventTrigger.OnSuccessfulPurchase, (sender, args) => purchases++);
		// gems_100 is not in the catalogue and fails as ProductUnavailable; the potions fail as
		// PaymentDeclined because the store does not pay. Their failure events are recorded in
		// that order.
		Panel("gems_100").Buy();
		potions.Buy();
		InventoryManager inventory = InventoryManager.Get();
		Assert.Equal(-1, inventory.GetItemCount("HealingPotion"));
		Assert.Equal(new[] { "ProductUnavailable", "PaymentDeclined" }, GSBackend.Recorded.Where(d => d.GetString("key") == "IAPFailed").Select(d => (string)d.m_data["data"]["FailureReason"]));
		UnityPurchasing.storePays = true;
		// The finally puts back the declining store even if a Buy throws.
		try { potions.Buy(); starter.Buy(); }
		finally { UnityPurchasing.storePays = false; }
		// 8 potions are the 5 bought plus the bundle's 3; the 100 Gold come from the bundle alone.
		Assert.Equal(new[] { 8, 100, 1 }, new[] { "HealingPotion", "Gold", "StarterPack" }.Select(inventory.GetItemCount));
		// The two failed attempts above did not raise the event.
		Assert.Equal(2, purchases);
		Assert.False(offer.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	static RewardedVideoSpace Ads(RuntimePlatform platform)
	{
		World(platform);
		Add<AdvertisingManager>("Advertising");
		// Both providers serve rewarded videos only; World's platform decides which of them plays.
		List<AdType> rewarded = new List<AdType> { AdType.RewardedVideo };
		PCDummyProvider dummy = Add<PCDummyProvider>("PCDummy");
		dummy.m_activeAdTypes = rewarded;
		// The placement's reward, 50 Gold, is the amount both halves of the ad test expect.
		dummy.m_placments.Add(new PCDummyProvider.AdPlacementDetails { name = "DoubleGold", type = AdType.RewardedVideo, reward = "Gold", rewardAmount = 50 });
		GameObject video = Engine.Prefab("VideoAd");
		// The close button sits at "Panel/CloseButton"; the test presses it by this path, and the
		// VideoAdNoClose prefab lacks it.
		Engine.Prefab("CloseButton", Engine.Prefab("Panel", video)).AddComponent<Button>();
		dummy.m_pcDummyVideoAd = video.AddComponent<Canvas>();
		Add<IronsourceAdProvider>("Ironsource").m_activeAdTypes = rewarded;
		return Space("DoubleGold");
	}

	static RewardedVideoSpace Space(string placement)
	{
		RewardedVideoSpace space = Add<RewardedVideoSpace>(placement);
		space.m_placmentName = placement;
		GameObject offer = Engine.Prefab("Offer");
		Engine.Prefab("Watch", offer).AddComponent<Button>();
		space.m_offerPanelPrefab = offer.AddComponent<CanvasRenderer>();
		return space;
	}

	// the offer panel's button plays the ad
	static void Watch(RewardedVideoSpace space) { space.ShowOffer(); space.GetComponentInChildren<Button>().onClick.Invoke(); }

	// On an editor PCDummyProvider plays an offered video and its reward is given when it is closed (an unlisted placement
	// plays nothing); on a device IronSource gives nothing while no video is available, and the reward once the test makes one
	[Fact]
	public void RewardedVideosRewardOnlyWhenPlayed()
	{
		RewardedVideoSpace space = Ads(RuntimePlatform.WindowsEditor), unlisted = Space("Unlisted");
		Engine.Frame();
		Watch(unlisted);
		Assert.Null(Object.FindObjectOfType<Canvas>());
		Watch(space);
		// The reward waits until the video is closed.
		Assert.Equal(-1, InventoryManager.Get().GetItemCount("Gold"));
		Object.FindObjectOfType<Canvas>().transform.Find("Panel/CloseButton").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(50, InventoryManager.Get().GetItemCount("Gold"));
		PCDummyProvider dummy = Object.FindObjectOfType<PCDummyProvider>();
		Canvas video = dummy.m_pcDummyVideoAd;
		dummy.m_pcDummyVideoAd = Engine.Prefab("VideoAdNoClose").AddComponent<Canvas>();   // a video without its close button is not shown...
		Watch(space);
		Assert.Equal(AdSpace.AdState.Offered, space.adState);
		dummy.m_pcDummyVideoAd = video;   // ...and does not block the next one
		Watch(space);
		Assert.Equal(AdSpace.AdState.Showing, space.adState);

		Engine.Reset();
		space = Ads(RuntimePlatform.Android);
		Engine.Frame();
		Watch(space);
		Assert.Equal(-1, InventoryManager.Get().GetItemCount("Gold"));
		IronSource.MakeRewardedVideoAvailable("DoubleGold", "Gold", 50);
		Watch(space);
		Engine.Frame();   // the video's events come after the call
		Assert.Equal(50, InventoryManager.Get().GetItemCount("Gold"));
		// The first offer fails because no video is available, which records WatchAdFailure
		// between the two offers.
		Assert.Equal(new[] { "WatchAdOffer", "WatchAdFailure", "WatchAdOffer" }, GSBackend.Recorded.Select(d => d.GetString("key") ?? "").Where(k => k.StartsWith("WatchAd")));
		Assert.Equal("Failed to show", (string)Sent("WatchAdFailure")["FailureReason"]);
		Assert.Empty(Engine.Exceptions);
	}
}
