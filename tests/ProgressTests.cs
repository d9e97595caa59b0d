/*
 * Tests of menu and battle progress: chests won in a room and opened on the chest screen, hero
 * training paid in Gold, consumables used in battle, and the hero screens in the menu and in
 * battle. Each test builds its scenes with helpers imported from MetaTests and the local builders
 * here, which create the GameObjects and fill the fields the components read. Time moves only
 * through Engine.Frame and Engine.Run, so each step of a test happens at a known point. Each test
 * checks Engine.Exceptions is empty, so an exception logged by any component during the test makes
 * it fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MetaTests;

public class ProgressTests
{
	/// <summary>
	/// xUnit creates a new instance for every test, so this reset runs before each one.
	/// </summary>
	public ProgressTests() { Engine.Reset(); GSBackend.Reset(); }

	/// <summary>
	/// Holdings counts these three, and the chest decoding below adds one of each for a
	/// Consumable1OfEach entry.
	/// </summary>
	static readonly string[] Consumables = { "ChargeAbility", "HealingPotion", "BoostDamage" };

	// What the chest can change: counts (0 when not held) and hero levels
	static Dictionary<string, int> Holdings()
	{
		InventoryManager inventory = InventoryManager.Get();
		// GetItemCount gives -1 for an item never held, as the other asserts show, so clamping to
		// 0 lets an expected count be raised from 0 and compared the same way whether or not the
		// item exists yet; a fresh Ninja counts as 0, not -1.
		Dictionary<string, int> counts = new[] { "Gold", "Chest", "Sword", "Shield", "Ninja" }.Concat(Consumables).ToDictionary(n => n, n => Math.Max(0, inventory.GetItemCount(n)));
		// Hero levels go into the same dictionary under "level <name>" keys, so one Assert.Equal
		// checks counts and levels together.
		foreach (HeroItem hero in inventory.GetAllItemsOfType<HeroItem>()) counts["level " + hero.name] = hero.heroLevel;
		return counts;
	}

	// The chest screen of the menu scene
	static ChestGeneration ChestScreen()
	{
		GameObject camera = new GameObject("Camera");
		// Unity's Camera.main finds a camera by this tag.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>(); camera.AddComponent<Animator>();
		ChestGeneration chest = Ui("ChestScreen").AddComponent<ChestGeneration>();
		// The FingerTap object is made, stored as m_fingerTap and used as the parent of Hand in
		// one expression.
		Ui("Hand", chest.m_fingerTap = Ui("FingerTap"));
		chest.m_coinTextures = new Sprite[5];
		chest.m_consumableTextures = new Sprite[4];
		// Five item slots, one for each of the five chest contents the open test expects.
		chest.m_items = Enumerable.Range(0, 5).Select(i => Ui("Item" + i)).ToArray();
		chest.m_item3DBalls = chest.m_items.Select(item =>
		{
			item.AddComponent<RectTransform>();
			// The open test waits for each item's Animator to reach this state.
			item.GetComponent<Animator>().states.Add("ItemAppear");
			ChestItemAnimation ball = Ui("Ball").AddComponent<ChestItemAnimation>();
			// Each ball is tied to its own item slot and starts its flight from the chest's
			// transform.
			ball.m_itemUiElement = item; ball.m_rocketStartSource = chest.transform;
			// Balls start hidden; the open test turns on only ball 0 to cover a ball that is
			// already shown.
			ball.gameObject.SetActive(false);
			return ball;
		}).ToArray();
		// Four background cards for five item slots.
		chest.m_itemBackgroundCards = Enumerable.Range(0, 4).Select(i => Wire(Engine.Prefab("Card" + i).AddComponent<ChestOpenCard>())).ToArray();
		chest.m_chestItemInfoPrefab = Wire(Engine.Prefab("ItemInfo").AddComponent<ChestItemDescription>());
		return Wire(chest);
	}

	// A room's chest killed in battle is given once and not on a replay; the open button uses a chest and adds its five contents
	// (the guaranteed equipment, then weighted rolls) to the inventory as the cards rise into view; with no chest left the button does nothing
	[Fact]
	public void RoomChestsComeOnceAndChestsOpenIntoTheInventory()
	{
		Balance(); Goods();
		Equipment("Sword", 4, EquipmentItem.Rarity.Common, 3);
		Equipment("Shield", 2, EquipmentItem.Rarity.Basic, 0);
		Item<HeroItem>("Ninja", "Heroes");
		// A fixed seed makes the weighted chest rolls repeat from run to run.
		Engine.Seed(16);
		Menu(Starters);
		InventoryManager inventory = InventoryManager.Get();
		ChestGeneration empty = null;
		Open(() => empty = ChestScreen());   // a new player's chest screen: no Chest item yet, the open button does nothing
		empty.m_openChestButton.onClick.Invoke();
		// The button used no chest and gave none: the count stays at -1, never held.
		Assert.Equal(-1, inventory.GetItemCount("Chest"));
		Assert.Empty(Engine.Exceptions);

		// The same room is played twice: the first play holds the chest enemy and kills it, the
		// replay must not build it again.
		for (int play = 0; play < 2; play++)
		{
			GameObject room = Battle(scene =>
			{
				GameObject box = new GameObject("ChestEnemy");
				box.transform.SetParent(scene.transform);
				box.AddComponent<GameEventResponder>();
				box.AddComponent<HealthComponent>();
				Child<InfoNode>(box, "Info");
				// The id 3 is what HasCollected(3) checks below.
				box.AddComponent<InGameChests>().m_chestId = 3;
			});
			InGameChests roomChest = room.GetComponentInChildren<InGameChests>();
			if (roomChest != null) { roomChest.GetComponent<HealthComponent>().Damage(10, null); roomChest.GetComponent<HealthComponent>().Kill(); }
			Assert.True(play == 0 ? roomChest != null : roomChest == null);
			// After either play exactly one chest is held, so the replay gave nothing extra.
			Assert.Equal(1, inventory.GetItemCount("Chest"));
			Assert.True(((CollectableItem)inventory.GetItem("Chest")).HasCollected(3));
			// Destroying the room and taking a frame keeps the next Battle from finding this
			// room's objects.
			UnityEngine.Object.Destroy(room);
			Engine.Frame();
		}

		// With the room's chest this makes two, so the three opens below are two real opens and
		// one with none left.
		inventory.GiveItem("Chest");
		ChestGeneration chest = null;
		Open(() => { chest = ChestScreen(); chest.transform.position = new Vector3(0f, -3f, 0f); chest.m_item3DBalls[0].gameObject.SetActive(true); });   // one ball shown from the start
		for (int open = 0; open < 3; open++)
		{
			// The holdings before the open; the decoded contents are then added to this copy.
			Dictionary<string, int> expected = Holdings();
			chest.m_openChestButton.onClick.Invoke();
			// m_contents is private and read by reflection; a null field becomes an empty list so
			// the loop and count checks still run.
			List<string> contents = (List<string>)typeof(ChestGeneration).GetField("m_contents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chest) ?? new List<string>();
			// Each content string is decoded by prefix length: "Equipment" is 9 characters so
			// Substring(9) is the item, "Consumable" is 10 so c[10] is the count digit and
			// Substring(11) the item, e.g. "Consumable2HealingPotion" adds 2 potions;
			// "HeroLevelUp" is 11 characters; Coins adds the third '_' field. Consumable1OfEach
			// must be tested before Consumable, or its name "OfEach" would be looked up and the
			// dictionary indexer would throw.
			foreach (string c in contents)
			{
				if (c.StartsWith("Equipment")) expected[c.Substring(9)]++;
				else if (c.StartsWith("Coins")) expected["Gold"] += int.Parse(c.Split('_')[2]);
				else if (c.StartsWith("Consumable1OfEach")) foreach (string n in Consumables) expected[n]++;
				else if (c.StartsWith("Consumable")) expected[c.Substring(11)] += c[10] - '0';
				else if (c.StartsWith("HeroLevelUp")) expected["level " + c.Substring(11)]++;
				else expected[c.Substring(10)] = expected["level " + c.Substring(10)] = 1;
			}
			// Only the first two opens have a chest to use.
			if (open < 2) expected["Chest"]--;
			Assert.Equal(expected, Holdings());
			// Five contents per real open, none once the chests are gone.
			Assert.Equal(open < 2 ? 5 : 0, contents.Count);
			if (open == 2) break;
			Assert.StartsWith("Equipment", contents[0]);

			// 45 frames of 0.1 s give 4.5 s of simulated time for the balls to fly and the cards
			// to appear.
			chest.PlayItemAppearAnimation();
			for (int frame = 0; frame < 45; frame++) Engine.Frame(0.1f);
			// Reads each ball's private m_rocketControl; one distinct value means every ball
			// shares the same curve.
			Assert.Single(chest.m_item3DBalls.Select(b => typeof(ChestItemAnimation).GetField("m_rocketControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b)).Distinct());   // all fly the same curve
			Assert.All(chest.m_items, item => Assert.True(item.GetComponent<Animator>().currentState == "ItemAppear" && item.GetComponentInChildren<ChestOpenCard>() != null));
			Assert.True(chest.m_closeChestButton.gameObject.activeSelf);
			chest.m_items[0].GetComponentInChildren<ChestOpenCard>().ShowItemInfo();
			ChestItemDescription info = chest.m_uiCanvas.GetComponentInChildren<ChestItemDescription>();
			// The info panel shows the first content's equipment damage with a leading plus sign.
			Assert.Equal("+" + inventory.GetItemInfo<EquipmentItem>(contents[0].Substring(9)).itemDamage, info.m_damageText.text);
			// Removing the panel keeps the next open's GetComponentInChildren from finding this
			// one.
			UnityEngine.Object.Destroy(info.gameObject);
			// Finishing and recounting chests before the next open mirrors the screen's close
			// path.
			chest.FinishWithChest();
			chest.InvokeCheckChestCount();
			Engine.Frame();
		}
		Assert.Equal(0, inventory.GetItemCount("Chest"));
		Assert.Empty(Engine.Exceptions);
	}

	// The training screens beside the hero screens, and the store that sells training slots
	static TrainingManager Training(HeroMenus m)
	{
		IAPStoreManager store = new GameObject("IAPStoreManager").AddComponent<IAPStoreManager>();
		// The store sells one product, linked to the TrainingSlot2 item.
		store.m_productCatalouge = new List<IAPStoreManager.IAPProductItemBinding> { new IAPStoreManager.IAPProductItemBinding { productId = "training_slot_2", linkedItem = Resources.Load<InventoryItem>("InventoryItems/Consumables/TrainingSlot2"), amountToGive = 1 } };
		TrainingManager training = Ui("TrainingManager").AddComponent<TrainingManager>();
		// Manager, sheet and list point at each other both ways, so a button on either screen
		// reaches the training manager.
		training.m_characterSheetManager = m.sheet; training.m_characterSelectionManager = m.list;
		m.list.m_trainingManager = m.sheet.m_trainingManager = training;
		training.m_characterSheetCanvas = m.list.m_characterSheetCanvas;
		training.m_trainingSlots = Enumerable.Range(0, 4).Select(i =>
		{
			TrainingSlot slot = Ui("TrainingSlot" + i).AddComponent<TrainingSlot>();
			// Each slot knows its index and its manager.
			slot.m_slotNumber = i; slot.m_trainingManager = training;
			slot.m_heroImage = Ui("Hero", Ui("Portrait")).GetComponent<Image>();
			(slot.m_heroTimer = Ui("Timer", Ui("TimerBox"))).AddComponent<CountDownToFinishTraining>();
			return Wire(slot);
		}).ToArray();
		// One NoAvailableTrainingSlots object is both the no-free-slot notice and the watch-ad
		// prompts, with one notification per training slot.
		NoAvailableTrainingSlots noSlot = Ui("NoFreeSlot").AddComponent<NoAvailableTrainingSlots>();
		noSlot.m_trainingSlots = training.m_trainingSlots;
		noSlot.m_notifications = Enumerable.Range(0, 4).Select(i => Ui("Notice" + i)).ToArray();
		training.m_noFreeTrainingSlot = training.m_watchAdPrompts = noSlot;
		LevelUpNotificationSpawner levelUps = Ui("LevelUps").AddComponent<LevelUpNotificationSpawner>();
		levelUps.m_trainingManager = training;
		GameObject notice = Engine.Prefab("LevelUpNotification");
		notice.AddComponent<Animator>();
		// The prefab is wired before the spawner copies it, so each copy carries its fields.
		levelUps.m_levelUpNotificationPrefab = Wire(notice.AddComponent<LevelUpNotificationManager>()).gameObject;
		training.m_levelUpNotification = levelUps;
		TrainingSpeedUpController speedUp = Ui("SpeedUp").AddComponent<TrainingSpeedUpController>();
		// A speed-up cuts m_trainingReductionTime of 60 from training.
		speedUp.m_trainingManager = training; speedUp.m_trainingReductionTime = 60;
		Ui("TimeReduction", (speedUp.m_useSpeedupButton = Ui("UseSpeedUp").GetComponent<Button>()).gameObject);
		training.m_trainingSpeedUpController = Wire(speedUp);
		return Wire(training);
	}

	// The level-up button sends a hero to a free training slot for its cost in Gold; with no free slot nothing is taken;
	// once its time has passed (the hero's own timestamp moved an hour back) it levels up and its slot frees; a TrainingSpeedup
	// shortens the time of the others; UpgradeLogManager shows an ability's levels and cost
	[Fact]
	public void HeroesTrainForGoldAndLevelUp()
	{
		Balance(); Goods();
		Menu(Starters);
		InventoryManager inventory = InventoryManager.Get();
		// Two slot items, so slots 0 and 1 are open and 2 and 3 stay locked, as the next assert
		// checks.
		foreach (string item in new[] { "TrainingSlot0", "TrainingSlot1" }) inventory.GiveItem(item);
		// 1000 Gold; two heroes are sent at 100 each, leaving the 800 checked below.
		inventory.GiveItem("Gold", 1000);
		HeroMenus m = null;
		TrainingManager training = null;
		Open(() => training = Training(m = HeroMenu()));
		Assert.Equal(new[] { false, false, true, true }, training.m_trainingSlots.Select(s => s.locked));
		Assert.True(training.m_trainingSlots[2].m_lockedButton.activeSelf);

		// The first hero card opens the sheet on Genie, and the loop below steps through the next
		// two heroes.
		m.list.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
		foreach (string hero in new[] { "Genie", "HamKnight", "PyroMage" })
		{
			Assert.Equal(hero, m.sheet.activeCharacter.name);
			m.sheet.m_levelUpButton.GetComponent<Button>().onClick.Invoke();
			// Both open slots are taken by now, so PyroMage gets a notification and pays nothing.
			if (hero == "PyroMage") Assert.Contains(training.m_noFreeTrainingSlot.m_notifications, n => n.activeSelf);
			training.SetTrainingMenuStatus(false); // the training menu's close button
			// Level-1 training lasts 3000 s (the timer below reads 50:00), so moving Genie's start
			// back 3001 s puts it one second past done.
			if (hero == "Genie") inventory.GetItemInfo<HeroItem>(hero).timeSentToUpgrade -= 3001;
			m.sheet.LoadNextCharacter(); // the sheet's next-hero arrow
		}
		Assert.Equal(800, inventory.GetItemCount("Gold"));
		Assert.Equal(new[] { "Genie", "HamKnight", "", "" }, Enumerable.Range(0, 4).Select(i => PlayerInfo.Get().TrainingSlotGet(i)));
		// PyroMage was never sent, so its timestamp stays 0.
		Assert.Equal(0, inventory.GetItemInfo<HeroItem>("PyroMage").timeSentToUpgrade);

		// One frame lets the manager see Genie's finished training: Genie reaches level 2 and slot
		// 0 frees, while HamKnight stays level 1 in slot 1.
		Engine.Frame();
		HeroItem genie = inventory.GetItemInfo<HeroItem>("Genie"), knight = inventory.GetItemInfo<HeroItem>("HamKnight");
		Assert.Equal(new[] { 2, 1 }, new[] { genie.heroLevel, knight.heroLevel });
		Assert.Equal(new[] { "", "HamKnight" }, new[] { PlayerInfo.Get().TrainingSlotGet(0), training.m_trainingSlots[1].occupied });
		// HamKnight was sent just now, so the timer reads 50:00 or a few seconds less.
		Assert.Matches("^(50:00|49:5[0-9])$", training.m_trainingSlots[1].m_heroTimer.GetComponent<SuperTextMesh>().text);
		LevelUpNotificationManager notice = training.m_levelUpNotification.GetComponentInChildren<LevelUpNotificationManager>();
		Assert.Equal(new[] { "2", "+1" }, new[] { notice.m_currentLevel.text, notice.m_nextLevel.text });
		// Called directly, as the notification's own close would.
		notice.UpdateTrainingManager();

		Assert.Equal(1, inventory.GetItemCount("TrainingSpeedup"));
		// Using the held speed-up finishes HamKnight: level 2, timestamp back to 0, slot 1 free.
		training.m_trainingSpeedUpController.m_useSpeedupButton.onClick.Invoke();
		Engine.Frame();
		Assert.Equal(new[] { 0, 2, 0 }, new[] { inventory.GetItemCount("TrainingSpeedup"), knight.heroLevel, knight.timeSentToUpgrade });
		Assert.Equal("", PlayerInfo.Get().TrainingSlotGet(1));
		// a hero whose training outlived its slot (the hero list puts it back in a free one) frees that slot when the tutorial's button finishes it
		HeroItem pyro = inventory.GetItemInfo<HeroItem>("PyroMage");
		// PyroMage is marked as in training 3001 s ago without being in any slot.
		pyro.upgradeType = HeroItem.UpgradeType.CharacterLevel; pyro.timeSentToUpgrade = TrainingManager.GetCurrentTimestamp() - 3001;
		notice.UpdateTrainingManager();
		// Refreshing the hero list puts PyroMage back into the free slot 0.
		m.list.UpdateHeroInfo();
		Assert.Equal("PyroMage", PlayerInfo.Get().TrainingSlotGet(0));
		training.FinishCharacterTraining();
		Assert.Equal(new[] { 2, 0 }, new[] { pyro.heroLevel, pyro.timeSentToUpgrade });
		Assert.Equal("", PlayerInfo.Get().TrainingSlotGet(0));

		m.sheet.LoadCharacterSheet("Genie");
		m.sheet.m_passiveInfoButton.GetComponent<Button>().onClick.Invoke();
		UpgradeLogManager log = m.sheet.m_upgradeLog.GetComponent<UpgradeLogManager>();
		// Genie's upgrade log shows a cost of 200, level 1, and "???" for level 3, which is not
		// reached.
		Assert.Equal(new[] { "200", "1", "???" }, new[] { log.m_upgradeCost.GetComponent<SuperTextMesh>().text, log.m_upgradeLevel.GetComponent<Text>().text, log.m_levels[2].transform.Find("LevelUpText").GetComponent<SuperTextMesh>().text });
		Assert.Empty(Engine.Exceptions);

		// a new run on the same saves and cloud: the used speed-up stays used, and Genie's finished training stays finished
		int completed = genie.timeCompletedUpgrade;
		// Time runs on before the reset so work still pending in this run happens first.
		Engine.Run(5.1f);
		string folder = Application.persistentDataPath;
		Engine.Reset();
		// Keeping the same data folder lets the new run read the files the first run saved.
		Engine.SetPersistentDataPath(folder);
		Goods();
		Menu(Starters);
		Engine.Run(0.1f);
		Assert.Equal(0, InventoryManager.Get().GetItemCount("TrainingSpeedup"));
		genie = InventoryManager.Get().GetItemInfo<HeroItem>("Genie");
		// A copy started 60 s before Genie's recorded completion, with an upgrade still set, must
		// not restart the training.
		genie.LoadDataIntoItem("{\"timeSentToUpgrade\":" + (completed - 60) + ",\"upgradeType\":1}");   // an older cloud copy
		Assert.Equal(HeroItem.UpgradeType.None, genie.upgradeType);
	}

	// A hero prefab made ready for battle: a character with health, a flick attack, an ability charge, physics and its nodes
	static void Fighter(string name)
	{
		// Components go on the HeroItem's hero prefab, so every copy spawned in battle carries
		// them.
		GameObject hero = Resources.Load<HeroItem>("InventoryItems/Heroes/" + name).m_heroPrefab.gameObject;
		// AddComponent(Type) adds each part in this order.
		foreach (Type part in new[] { typeof(GameEventResponder), typeof(Character), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HealthComponent), typeof(FlickAttack), typeof(MovementComponent), typeof(AbilityChargeComponent), typeof(TouchResponder), typeof(FlickController), typeof(FaceMoveDirection), typeof(HeroBalanceTarget) }) hero.AddComponent(part);
		hero.GetComponent<HeroBalanceTarget>().m_name = name;
		hero.GetComponent<FaceMoveDirection>().m_rotationTarget = hero.transform;
		Engine.Prefab("Head", hero).AddComponent<HeadNode>();
		Engine.Prefab("Weapon", hero).AddComponent<WeaponNode>();
	}

	// A battle room as its scene holds it, under one root: the Game with its two Players, the GameCanvas, the Room with a spawn point per party hero
	static GameObject Battle(Action<GameObject> more, params int[] initialDamage)
	{
		GameObject text = Engine.Prefab("CombatText");
		text.AddComponent<TMPro.TextMeshPro>(); text.AddComponent<MeshRenderer>();
		// The combat text prefab is registered as a resource under its name.
		Engine.RegisterResource("CombatText", text.AddComponent<CombatTextAdditive>());
		GameObject scene = null;
		Open(() =>
		{
			scene = new GameObject("Battle");
			Game game = Child<Game>(scene, "Game");
			game.m_human = Child<Player>(scene, "HumanPlayer");
			game.m_enemy = Child<Player>(scene, "EnemyPlayer");
			game.m_turnOrder = new[] { game.m_human, game.m_enemy };
			Child<GameCanvas>(scene, "GameCanvas");
			Room room = Child<Room>(scene, "Room");
			// One spawn point per initialDamage value, 3 units apart, each for party index i;
			// Battle(..., 0, 30) puts the second hero in 30 down.
			for (int i = 0; i < initialDamage.Length; i++)
			{
				HeroSpawnPoint spawn = Child<HeroSpawnPoint>(room.gameObject, "HeroSpawnPoint" + i);
				spawn.transform.localPosition = new Vector3(3 * i, 0, 0);
				spawn.m_partyMemberIndex = i; spawn.m_initialDamage = initialDamage[i];
			}
			// The test's own objects are added under the same root, so destroying the root removes
			// them too.
			more(scene);
		});
		// One frame lets the new objects run their startup before the test reads them.
		Engine.Frame();
		return scene;
	}

	/// <summary>
	/// Like creating a GameObject with a component, but always under the given parent.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	// The consumable buttons charge every ability, heal the party and boost its damage, each using one item up; with none left nothing happens;
	// ConsumableManager does the same for healing and boosting
	[Fact]
	public void ConsumablesApplyInBattleAndAreUsedUp()
	{
		Balance(); Goods();
		Menu(Starters);
		foreach (string hero in new[] { "Genie", "HamKnight" }) Fighter(hero);
		HeroParty party = PlayerInfo.Get().GetComponent<HeroParty>();
		party.SetHeroAtIndex("Genie", 0); party.SetHeroAtIndex("HamKnight", 1);
		InventoryManager inventory = InventoryManager.Get();
		foreach (string item in Consumables) inventory.GiveItem(item);
		GameObject boost = Engine.Prefab("DamageBoost");
		BonusDamageBuff buff = boost.AddComponent<BonusDamageBuff>();
		// The boost lasts until the end of the player's turn is broadcast.
		buff.m_responderSource = DurationEffect.ResponderSource.Broadcast; buff.m_endTrigger = GameEventTrigger.OnEndPlayerTurn;
		Dictionary<string, UseConsumableButton> buttons = null;
		ConsumableManager manager = null;
		Battle(scene =>
		{
			buttons = Consumables.ToDictionary(n => n, n =>
			{
				UseConsumableButton button = Ui(n + "Button").AddComponent<UseConsumableButton>();
				button.m_consumableItemPrefab = Resources.Load<InventoryItem>("InventoryItems/Consumables/" + n);
				button.m_damageBoostPrefab = boost;
				return button;
			});
			manager = Wire(Ui("ConsumableManager").AddComponent<ConsumableManager>());
			manager.m_damageBoostPrefab = boost;
			// The rewarded-video panel parts are found by name; the accept button is looked up
			// below.
			Ui("RWAnimateIn", Ui("RWPanel")).AddComponent<PositionAnimation>(); Ui("RewardedVideoText"); Ui("AcceptRWInvite");
		}, 0, 30);
		Character[] heroes = Game.Get().humanPlayer.characters.ToArray();
		Assert.Equal(new[] { "Genie", "HamKnight" }, heroes.Select(h => h.name));
		HealthComponent knight = heroes[1].GetComponent<HealthComponent>();
		// 50 max health less the 30 initial damage gives 20.
		Assert.Equal(new[] { 50, 20 }, new[] { knight.maxHealth, knight.currentHealth });

		buttons["ChargeAbility"].UseConsumable();
		Assert.All(heroes, h => Assert.Equal(100f, h.GetComponent<AbilityChargeComponent>().chargeCurrent));
		buttons["HealingPotion"].UseConsumable();
		// The potion takes HamKnight from 20 to 45.
		Assert.Equal(45, knight.currentHealth);
		knight.Damage(20, null);
		buttons["HealingPotion"].UseConsumable();
		// The one potion is already used: 45 less 20 is 25, and this press changes nothing.
		Assert.Equal(25, knight.currentHealth);
		buttons["BoostDamage"].UseConsumable();
		Engine.Frame();
		// After the boost each hero's flick damage is 18.
		Assert.All(heroes, h => Assert.Equal(18, h.GetComponent<FlickAttack>().damage));
		Assert.All(Consumables, n => Assert.Equal(0, inventory.GetItemCount(n)));
		Assert.Equal(new[] { "0", "0" }, new[] { buttons["HealingPotion"].GetComponent<SuperTextMesh>().text, buttons["BoostDamage"].GetComponent<SuperTextMesh>().text });
		Assert.False(buttons["HealingPotion"].GetComponent<Button>().interactable);

		inventory.GiveItem("HealingPotion"); inventory.GiveItem("BoostDamage");
		// The count label and button state are refreshed by hand after giving items outside the
		// buttons.
		buttons["HealingPotion"].SetConsumableCount();
		Assert.True(buttons["HealingPotion"].GetComponent<Button>().interactable);
		// Index 0 heals and index 2 boosts; the second 0 finds no potion left.
		manager.SpendConsumable(0);
		manager.SpendConsumable(2);
		manager.SpendConsumable(0);
		Engine.Frame();
		Assert.Equal(45, knight.currentHealth);
		Assert.Equal(new[] { 0, 0 }, new[] { inventory.GetItemCount("HealingPotion"), inventory.GetItemCount("BoostDamage") });
		// The second boost raises flick damage from 18 to 32.
		Assert.All(heroes, h => Assert.Equal(32, h.GetComponent<FlickAttack>().damage));
		// none left: each try offers the panel again, and its accept gives only the last one tried, once
		manager.SpendConsumable(0); manager.SpendConsumable(0); manager.SpendConsumable(2);
		// Three tries with nothing held; the accept gives only the last tried, the boost, once:
		// health stays 45 and each hero holds a third buff.
		GameObject.Find("AcceptRWInvite").GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		Assert.Equal(45, knight.currentHealth);
		Assert.All(heroes, h => Assert.Equal(3, h.GetComponentsInChildren<BonusDamageBuff>().Length));
		Assert.Empty(Engine.Exceptions);
	}

	// The hero list shows owned heroes with their stats and unowned ones with a buy button, and the buy screen; the character sheet
	// shows a hero's stats, costs and equipment and steps to the next and previous hero; the Mimic slots copy a hero card and an item;
	// in battle HeroStatusPanel and InGameCharacterSheet show a party hero, and CharacterReadyHandCursor points at the ready heroes
	[Fact]
	public void HeroScreensShowHeroesInTheMenuAndInBattle()
	{
		Balance(); Goods();
		Equipment("Sword", 4, EquipmentItem.Rarity.Common, 3);
		Item<HeroItem>("Ninja", "Heroes");
		Menu(Starters);
		foreach (string hero in new[] { "Genie", "HamKnight", "Ninja" }) Fighter(hero);
		InventoryManager inventory = InventoryManager.Get();
		HeroItem genie = inventory.GetItemInfo<HeroItem>("Genie");
		// Level 3 and this colour are what the list, sheet and battle panels must show.
		genie._SetHeroLevel(3);
		genie.m_heroColour = new Color32(200, 10, 10, 255);
		inventory.GiveItem("Sword", 2);
		// Sword in slot 0, so only the first equipment slot shows an image.
		genie.EquipItem0("Sword");
		HeroMenus m = null;
		Open(() =>
		{
			IAPStoreManager store = new GameObject("IAPStoreManager").AddComponent<IAPStoreManager>();
			store.m_productCatalouge = new List<IAPStoreManager.IAPProductItemBinding> { new IAPStoreManager.IAPProductItemBinding { productId = "hero_Ninja", linkedItem = Resources.Load<InventoryItem>("InventoryItems/Heroes/Ninja"), amountToGive = 1 } };
			m = HeroMenu();
		});
		Func<Transform, string, string> text = (card, part) => card.Find(part).GetComponent<SuperTextMesh>().text;
		// Card 0 is Genie and card 4 the unowned Ninja.
		Transform first = m.list.transform.GetChild(0), last = m.list.transform.GetChild(4);
		Assert.Equal(new[] { "3", "17", "60" }, new[] { text(first, "CharacterLevel"), text(first, "CharacterStrength"), text(first, "CharacterHP") });
		Assert.Equal(new[] { "???", "???" }, new[] { text(last, "CharacterStrength"), text(last, "CharacterHP") });
		Assert.Equal(new[] { false, true }, new[] { first.Find("BuyNowButton").gameObject.activeSelf, last.Find("BuyNowButton").gameObject.activeSelf });
		// Ninja is the only hero not owned.
		Assert.Equal(1, m.list.unownedHeroes);

		last.GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Ninja", m.buy.activeHero.name);
		Assert.True(m.buy.m_unownedHeroContainer.activeSelf && m.buy.m_purchaseButton.gameObject.activeSelf);
		// The hero shown on the buy screen cannot be flicked.
		Assert.False(m.buy.m_heroContainer.GetComponentInChildren<FlickController>().enabled);
		// (the unowned hero's HeroBalanceTarget finds no HeroItem in its Awake: logged, as Unity would, and the screen goes on)
		Assert.IsType<NullReferenceException>(Assert.Single(Engine.Exceptions));
		// Clearing the expected exception lets the later Assert.Empty check only what happens
		// after this point.
		Engine.Exceptions.Clear();
		m.buy.CloseMenu();
		Engine.Frame();
		// Closing the buy screen removes the hero from its container after a frame.
		Assert.Null(m.buy.m_heroContainer.GetComponentInChildren<Hero>());

		first.GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		CharacterSheetManager sheet = m.sheet;
		// Sheet texts for Genie: level 3, then its level, passive and active upgrade costs.
		Assert.Equal(new[] { "3", "300", "200", "100" }, new[] { sheet.m_characterLevel, sheet.m_nextLevelUnlockCost, sheet.m_passiveNextLevelCost, sheet.m_activeNextLevelCost }.Select(o => o.GetComponent<SuperTextMesh>().text));
		Assert.Equal(new[] { "17", "60" }, new[] { sheet.m_currentStrength.GetComponent<Text>().text, sheet.m_currentHealth.GetComponent<Text>().text });
		Assert.Equal(new[] { true, false }, new[] { sheet.m_item0, sheet.m_item1 }.Select(slot => slot.transform.GetChild(2).GetComponent<Image>().enabled));
		// Next from Genie is HamKnight; previous twice goes back to Genie and then wraps past the
		// start to Shaman.
		sheet.LoadNextCharacter();
		Assert.Equal("HamKnight", sheet.activeCharacter.name);
		sheet.LoadPreviousCharacter();
		sheet.LoadPreviousCharacter();
		Assert.Equal("Shaman", sheet.activeCharacter.name);

		// A copy of the list's card panel, so the Mimic slot fills it like a list card.
		MimicCharacterSlot heroCard = UnityEngine.Object.Instantiate(m.list.m_panel).AddComponent<MimicCharacterSlot>();
		MimicItemSlot itemCard = Ui("ItemCard").AddComponent<MimicItemSlot>();
		Ui("ItemImage", itemCard.gameObject); Ui("ItemCount", Ui("ItemCountBackground", itemCard.gameObject));
		Engine.Frame();
		// The copied card shows Genie's strength of 17.
		Assert.Equal("17", text(heroCard.transform, "CharacterStrength"));
		Assert.Equal("1", itemCard.transform.Find("ItemCountBackground/ItemCount").GetComponent<Text>().text);

		HeroParty party = PlayerInfo.Get().GetComponent<HeroParty>();
		// Two party heroes, so only two of the three status panels should show.
		party.SetHeroAtIndex("Genie", 0); party.SetHeroAtIndex("HamKnight", 1);
		HeroStatusPanel[] panels = null;
		InGameCharacterSheet heroSheet = null;
		Battle(scene =>
		{
			panels = Enumerable.Range(0, 3).Select(i =>
			{
				HeroStatusPanel panel = Ui("HeroStatus" + i).AddComponent<HeroStatusPanel>();
				foreach (string part in new[] { "Portrait", "DeathMask", "Backing", "Ability", "CardGradient" }) Ui(part, panel.gameObject);
				panel.m_index = i;
				return panel;
			}).ToArray();
			heroSheet = Ui("InGameCharacterSheet").AddComponent<InGameCharacterSheet>();
			foreach (string part in new[] { "CharacterClass", "Health", "AttackStrength", "Portrait", "ActiveAbilityHeader", "ActiveAbilityDescription", "PassiveAbilityHeader", "PassiveAbilityDescription" }) Ui(part, heroSheet.gameObject);
			panels[0].m_characterSheet = panels[1].m_characterSheet = heroSheet;
			CharacterReadyHandCursor hand = GameObject.Find("HumanPlayer").AddComponent<CharacterReadyHandCursor>();
			hand.m_flickNotificationPrefab = Engine.Prefab("Hand");
			hand.m_initialWaitTime = 1f;
		}, 0, 0);
		Assert.Equal(new[] { true, true, false }, panels.Select(p => p.gameObject.activeSelf));
		Assert.Equal(new[] { "Genie", "HamKnight" }, panels.Take(2).Select(p => p.targetHero.name));
		Assert.Same(genie.m_heroPrefab.m_portraitImage, panels[0].transform.Find("Portrait").GetComponent<Image>().sprite);
		Assert.Equal((Color)genie.m_heroColour, panels[0].transform.Find("CardGradient").GetComponent<Image>().color);
		Assert.False(heroSheet.gameObject.activeSelf);
		panels[1].OnCharacterSheetButtonPressed();
		Assert.True(heroSheet.gameObject.activeSelf);
		// "50\\50" is the C# escape for the text 50\50, current over max health.
		Assert.Equal(new[] { "Ham Knight", "50\\50", "10" }, new[] { "CharacterClass", "Health", "AttackStrength" }.Select(part => heroSheet.transform.Find(part).GetComponent<Text>().text));

		// 16 frames of 0.1 s pass the 1 s initial wait, and each ready hero gets exactly one Hand
		// object.
		for (int frame = 0; frame < 16; frame++) Engine.Frame(0.1f);
		Assert.All(Game.Get().humanPlayer.characters, hero => Assert.Single(hero.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Hand")));

		// a hand cursor that starts in the enemy's turn points at the ready heroes once that turn ends
		GameObject human = GameObject.Find("HumanPlayer");
		CharacterReadyHandCursor early = human.GetComponent<CharacterReadyHandCursor>();
		UnityEngine.Object.Destroy(early);
		// The new cursor is added while the enemy's turn is current.
		Game.Get().m_currentPlayerIndex = 1;
		CharacterReadyHandCursor late = human.AddComponent<CharacterReadyHandCursor>();
		// The destroyed component's fields stay readable from managed code, so its prefab is
		// reused.
		late.m_flickNotificationPrefab = early.m_flickNotificationPrefab;
		late.m_initialWaitTime = 1f;
		// The cursor waits through the enemy's turn; the turn is then set back and its end
		// broadcast.
		for (int frame = 0; frame < 16; frame++) Engine.Frame(0.1f);
		Game.Get().m_currentPlayerIndex = 0;
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnEndEnemyTurn);
		for (int frame = 0; frame < 12; frame++) Engine.Frame(0.1f);
		// Each hero now has the earlier hand and the new one.
		Assert.All(Game.Get().humanPlayer.characters, hero => Assert.Equal(2, hero.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Hand"))));

		// a panel set to another hero of the scene shows it under its own name, and no longer the death of the one before
		Character knightInBattle = Game.Get().humanPlayer.characters.Single(c => c.name == "HamKnight");
		// Panel 1 now follows Genie, so HamKnight's death must not darken its portrait.
		panels[1].FindHeroInScene("Genie");
		Assert.Equal(new[] { "Genie", "Genie" }, panels.Take(2).Select(p => p.targetHero.name));
		Assert.Equal((Color)genie.m_heroColour, panels[1].transform.Find("CardGradient").GetComponent<Image>().color);
		knightInBattle.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnDeath, knightInBattle.gameObject);
		Assert.True(panels[1].transform.Find("Portrait").gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}
}
