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
	public ProgressTests() { Engine.Reset(); GSBackend.Reset(); }

	static readonly string[] Consumables = { "ChargeAbility", "HealingPotion", "BoostDamage" };

	// What the chest can change: counts (0 when not held) and hero levels
	static Dictionary<string, int> Holdings()
	{
		InventoryManager inventory = InventoryManager.Get();
		Dictionary<string, int> counts = new[] { "Gold", "Chest", "Sword", "Shield", "Ninja" }.Concat(Consumables).ToDictionary(n => n, n => Math.Max(0, inventory.GetItemCount(n)));
		foreach (HeroItem hero in inventory.GetAllItemsOfType<HeroItem>()) counts["level " + hero.name] = hero.heroLevel;
		return counts;
	}

	// The chest screen of the menu scene
	static ChestGeneration ChestScreen()
	{
		GameObject camera = new GameObject("Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>(); camera.AddComponent<Animator>();
		ChestGeneration chest = Ui("ChestScreen").AddComponent<ChestGeneration>();
		Ui("Hand", chest.m_fingerTap = Ui("FingerTap"));
		chest.m_coinTextures = new Sprite[5];
		chest.m_consumableTextures = new Sprite[4];
		chest.m_items = Enumerable.Range(0, 5).Select(i => Ui("Item" + i)).ToArray();
		chest.m_item3DBalls = chest.m_items.Select(item =>
		{
			item.AddComponent<RectTransform>();
			item.GetComponent<Animator>().states.Add("ItemAppear");
			ChestItemAnimation ball = Ui("Ball").AddComponent<ChestItemAnimation>();
			ball.m_itemUiElement = item; ball.m_rocketStartSource = chest.transform;
			ball.gameObject.SetActive(false);
			return ball;
		}).ToArray();
		chest.m_itemBackgroundCards = Enumerable.Range(0, 4).Select(i => Wire(Engine.Prefab("Card" + i).AddComponent<ChestOpenCard>())).ToArray();
		chest.m_chestItemInfoPrefab = Wire(Engine.Prefab("ItemInfo").AddComponent<ChestItemDescription>());
		return Wire(chest);
	}

	// M4: a room's chest killed in battle is given once and not on a replay; the open button uses a chest and adds its five contents
	// (the guaranteed equipment, then weighted rolls) to the inventory as the cards rise into view; with no chest left the button does nothing
	[Fact]
	public void RoomChestsComeOnceAndChestsOpenIntoTheInventory()
	{
		Balance(); Goods();
		Equipment("Sword", 4, EquipmentItem.Rarity.Common, 3);
		Equipment("Shield", 2, EquipmentItem.Rarity.Basic, 0);
		Item<HeroItem>("Ninja", "Heroes");
		Engine.Seed(16);
		Menu(Starters);
		InventoryManager inventory = InventoryManager.Get();

		for (int play = 0; play < 2; play++)
		{
			GameObject room = null;
			Open(() =>
			{
				room = new GameObject("Room");
				Game game = new GameObject("Game").AddComponent<Game>();
				game.transform.SetParent(room.transform);
				game.m_human = game.gameObject.AddComponent<Player>();
				game.m_enemy = game.gameObject.AddComponent<Player>();
				game.m_turnOrder = new[] { game.m_human, game.m_enemy };
				new GameObject("GameCanvas").AddComponent<GameCanvas>().transform.SetParent(room.transform);
				GameObject box = new GameObject("ChestEnemy");
				box.transform.SetParent(room.transform);
				box.AddComponent<GameEventResponder>();
				box.AddComponent<InGameChests>().m_chestId = 3;
			});
			InGameChests roomChest = room.GetComponentInChildren<InGameChests>();
			if (roomChest != null) { roomChest.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnDeath); roomChest.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnDeath); }
			Assert.True(play == 0 ? roomChest != null : roomChest == null);
			Assert.Equal(1, inventory.GetItemCount("Chest"));
			Assert.True(((CollectableItem)inventory.GetItem("Chest")).HasCollected(3));
			UnityEngine.Object.Destroy(room);
			Engine.Frame();
		}

		inventory.GiveItem("Chest");
		ChestGeneration chest = null;
		Open(() => chest = ChestScreen());
		for (int open = 0; open < 3; open++)
		{
			Dictionary<string, int> expected = Holdings();
			chest.m_openChestButton.onClick.Invoke();
			List<string> contents = (List<string>)typeof(ChestGeneration).GetField("m_contents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chest) ?? new List<string>();
			foreach (string c in contents)
			{
				if (c.StartsWith("Equipment")) expected[c.Substring(9)]++;
				else if (c.StartsWith("Coins")) expected["Gold"] += int.Parse(c.Split('_')[2]);
				else if (c.StartsWith("Consumable1OfEach")) foreach (string n in Consumables) expected[n]++;
				else if (c.StartsWith("Consumable")) expected[c.Substring(11)] += c[10] - '0';
				else if (c.StartsWith("HeroLevelUp")) expected["level " + c.Substring(11)]++;
				else expected[c.Substring(10)] = expected["level " + c.Substring(10)] = 1;
			}
			if (open < 2) expected["Chest"]--;
			Assert.Equal(expected, Holdings());
			Assert.Equal(open < 2 ? 5 : 0, contents.Count);
			if (open == 2) break;
			Assert.StartsWith("Equipment", contents[0]);

			chest.PlayItemAppearAnimation();
			Engine.Run(4.5f);
			Assert.All(chest.m_items, item => Assert.True(item.GetComponent<Animator>().currentState == "ItemAppear" && item.GetComponentInChildren<ChestOpenCard>() != null));
			Assert.True(chest.m_closeChestButton.gameObject.activeSelf);
			chest.m_items[0].GetComponentInChildren<ChestOpenCard>().ShowItemInfo();
			ChestItemDescription info = chest.m_uiCanvas.GetComponentInChildren<ChestItemDescription>();
			Assert.Equal("+" + inventory.GetItemInfo<EquipmentItem>(contents[0].Substring(9)).itemDamage, info.m_damageText.text);
			UnityEngine.Object.Destroy(info.gameObject);
			chest.FinishWithChest();
			chest.InvokeCheckChestCount();
			Engine.Frame();
		}
		Assert.Equal(0, inventory.GetItemCount("Chest"));
		Assert.Empty(Engine.Exceptions);
	}
}
