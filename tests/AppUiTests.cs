/*
 * UI-level tests drive whole game scenes through the Engine helpers. Scenes and resources are
 * registered as builders, loaded, and then advanced with Frame, Run and RunUntil while the tests
 * press buttons and call managers, asserting on labels, animator states, audio sources and pause
 * state. Shared builders assemble the lasting managers (Managers) and a battle room (Battle).
 * Small factories set component fields before Awake through On, so objects wake already
 * configured. Every test ends by asserting that the Exceptions list is empty, so an error thrown
 * inside a callback fails the test even when every visible assertion passes.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using static StandIn.Engine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AppUiTests
{
	public AppUiTests() { Engine.Reset(); GameSparks.Core.GSBackend.Reset(); }

	/// <summary>
	/// Party order: index i becomes party slot i in Managers, and the same names serve as the hero
	/// inventory items and the HeroBalanceValues names.
	/// </summary>
	static readonly string[] s_heroes = { "HamKnight", "Genie", "PyroMage", "Shaman" };

	/// <summary>
	/// Creates a named object parented under either a GameObject or a Component's transform; any
	/// other Object type passed as parent fails the cast.
	/// </summary>
	internal static GameObject Go(string name, Object parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent is GameObject ? ((GameObject)parent).transform : ((Component)parent).transform);
		return go;
	}
	// a component whose fields are set before its Awake, as the inspector sets them
	internal static T On<T>(GameObject go, System.Action<T> set = null) where T : Component
	{
		// The object is switched off while the component is added so that Unity defers Awake until
		// reactivation, which lets the set callback run first. The prior active state is then
		// restored, so an object that was already inactive stays inactive and its component does
		// not wake yet.
		bool active = go.activeSelf;
		go.SetActive(false);
		T c = go.AddComponent<T>();
		if (set != null) set(c);
		go.SetActive(active);
		return c;
	}
	/// <summary>
	/// Shorthand for a new object with one configured component; the parent rules of Go apply.
	/// </summary>
	internal static T Add<T>(string name, Object parent = null, System.Action<T> set = null) where T : Component { return On(Go(name, parent), set); }
	/// <summary>
	/// Clip length decides how long a one-shot plays; for example, 0.5-second clips are expected to
	/// be gone after Run(0.6f).
	/// </summary>
	static AudioClip Clip(string name, float length) { return new AudioClip(length) { name = name }; }
	/// <summary>
	/// The listed state names are the ones later compared through State and currentState.
	/// </summary>
	static Animator Anim(GameObject go, params string[] states) { Animator a = go.AddComponent<Animator>(); a.states.AddRange(states); return a; }
	internal static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }
	static string State(Component c) { return c.GetComponent<Animator>().currentState; }
	/// <summary>
	/// Only sources currently playing the given clip count, so a finished or paused source drops
	/// out of the list.
	/// </summary>
	static List<AudioSource> Sounds(AudioClip clip) { return Object.FindObjectsOfType<AudioSource>().Where(s => s.clip == clip && s.isPlaying).ToList(); }
	static UnityEvent Event(UnityAction action) { UnityEvent e = new UnityEvent(); e.AddListener(action); return e; }

	static T Item<T>(GameObject inventory, string name, int amount) where T : InventoryItem
	{
		// The GameEventResponder is added before the item component, and the amount is set before
		// the item's Awake, so the item starts with that count.
		return On<T>(Go(name, inventory).AddComponent<GameEventResponder>().gameObject, i => i.m_currentAmount = amount);
	}

	// The lasting managers: camera, PlayerInfo with party and cloud, inventory (4 heroes, Gold, Chest, TrainingSlots)
	static void Managers(int gold, int chests)
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		GameObject player = Go("PlayerInfo"), inventory = Go("InventoryManager");
		HeroParty party = player.AddComponent<HeroParty>();
		player.AddComponent<PlayerInfo>();
		// An empty currency list, set before Awake.
		On<GameSparksManager>(player, g => g.m_currencyItemNames = new string[0]);
		for (int i = 0; i < s_heroes.Length; i++)
		{
			// Each hero gets its own prefab with a Hero component. The HeroItem points at it and
			// starts with its level and both ability levels at 1 and both equipment slots at
			// "None", which the debug test's level-up and reset expectations build on.
			Hero hero = Prefab(s_heroes[i]).AddComponent<Hero>();
			hero.m_name = s_heroes[i];
			party.SetHero(i, hero);
			HeroItem item = Item<HeroItem>(inventory, s_heroes[i], 1);
			item.m_heroPrefab = hero;
			item.m_characterLevel = item.m_activeAbilityLevel = item.m_passiveAbilityLevel = 1;
			item.m_equipmentSlot0 = item.m_equipmentSlot1 = "None";
		}
		// Gold and chest counts come from the arguments; TrainingSlots starts at 1, the value the
		// debug test's 2, 3, 4, 1 wrap starts from.
		Item<InventoryItem>(inventory, "Gold", gold);
		Item<CollectableItem>(inventory, "Chest", chests);
		Item<InventoryItem>(inventory, "TrainingSlots", 1);
		// Added last, after every item child exists, with its category list set before Awake.
		On<InventoryManager>(inventory, m => m.m_itemCategories = new List<string> { "Heroes", "Equipment" });
	}

	// A battle room: camera, event bus, audio, Game and players, Room with a puck and its flip board (restarts), menus
	static void Battle()
	{
		Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
		GameObject bus = Go("GameEventBroadcaster");
		// The broadcaster's responder lives on the same object and is assigned before Awake.
		On<GameEventBroadcaster>(bus, b => b.m_responder = bus.AddComponent<GameEventResponder>());
		Add<AppController>("AppController", null, a => a.m_mainMenuScene = "MainMenu");
		Add<AudioManager>("AudioManager", null, a => a.m_sharedAudioClips = new[] { Clip("unexhaust", 0.5f) });
		Add<GameCanvas>("GameCanvas");
		// The turn order is built inside the callback, so m_human and m_enemy are already
		// assigned, and both Players sit under Game before Game's Awake.
		Add<Game>("Game", null, g => g.m_turnOrder = new[] { g.m_human = Add<Player>("Human", g), g.m_enemy = Add<Player>("Enemy", g) });
		Add<BeginGameDelegate>("Intro");
		// No rewards, so the room carries an empty array rather than null.
		Room room = Add<Room>("Room", null, r => r.m_rewards = new Room.RoomReward[0]);
		// The puck is a Room child with a body and a collider; the fade test expects quitting to
		// make it kinematic and disable the collider.
		GameObject puck = Go("Puck", room);
		puck.AddComponent<Rigidbody2D>();
		puck.AddComponent<CircleCollider2D>();
		// Not started on its own. Once played, the single entry waits 0.5 seconds and then asks
		// AppController to restart the room, which is why the restart test still sees the same
		// Room after Run(0.3f) and a new one within a further second.
		Add<AnimationQueue>("QueueFlipBoard", room, q => { q.m_playAnimationOnStart = false; q.m_animationQueue = new List<AnimationQueue.AnimationQueueStruct> {
			new AnimationQueue.AnimationQueueStruct { startTimeDelay = 0.5f, unityEvent = Event(() => AppController.Get().RestartRoom()) } }; });
		Add<GameSettingsMenu>("Settings", null, s =>
		{
			// Panel, button and two animators whose state names are exactly the strings set below;
			// the panel starts hidden, the state Show and Hide are checked against.
			s.m_settingsPanel = Go("Panel", s);
			s.m_settingsButton = Add<Button>("SettingsButton", s);
			s.m_settingsPanelAnimator = Anim(s.m_settingsPanel, "In", "Out", "Showing");
			s.m_fadeOverlayAnimator = Anim(Go("Overlay", s), "In", "Out", "Idle");
			s.m_panelInAnimationName = s.m_overlayInAnimationName = "In"; s.m_panelOutAnimationName = s.m_overlayOutAnimationName = "Out";
			s.m_showingStateName = "Showing"; s.m_overlayIdleStateName = "Idle";
			s.m_settingsPanel.SetActive(false);
		});
		Add<InGameMenus>("InGameMenus");
	}

	/// <summary>
	/// Each menu root keeps a Contents child that the preload manager shows or hides; the helper
	/// returns that child.
	/// </summary>
	static GameObject Menu(string name) { return Add<MenuPreloadChild>(name, null, m => m.m_sceneContents = Go("Contents", m)).m_sceneContents; }

	// Menus switch (not to an unknown one); the battle starts, pauses, restarts, quits through the fade; LevelSelect unpauses
	[Fact]
	public void ScenesFlowThroughMenusBattleRestartAndFade()
	{
		// Builds the managers, the AppController, a TransitionManager with a fade animator, and a
		// preload manager listing Shop, so Shop's contents are present but hidden while the main
		// menu shows.
		RegisterScene("MainMenu", () =>
		{
			Managers(100, 1);
			Add<AppController>("AppController", null, a => a.m_mainMenuScene = "MainMenu");
			Anim(Go("Fade", Add<TransitionManager>("TransitionManager")), "TransitionFadeIn", "TransitionFadeOut");
			Add<MenuPreloadManager>("MenuPreloadManager", null, m => m.m_menuScenesStrings = new List<string> { "Shop" });
			Add<StartBattle>("Play", Menu("MainMenuRoot"));
		});
		// Shop only adds a root whose delegate loads LevelSelect.
		RegisterScene("Shop", () => Add<SceneLoadDelegate>("Levels", Menu("ShopRoot"), d => d.m_sceneName = "LevelSelect"));
		RegisterScene("Battle", Battle);
		RegisterScene("LevelSelect", () => Add<InGameMenus>("Back"));
		SceneManager.LoadScene("MainMenu");
		Run(0.1f);
		MenuPreloadChild main = GameObject.Find("MainMenuRoot").GetComponent<MenuPreloadChild>(), shop = GameObject.Find("ShopRoot").GetComponent<MenuPreloadChild>();
		Assert.True(main.m_sceneContents.activeSelf && !shop.m_sceneContents.activeSelf);
		// An unregistered scene name is tried first; the assertion after the next line expects the
		// switch to Shop to work as if it had not been tried, with no exception recorded.
		main.GoToScene("Nowhere");
		main.GoToScene("Shop");
		Assert.True(!main.m_sceneContents.activeSelf && shop.m_sceneContents.activeSelf && SceneManager.GetActiveScene().name == "Shop");
		shop.GoToScene("MainMenu");
		// Kept so that later checks can see that returning to the main menu keeps this same
		// controller, even though the MainMenu builder adds another.
		AppController app = AppController.Get();

		// Battle loads the Battle scene; one frame lets its objects wake before the intro delegate
		// begins the game.
		Find<StartBattle>().Battle();
		Frame();
		Find<BeginGameDelegate>().BeginGame();
		Assert.Equal(Game.State.InProgress, Game.Get().state);
		GameSettingsMenu settings = Find<GameSettingsMenu>();
		settings.Show();
		// A second gives the panel and overlay animations time; afterwards the game must be paused
		// with timeScale 0 and the settings button locked.
		Run(1f);
		Assert.True(app.IsPaused() && Time.timeScale == 0f && settings.m_settingsPanel.activeSelf && !settings.m_settingsButton.interactable);
		settings.Hide();
		Assert.True(settings.m_settingsButton.interactable && State(settings.m_settingsPanelAnimator) == "Out");
		Room room = Room.Get();
		// Restarting unpauses at once and hides the panel, but the room itself is only replaced by
		// the flip board's delayed event.
		settings.RestartLevel();
		Assert.True(!app.IsPaused() && Time.timeScale == 1f && !settings.m_settingsPanel.activeSelf);
		Run(0.3f);
		// && short-circuits, so RunUntil only runs after the same-room check passes; it then waits
		// up to a second for Room.Get to change.
		Assert.True(room == Room.Get() && RunUntil(() => Room.Get() != room, 1f) && Game.Get().state == Game.State.NotStarted);

		Frame();
		Rigidbody2D puck = Find<Rigidbody2D>();
		// Quitting starts the fade-in and freezes the puck while the room still exists; the scene
		// only switches once EndTransition is called.
		Find<GameSettingsMenu>().QuitLevel();
		Animator fade = TransitionManager.Get().GetComponentInChildren<Animator>();
		Assert.True(puck.isKinematic && !puck.GetComponent<Collider2D>().enabled && fade.currentState == "TransitionFadeIn" && Room.Get() != null);
		TransitionManager.Get().EndTransition();
		Assert.True(SceneManager.GetActiveScene().name == "MainMenu" && fade.currentState == "TransitionFadeOut");
		Run(0.1f);
		// After a short run the room is gone, AppController.Get still returns the original
		// controller, and exactly one TransitionManager exists even though the MainMenu builder
		// added one again.
		Assert.True(Room.Get() == null && AppController.Get() == app && Object.FindObjectsOfType<TransitionManager>().Length == 1);

		// Paused on purpose: loading LevelSelect through the Shop's delegate is expected to
		// unpause and reset timeScale to 1.
		app.SetPaused(true);
		GameObject.Find("MainMenuRoot").GetComponent<MenuPreloadChild>().GoToScene("Shop");
		Find<SceneLoadDelegate>().LoadScene();
		Assert.True(!app.IsPaused() && Time.timeScale == 1f);
		// From LevelSelect, the in-game menu's transition to the main menu waits on the fade, so
		// the scene is still LevelSelect until EndTransition.
		Find<InGameMenus>().TransitionToMainMenu();
		Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
		TransitionManager.Get().EndTransition();
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// A notification object whose text lives in a SuperTextMesh child, read back through Text.
	/// </summary>
	static GameObject Notice(string name) { GameObject notice = Go(name); Add<SuperTextMesh>("Label", notice); return notice; }
	/// <summary>
	/// Reads an InputField's own text, else a Text on the component's object, else the first
	/// SuperTextMesh in its children; the component needs one of these.
	/// </summary>
	static string Text(Component c) { return c is InputField ? ((InputField)c).text : c.GetComponent<Text>() ? c.GetComponent<Text>().text : c.GetComponentInChildren<SuperTextMesh>().Text; }

	// Menu counts, item displays, level/room/version labels, hints, wait overlay, notices, feedback show and follow values
	[Fact]
	public void MenuLabelsShowAndFollowTheirValues()
	{
		// Balance controllers are loaded as resources: three upgrade kinds priced by m_levelCost,
		// and one HeroBalanceValues per party hero.
		GameObject upgrades = Prefab("UpgradeBalanceController"), heroes = Prefab("HeroBalanceController");
		upgrades.AddComponent<UpgradeBalanceController>();
		heroes.AddComponent<HeroBalanceController>();
		foreach (string name in new[] { "Stats", "Active", "Passive" }) On<UpgradeBalanceValues>(upgrades, v => { v.m_name = name; v.m_levelCost = new Vector2(100f, 1f); });
		foreach (string hero in s_heroes) heroes.AddComponent<HeroBalanceValues>().m_name = hero;
		RegisterResource("UpgradeBalanceController", upgrades);
		RegisterResource("HeroBalanceController", heroes);
		// No gold and two chests, so the gold label starts at "0" and the chest notice at "2
		// Unopened".
		Managers(0, 2);
		PlayerInfo player = PlayerInfo.Get();
		// Max room 5 and current room index 2. The expected labels show this index as "LEVEL 3" in
		// the level display and as "2" in the input field, and the max as "/5".
		player.UnlockRoom(5);
		player.SetCurrentRoomIndex(2);
		HeroItem veteran = InventoryManager.Get().GetItem("Shaman") as HeroItem;
		// Shaman is raised above the level-1 heroes. The train notice is expected hidden at first
		// and to read "3 Heroes" once 1250 gold has arrived.
		veteran.m_characterLevel = 20; veteran.m_activeAbilityLevel = veteran.m_passiveAbilityLevel = 6;
		MainMenuController menu = Add<MainMenuController>("MainMenu", null, m => { m.m_unopenedChestNotification = Notice("Chests"); m.m_heroesReadyToTrain = Notice("Train"); });
		Text gold = Add<Text>("Gold"), maxRoom = Add<Text>("MaxRoom"), version = Add<Text>("Version");
		SuperTextMesh chests = Add<SuperTextMesh>("Chests"), level = Add<SuperTextMesh>("Level");
		// Only the gold display tweens, over 0.5 seconds, so its label is checked after
		// Run(0.55f).
		On<InventoryItemDisplay>(gold.gameObject, d => { d.m_itemPrefab = Prefab("Gold").AddComponent<InventoryItem>(); d.m_targetAmountText = gold.gameObject; d.m_tweenTextToValue = true; d.m_tweenTime = 0.5f; });
		On<InventoryItemDisplay>(chests.gameObject, d => { d.m_itemPrefab = Prefab("Chest").AddComponent<CollectableItem>(); d.m_targetAmountText = chests.gameObject; });
		level.gameObject.AddComponent<CurrentLevelDisplay>();
		maxRoom.gameObject.AddComponent<UpdateMaxRoom>();
		version.gameObject.AddComponent<VersionNumberLabel>();
		InputField roomInput = Add<InputField>("RoomInput");
		InputCurrentRoom room = roomInput.gameObject.AddComponent<InputCurrentRoom>();
		// EarlyHint uses the MaxLevel type and is expected hidden at level 3; LaterHint, with
		// minimum 3 and maximum 10, is expected visible.
		DisableBasedOnLevel early = Add<DisableBasedOnLevel>("EarlyHint", null, d => { d.m_levelType = DisableBasedOnLevel.DisableType.MaxLevel; d.m_maxLevel = 10; });
		DisableBasedOnLevel later = Add<DisableBasedOnLevel>("LaterHint", null, d => { d.m_minLevel = 3; d.m_maxLevel = 10; });
		// The error button is a child of the overlay, and the overlay starts inactive. With a
		// one-second timeout, the button should appear between 0.5 and 1.1 seconds after showing.
		WaitForActionOverlay overlay = Add<WaitForActionOverlay>("WaitOverlay", null, o => o.m_timeout = 1f);
		Add<Button>("ErrorMessage", overlay).gameObject.SetActive(false);
		overlay.gameObject.SetActive(false);
		Frame();
		Component[] labels = { menu.m_unopenedChestNotification.transform, gold, chests, level, roomInput, maxRoom, version };
		// The label order matches the order of the expected strings; the version reads "v"
		// followed by Application.version.
		Assert.Equal(new[] { "2 Unopened", "0", "2", "LEVEL 3", "2", "/5", "v" + Application.version }, labels.Select(Text));
		Assert.True(!menu.m_heroesReadyToTrain.activeSelf && !early.gameObject.activeSelf && later.gameObject.activeSelf);

		InventoryManager.Get().GiveItem("Gold", 1250);
		InventoryManager.Get().RemoveItemAmount("Chest", 1);
		// "9" is beyond the five unlocked rooms, and the expected current room becomes 5; "four"
		// is not a number and leaves it there.
		room.InputCurrentRoomIndex("9");
		room.InputCurrentRoomIndex("four");
		player.UnlockRoom(6);
		// 0.55 seconds lets the 0.5-second gold tween finish, after which it reads "1,250" with a
		// thousands separator.
		Run(0.55f);
		Assert.Equal(new[] { "1 Unopened", "1,250", "1", "LEVEL 3", "5", "/6" }, labels.Take(6).Select(Text));
		Assert.True(Text(menu.m_heroesReadyToTrain.transform) == "3 Heroes" && player.currentRoom == 5);
		// Removing the last chest hides the unopened notice instead of showing "0 Unopened".
		InventoryManager.Get().RemoveItemAmount("Chest", 1);
		Assert.False(menu.m_unopenedChestNotification.activeSelf);

		WaitForActionOverlay.ShowIfAvailable();
		Run(0.5f);
		Assert.True(overlay.gameObject.activeSelf && !overlay.okButton.gameObject.activeSelf);
		Run(0.6f);
		Assert.True(overlay.okButton.gameObject.activeSelf);
		WaitForActionOverlay.HideIfAvailable();
		WaitForActionOverlay.ShowIfAvailable(); // a later wait starts without the last one's error
		Assert.False(overlay.okButton.gameObject.activeSelf);
		WaitForActionOverlay.HideIfAvailable();
		// DisableMenu is expected to deactivate both managers but destroy only the one with
		// m_destroyOnExit set, checked after the next frame.
		NotificationManager hidden = Add<NotificationManager>("Hidden"), gone = Add<NotificationManager>("Gone", null, n => n.m_destroyOnExit = true);
		hidden.DisableMenu();
		gone.DisableMenu();
		Canvas canvas = Add<Canvas>("Canvas");
		// The canvas is 1080 by 1920, so x 1070 lies 10 units from its right edge.
		canvas.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
		GameObject box = Prefab("FeedbackBox");
		box.AddComponent<RectTransform>();
		Prefab("Text", box).AddComponent<SuperTextMesh>();
		ContextualFeedback feedback = Add<ContextualFeedback>("Feedback", canvas, f => { f.m_canvas = canvas; f.m_contextualFeedbackPrefab = box; });
		ContextualFeedback.ShowMessage(new Vector3(500f, 300f, 0f), ContextualFeedback.Message.NotYourTurn);   // before its Start
		Assert.Equal("It is not your turn", Text(feedback.m_feedbackObject.transform));
		Frame();
		Assert.True(!overlay.gameObject.activeSelf && !hidden.gameObject.activeSelf && hidden != null && gone == null);
		ContextualFeedback.ShowMessage(new Vector3(500f, 300f, 0f), ContextualFeedback.Message.NotYourTurn);
		// Two messages in a row leave a single box holding the later one. Being near the right
		// edge, it is expected anchored at x 1 and placed 50 units to the left.
		ContextualFeedback.ShowMessage(new Vector3(1070f, 300f, 0f), ContextualFeedback.Message.AbilityNotReady);
		Frame();
		RectTransform shown = canvas.GetComponentsInChildren<RectTransform>().Single(r => r.name == "FeedbackBox(Clone)");
		Assert.Equal("This ability is not ready yet", Text(shown));
		Assert.True(shown.anchorMin == new Vector2(1f, 0.15f) && shown.anchoredPosition == new Vector2(-50f, 300f));
		Assert.Empty(Exceptions);
	}

	// One-shots by clip and name, loops once per object, pause/resume with the game, fades; sliders set PlayerInfo's volumes
	[Fact]
	public void AudioPlaysLoopsPausesAndFollowsTheSettings()
	{
		// The short clips end after Run(0.6f); hum is the loop clip.
		AudioClip click = Clip("Click", 0.5f), drip = Clip("AudioBooksButtonPressDripTobehEdit", 0.5f), hum = Clip("Hum", 1f);
		Managers(0, 0);
		// The shared list holds click, drip and a null entry. PlaySound by name draws on this
		// list, and an unknown name is expected to play nothing and record no exception.
		AudioManager audio = Add<AudioManager>("AudioManager", null, a => { a.m_sharedAudioClips = new[] { click, drip, null }; a.m_musicTrack = Clip("Song", 60f); });
		AudioSource music = Add<AudioSource>("MainMenuMusic", null, s => { s.clip = Clip("Song", 60f); s.loop = true; });
		// The music source starts at the default volume of 0.8 checked below, the same value the
		// SFX slider shows.
		music.gameObject.AddComponent<MainMenuMusic>();
		Button button = Add<Button>("OkButton"), other = Add<Button>("BackButton");
		// Expected volumes combine with the SFX setting: 0.5 × 0.8 gives the 0.4 expected for this
		// button, and PlaySound("Click", 2f) is expected to play at 1.
		On<ButtonClickSound>(button.gameObject, b => { b.m_clickSound = click; b.m_volume = 0.5f; });
		// GenericUISound gets no clip, yet clicking the back button is expected to play drip
		// exactly once.
		other.gameObject.AddComponent<GenericUISound>();
		AudioPlayer loop = Add<AudioPlayer>("Burning", null, p => { p.m_audioClip = hum; p.m_loopAudio = p.m_playAudioOnStart = true; });
		ChangeAudioSettings sfxSlider = On<ChangeAudioSettings>(Add<Slider>("SfxSlider").gameObject);
		ChangeAudioSettings musicSlider = On<ChangeAudioSettings>(Add<Slider>("MusicSlider").gameObject, c => c.m_sliderType = ChangeAudioSettings.SliderType.Music);
		// GameSettingsMenu is placed on the AppController's object and drives the pause below.
		GameSettingsMenu settings = Add<AppController>("App").gameObject.AddComponent<GameSettingsMenu>();
		Frame();

		Assert.True(music.isPlaying && music.volume == 0.8f && sfxSlider.GetComponent<Slider>().value == 0.8f);
		// Called although the loop already plays on start; exactly one hum source must exist
		// afterwards.
		loop.StartAudioLoop();
		Assert.Single(Sounds(hum));
		button.onClick.Invoke();
		other.onClick.Invoke();
		AudioManager.PlaySound("Click", 2f);
		AudioManager.PlaySound("NoSuchClip");
		Assert.Equal(new[] { 0.4f, 1f }, Sounds(click).Select(s => s.volume).OrderBy(v => v));
		Assert.Single(Sounds(drip));
		Run(0.6f);
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == click || s.clip == drip);

		// While paused, the looping source is not playing even after two seconds; one frame after
		// unpausing, it plays again.
		settings.PauseGame();
		Run(2f);
		Assert.Empty(Sounds(hum));
		settings.UnpauseGame();
		Frame();
		Assert.Single(Sounds(hum));

		// The sliders write PlayerInfo's volumes, and the music source follows the music volume at
		// once.
		sfxSlider.SetSFXVolume(0.5f);
		musicSlider.SetMusicVolume(0.25f);
		Assert.True(PlayerInfo.Get().sfxVolume == 0.5f && PlayerInfo.Get().musicVolume == 0.25f && music != null && music.volume == 0.25f);
		// The delayed click is not playing after one frame but is after half a second, at the new
		// SFX volume of 0.5; the pitch-shifted drip plays at once at 1 × 0.5.
		AudioManager.PlaySoundDelayed(click, 0.5f);
		AudioManager.PlaySoundWithPitchShift(drip, 1f, 2f);
		Frame();
		Assert.True(Sounds(click).Count == 0 && Sounds(drip).Single().volume == 0.5f);
		Run(0.5f);
		Assert.Equal(0.5f, Sounds(click).Single().volume);

		// Quieting to 0.1 keeps the music playing at that volume after 0.7 seconds; quieting to 0
		// is expected to remove the music object entirely.
		audio.QuietMusic(0.1f);
		Run(0.7f);
		Assert.True(music != null && music.isPlaying && music.volume == 0.1f);
		audio.QuietMusic(0f);
		loop.StopAudioLoop();
		Run(0.7f);
		Assert.True(music == null);
		Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == drip || s.clip == hum);
		loop.StartAudioLoop();
		audio.KillAllSounds();   // leaving the level: the loop is gone, and starts again when asked
		Frame();
		Assert.Empty(Sounds(hum));
		loop.StartAudioLoop();
		Assert.Single(Sounds(hum));
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// A story bubble with a Button to tap, Show and Hide states, and a SuperTextMesh assigned
	/// before Awake as the text target.
	/// </summary>
	static StoryTextBubble Bubble(GameObject go)
	{
		go.AddComponent<Button>();
		Anim(go, "Show", "Hide");
		return On<StoryTextBubble>(go, b => b.m_textUiToEdit = go.AddComponent<SuperTextMesh>());
	}
	/// <summary>
	/// Builds one line with no string-table lookup and an empty event; tests set
	/// getLocalizationFromStringTable or lockProgression afterwards where needed.
	/// </summary>
	static StorySystem.Dialogue Line(string text, StoryTextBubble bubble, params StoryPanel[] panels)
	{
		return new StorySystem.Dialogue { text = text, textBoxToUse = bubble, panelsToShow = panels.ToList(), invokeEvent = new UnityEvent(), getLocalizationFromStringTable = false };
	}
	/// <summary>
	/// A story with the given lines and an empty end event, configured before Awake.
	/// </summary>
	static StorySystem Story(GameObject go, params StorySystem.Dialogue[] lines)
	{
		return On<StorySystem>(go, s => { s.m_dialogue = lines; s.m_onEndDialogue = new UnityEvent(); });
	}

	// A triggered story shows lines and panels, holds the turn, moves on tapped or timed (not locked), ends with its event
	[Fact]
	public void StoryShowsLinesBlocksTheTurnAndEnds()
	{
		Battle();
		StoryTextBubble[] bubbles = { Bubble(Go("Bubble0")), Bubble(Go("Bubble1")) };
		// Destroying the second bubble's Button leaves that line with nothing to tap, so it must
		// advance by time; RunUntil allows it up to three seconds.
		Object.Destroy(bubbles[1].GetComponent<Button>());
		StoryPanel[] panels = { Anim(Go("Wizard"), "Show", "Hide").gameObject.AddComponent<StoryPanel>(), Anim(Go("Knight"), "Show", "Hide").gameObject.AddComponent<StoryPanel>() };
		foreach (StoryPanel panel in panels) panel.gameObject.SetActive(false);
		int shown = 0, ended = 0;
		// The first line uses a string-table key, the second shows both panels in the second
		// bubble, and the third is locked.
		StorySystem.Dialogue[] lines = { Line("TUTORIAL_A6_4", bubbles[0], panels[0]), Line("Run, you fools!", bubbles[1], panels), Line("Not yet.", bubbles[0]) };
		lines[0].getLocalizationFromStringTable = true;
		lines[2].lockProgression = true;
		lines[0].invokeEvent.AddListener(() => shown++);
		GameObject storyObject = Go("Story");
		// Triggered by OnStartGame and one-shot, so after it ends the same broadcast does not
		// block the turn again.
		StorySystem story = On<StorySystem>(storyObject, s => { s.m_startTriggerCondition = GameEventTrigger.OnStartGame; s.m_startTriggerOneShot = true; s.m_dialogue = lines; s.m_onEndDialogue = Event(() => ended++); });
		Frame();

		Find<BeginGameDelegate>().BeginGame();
		Run(1f);
		Assert.Equal("Healing Potion: heals your whole party, use it at any time in battle", bubbles[0].m_textUiToEdit.Text);
		Assert.True(panels[0].gameObject.activeSelf && !panels[1].gameObject.activeSelf && shown == 1 && State(panels[0]) == "Show");
		// While the story runs, it blocks the turn and the first turn has not started.
		Assert.True(Game.Get().IsCurrentlyTurnBlocking(storyObject) && !Game.Get().HasFirstTurnStarted());
		bubbles[0].GetComponent<Button>().onClick.Invoke();
		Frame();
		// Moving to the second line hides the first bubble but keeps the wizard panel showing
		// while the knight panel appears.
		Assert.True(bubbles[1].m_textUiToEdit.Text == "Run, you fools!" && State(bubbles[0]) == "Hide" && State(panels[0]) == "Show");
		Assert.True(panels[1].gameObject.activeSelf && story.GetStoryStep() == 1);
		Assert.True(RunUntil(() => story.GetStoryStep() == 2, 3f));
		Assert.True(bubbles[0].m_textUiToEdit.Text == "Not yet." && State(bubbles[0]) == "Show");
		// Tapping a locked line does nothing: three seconds later it is still at step 2 and the
		// end event has not fired.
		bubbles[0].GetComponent<Button>().onClick.Invoke();
		Run(3f);
		Assert.True(story.GetStoryStep() == 2 && ended == 0 && !Game.Get().HasFirstTurnStarted());

		// Only the forced invoke passes the lock. It ends the story, hides every bubble and panel,
		// fires the end event once and lets the first turn start.
		story.NextPanelForceInvokeFromUnityEvent();
		Frame();
		Assert.True(ended == 1 && State(bubbles[0]) == "Hide" && panels.All(p => State(p) == "Hide"));
		Assert.True(Game.Get().HasFirstTurnStarted() && !Game.Get().IsCurrentlyTurnBlocking(storyObject));
		// About a second after ending, the story object is expected to be destroyed.
		Run(1.1f);
		Assert.True(story == null);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnStartGame);
		Assert.False(Game.Get().IsCurrentlyTurnBlocking(storyObject));
		Assert.Empty(Exceptions);
	}

	// Tutorials start on their conditions (not the equip stub: no items) and run their steps; Tutorial6Manager follows its chest
	[Fact]
	public void TutorialsStartOnTheirConditionsAndRunTheirSteps()
	{
		RegisterScene("Tower", () =>
		{
			// One chest satisfies the chest stub's first-chest requirement; with no equipment
			// items, the equip stub is expected to stay empty.
			Managers(0, 1);
			Anim(GameObject.Find("Main Camera"), "CameraZoomAroundTower");
			GameObject canvas = Go("Canvas"), tutorial = Prefab("UITutorial"), story = Prefab("ChestStory");
			Go("ChestButton", canvas);
			// UITutorial is a prefab with its two children inactive; the spawner places it under
			// the canvas.
			UITutorial ui = tutorial.AddComponent<UITutorial>();
			(ui.m_darkBackground = Prefab("Dark", tutorial)).SetActive(false);
			(ui.m_pressOpenChestsButton = Prefab("PressOpenChests", tutorial)).SetActive(false);
			Add<UITutorialSpawner>("Spawner", canvas, s => s.m_UITutorial = ui);
			StoryTextBubble bubble = Bubble(Prefab("Bubble", story));
			Story(story, Line("Open your chest", bubble), Line("Tap it!", bubble));
			// m_storyStepToFocus is 1, so on the second story line ChestButton is expected to move
			// from the canvas's first child to its last.
			Add<TutorialStubLoader>("ChestStub", canvas, t => { t.m_prefabToReplaceStub = story; t.m_requiresFirstChestReadyToOpen = true; t.m_focusName = "ChestButton"; t.m_storyStepToFocus = 1; });
			Add<TutorialStubLoader>("EquipStub", canvas, t => { t.m_prefabToReplaceStub = story; t.m_requiresItemsToEquip = true; });
		});
		SceneManager.LoadScene("Tower");
		Frame();
		Transform canvasTransform = GameObject.Find("Canvas").transform;
		UITutorial tutorial = Find<UITutorial>();
		// After one frame, the spawned tutorial sits under the canvas with both children shown,
		// and the camera plays its zoom state.
		Assert.True(tutorial.transform.parent == canvasTransform && tutorial.m_darkBackground.activeSelf && tutorial.m_pressOpenChestsButton.activeSelf);
		Assert.Equal("CameraZoomAroundTower", State(Camera.main));
		StoryTextBubble shown = Find<StoryTextBubble>();
		Assert.True(shown.m_textUiToEdit.Text == "Open your chest" && GameObject.Find("EquipStub").transform.childCount == 0);
		Assert.Equal("ChestButton", canvasTransform.GetChild(0).name);
		shown.GetComponent<Button>().onClick.Invoke();
		Frame();
		Assert.Equal("Tap it!", shown.m_textUiToEdit.Text);
		Assert.Equal("ChestButton", canvasTransform.GetChild(canvasTransform.childCount - 1).name);

		// Reset clears the Tower scene before a battle is built within the same test.
		Reset();
		Battle();
		GameObject hero = Go("Hero");
		// The hero object carries Hero, a responder, head and weapon nodes and a Character. The
		// character is exhausted before the game begins, so UnexhaustAllHeroes has something to
		// undo.
		hero.AddComponent<Hero>();
		hero.AddComponent<GameEventResponder>();
		Add<HeadNode>("Head", hero);
		Add<WeaponNode>("Weapon", hero);
		Character character = hero.AddComponent<Character>();
		GameEventResponder chest = Add<GameEventResponder>("Chest");
		StoryTextBubble say = Bubble(Go("Bubble"));
		// The manager watches the chest object's events and uses the enemy player from the
		// battle's Game.
		Tutorial6Manager manager = Add<Tutorial6Manager>("Tutorial6", null, m => { m.m_chest = chest.gameObject; m.m_enemyPlayer = Game.Get().enemyPlayer; });
		manager.m_startGameStory = Story(Go("Start", manager), Line("Flick the chest", say));
		manager.m_snarkyStory = Story(Go("Snarky", manager), Line("Too slow", say));
		// Both stories start inactive; beginning the game activates only the start story, which
		// blocks the turn.
		manager.m_startGameStory.gameObject.SetActive(false);
		manager.m_snarkyStory.gameObject.SetActive(false);
		Frame();
		character.Exhaust();
		Find<BeginGameDelegate>().BeginGame();
		Assert.True(manager.m_startGameStory.gameObject.activeSelf && !manager.m_snarkyStory.gameObject.activeSelf && say.m_textUiToEdit.Text == "Flick the chest");
		Assert.True(Game.Get().IsCurrentlyTurnBlocking(manager.m_startGameStory.gameObject));
		Add<TutorialFunctionHelper>("Helper").UnexhaustAllHeroes();
		Assert.False(character.isExhausted);
		// The chest's vanish countdown expiring switches the shared bubble to the snarky line.
		chest.TriggerEvent(GameEventTrigger.OnCountdownToVanishExpired);
		Assert.Equal("Too slow", say.m_textUiToEdit.Text);
		int wins = 0;
		GameEventBroadcaster.StartListening(GameEventTrigger.OnVictorious, (s, a) => wins++);
		// The chest's death sets the result to Victorious and is counted by the OnVictorious
		// listener registered just before.
		chest.TriggerEvent(GameEventTrigger.OnDeath);
		Assert.Equal(Game.Result.Victorious, Game.Get().result);
		chest.TriggerEvent(GameEventTrigger.OnDeath); // the level is finished once
		Assert.Equal(1, wins);
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// Registers an item prefab under the resource path
	/// InventoryItems/&lt;category&gt;/&lt;name&gt;, with a GameEventResponder added first; set
	/// runs before the item wakes.
	/// </summary>
	static void ItemPrefab<T>(string category, string name, System.Action<T> set = null) where T : InventoryItem
	{
		GameObject prefab = Prefab(name);
		prefab.AddComponent<GameEventResponder>();
		On(prefab, set);
		RegisterResource("InventoryItems/" + category + "/" + name, prefab);
	}

	// Each debug button does what its name says (an owned hero, no gold to remove, slots wrapping after four are handled)
	[Fact]
	public void DebugMenuButtonsDoWhatTheySay()
	{
		RegisterScene("Debug", () =>
		{
			// 500 gold and one chest are the bases for 1,000,500 gold and 11 chests below; the
			// eight rooms R1 to R8 bound UnlockAllLevels.
			Managers(500, 1);
			Add<AppController>("AppController");
			Add<RoomLoader>("RoomLoader", null, r => r.m_rooms = Enumerable.Range(1, 8).Select(i => "R" + i).ToList());
			Add<DebugMenu>("DebugMenu");
		});
		// PyroMage is already owned through Managers, so UnlockAllHeroes is expected to leave its
		// count at 1; Witch is new, and Sword is equipment.
		ItemPrefab<HeroItem>("Heroes", "PyroMage");
		ItemPrefab<HeroItem>("Heroes", "Witch", h => h.m_heroPrefab = Prefab("WitchHero").AddComponent<Hero>());
		ItemPrefab<EquipmentItem>("Equipment", "Sword");
		GameObject rooms = Prefab("RoomBalanceController");
		rooms.AddComponent<RoomBalanceController>();
		rooms.AddComponent<RoomBalanceValues>().m_enemyStatScale = new Vector2(1f, 0.1f);
		RegisterResource("RoomBalanceController", rooms);
		SceneManager.LoadScene("Debug");
		Frame();
		DebugMenu debug = Find<DebugMenu>();
		InventoryManager inventory = InventoryManager.Get();
		PlayerInfo player = PlayerInfo.Get();
		HeroItem knight = inventory.GetItem("HamKnight") as HeroItem;
		// HamKnight's ability levels are raised to show a cap: 5 becomes 6 and 6 stays 6, while
		// Genie's passive goes from 1 to 2.
		knight.m_activeAbilityLevel = 5; knight.m_passiveAbilityLevel = 6;
		System.Func<string, int> count = inventory.GetItemCount;

		// After skipping, the expected max room is 1; unlocking all then gives 8, the number of
		// listed rooms.
		debug.SkipCurrentLevel();
		Assert.Equal(1, player.m_maxRoomUnlocked);
		debug.UnlockAllLevels();
		Assert.Equal(8, player.m_maxRoomUnlocked);
		debug.Give1000000gold();
		Assert.Equal(1000500, count("Gold"));
		// The second removal finds no gold and must not raise an exception.
		debug.RemoveAllGold();
		debug.RemoveAllGold();
		// GiveChests adds ten, so 1 becomes 11.
		debug.GiveChests();
		Assert.True(count("Gold") == 0 && count("Chest") == 11);
		var slots = new List<int>();
		// From 1, the slots step to 2, 3 and 4, then wrap back to 1 on the fourth press.
		for (int i = 0; i < 4; i++) { debug.AddTrainingSlot(); slots.Add(count("TrainingSlots")); }
		Assert.Equal(new[] { 2, 3, 4, 1 }, slots);
		debug.UnlockAllHeroes();
		debug.GiveAllItems();
		// Sword's count of 99 comes from GiveAllItems; the heroes stay at 1.
		Assert.Equal(new[] { 1, 1, 99 }, new[] { "PyroMage", "Witch", "Sword" }.Select(count));
		debug.LevelUpAllHeroes();
		debug.LevelUpAllAbilities();
		Assert.Equal(new[] { 2, 6, 6, 2 }, new[] { knight.heroLevel, knight.activeAbilityLevel, knight.passiveAbilityLevel, (inventory.GetItem("Genie") as HeroItem).passiveAbilityLevel });

		SuperTextMesh label = Add<SuperTextMesh>("Label");
		string first = Game.GetFreezeMethodString();
		var texts = new List<string>();
		// Four toggles visit four distinct freeze types, the fourth being the starting one, shown
		// upper-cased after "Freeze Type: ".
		for (int i = 0; i < 4; i++) { debug.ToggleFrezeType(label); texts.Add(label.Text); }
		Assert.True(texts.Distinct().Count() == 4 && texts[3] == "Freeze Type: " + first.ToUpper());
		texts.Clear();
		for (int i = 0; i < 3; i++) { debug.TogglePickType(label); texts.Add(label.Text); }
		// The three pick labels are sorted before comparing, so only the set of labels is checked,
		// not the order they cycle in.
		Assert.Equal(new[] { "Pick Type: PLANE", "Pick Type: RAY", "Pick Type: SCREEN" }, texts.OrderBy(t => t));
		// TestRoomBalanceValues is expected to move the current room to 8, the last listed.
		debug.TestRoomBalanceValues();
		Assert.Equal(8, player.currentRoom);

		// Reset clears chests, new items and rooms but keeps one training slot and the starting
		// heroes, whose level goes back to 1.
		debug.ResetAllPlayerData();
		Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 0, 0 }, new[] { "Chest", "Witch", "Sword", "TrainingSlots", "PyroMage" }.Select(count).Concat(new[] { knight.heroLevel, player.currentRoom, player.m_maxRoomUnlocked }));
		debug.ExitDebugMenu();
		Frame();
		// Exiting destroys this menu, yet a DebugMenu exists again after a frame, and the
		// inventory manager is still the same object.
		Assert.True(debug == null && Find<DebugMenu>() != null && InventoryManager.Get() == inventory);
		Assert.Empty(Exceptions);
	}

	// Each small UI helper does its one thing (Escape presses back only while the button is interactable)
	[Fact]
	public void SmallUiHelpersDoTheirOneThing()
	{
		GameObject menu = Go("Menu"), popup = Prefab("Popup");
		Anim(popup, "Open");
		// The first call instantiates the popup under the menu. After it is deactivated, a second
		// call reuses it: there is still one clone (the opener is the other child), active, at the
		// local origin, in the Open state.
		CreateUIObject opener = Add<CreateUIObject>("OpenButton", menu, o => { o.m_UIObject = popup; o.m_animation = "Open"; });
		opener.ShowUIObject();
		GameObject shown = menu.transform.Find("Popup(Clone)").gameObject;
		shown.SetActive(false);
		opener.ShowUIObject();
		Assert.True(shown.activeSelf && shown.transform.localPosition == Vector3.zero && menu.transform.childCount == 2 && State(shown.transform) == "Open");
		// PrefabLoader instantiates its prefab under its parent and removes itself, both by the
		// next frame.
		PrefabLoader loader = Add<PrefabLoader>("Loader", menu, l => l.m_prefab = Prefab("Shop"));
		int pressed = 0;
		Button back = Add<Button>("Back");
		back.onClick.AddListener(() => pressed++);
		back.gameObject.AddComponent<DeviceBackButton>();
		AnimationEventDelegate relay = Add<AnimationEventDelegate>("Relay", null, r => r.m_onAnimationEventTriggered = Event(() => pressed += 10));
		Frame();
		Assert.True(loader == null && menu.transform.Find("Shop(Clone)") != null);
		// The first Escape presses the interactable button once; with interactable off, the second
		// is ignored, and the animation event then adds 10, giving 11.
		KeyUp(KeyCode.Escape);
		Frame();
		back.interactable = false;
		KeyUp(KeyCode.Escape);
		Frame();
		Send(relay, "TriggerAnimationEvent");
		Assert.Equal(11, pressed);

		// Each helper sits on a child of its own holder, so the four calls can be told apart:
		// disabling itself, disabling the holder, destroying only the helper, and destroying the
		// holder.
		DestroySelfDelegate[] helpers = Enumerable.Range(0, 4).Select(i => Add<DestroySelfDelegate>("Helper", Go("Holder" + i))).ToArray();
		helpers[0].DisableSelf(); helpers[1].DisableParent(); helpers[2].DestroySelf(); helpers[3].DestroyParent();
		Animator animator = Anim(helpers[0].gameObject);
		// AutoRemoveAnimaton is expected to disable the Animator on its object.
		helpers[0].gameObject.AddComponent<AnimationAutoRemove>().AutoRemoveAnimaton();
		Frame();
		Assert.True(!helpers[0].gameObject.activeSelf && !helpers[1].transform.parent.gameObject.activeSelf && !animator.enabled);
		Assert.True(helpers[2] == null && GameObject.Find("Holder2") != null && helpers[3] == null && GameObject.Find("Holder3") == null);

		GameObject grid = Go("Grid");
		RectTransform gridRect = grid.AddComponent<RectTransform>();
		gridRect.sizeDelta = new Vector2(300f, 200f);
		grid.AddComponent<GridLayoutGroup>().spacing = new Vector2(0f, 10f);
		// Seven cells in rows of three make three rows and the expected height 330; 12 cells make
		// four rows and 440, that is, 110 per row.
		for (int i = 0; i < 7; i++) Go("Cell", grid).AddComponent<RectTransform>();
		ScaleForScrollRect scroll = On<ScaleForScrollRect>(grid, s => s.m_elementsInRow = 3);
		SuperTextMesh reward = Add<SuperTextMesh>("Reward");
		// A tween to 1500 over 0.5 seconds with a + prefix, expected to read "+1,500"; midway, its
		// size lies between 61 and 99.
		TweenText tween = On<TweenText>(reward.gameObject, t => { t.m_endValue = 1500; t.m_tweenTime = 0.5f; t.m_prefixText = "+"; });
		TextMesh plainReward = Add<TextMesh>("PlainReward");
		// The same tween on a plain TextMesh ends at "40".
		TweenText plainTween = On<TweenText>(plainReward.gameObject, t => { t.m_endValue = 40; t.m_tweenTime = 0.5f; });
		TextMesh numberText = Add<TextMesh>("Number");
		Anim(numberText.gameObject, "Pop");
		// Starts in the Pop state. A negative amount shows its magnitude in the damage colour, and
		// a positive one shows in the heal colour.
		CombatText number = On<CombatText>(numberText.gameObject, c => { c.m_damageColour = Color.magenta; c.m_healColour = Color.green; });
		Frame();
		Assert.Equal(330f, gridRect.sizeDelta.y, 3);
		scroll.UpdateSizeOfContainerGridLayoutGroup(12);
		Assert.Equal(440f, gridRect.sizeDelta.y, 3);
		tween.StartTweeningText();
		plainTween.StartTweeningText();
		Run(0.25f);
		Assert.InRange(reward.size, 61f, 99f);
		Run(0.3f);
		Assert.True(reward.Text == "+1,500" && plainReward.text == "40" && State(number) == "Pop");
		number.SetAmount(-25);
		Assert.True(numberText.text == "25" && numberText.color.Equals(Color.magenta));
		number.SetAmount(10);
		Assert.True(numberText.text == "10" && numberText.color.Equals(Color.green));
		// SelfDestruct removes the object by the next frame.
		number.SelfDestruct();
		Frame();
		Assert.True(number == null);
		Assert.Empty(Exceptions);
	}
}
