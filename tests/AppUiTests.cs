using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AppUiTests
{
	public AppUiTests() { Engine.Reset(); }

	static readonly string[] s_heroes = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	static GameObject Go(string name, Object parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent is GameObject ? ((GameObject)parent).transform : ((Component)parent).transform);
		return go;
	}
	static T Add<T>(string name, Object parent = null) where T : Component { return Go(name, parent).AddComponent<T>(); }
	static AudioClip Clip(string name, float length) { return new AudioClip(length) { name = name }; }
	static Animator Anim(GameObject go, params string[] states) { Animator a = go.AddComponent<Animator>(); a.states.AddRange(states); return a; }
	static List<AudioSource> Sounds(AudioClip clip) { return Object.FindObjectsOfType<AudioSource>().Where(s => s.clip == clip && s.isPlaying).ToList(); }

	static T Item<T>(GameObject inventory, string name, int amount) where T : InventoryItem
	{
		GameObject go = Go(name, inventory);
		go.AddComponent<GameEventResponder>();
		T item = go.AddComponent<T>();
		item.m_currentAmount = amount;
		return item;
	}

	// The app's lasting managers as the first scene holds them: camera, PlayerInfo with its party and the cloud, inventory (heroes, Gold, Chest, TrainingSlots)
	static void Managers(int gold, int chests)
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		GameObject player = Go("PlayerInfo"), inventory = Go("InventoryManager");
		HeroParty party = player.AddComponent<HeroParty>();
		player.AddComponent<PlayerInfo>();
		player.AddComponent<GameSparksManager>().m_currencyItemNames = new string[0];
		for (int i = 0; i < s_heroes.Length; i++)
		{
			Hero hero = Engine.Prefab(s_heroes[i]).AddComponent<Hero>();
			hero.m_name = s_heroes[i];
			party.SetHero(i, hero);
			HeroItem item = Item<HeroItem>(inventory, s_heroes[i], 1);
			item.m_heroPrefab = hero;
			item.m_characterLevel = item.m_activeAbilityLevel = item.m_passiveAbilityLevel = 1;
			item.m_equipmentSlot0 = item.m_equipmentSlot1 = "None";
		}
		Item<InventoryItem>(inventory, "Gold", gold);
		Item<CollectableItem>(inventory, "Chest", chests);
		Item<InventoryItem>(inventory, "TrainingSlots", 1);
		inventory.AddComponent<InventoryManager>().m_itemCategories = new List<string> { "Heroes", "Equipment" };
	}

	static MenuPreloadChild Menu(string name)
	{
		MenuPreloadChild menu = Add<MenuPreloadChild>(name);
		menu.m_sceneContents = Go("Contents", menu);
		return menu;
	}

	// A battle room as its scene holds it: camera, event bus, audio, Game with its players, Room with a puck and its flip board,
	// the settings menu, in-game menus and a looping sound
	static void Battle()
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		GameObject bus = Go("GameEventBroadcaster");
		bus.AddComponent<GameEventBroadcaster>().m_responder = bus.AddComponent<GameEventResponder>();
		Add<AppController>("AppController").m_mainMenuScene = "MainMenu";
		Add<AudioManager>("AudioManager").m_sharedAudioClips = new[] { Clip("unexhaust", 0.5f) };
		Add<GameCanvas>("GameCanvas");
		Game game = Add<Game>("Game");
		game.m_human = Add<Player>("Human", game);
		game.m_enemy = Add<Player>("Enemy", game);
		game.m_turnOrder = new[] { game.m_human, game.m_enemy };
		Add<BeginGameDelegate>("Intro");
		Room room = Add<Room>("Room");
		room.m_rewards = new Room.RoomReward[0];
		GameObject puck = Go("Puck", room);
		puck.AddComponent<Rigidbody2D>();
		puck.AddComponent<CircleCollider2D>();
		AudioPlayer burning = puck.AddComponent<AudioPlayer>();
		burning.m_audioClip = Clip("Burning", 1f); burning.m_loopAudio = burning.m_playAudioOnStart = true;
		AnimationQueue flipBoard = Add<AnimationQueue>("QueueFlipBoard", room);
		flipBoard.m_playAnimationOnStart = false;
		var restart = new AnimationQueue.AnimationQueueStruct { startTimeDelay = 0.5f, scaleIntensity = -1f, unityEvent = new UnityEngine.Events.UnityEvent() };
		restart.unityEvent.AddListener(() => AppController.Get().RestartRoom());
		flipBoard.m_animationQueue = new List<AnimationQueue.AnimationQueueStruct> { restart };
		GameSettingsMenu settings = Add<GameSettingsMenu>("Settings");
		settings.m_settingsPanel = Go("Panel", settings);
		settings.m_settingsButton = Add<Button>("SettingsButton", settings);
		settings.m_settingsPanelAnimator = Anim(settings.m_settingsPanel, "PanelIn", "PanelOut", "Showing");
		settings.m_fadeOverlayAnimator = Anim(Go("Overlay", settings), "OverlayIn", "OverlayOut", "Idle");
		settings.m_panelInAnimationName = "PanelIn"; settings.m_panelOutAnimationName = "PanelOut"; settings.m_showingStateName = "Showing";
		settings.m_overlayInAnimationName = "OverlayIn"; settings.m_overlayOutAnimationName = "OverlayOut"; settings.m_overlayIdleStateName = "Idle";
		settings.m_settingsPanel.SetActive(false);
		Add<InGameMenus>("InGameMenus");
	}

	static void Scenes()
	{
		Engine.RegisterScene("MainMenu", () =>
		{
			Managers(100, 1);
			Add<AppController>("AppController").m_mainMenuScene = "MainMenu";
			Anim(Go("Fade", Add<TransitionManager>("TransitionManager")), "TransitionFadeIn", "TransitionFadeOut");
			Add<MenuPreloadManager>("MenuPreloadManager").m_menuScenesStrings = new List<string> { "Shop" };
			Go("Play", Menu("MainMenuRoot").m_sceneContents).AddComponent<StartBattle>();
		});
		Engine.RegisterScene("Shop", () => Go("Levels", Menu("ShopRoot").m_sceneContents).AddComponent<SceneLoadDelegate>().m_sceneName = "LevelSelect");
		Engine.RegisterScene("Battle", Battle);
		Engine.RegisterScene("LevelSelect", () => Add<InGameMenus>("Back"));
	}

	// U1: the menus switch through the preloader; the battle starts, pauses, restarts through its flip board, quits through
	// the fade to the main menu; the level select unpauses; the lasting managers stay single
	[Fact]
	public void ScenesFlowThroughMenusBattleRestartAndFade()
	{
		Scenes();
		SceneManager.LoadScene("MainMenu");
		Engine.Run(0.1f);
		MenuPreloadChild main = GameObject.Find("MainMenuRoot").GetComponent<MenuPreloadChild>(), shop = GameObject.Find("ShopRoot").GetComponent<MenuPreloadChild>();
		Assert.True(main.m_sceneContents.activeSelf && !shop.m_sceneContents.activeSelf);
		main.GoToScene("Nowhere");
		Assert.True(main.m_sceneContents.activeSelf);
		main.GoToScene("Shop");
		Assert.True(!main.m_sceneContents.activeSelf && shop.m_sceneContents.activeSelf);
		Assert.Equal("Shop", SceneManager.GetActiveScene().name);
		shop.GoToScene("MainMenu");
		AppController app = AppController.Get();

		Object.FindObjectOfType<StartBattle>().Battle();
		Engine.Frame();
		Object.FindObjectOfType<BeginGameDelegate>().BeginGame();
		Assert.Equal(Game.State.InProgress, Game.Get().state);
		GameSettingsMenu settings = Object.FindObjectOfType<GameSettingsMenu>();
		AudioClip burning = Object.FindObjectOfType<AudioPlayer>().m_audioClip;
		settings.Show();
		Engine.Run(1f);
		Assert.True(app.IsPaused() && Time.timeScale == 0f && settings.m_settingsPanel.activeSelf && !settings.m_settingsButton.interactable);
		Assert.Equal("PanelIn", settings.m_settingsPanelAnimator.currentState);
		Assert.Empty(Sounds(burning));
		settings.Hide();
		Assert.True(settings.m_settingsButton.interactable);
		Room room = Room.Get();
		settings.RestartLevel();
		Assert.True(!app.IsPaused() && Time.timeScale == 1f && !settings.m_settingsPanel.activeSelf);
		Assert.Single(Sounds(burning));
		Engine.Run(0.3f);
		Assert.True(room == Room.Get());
		Assert.True(Engine.RunUntil(() => Room.Get() != room, 1f));
		Assert.Equal(Game.State.NotStarted, Game.Get().state);

		Engine.Frame();
		settings = Object.FindObjectOfType<GameSettingsMenu>();
		Rigidbody2D puck = Object.FindObjectOfType<Rigidbody2D>();
		settings.QuitLevel();
		Assert.True(puck.isKinematic && !puck.GetComponent<Collider2D>().enabled);
		Animator fade = TransitionManager.Get().GetComponentInChildren<Animator>();
		Assert.Equal("TransitionFadeIn", fade.currentState);
		Assert.Equal("Battle", SceneManager.GetActiveScene().name);
		TransitionManager.Get().EndTransition();
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal("TransitionFadeOut", fade.currentState);
		Engine.Run(0.1f);
		Assert.True(Room.Get() == null && AppController.Get() == app);
		Assert.Single(Object.FindObjectsOfType<InventoryManager>());
		Assert.Single(Object.FindObjectsOfType<TransitionManager>());

		app.SetPaused(true);
		GameObject.Find("MainMenuRoot").GetComponent<MenuPreloadChild>().GoToScene("Shop");
		Object.FindObjectOfType<SceneLoadDelegate>().LoadScene();
		Assert.True(!app.IsPaused() && Time.timeScale == 1f);
		Object.FindObjectOfType<InGameMenus>().TransitionToMainMenu();
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		TransitionManager.Get().EndTransition();
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Empty(Engine.Exceptions);
	}

	// Balance prefabs in Resources: every upgrade costs 100 x level, every hero at factor 1
	static void Balance()
	{
		GameObject upgrades = Engine.Prefab("UpgradeBalanceController"), heroes = Engine.Prefab("HeroBalanceController");
		upgrades.AddComponent<UpgradeBalanceController>();
		heroes.AddComponent<HeroBalanceController>();
		foreach (string name in new[] { "Stats", "Active", "Passive" })
		{
			UpgradeBalanceValues values = upgrades.AddComponent<UpgradeBalanceValues>();
			values.m_name = name; values.m_levelCost = new Vector2(100f, 1f); values.m_levelTime = new[] { 60 };
		}
		foreach (string hero in s_heroes) heroes.AddComponent<HeroBalanceValues>().m_name = hero;
		Engine.RegisterResource("UpgradeBalanceController", upgrades);
		Engine.RegisterResource("HeroBalanceController", heroes);
	}

	static GameObject Notice(string name)
	{
		GameObject notice = Go(name);
		Go("Label", notice).AddComponent<SuperTextMesh>();
		return notice;
	}

	// U2: the main menu counts unopened chests and trainable heroes and follows them; item displays, level and room labels,
	// version, level-gated objects, the wait overlay, notices and contextual feedback show and follow their values
	[Fact]
	public void MenuLabelsShowAndFollowTheirValues()
	{
		Balance();
		Managers(0, 2);
		PlayerInfo player = PlayerInfo.Get();
		player.UnlockRoom(5);
		player.SetCurrentRoomIndex(2);
		HeroItem veteran = InventoryManager.Get().GetItem("Shaman") as HeroItem;
		veteran.m_characterLevel = 20; veteran.m_activeAbilityLevel = veteran.m_passiveAbilityLevel = 6;
		MainMenuController menu = Add<MainMenuController>("MainMenu");
		menu.m_unopenedChestNotification = Notice("Chests");
		menu.m_heroesReadyToTrain = Notice("Train");
		InventoryItemDisplay gold = Add<InventoryItemDisplay>("GoldDisplay"), chests = Add<InventoryItemDisplay>("ChestDisplay");
		gold.m_itemPrefab = Engine.Prefab("Gold").AddComponent<InventoryItem>();
		gold.m_targetAmountText = Add<Text>("GoldAmount").gameObject;
		gold.m_tweenTextToValue = true; gold.m_tweenTime = 0.5f;
		chests.m_itemPrefab = Engine.Prefab("Chest").AddComponent<CollectableItem>();
		chests.m_targetAmountText = Add<SuperTextMesh>("ChestAmount").gameObject;
		SuperTextMesh level = Add<SuperTextMesh>("Level");
		level.gameObject.AddComponent<CurrentLevelDisplay>();
		InputField roomInput = Add<InputField>("RoomInput");
		InputCurrentRoom room = roomInput.gameObject.AddComponent<InputCurrentRoom>();
		Text maxRoom = Add<Text>("MaxRoom"), version = Add<Text>("Version");
		maxRoom.gameObject.AddComponent<UpdateMaxRoom>();
		version.gameObject.AddComponent<VersionNumberLabel>();
		GameObject hints = Go("Hints");
		hints.SetActive(false);
		DisableBasedOnLevel early = Add<DisableBasedOnLevel>("EarlyHint", hints), later = Add<DisableBasedOnLevel>("LaterHint", hints);
		early.m_levelType = DisableBasedOnLevel.DisableType.MaxLevel; early.m_maxLevel = later.m_maxLevel = 10; later.m_minLevel = 3;
		hints.SetActive(true);
		WaitForActionOverlay overlay = Add<WaitForActionOverlay>("WaitOverlay");
		overlay.m_timeout = 1f;
		Go("ErrorMessage", overlay).AddComponent<Button>().gameObject.SetActive(false);
		overlay.gameObject.SetActive(false);
		Engine.Frame();

		SuperTextMesh chestLabel = menu.m_unopenedChestNotification.GetComponentInChildren<SuperTextMesh>();
		Assert.Equal("2 Unopened", chestLabel.Text);
		Assert.False(menu.m_heroesReadyToTrain.activeSelf);
		Assert.Equal(new[] { "0", "2", "LEVEL 3", "2", "/5", "v" + Application.version },
			new[] { gold.m_targetAmountText.GetComponent<Text>().text, chests.m_targetAmountText.GetComponent<SuperTextMesh>().Text, level.Text, roomInput.text, maxRoom.text, version.text });
		Assert.True(!early.gameObject.activeSelf && later.gameObject.activeSelf);

		InventoryManager.Get().GiveItem("Gold", 1250);
		InventoryManager.Get().RemoveItemAmount("Chest", 1);
		Assert.Equal("3 Heroes", menu.m_heroesReadyToTrain.GetComponentInChildren<SuperTextMesh>().Text);
		Assert.Equal("1 Unopened", chestLabel.Text);
		Assert.Equal("1", chests.m_targetAmountText.GetComponent<SuperTextMesh>().Text);
		Engine.Run(0.25f);
		Assert.InRange(int.Parse(gold.m_targetAmountText.GetComponent<Text>().text, System.Globalization.NumberStyles.AllowThousands), 1, 1249);
		Engine.Run(0.3f);
		Assert.Equal("1,250", gold.m_targetAmountText.GetComponent<Text>().text);
		InventoryManager.Get().RemoveItemAmount("Chest", 1);
		Assert.False(menu.m_unopenedChestNotification.activeSelf);

		room.InputCurrentRoomIndex("4");
		Assert.Equal("4", roomInput.text);
		room.InputCurrentRoomIndex("9");
		room.InputCurrentRoomIndex("four");
		Assert.Equal("5", roomInput.text);
		Assert.Equal(5, player.currentRoom);
		player.UnlockRoom(6);
		Engine.Frame();
		Assert.Equal("/6", maxRoom.text);

		WaitForActionOverlay.ShowIfAvailable();
		Engine.Run(0.5f);
		Assert.True(overlay.gameObject.activeSelf && !overlay.okButton.gameObject.activeSelf);
		Engine.Run(0.6f);
		Assert.True(overlay.okButton.gameObject.activeSelf);
		WaitForActionOverlay.HideIfAvailable();
		Assert.False(overlay.gameObject.activeSelf);

		NotificationManager hidden = Add<NotificationManager>("Hidden"), gone = Add<NotificationManager>("Gone");
		gone.m_destroyOnExit = true;
		hidden.DisableMenu();
		gone.DisableMenu();
		Engine.Frame();
		Assert.True(!hidden.gameObject.activeSelf && hidden != null && gone == null);

		Canvas canvas = Add<Canvas>("Canvas");
		canvas.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
		ContextualFeedback feedback = Add<ContextualFeedback>("Feedback", canvas);
		feedback.m_canvas = canvas;
		feedback.m_contextualFeedbackPrefab = Engine.Prefab("FeedbackBox");
		feedback.m_contextualFeedbackPrefab.AddComponent<RectTransform>();
		Engine.Prefab("Text", feedback.m_contextualFeedbackPrefab).AddComponent<SuperTextMesh>();
		Engine.Frame();
		ContextualFeedback.ShowMessage(new Vector3(500f, 300f, 0f), ContextualFeedback.Message.NotYourTurn);
		ContextualFeedback.ShowMessage(new Vector3(1070f, 300f, 0f), ContextualFeedback.Message.AbilityNotReady);
		Engine.Frame();
		RectTransform box = canvas.GetComponentsInChildren<RectTransform>().Single(r => r.name == "FeedbackBox(Clone)");
		Assert.Equal("This ability is not ready yet", box.GetComponentInChildren<SuperTextMesh>().Text);
		Assert.Equal(new Vector2(1f, 0.15f), box.anchorMin);
		Assert.Equal(new Vector2(-50f, 300f), box.anchoredPosition);
		Assert.Empty(Engine.Exceptions);
	}

	static StorySystem.Dialogue Line(string text, StoryTextBubble bubble, params StoryPanel[] panels)
	{
		return new StorySystem.Dialogue { text = text, textBoxToUse = bubble, panelsToShow = panels.ToList(), invokeEvent = new UnityEngine.Events.UnityEvent(), getLocalizationFromStringTable = false };
	}

	// U4: a story started by the game's start shows each line in its bubble with its panels, holds the first turn,
	// moves on when tapped or when the line's time has passed (not when locked), and ends with its end event
	[Fact]
	public void StoryShowsLinesBlocksTheTurnAndEnds()
	{
		Battle();
		StoryTextBubble[] bubbles = new StoryTextBubble[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject bubble = Anim(Go("Bubble" + i), "Show", "Hide").gameObject;
			bubble.SetActive(false);
			bubbles[i] = bubble.AddComponent<StoryTextBubble>();
			bubbles[i].m_textUiToEdit = Add<SuperTextMesh>("Text", bubble);
			bubble.SetActive(true);
		}
		bubbles[0].gameObject.AddComponent<Button>();
		StoryPanel[] panels = { Anim(Go("Wizard"), "Show", "Hide").gameObject.AddComponent<StoryPanel>(), Anim(Go("Knight"), "Show", "Hide").gameObject.AddComponent<StoryPanel>() };
		foreach (StoryPanel panel in panels) panel.gameObject.SetActive(false);
		GameObject storyObject = Go("Story");
		storyObject.SetActive(false);
		StorySystem story = storyObject.AddComponent<StorySystem>();
		story.m_startTriggerCondition = GameEventTrigger.OnStartGame;
		story.m_startTriggerOneShot = true;
		story.m_dialogue = new[] { Line("TUTORIAL_A6_4", bubbles[0], panels[0]), Line("Run, you fools!", bubbles[1], panels), Line("Not yet.", bubbles[0]) };
		story.m_dialogue[0].getLocalizationFromStringTable = true;
		story.m_dialogue[2].lockProgression = true;
		int shown = 0, ended = 0;
		story.m_dialogue[0].invokeEvent.AddListener(() => shown++);
		story.m_onEndDialogue = new UnityEngine.Events.UnityEvent();
		story.m_onEndDialogue.AddListener(() => ended++);
		storyObject.SetActive(true);
		Engine.Frame();

		Object.FindObjectOfType<BeginGameDelegate>().BeginGame();
		Engine.Run(1f);
		Assert.Equal("Healing Potion: heals your whole party, use it at any time in battle", bubbles[0].m_textUiToEdit.Text);
		Assert.True(panels[0].gameObject.activeSelf && !panels[1].gameObject.activeSelf && shown == 1);
		Assert.Equal("Show", panels[0].GetComponent<Animator>().currentState);
		Assert.True(Game.Get().IsCurrentlyTurnBlocking(storyObject) && !Game.Get().HasFirstTurnStarted());

		bubbles[0].GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		Assert.Equal("Run, you fools!", bubbles[1].m_textUiToEdit.Text);
		Assert.Equal("Hide", bubbles[0].GetComponent<Animator>().currentState);
		Assert.True(panels[1].gameObject.activeSelf && panels[0].GetComponent<Animator>().currentState == "Show" && story.GetStoryStep() == 1);
		Assert.True(Engine.RunUntil(() => story.GetStoryStep() == 2, 3f));
		Assert.Equal("Not yet.", bubbles[0].m_textUiToEdit.Text);
		Assert.Equal("Show", bubbles[0].GetComponent<Animator>().currentState);
		bubbles[0].GetComponent<Button>().onClick.Invoke();
		Engine.Run(3f);
		Assert.True(story.GetStoryStep() == 2 && ended == 0 && !Game.Get().HasFirstTurnStarted());

		story.NextPanelForceInvokeFromUnityEvent();
		Engine.Frame();
		Assert.Equal(1, ended);
		Assert.Equal("Hide", bubbles[0].GetComponent<Animator>().currentState);
		Assert.All(panels, panel => Assert.Equal("Hide", panel.GetComponent<Animator>().currentState));
		Assert.True(Game.Get().HasFirstTurnStarted() && !Game.Get().IsCurrentlyTurnBlocking(storyObject));
		Engine.Run(1.1f);
		Assert.True(story == null);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnStartGame);
		Assert.False(Game.Get().IsCurrentlyTurnBlocking(storyObject));
		Assert.Empty(Engine.Exceptions);
	}

	static GameObject ItemPrefab<T>(string category, string name) where T : InventoryItem
	{
		GameObject prefab = Engine.Prefab(name);
		prefab.AddComponent<GameEventResponder>();
		prefab.AddComponent<T>();
		Engine.RegisterResource("InventoryItems/" + category + "/" + name, prefab);
		return prefab;
	}

	// U6: each debug button does what its name says; giving a hero already owned, removing gold there is none of, and
	// the fourth training slot (which wraps to one) are handled; leaving the menu restarts its scene
	[Fact]
	public void DebugMenuButtonsDoWhatTheySay()
	{
		Engine.RegisterScene("Debug", () =>
		{
			Managers(500, 1);
			Add<AppController>("AppController");
			Add<RoomLoader>("RoomLoader").m_rooms = new List<string> { "R1", "R2", "R3", "R4", "R5", "R6", "R7", "R8" };
			Add<DebugMenu>("DebugMenu");
		});
		ItemPrefab<HeroItem>("Heroes", "PyroMage");
		ItemPrefab<HeroItem>("Heroes", "Witch").GetComponent<HeroItem>().m_heroPrefab = Engine.Prefab("WitchHero").AddComponent<Hero>();
		ItemPrefab<EquipmentItem>("Equipment", "Sword");
		GameObject rooms = Engine.Prefab("RoomBalanceController");
		rooms.AddComponent<RoomBalanceController>();
		rooms.AddComponent<RoomBalanceValues>().m_enemyStatScale = new Vector2(1f, 0.1f);
		Engine.RegisterResource("RoomBalanceController", rooms);
		SceneManager.LoadScene("Debug");
		Engine.Frame();
		DebugMenu debug = Object.FindObjectOfType<DebugMenu>();
		InventoryManager inventory = InventoryManager.Get();
		PlayerInfo player = PlayerInfo.Get();
		HeroItem knight = inventory.GetItem("HamKnight") as HeroItem;
		knight.m_activeAbilityLevel = 5; knight.m_passiveAbilityLevel = 6;

		debug.SkipCurrentLevel();
		Assert.Equal(1, player.m_maxRoomUnlocked);
		debug.UnlockAllLevels();
		Assert.Equal(8, player.m_maxRoomUnlocked);
		debug.Give1000000gold();
		Assert.Equal(1000500, inventory.GetItemCount("Gold"));
		debug.RemoveAllGold();
		debug.RemoveAllGold();
		debug.GiveChests();
		Assert.Equal(new[] { 0, 11 }, new[] { inventory.GetItemCount("Gold"), inventory.GetItemCount("Chest") });
		var slots = new List<int>();
		for (int i = 0; i < 4; i++) { debug.AddTrainingSlot(); slots.Add(inventory.GetItemCount("TrainingSlots")); }
		Assert.Equal(new[] { 2, 3, 4, 1 }, slots);
		debug.UnlockAllHeroes();
		debug.GiveAllItems();
		Assert.Equal(new[] { 1, 1, 99 }, new[] { inventory.GetItemCount("PyroMage"), inventory.GetItemCount("Witch"), inventory.GetItemCount("Sword") });
		debug.LevelUpAllHeroes();
		debug.LevelUpAllAbilities();
		Assert.Equal(new[] { 2, 6, 6 }, new[] { knight.heroLevel, knight.activeAbilityLevel, knight.passiveAbilityLevel });
		Assert.Equal(2, (inventory.GetItem("Genie") as HeroItem).passiveAbilityLevel);

		SuperTextMesh label = Add<SuperTextMesh>("Label");
		string first = Game.GetFreezeMethodString();
		var freezes = new List<string>();
		for (int i = 0; i < 4; i++) { debug.ToggleFrezeType(label); freezes.Add(label.Text); }
		Assert.Equal(4, freezes.Distinct().Count());
		Assert.Equal("Freeze Type: " + first.ToUpper(), freezes[3]);
		var picks = new List<string>();
		for (int i = 0; i < 3; i++) { debug.TogglePickType(label); picks.Add(label.Text.Replace("Pick Type: ", "")); }
		Assert.Equal(new[] { "PLANE", "RAY", "SCREEN" }, picks.OrderBy(p => p));
		debug.TestRoomBalanceValues();
		Assert.Equal(8, player.currentRoom);

		debug.ResetAllPlayerData();
		Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, new[] { inventory.GetItemCount("Chest"), inventory.GetItemCount("Witch"), inventory.GetItemCount("Sword"),
			inventory.GetItemCount("TrainingSlots"), inventory.GetItemCount("PyroMage"), knight.heroLevel });
		Assert.Equal(1, player.currentRoom);
		debug.ExitDebugMenu();
		Engine.Frame();
		Assert.True(debug == null && Object.FindObjectOfType<DebugMenu>() != null && InventoryManager.Get() == inventory);
		Assert.Empty(Engine.Exceptions);
	}

	// U8: each small helper does its one thing: spawn-and-animate once, load a prefab in its place, press back on Escape
	// (not when the button is off), relay an animation event, hide or remove itself or its parent, drop its animator,
	// grow a scroll grid to its rows, tween a number, show combat numbers and remove them
	[Fact]
	public void SmallUiHelpersDoTheirOneThing()
	{
		GameObject menu = Go("Menu"), popup = Engine.Prefab("Popup");
		Anim(popup, "Open");
		CreateUIObject opener = Add<CreateUIObject>("OpenButton", menu);
		opener.m_UIObject = popup; opener.m_animation = "Open";
		opener.ShowUIObject();
		GameObject shown = menu.transform.Find("Popup(Clone)").gameObject;
		shown.SetActive(false);
		opener.ShowUIObject();
		Assert.True(shown.activeSelf && shown.transform.localPosition == Vector3.zero && menu.transform.childCount == 2);
		Assert.Equal("Open", shown.GetComponent<Animator>().currentState);

		GameObject loader = Go("Loader", menu);
		loader.SetActive(false);
		loader.AddComponent<PrefabLoader>().m_prefab = Engine.Prefab("Shop");
		loader.SetActive(true);
		Button back = Add<Button>("Back");
		int pressed = 0;
		back.onClick.AddListener(() => pressed++);
		back.gameObject.AddComponent<DeviceBackButton>();
		AnimationEventDelegate relay = Add<AnimationEventDelegate>("Relay");
		relay.m_onAnimationEventTriggered = new UnityEngine.Events.UnityEvent();
		relay.m_onAnimationEventTriggered.AddListener(() => pressed += 10);
		Engine.Frame();
		Assert.True(loader == null && menu.transform.Find("Shop(Clone)") != null);
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		back.interactable = false;
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Engine.Send(relay, "TriggerAnimationEvent");
		Assert.Equal(11, pressed);

		DestroySelfDelegate[] helpers = new DestroySelfDelegate[4];
		for (int i = 0; i < 4; i++) helpers[i] = Add<DestroySelfDelegate>("Helper", Go("Holder" + i));
		helpers[0].DisableSelf(); helpers[1].DisableParent(); helpers[2].DestroySelf(); helpers[3].DestroyParent();
		Animator looping = Anim(helpers[0].gameObject);
		helpers[0].gameObject.AddComponent<AnimationAutoRemove>().AutoRemoveAnimaton();
		Engine.Frame();
		Assert.True(!helpers[0].gameObject.activeSelf && !helpers[1].transform.parent.gameObject.activeSelf && !looping.enabled);
		Assert.True(helpers[2] == null && GameObject.Find("Holder2") != null && helpers[3] == null && GameObject.Find("Holder3") == null);

		GameObject grid = Go("Grid");
		grid.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 200f);
		grid.AddComponent<GridLayoutGroup>().spacing = new Vector2(0f, 10f);
		for (int i = 0; i < 7; i++) Go("Cell", grid).AddComponent<RectTransform>();
		ScaleForScrollRect scroll = grid.AddComponent<ScaleForScrollRect>();
		scroll.m_elementsInRow = 3;
		TweenText tween = Add<SuperTextMesh>("Reward").gameObject.AddComponent<TweenText>();
		tween.m_endValue = 1500; tween.m_tweenTime = 0.5f; tween.m_prefixText = "+";
		TextMesh numberText = Go("Number").AddComponent<TextMesh>();
		Anim(numberText.gameObject, "Pop");
		CombatText number = numberText.gameObject.AddComponent<CombatText>();
		number.m_damageColour = Color.magenta; number.m_healColour = Color.green;
		Engine.Frame();
		Assert.Equal(330f, grid.GetComponent<RectTransform>().sizeDelta.y, 3);
		scroll.UpdateSizeOfContainerGridLayoutGroup(12);
		Assert.Equal(440f, grid.GetComponent<RectTransform>().sizeDelta.y, 3);
		tween.StartTweeningText();
		Engine.Run(0.25f);
		SuperTextMesh reward = tween.GetComponent<SuperTextMesh>();
		Assert.InRange(int.Parse(reward.Text.Substring(1), System.Globalization.NumberStyles.AllowThousands), 1, 1499);
		Assert.InRange(reward.size, 61f, 99f);
		Engine.Run(0.3f);
		Assert.Equal("+1,500", reward.Text);
		Assert.Equal("Pop", number.GetComponent<Animator>().currentState);
		number.SetAmount(-25);
		Assert.True(numberText.text == "25" && numberText.color.Equals(Color.magenta));
		number.SetAmount(10);
		Assert.True(numberText.text == "10" && numberText.color.Equals(Color.green));
		number.SelfDestruct();
		Engine.Frame();
		Assert.True(number == null);
		Assert.Empty(Engine.Exceptions);
	}

	static StorySystem Story(StorySystem story, GameObject bubble, params string[] lines)
	{
		story.m_dialogue = lines.Select(text => Line(text, bubble.GetComponent<StoryTextBubble>())).ToArray();
		story.m_onEndDialogue = new UnityEngine.Events.UnityEvent();
		return story;
	}

	static GameObject Bubble(GameObject go)
	{
		go.SetActive(false);
		go.AddComponent<Button>();
		go.AddComponent<StoryTextBubble>().m_textUiToEdit = go.AddComponent<SuperTextMesh>();
		go.SetActive(true);
		return go;
	}

	// U5: on the tower menu with no room beaten and one unopened chest, the spawner brings the UI tutorial (camera tour,
	// open-chest hint) and the chest stub its story, focusing the chest button at its step, while the equip stub (no items)
	// stays empty; in battle Tutorial6Manager starts its story with the game, the snarky one when the chest vanishes, and
	// wins when the chest dies; the helper unexhausts the heroes
	[Fact]
	public void TutorialsStartOnTheirConditionsAndRunTheirSteps()
	{
		Engine.RegisterScene("Tower", () =>
		{
			Managers(0, 1);
			Anim(GameObject.Find("Main Camera"), "CameraZoomAroundTower");
			GameObject canvas = Go("Canvas"), tutorial = Engine.Prefab("UITutorial"), story = Engine.Prefab("ChestStory");
			Go("ChestButton", canvas);
			UITutorial ui = tutorial.AddComponent<UITutorial>();
			ui.m_darkBackground = Engine.Prefab("Dark", tutorial);
			ui.m_pressOpenChestsButton = Engine.Prefab("PressOpenChests", tutorial);
			ui.m_darkBackground.SetActive(false); ui.m_pressOpenChestsButton.SetActive(false);
			Add<UITutorialSpawner>("Spawner", canvas).m_UITutorial = ui;
			Story(story.AddComponent<StorySystem>(), Bubble(Engine.Prefab("Bubble", story)), "Open your chest", "Tap it!");
			TutorialStubLoader chestStub = Add<TutorialStubLoader>("ChestStub", canvas), equipStub = Add<TutorialStubLoader>("EquipStub", canvas);
			chestStub.m_prefabToReplaceStub = equipStub.m_prefabToReplaceStub = story;
			chestStub.m_requiresFirstChestReadyToOpen = true; chestStub.m_focusName = "ChestButton"; chestStub.m_storyStepToFocus = 1;
			equipStub.m_requiresItemsToEquip = true;
		});
		SceneManager.LoadScene("Tower");
		Engine.Frame();
		Transform canvasTransform = GameObject.Find("Canvas").transform;
		UITutorial tutorial = Object.FindObjectOfType<UITutorial>();
		Assert.True(tutorial.transform.parent == canvasTransform && tutorial.m_darkBackground.activeSelf && tutorial.m_pressOpenChestsButton.activeSelf);
		Assert.Equal("CameraZoomAroundTower", Camera.main.GetComponent<Animator>().currentState);
		StoryTextBubble bubble = Object.FindObjectOfType<StoryTextBubble>();
		Assert.Equal("Open your chest", bubble.m_textUiToEdit.Text);
		Assert.Equal(0, GameObject.Find("EquipStub").transform.childCount);
		Assert.Equal("ChestButton", canvasTransform.GetChild(0).name);
		bubble.GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		Assert.Equal("Tap it!", bubble.m_textUiToEdit.Text);
		Assert.Equal("ChestButton", canvasTransform.GetChild(canvasTransform.childCount - 1).name);

		Engine.Reset();
		Battle();
		GameObject hero = Go("Hero");
		hero.AddComponent<Hero>();
		hero.AddComponent<GameEventResponder>();
		Add<HeadNode>("Head", hero);
		Add<WeaponNode>("Weapon", hero);
		Character character = hero.AddComponent<Character>();
		GameObject chest = Go("Chest"), bubbleObject = Bubble(Go("Bubble"));
		GameEventResponder chestEvents = chest.AddComponent<GameEventResponder>();
		Tutorial6Manager manager = Add<Tutorial6Manager>("Tutorial6");
		manager.m_chest = chest;
		manager.m_enemyPlayer = Game.Get().enemyPlayer;
		GameObject start = Go("Start", manager), snarky = Go("Snarky", manager);
		start.SetActive(false); snarky.SetActive(false);
		manager.m_startGameStory = Story(start.AddComponent<StorySystem>(), bubbleObject, "Flick the chest");
		manager.m_snarkyStory = Story(snarky.AddComponent<StorySystem>(), bubbleObject, "Too slow");
		TutorialFunctionHelper helper = Add<TutorialFunctionHelper>("Helper");
		Engine.Frame();
		character.Exhaust();
		Object.FindObjectOfType<BeginGameDelegate>().BeginGame();
		Assert.True(manager.m_startGameStory.gameObject.activeSelf && !manager.m_snarkyStory.gameObject.activeSelf);
		Assert.Equal("Flick the chest", bubbleObject.GetComponent<SuperTextMesh>().Text);
		Assert.True(Game.Get().IsCurrentlyTurnBlocking(manager.m_startGameStory.gameObject));
		helper.UnexhaustAllHeroes();
		Assert.False(character.isExhausted);
		chestEvents.TriggerEvent(GameEventTrigger.OnCountdownToVanishExpired);
		Assert.Equal("Too slow", bubbleObject.GetComponent<SuperTextMesh>().Text);
		chestEvents.TriggerEvent(GameEventTrigger.OnDeath);
		Assert.Equal(Game.Result.Victorious, Game.Get().result);
		Assert.Empty(Engine.Exceptions);
	}

	// U3: sounds play one-shot by clip and by name from buttons and delegates, loop once per object, pause and resume,
	// fade and die; the sliders show and set the volumes kept in PlayerInfo
	[Fact]
	public void AudioPlaysLoopsPausesAndFollowsTheSettings()
	{
		AudioClip click = Clip("Click", 0.5f), drip = Clip("AudioBooksButtonPressDripTobehEdit", 0.5f), hum = Clip("Hum", 1f), song = Clip("Song", 60f);
		Managers(0, 0);
		AudioManager audio = Add<AudioManager>("AudioManager");
		audio.m_sharedAudioClips = new[] { click, drip, null };
		AudioSource music = Go("MainMenuMusic").AddComponent<AudioSource>();
		music.clip = song; music.loop = true;
		music.gameObject.AddComponent<MainMenuMusic>();
		Button button = Add<Button>("OkButton"), other = Add<Button>("BackButton");
		ButtonClickSound clickSound = button.gameObject.AddComponent<ButtonClickSound>();
		clickSound.m_clickSound = click; clickSound.m_volume = 0.5f;
		other.gameObject.AddComponent<GenericUISound>();
		AudioPlayer loop = Add<AudioPlayer>("Burning");
		loop.m_audioClip = hum; loop.m_loopAudio = true; loop.m_playAudioOnStart = true;
		ChangeAudioSettings sfxSlider = Add<Slider>("SfxSlider").gameObject.AddComponent<ChangeAudioSettings>();
		ChangeAudioSettings musicSlider = Add<Slider>("MusicSlider").gameObject.AddComponent<ChangeAudioSettings>();
		musicSlider.m_sliderType = ChangeAudioSettings.SliderType.Music;
		GameSettingsMenu settings = Add<AppController>("App").gameObject.AddComponent<GameSettingsMenu>();
		Engine.Frame();

		Assert.True(music.isPlaying);
		Assert.Equal(0.8f, music.volume, 3);
		Assert.Equal(0.8f, sfxSlider.GetComponent<Slider>().value, 3);
		Assert.Single(Sounds(hum));
		loop.StartAudioLoop();
		Assert.Single(Sounds(hum));

		button.onClick.Invoke();
		other.onClick.Invoke();
		AudioManager.PlaySound("Click", 2f);
		AudioManager.PlaySound("NoSuchClip");
		Assert.Equal(new[] { 0.4f, 1f }, Sounds(click).Select(s => s.volume).OrderBy(v => v));
		Assert.Single(Sounds(drip));
		Engine.Run(0.6f);
		Assert.Empty(Sounds(click).Concat(Sounds(drip)));
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.name == "One shot audio");

		settings.PauseGame();
		Engine.Run(2f);
		Assert.Empty(Sounds(hum));
		settings.UnpauseGame();
		Engine.Frame();
		Assert.Single(Sounds(hum));

		sfxSlider.SetSFXVolume(0.5f);
		musicSlider.SetMusicVolume(0.25f);
		Assert.Equal(0.5f, PlayerInfo.Get().sfxVolume);
		Assert.Equal(0.25f, PlayerInfo.Get().musicVolume);
		Assert.Equal(0.25f, music.volume);
		AudioManager.PlaySoundDelayed(click, 0.5f);
		AudioManager.PlaySoundWithPitchShift(drip, 1f, 2f);
		Engine.Frame();
		Assert.Empty(Sounds(click));
		Assert.Equal(0.5f, Sounds(drip).Single().volume);
		Engine.Run(0.5f);
		Assert.Equal(0.5f, Sounds(click).Single().volume);

		audio.QuietMusic(0f);
		loop.StopAudioLoop();
		Engine.Run(0.7f);
		Assert.True(music == null);
		Assert.Empty(Sounds(hum));
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == drip || s.clip == hum);
		Assert.Empty(Engine.Exceptions);
	}
}
