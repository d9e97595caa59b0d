// The host's part for one battle room: the room as its Unity scene would hold it, built from the game's own classes,
// with the prefabs the code loads, and what the scene's animations would call. The example and the tests use it.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Load returns the built room; game and camera are set by Build, and heroes and enemies by
/// HeroesSpawned, so none of them can be used before the scene has loaded.
/// </summary>
public class BattleRoom
{
	/// <summary>
	/// Load registers the builder under this name and then loads it by the same name, so the two
	/// must match.
	/// </summary>
	public const string Scene = "Room1";
	// Room.Awake moves the room to (15, 0, -5) ("get out of way fix"): its contents sit at this offset, so the board is at the origin
	static readonly Vector3 s_origin = new Vector3(-15f, 0f, 5f);
	/// <summary>
	/// The order is the party order: hero i fills party slot i and stands on HeroSpawnPoint i, and
	/// the length, 4, is the party size HeroesSpawned waits for.
	/// </summary>
	public static readonly string[] HeroNames = { "Knight", "Archer", "Mage", "Cleric" };
	/// <summary>
	/// Each name becomes a half-second AudioClip of that name in the AudioManager's shared clips.
	/// </summary>
	static readonly string[] s_sharedClips = { "AudioBooksScreamTobehEdit", "MibetraMeleeDamagePuckMedium_Draft_01", "MibetraMeleeDamagePuckWeak_Draft_01",
		"MibetraMeleeDamagePuckStrong_Draft_02", "MibetraLaunchPuck", "AudioBlocksPuckHitTerrain2ZaldaliaEdit", "unexhaust" };

	public Game game;
	public Camera camera;
	/// <summary>
	/// Copies of the players' character lists, taken on each HeroesSpawned poll, so they keep the
	/// characters present at the last poll and do not follow later changes.
	/// </summary>
	public List<Character> heroes = new List<Character>();
	public List<Character> enemies = new List<Character>();

	// Registers the prefabs, Resources and the scene, loads it and runs frames until the party has spawned;
	// heroPrefab lets a test add to each hero prefab (e.g. its abilities) before the scene loads
	public static BattleRoom Load(int enemyCount = 2, System.Action<Hero> heroPrefab = null)
	{
		// One prefab per hero, keyed by its name, built before the scene so that Build can hand
		// the same objects to the inventory and the party.
		Dictionary<string, Hero> heroPrefabs = HeroNames.ToDictionary(n => n, n => HeroPrefab(n));
		// The callback runs on every hero prefab before the scene is registered, so whatever it
		// adds is already on the prefabs when the party spawns.
		if (heroPrefab != null) foreach (Hero hero in heroPrefabs.Values) heroPrefab(hero);
		Engine.RegisterResource("CombatText", CombatTextPrefab());
		Engine.RegisterResource("InventoryItems/Currency/Gold", Item<InventoryItem>("Gold"));
		BattleRoom room = new BattleRoom();
		// The builder is only stored here and runs when LoadScene loads the scene; the lambda
		// captures room, so Build fills in this instance's fields.
		Engine.RegisterScene(Scene, () => room.Build(heroPrefabs, enemyCount));
		SceneManager.LoadScene(Scene);
		// Frames run while HeroesSpawned is polled, with 2f as the limit passed to RunUntil; the
		// result is not read, so a caller can check heroes.Count itself.
		Engine.RunUntil(() => room.HeroesSpawned(), 2f);
		return room;
	}

	/// <summary>
	/// Refreshes both lists on every call and is true once the human player holds one character per
	/// hero name, four with the names above.
	/// </summary>
	bool HeroesSpawned()
	{
		heroes = game.humanPlayer.characters.ToList();
		enemies = game.enemyPlayer.characters.ToList();
		return heroes.Count == HeroNames.Length;
	}

	// What the scene's intro animation calls once the room is up
	public void Begin()
	{
		Object.FindObjectOfType<BeginGameDelegate>().BeginGame();
		Engine.Frame();
	}

	/// <summary>
	/// The world position projected through the room's camera, in the same screen pixels that Drag
	/// takes.
	/// </summary>
	public Vector2 ScreenPoint(Component c) { return camera.WorldToScreenPoint(c.transform.position); }

	// A finger down at one screen point, moved to another and lifted there, a frame each
	public static void Drag(Vector2 from, Vector2 to)
	{
		// Each touch is set before its frame so that the game reads it during that frame; for a
		// drag from (540, 400) to (540, 900), the Moved touch carries a delta of (0, 500).
		Engine.SetTouches(new Touch { phase = TouchPhase.Began, position = from });
		Engine.Frame();
		Engine.SetTouches(new Touch { phase = TouchPhase.Moved, position = to, deltaPosition = to - from });
		Engine.Frame();
		Engine.SetTouches(new Touch { phase = TouchPhase.Ended, position = to });
		Engine.Frame();
	}

	/// <summary>
	/// Creates every object the room scene holds, one after another, ending with the room itself
	/// and its pucks.
	/// </summary>
	void Build(Dictionary<string, Hero> heroPrefabs, int enemyCount)
	{
		new GameObject("AppController").AddComponent<AppController>().m_mainMenuScene = "MainMenu";
		new GameObject("GameSparksManager").AddComponent<GameSparksManager>();
		new GameObject("AudioManager").AddComponent<AudioManager>().m_sharedAudioClips = s_sharedClips.Select(n => new AudioClip(0.5f) { name = n }).ToArray();

		GameObject inventory = new GameObject("InventoryManager");
		inventory.AddComponent<InventoryManager>().m_itemCategories = new List<string> { "Currency" };
		// One HeroItem per hero prefab, as a child of the InventoryManager named after the hero.
		foreach (Hero hero in heroPrefabs.Values)
		{
			GameObject item = new GameObject(hero.m_name);
			item.transform.SetParent(inventory.transform);
			item.AddComponent<HeroItem>().m_heroPrefab = hero;
		}

		GameObject playerInfo = new GameObject("PlayerInfo");
		HeroParty party = playerInfo.AddComponent<HeroParty>();
		for (int i = 0; i < HeroNames.Length; i++) party.SetHero(i, heroPrefabs[HeroNames[i]]);
		// All four party slots are forced to level 1.
		party.m_hero0LevelOverride = party.m_hero1LevelOverride = party.m_hero2LevelOverride = party.m_hero3LevelOverride = 1;
		playerInfo.AddComponent<PlayerInfo>();

		GameObject bus = new GameObject("GameEventBroadcaster");
		// The broadcaster and its responder share one object.
		bus.AddComponent<GameEventBroadcaster>().m_responder = bus.AddComponent<GameEventResponder>();

		Player human = new GameObject("HumanPlayer").AddComponent<Player>();
		human.m_turnString = "Your turn";
		Player enemy = new GameObject("EnemyPlayer").AddComponent<Player>();
		// Only the enemy gets a player id; the human keeps the default one.
		enemy.m_playerId = 1;
		enemy.m_turnString = "Enemy turn";
		enemy.gameObject.AddComponent<AIPlayer>().m_turnDelay = 0.5f;

		game = new GameObject("Game").AddComponent<Game>();
		game.m_human = human;
		game.m_enemy = enemy;
		// The human plays first, then the enemy.
		game.m_turnOrder = new[] { human, enemy };
		game.m_victoryPanel = EndGamePanelPrefab("VictoryPanel");
		game.m_defeatPanel = EndGamePanelPrefab("DefeatPanel");
		game.m_gameCanvas = Engine.Prefab("GameCanvas");
		game.m_gameCanvas.AddComponent<RectTransform>();
		game.m_gameCanvas.AddComponent<GameCanvas>();
		// Begin finds this BeginGameDelegate to start the battle, and TurnStartAnimation answers
		// each turn end in place of the banner animation.
		game.gameObject.AddComponent<BeginGameDelegate>();
		game.gameObject.AddComponent<TurnStartAnimation>();

		GameObject cameraRig = new GameObject("MainCamera");
		// Tagged MainCamera, the tag that Unity's Camera.main looks for.
		cameraRig.tag = "MainCamera";
		camera = cameraRig.AddComponent<Camera>();
		// An orthographic half-height of 9 world units shows 18 units from top to bottom.
		camera.orthographicSize = 9f;
		cameraRig.AddComponent<RoomCameraController>();
		// Set to false so the camera rig is kept once its animation ends.
		cameraRig.AddComponent<CameraAnimations>().m_destroyObjectOnAnimationEnd = false;

		GameObject touch = new GameObject("TouchSceneQuery");
		touch.AddComponent<TouchSceneQuery>().m_touchSimulator = touch.AddComponent<TouchMouseSimulator>();
		GameObject aim = new GameObject("AimAssistant");
		aim.AddComponent<AimAssistant>();
		// Each aim part is a child of the AimAssistant with a MeshRenderer of its own.
		foreach (string part in new[] { "AimArrow", "DeadZone", "TargetReticule" }) Child(aim, part).AddComponent<MeshRenderer>();

		// The room: play space, the box that kills a puck leaving it, the party's spawn points and the enemies
		GameObject roomObject = new GameObject("Room");
		Room room = roomObject.AddComponent<Room>();
		// A victory in this room is worth between 20 and 30 Gold.
		room.m_rewards = new[] { new Room.RoomReward { rewardId = "Gold", minAmount = 20, maxAmount = 30 } };
		foreach (string name in new[] { "PlaySpaceTop", "PlaySpaceBottom" })
		{
			GameObject ui = new GameObject(name);
			// Both play-space markers sit at x 540, the top one at y 1700 and the bottom one at y
			// 200; they are root objects, not children of the room.
			ui.AddComponent<RectTransform>().position = new Vector3(540f, name.EndsWith("Top") ? 1700f : 200f, 0f);
		}
		GameObject table = Child(roomObject, "TableTopSmall");
		// The room object is moved by (15, 0, -5), so this offset brings the 14 by 20 table to the
		// world origin.
		table.transform.localPosition = s_origin;
		table.AddComponent<MeshRenderer>().bounds = new Bounds(Vector3.zero, new Vector3(14f, 20f, 1f));
		GameObject exit = Child(table, "DeathOnExit");
		BoxCollider2D box = exit.AddComponent<BoxCollider2D>();
		// A 60 by 80 trigger, much larger than the 14 by 20 table; it is a child of the table, so
		// it is centred on the board.
		box.size = new Vector2(60f, 80f);
		box.isTrigger = true;
		exit.AddComponent<DeathOnExit>();
		for (int i = 0; i < HeroNames.Length; i++)
		{
			GameObject spawn = Child(roomObject, "HeroSpawnPoint" + i);
			// Spawn x is -4.5 + 3i, which gives -4.5, -1.5, 1.5 and 4.5, all at y -5, below the
			// board's centre.
			spawn.transform.localPosition = s_origin + new Vector3(-4.5f + 3f * i, -5f, 0f);
			spawn.AddComponent<HeroSpawnPoint>().m_partyMemberIndex = i;
		}
		for (int i = 0; i < enemyCount; i++)
		{
			// Goblins have 30 health and deal 8 damage, against a hero's 40 and 12.
			GameObject goblin = Puck(Child(roomObject, "Goblin" + i), "Goblin" + i, "Enemy", 30, 8);
			// Goblin x is -2.5 + 5i, which puts the default two at -2.5 and 2.5, y 4, facing the
			// party across the centre.
			goblin.transform.localPosition = s_origin + new Vector3(-2.5f + 5f * i, 4f, 0f);
			goblin.AddComponent<Enemy>().m_race = Enemy.Race.Goblin;
			goblin.AddComponent<ClosestHeroSelector>();
			AIFlick ai = goblin.AddComponent<AIFlick>();
			// The AI flicks with a power between 8 and 12, misses its aim by at most 5, and waits
			// at most 0.3 before flicking.
			ai.m_minPower = 8f;
			ai.m_maxPower = 12f;
			ai.m_maxMissAngle = 5f;
			ai.m_delayMax = 0.3f;
			ai.m_drawDebug = false;
		}
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Passing false keeps the new child's local transform at zero, so it starts at its
		// parent's position.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	// A puck as the hero and enemy prefabs hold one: body, collider, health, movement, melee attack and its nodes
	static GameObject Puck(GameObject root, string name, string layer, int health, int damage)
	{
		root.name = name;
		// The layer is looked up by name; in Unity an unknown name gives -1.
		root.layer = LayerMask.NameToLayer(layer);
		Rigidbody2D body = root.AddComponent<Rigidbody2D>();
		body.drag = 2f;
		CircleCollider2D collider = root.AddComponent<CircleCollider2D>();
		collider.radius = 0.5f;
		collider.sharedMaterial = new PhysicsMaterial2D();
		root.AddComponent<GameEventResponder>();
		root.AddComponent<Character>();
		root.AddComponent<HealthComponent>().m_maxHealth = health;
		root.AddComponent<MovementComponent>();
		FlickAttack attack = root.AddComponent<FlickAttack>();
		attack.m_damage = damage;
		// Integer division halves the damage for the slowest hits, 12 to 6 and 8 to 4, with 1 and
		// 15 as the velocities between which damage scales.
		attack.m_minDamage = damage / 2;
		attack.m_minDamageVelocity = 1f;
		attack.m_maxDamageVelocity = 15f;
		PhysicsOverrideComponent physics = root.AddComponent<PhysicsOverrideComponent>();
		// Drag is 2 both on and off turn, and off turn the mass is set to 3.
		physics.m_drag = physics.m_offTurnDrag = 2f;
		physics.m_offTurnMass = 3f;
		Child(root, "Head").AddComponent<HeadNode>().transform.localPosition = new Vector3(0f, 0f, -1f);
		Child(root, "Weapon").AddComponent<WeaponNode>();
		Child(root, "Info").AddComponent<InfoNode>();
		return root;
	}

	static Hero HeroPrefab(string name)
	{
		// Heroes are pucks on the Hero layer with 40 health and 12 damage.
		GameObject prefab = Puck(Engine.Prefab(name), name, "Hero", 40, 12);
		Hero hero = prefab.AddComponent<Hero>();
		hero.m_name = name;
		prefab.AddComponent<TouchResponder>();
		prefab.AddComponent<FlickController>();
		GameObject touch = Child(prefab, "TouchCollider");
		touch.layer = LayerMask.NameToLayer("TouchCollision");
		// The touch collider is a 3D sphere with a radius of 0.8, larger than the 0.5 physics
		// circle, on a layer of its own for touch queries.
		touch.AddComponent<SphereCollider>().radius = 0.8f;
		return hero;
	}

	static T Item<T>(string name) where T : InventoryItem
	{
		GameObject prefab = Engine.Prefab(name);
		prefab.AddComponent<GameEventResponder>();
		// The prefab also carries a GameEventResponder; Load registers what this returns as the
		// Gold currency resource.
		return prefab.AddComponent<T>();
	}

	static CombatTextAdditive CombatTextPrefab()
	{
		GameObject prefab = Engine.Prefab("CombatText");
		prefab.AddComponent<MeshRenderer>();
		prefab.AddComponent<TMPro.TextMeshPro>();
		CombatTextAdditive text = prefab.AddComponent<CombatTextAdditive>();
		text.m_tweenTime = 0.2f;
		// The settle, wait-for-fade and fade-out times all get 0.3 from one chained assignment.
		text.m_settleTime = text.m_waitForFadeTime = text.m_fadeOutTime = 0.3f;
		text.m_globalFadeOutTime = 2f;
		return text;
	}

	static EndGamePanel EndGamePanelPrefab(string name)
	{
		GameObject prefab = Engine.Prefab(name);
		prefab.AddComponent<RectTransform>();
		Animator animator = prefab.AddComponent<Animator>();
		// The panel's animator knows both banner states.
		animator.states.AddRange(new[] { "GameOverVictoryBanner", "GameOverDefeatBanner" });
		EndGamePanel panel = prefab.AddComponent<EndGamePanel>();
		panel.m_victoryBanner = Child(prefab, "VictoryBanner");
		panel.m_defeatBanner = Child(prefab, "DefeatBanner");
		panel.m_winTextObject = Child(prefab, "WinText");
		panel.m_loseTextObject = Child(prefab, "LoseText");
		panel.m_loseTextObject.AddComponent<SuperTextMesh>();
		panel.m_loseText = "Defeated";
		panel.m_consumablePurchase = Child(prefab, "ConsumablePurchase");
		GameObject coins = Child(prefab, "Coins");
		panel.m_coinRewardText = Child(coins, "CoinText").AddComponent<SuperTextMesh>();
		panel.m_coinRewardText.gameObject.AddComponent<TweenText>();
		Child(prefab, "RewardPanel").AddComponent<RewardPanel>();
		// Banners, both texts and the coins start hidden.
		foreach (GameObject hidden in new[] { panel.m_victoryBanner, panel.m_defeatBanner, panel.m_winTextObject, panel.m_loseTextObject, coins })
			hidden.SetActive(false);
		return panel;
	}
}

// Stands in for the scene's turn-start banner animation: once a turn has ended, it plays for a moment and then calls
// Game.StartFeedbackComplete, as the animation's event did
public class TurnStartAnimation : MonoBehaviour
{
	public float m_length = 1f;
	/// <summary>
	/// A negative value means no countdown is running.
	/// </summary>
	float m_remaining = -1f;

	/// <summary>
	/// Every turn end restarts the countdown at m_length, so a second turn end before it fires
	/// restarts it rather than queuing a second call.
	/// </summary>
	void Awake() { GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, (sender, args) => m_remaining = m_length); }

	void Update()
	{
		// While idle this returns at once; otherwise it takes the frame's time off and returns
		// while some is left. With m_length 1 and 0.25 per frame, it fires on the fourth frame.
		if (m_remaining < 0f || (m_remaining -= Time.deltaTime) > 0f) return;
		// The countdown goes idle before the call, so each turn end brings exactly one
		// StartFeedbackComplete.
		m_remaining = -1f;
		Game.Get().StartFeedbackComplete();
	}
}
