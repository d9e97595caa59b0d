using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BattleTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so every test starts from a reset engine and
	/// backend.
	/// </summary>
	public BattleTests() { Reset(); }

	// one static world, and the cloud backend's accounts (gold bought or won) kept apart from the last battle's
	static void Reset()
	{
		Engine.Reset();
		GameSparks.Core.GSBackend.Reset();
	}

	static BattleRoom Begin()
	{
		BattleRoom room = BattleRoom.Load();
		room.Begin();
		return room;
	}

	static Vector3 Floor(Vector2 screen)
	{
		Ray ray = Camera.main.ScreenPointToRay(screen);
		float enter;
		FlickController.s_floorPlane.Raycast(ray, out enter);
		return ray.GetPoint(enter);
	}

	// The mouse pressed at one point, moved to another, held there and released (the simulator lags a frame)
	static void MouseDrag(Vector2 from, Vector2 to, float hold = 0f)
	{
		Engine.SetMouse(from, true);
		Engine.Frame();
		Engine.SetMouse(to, true);
		// There are at least two frames at the target, so the lagging simulator reports the move
		// before the release even when hold is 0.
		Engine.Run(Mathf.Max(hold, 2 * Engine.FrameTime));
		Engine.SetMouse(to, false);
		// Two more frames let the release reach the controller before the caller asserts.
		Engine.Run(2 * Engine.FrameTime);
	}

	// On a mouse platform TouchMouseSimulator turns the mouse into touches; a release inside the dead zone launches
	// nothing; a held drag shows the aim and launches with FlickController's aim power; a quick drag launches along the
	// drag; a touch on a TouchInputCanvasBlocker's rect never reaches the hero under it
	[Fact]
	public void AimAndFlickByTouch()
	{
		Engine.SetPlatform(RuntimePlatform.WindowsEditor);
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2];
		Rigidbody2D knightBody = knight.GetComponent<Rigidbody2D>(), archerBody = archer.GetComponent<Rigidbody2D>();
		FlickController flick = knight.GetComponent<FlickController>();
		Vector2 at = room.ScreenPoint(knight);

		// A 40-pixel drag held 0.6 s stays inside the dead zone, so there is no velocity and the
		// knight is not spent.
		MouseDrag(at, at + new Vector2(0f, 40f), 0.6f);
		Assert.Equal(Vector2.zero, knightBody.velocity);
		Assert.False(knight.isExhausted);
		int held = 0;
		knight.GetComponent<TouchResponder>().RegisterAction(TouchEvent.Held, (t, s) => held++);
		// Each 2.1 s press without moving raises Held once, so two presses give 2.
		MouseDrag(at, at, 2.1f);
		MouseDrag(at, at, 2.1f); // a second long press is held too
		Assert.Equal(2, held);

		Vector2 to = at + new Vector2(150f, 250f);
		Engine.SetMouse(at, true);
		Engine.Frame();
		Engine.SetMouse(to, true);
		// Held for 0.6 s, the drag counts as aiming, so the aim assistant shows until the release.
		Engine.Run(0.6f);
		Assert.True(AimAssistant.Get().isShowing);
		Engine.SetMouse(to, false);
		Engine.Run(2 * Engine.FrameTime);
		Assert.False(AimAssistant.Get().isShowing);
		Vector3 aim = Floor(to) - knight.transform.position;
		// The aim length mixes a linear and a squared term; with an aim of 2 units and scales of 1
		// and 0.5 it is 2 + 0.5 × 4 = 4.
		float length = aim.magnitude * flick.m_powerScale + aim.sqrMagnitude * flick.m_powerSquaredScale;
		// The aim power is applied over one fixed step, so the expected velocity is direction ×
		// power × fixedDeltaTime.
		Vector2 expected = (Vector2)aim.normalized * flick.GetAimFlickPower(length) * Time.fixedDeltaTime;
		Assert.True((knightBody.velocity - expected).magnitude < 0.01f, knightBody.velocity + " vs " + expected);
		Assert.True(knight.isExhausted);

		Vector2 from = room.ScreenPoint(archer), end = from + new Vector2(-120f, 300f);
		// With no hold the drag is quick, so the archer goes along the drag as projected on the
		// floor, whatever its length.
		MouseDrag(from, end);
		Vector3 drag = (Floor(end) - Floor(from)).normalized;
		Assert.True(Vector2.Angle(archerBody.velocity, drag) < 0.1f);
		Assert.True(archerBody.velocity.magnitude > 0f);

		GameObject blocker = new GameObject("AbilityBar");
		RectTransform rect = blocker.AddComponent<RectTransform>();
		rect.position = room.ScreenPoint(mage);
		blocker.AddComponent<TouchInputCanvasBlocker>();
		// One frame so the blocker's rect is registered before the touch starts.
		Engine.Frame();
		MouseDrag(room.ScreenPoint(mage), room.ScreenPoint(mage) + new Vector2(0f, 300f));
		Assert.Equal(Vector2.zero, mage.GetComponent<Rigidbody2D>().velocity);

		// heroes that block the touch they take, one just above the other and so further from the tilted camera: a finger
		// down between them, a little nearer on screen to the upper one, flicks that one alone
		Object.Destroy(blocker);
		Character cleric = room.heroes[3];
		cleric.transform.position = mage.transform.position + new Vector3(0f, 1.2f, 0f);
		foreach (Character c in new[] { mage, cleric }) c.GetComponent<TouchResponder>().m_blockingMode = TouchResponder.BlockingMode.BlocksOnHandle;
		Engine.Frame();
		// Each hero is aimed at halfway between its position and its head node.
		System.Func<Character, Vector2> aimPoint = c => room.camera.WorldToScreenPoint((c.transform.position + c.GetHeadNode().transform.position) * 0.5f);
		// Moving 0.05 pixel from the midpoint towards the upper hero makes it strictly the nearer
		// one on screen.
		Vector2 low = aimPoint(mage), high = aimPoint(cleric), between = (low + high) * 0.5f + (high - low).normalized * 0.05f;
		MouseDrag(between, between + new Vector2(0f, 300f));
		Assert.True(cleric.GetComponent<Rigidbody2D>().velocity.magnitude > 0f && mage.GetComponent<Rigidbody2D>().velocity == Vector2.zero);
		// Any exception logged during the run fails the test, not only those thrown here.
		Assert.Empty(Engine.Exceptions);
	}

	// A hero flicked at a goblin damages it by the speed of the contact, between min and max damage, and raises the
	// hit events; the hero is exhausted once it stops; a hero flicked through an ally only reports the contact; a goblin's
	// contact does nothing outside its owner's turn, even pushed fast into a hero
	[Fact]
	public void FlickedHeroHitsEnemyBySpeed()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], mage = room.heroes[2], cleric = room.heroes[3], goblin = room.enemies[0];
		FlickAttack attack = knight.GetComponent<FlickAttack>();
		List<GameEventTrigger> events = new List<GameEventTrigger>(), mageEvents = new List<GameEventTrigger>();
		// -1 marks the speed as not read yet, so only the hit velocity at the first event is kept.
		float speed = -1f;
		foreach (GameEventTrigger t in new[] { GameEventTrigger.OnCollideWithEnemy, GameEventTrigger.OnFirstHitThisFlick, GameEventTrigger.OnAttackHit,
			GameEventTrigger.OnDealMeleeDamage, GameEventTrigger.OnExhaust, GameEventTrigger.OnCollideWithAlly })
		{
			knight.GetComponent<GameEventResponder>().StartListening(t, (s, a) => { events.Add(t); if (speed < 0f) speed = attack.GetHitVelocityMagnitude(); });
			mage.GetComponent<GameEventResponder>().StartListening(t, (s, a) => mageEvents.Add(t));
		}

		Vector2 at = room.ScreenPoint(knight);
		BattleRoom.Drag(at, at + (room.ScreenPoint(goblin) - at).normalized * 200f);
		// The flick sets exhaustPending at once; it clears only once the knight stops, within 5 s
		// here.
		Assert.True(knight.exhaustPending);
		Assert.True(Engine.RunUntil(() => !knight.exhaustPending, 5f));
		Assert.True(knight.isExhausted);
		// The goblin starts at 30 health, so the difference is the damage dealt.
		int damage = 30 - goblin.GetComponent<HealthComponent>().currentHealth;
		// Damage runs linearly from minDamage at speed 1 to maxDamage at speed 15, truncated; with
		// 5 and 19, a speed of 8 gives 5 + 14 × 7 / 14 = 12.
		Assert.Equal(attack.minDamage + (int)((attack.maxDamage - attack.minDamage) * (speed - 1f) / 14f), damage);
		// The damage is strictly inside the range, so this flick hit neither end.
		Assert.InRange(damage, attack.minDamage + 1, attack.maxDamage - 1);
		// The knight keeps its 40, because the goblin's side of the contact does nothing on the
		// human turn.
		Assert.Equal(40, knight.GetComponent<HealthComponent>().currentHealth);
		// Only the first five events are checked, in order; later contacts may add more.
		Assert.Equal(new[] { GameEventTrigger.OnCollideWithEnemy, GameEventTrigger.OnFirstHitThisFlick, GameEventTrigger.OnAttackHit,
			GameEventTrigger.OnDealMeleeDamage, GameEventTrigger.OnExhaust }, events.Take(5));

		BattleRoom.Drag(room.ScreenPoint(mage), room.ScreenPoint(mage) + new Vector2(300f, 0f));
		Assert.True(Engine.RunUntil(() => !mage.exhaustPending, 5f));
		// Distinct is used because the mage may touch allies more than once; no enemy event
		// appears.
		Assert.Equal(new[] { GameEventTrigger.OnCollideWithAlly, GameEventTrigger.OnExhaust }, mageEvents.Distinct());
		Assert.Equal(40, cleric.GetComponent<HealthComponent>().currentHealth);

		Character pushed = room.enemies[1];
		bool contact = false;
		pushed.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnCollideWithEnemy, (s, a) => contact = true);
		// At 30 units per second into the cleric on the human turn, the contact is reported but
		// deals nothing.
		pushed.GetComponent<Rigidbody2D>().velocity = (cleric.transform.position - pushed.transform.position).normalized * 30f;
		Engine.Run(1f);
		Assert.True(contact);
		Assert.Equal(40, cleric.GetComponent<HealthComponent>().currentHealth);

		// a hero puck with no event responder (nor the MovementComponent that needs one), pushed into the goblin, hits it all the same
		GameObject mute = Object.Instantiate(knight.gameObject, knight.transform.parent);
		Object.Destroy(mute.GetComponent<GameEventResponder>());
		Object.Destroy(mute.GetComponent<MovementComponent>());
		// Destroy takes effect at the end of the frame, so the clone lacks both parts only after
		// this one.
		Engine.Frame();
		int before = goblin.GetComponent<HealthComponent>().currentHealth;
		mute.transform.position = goblin.transform.position + new Vector3(0f, -2f, 0f);
		mute.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 10f);
		Engine.Run(0.5f);
		Assert.True(goblin.GetComponent<HealthComponent>().currentHealth < before);
		Assert.Empty(Engine.Exceptions);
	}

	static string Texts(Component c) { return string.Join(",", c.GetComponentsInChildren<TMPro.TextMeshPro>().Select(t => t.text)); }

	// Percent then flat reduction, brief immunity (unless ignored), damage reduced to nothing, redirection (not to
	// itself), immortality, heal and percentage heal capped at max; the before/after events; CombatText numbers, the
	// HealthBar and the UI fill follow; a puck hitting a DummyHitReceiver peg reports the hit
	[Fact]
	public void DamageAndHealFollowTheirRules()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1];
		HealthComponent goblin = room.enemies[0].GetComponent<HealthComponent>(), other = room.enemies[1].GetComponent<HealthComponent>();
		HealthComponent hero = knight.GetComponent<HealthComponent>();
		var events = new List<string>();
		foreach (HealthComponent h in new[] { goblin, other })
			foreach (GameEventTrigger t in new[] { GameEventTrigger.BeforeTakingDamage, GameEventTrigger.OnDamageTaken, GameEventTrigger.OnDamageIgnored })
				h.GetComponent<GameEventResponder>().StartListening(t, (s, a) => events.Add(h.name + " " + t));
		knight.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnDamageDealt, (s, a) => { int d = 0; a.GetValue("damage", ref d); events.Add("dealt " + d); });
		GameObject bar = new GameObject("HealthBar");
		bar.transform.SetParent(goblin.transform);
		MeshRenderer barRenderer = bar.AddComponent<MeshRenderer>();
		bar.AddComponent<HealthBar>();
		GameObject panel = new GameObject("HeroStatus");
		GameObject fill = new GameObject("HealthFill");
		fill.transform.SetParent(panel.transform);
		UnityEngine.UI.Image fillImage = fill.AddComponent<UnityEngine.UI.Image>();
		panel.AddComponent<UIHealthComponent>().m_hero = knight.GetComponent<Hero>();
		Child<HealthBar>(panel.transform, "LooseBar");   // no health to show: it stays idle
		Engine.Frame();

		goblin.m_damageReductionPerecent = 0.5f;
		goblin.m_damageSubtraction = 2;
		// 11 at 50% less 2 deals 4; true means the hit landed.
		Assert.True(goblin.Damage(11, knight.gameObject));
		// The same hit straight after falls in the brief immunity, so it is ignored and returns
		// false.
		Assert.False(goblin.Damage(11, knight.gameObject));
		// Both flags pass the immunity, but 3 at 50% less 2 leaves nothing: health stays 26 and no
		// event is raised.
		goblin.Damage(3, knight.gameObject, true, true);
		Assert.Equal(26, goblin.currentHealth);
		// 8 at 50% less 2 deals 2, taking the goblin from 26 to 24.
		goblin.Damage(8, knight.gameObject, true, true);
		Assert.Equal(24, goblin.currentHealth);
		// Lets any immunity left from the goblin's hits run out before the redirected hit.
		Engine.Run(0.2f);
		other.AddDamageRedirection(goblin);
		// A redirection to itself is not kept, so other's damage still goes wholly to the goblin.
		other.AddDamageRedirection(other);
		other.Damage(10, knight.gameObject);
		// The redirected 10 is reduced by the goblin's own rules, 5 less 2 is 3, so 24 becomes 21.
		Assert.Equal(21, goblin.currentHealth);
		Assert.Equal(30, other.currentHealth);
		other.RemoveDamageRedirection(goblin);
		other.SetIsImmortal(true);
		Assert.False(other.Damage(10, knight.gameObject));
		Assert.Equal(30, other.currentHealth);
		HealthComponent stone = new GameObject("Stone").AddComponent<HealthComponent>(); // immortal, with no responder
		stone.SetIsImmortal(true);
		Assert.False(stone.Damage(10, knight.gameObject));
		// The 3 that was reduced to nothing leaves no entry here.
		Assert.Equal(new[] { "Goblin0 BeforeTakingDamage", "dealt 4", "Goblin0 OnDamageTaken", "Goblin0 BeforeTakingDamage", "Goblin0 OnDamageIgnored",
			"Goblin0 BeforeTakingDamage", "dealt 2", "Goblin0 OnDamageTaken", "Goblin0 BeforeTakingDamage", "dealt 3", "Goblin0 OnDamageTaken",
			"Goblin1 OnDamageIgnored" }, events);

		hero.Damage(10, goblin.gameObject);
		Engine.Frame();
		// 30 of 40 health remain after 10 damage.
		Assert.Equal(0.75f, fillImage.fillAmount);
		hero.Heal(5);
		// 35 plus half of 40 is 55, capped at the maximum 40.
		hero.HealPercentage(0.5f);
		Assert.Equal(40, hero.currentHealth);
		Engine.Run(0.25f);
		// The goblin's hits of 4, 2 and 3 show as one number, 9.
		Assert.Equal("<c=Damage>9", Texts(goblin));
		// Heals show the amount asked, 20, not the 5 that fitted under the cap.
		Assert.Equal("<c=Damage>10,<c=Heal>5,<c=Heal>20", Texts(hero));
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		barRenderer.GetPropertyBlock(block);
		// The bar's progress is 21 of 30 health.
		Assert.Equal(0.7f, (float)block.m_values["m_progress"], 3);
		Assert.Equal(1f, fillImage.fillAmount);

		GameObject peg = new GameObject("Peg");
		peg.transform.position = archer.transform.position + new Vector3(0f, 2f, 0f);
		peg.AddComponent<CircleCollider2D>();
		var hits = new List<GameObject>();
		peg.AddComponent<DummyHitReceiver>().m_onDummyHit.AddListener((source, target) => hits.AddRange(new[] { source, target }));
		Vector2 at = room.ScreenPoint(archer);
		BattleRoom.Drag(at, at + new Vector2(0f, 300f));
		Engine.Run(0.5f);
		Assert.Equal(new[] { archer.gameObject, peg }, hits);
		Assert.Empty(Engine.Exceptions);
	}

	// A breakable chest in the room: InGameChests holds the end of the battle until it is broken (or the battle lost)
	static HealthComponent Chest(int id)
	{
		// The Collectables category and the chest item are set up once per reset, so a second
		// chest reuses them.
		if (!InventoryManager.Get().m_itemCategories.Contains("Collectables"))
		{
			InventoryManager.Get().m_itemCategories.Add("Collectables");
			GameObject item = Engine.Prefab("Chest");
			item.AddComponent<GameEventResponder>();
			Engine.RegisterResource("InventoryItems/Collectables/Chest", item.AddComponent<CollectableItem>());
		}
		GameObject chest = new GameObject("RoomChest");
		chest.transform.SetParent(Room.Get().transform);
		new GameObject("Info").AddComponent<InfoNode>().transform.SetParent(chest.transform);
		chest.AddComponent<GameEventResponder>();
		chest.AddComponent<InGameChests>().m_chestId = id;
		return chest.AddComponent<HealthComponent>();
	}

	static T Child<T>(Component parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		// Passing false keeps the local position at zero, so the child sits on its parent.
		child.transform.SetParent(parent.transform, false);
		return child.AddComponent<T>();
	}

	// A lethal hit kills a goblin (OnDeath, DeathEffect, DisableOnDeath); the last goblin's Kill pops its DeathPop
	// helmet and gives Victorious, but the GameOverBlocker and the room's chest hold the end until released; then the
	// victory panel under GameCanvas holds the rewards, the gold is given and the next room unlocked. In a second room
	// every hero killed (OnHeroDeath) gives Defeated at once (the chest lets go) and the defeat panel gives the gold share
	[Fact]
	public void DeathsEndTheBattle()
	{
		// A fixed seed makes the gold roll and the helmet's throw repeat.
		Engine.Seed(3);
		BattleRoom room = BattleRoom.Load();
		// This is set before Begin, so the game has its timeout blocker from the start.
		room.game.m_gameOverTimeoutBlocker = Engine.Prefab("GameOverTimeout").AddComponent<GameOverBlocker>();
		Character first = room.enemies[0], last = room.enemies[1];
		first.gameObject.AddComponent<DeathEffect>().m_visualEffectPrefab = Engine.Prefab("GoblinPoof");
		DisableOnDeath shadow = Child<DisableOnDeath>(first, "Shadow");
		shadow.m_destroyGameObject = false;
		Rigidbody helmet = Child<Rigidbody>(last, "Helmet");
		helmet.isKinematic = true;
		DeathPop pop = helmet.gameObject.AddComponent<DeathPop>();
		pop.m_healthComponent = last.GetComponent<HealthComponent>();
		pop.m_towardsCameraBias = 0f;
		HealthComponent chest = Chest(3);
		var events = new List<string>();
		first.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.BeforeTakingLethalDamage, (s, a) => events.Add("lethal"));
		first.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnDeath, (s, a) => events.Add("death"));
		foreach (GameEventTrigger t in new[] { GameEventTrigger.OnVictorious, GameEventTrigger.OnDefeated, GameEventTrigger.OnHeroDeath })
			GameEventBroadcaster.StartListening(t, (s, a) => events.Add(t.ToString()));
		room.Begin();

		Assert.True(first.GetComponent<HealthComponent>().Damage(100, room.heroes[0].gameObject));
		// With m_destroyGameObject false, DisableOnDeath only deactivates the shadow, and does so
		// at once.
		Assert.False(shadow.gameObject.activeSelf);
		Engine.Frame();
		// The goblin is destroyed after the frame, and Unity's == then compares it equal to null.
		Assert.True(first == null);
		Assert.Contains(Room.Get().transform.Cast<Transform>(), t => t.name.StartsWith("GoblinPoof"));
		last.GetComponent<HealthComponent>().Kill();
		Assert.Same(Room.Get().transform, helmet.transform.parent);
		Assert.False(helmet.isKinematic);
		Assert.InRange(helmet.velocity.magnitude, 11.01f, 16f);
		Engine.Run(0.5f);
		// The result is Victorious but the state is still in progress, because the timeout blocker
		// holds the end.
		Assert.Equal(Game.Result.Victorious, room.game.result);
		Assert.Equal(Game.State.InProgress, room.game.state);
		Object.Destroy(Object.FindObjectOfType<GameOverBlocker>().gameObject);
		Engine.Run(0.5f);
		// With the blocker gone, the unbroken chest still holds the end.
		Assert.Equal(Game.State.InProgress, room.game.state);
		chest.Kill();
		Engine.Run(0.5f);
		Assert.Equal(Game.State.GameOver, room.game.state);
		EndGamePanel panel = GameCanvas.Get().GetComponentInChildren<EndGamePanel>();
		Assert.StartsWith("VictoryPanel", panel.name);
		Assert.True(panel.m_victoryBanner.activeSelf);
		Room.RoomReward reward = panel.GetComponentInChildren<RewardPanel>().rewards.Single();
		// There is only the one reward, and its roll lies between 20 and 29.
		Assert.InRange(reward.amount, 20, 29);
		Assert.Equal(reward.amount, InventoryManager.Get().GetItemCount("Gold"));
		Assert.Equal(1, PlayerInfo.Get().unlockedRooms);
		Assert.True(((CollectableItem)InventoryManager.Get().GetItem("Chest")).HasCollected(3));
		// Only the first goblin is listened to for lethal and death, and neither OnHeroDeath nor
		// OnDefeated fired.
		Assert.Equal(new[] { "lethal", "death", "OnVictorious" }, events);

		Reset();
		room = BattleRoom.Load();
		// This chest is never broken, and the defeat does not wait for it.
		Chest(4);
		events.Clear();
		GameEventBroadcaster.StartListening(GameEventTrigger.OnHeroDeath, (s, a) => events.Add("hero"));
		GameEventBroadcaster.StartListening(GameEventTrigger.OnDefeated, (s, a) => events.Add("defeated"));
		room.Begin();
		// One goblin is left alive, so killing the heroes can only lose.
		room.enemies[0].GetComponent<HealthComponent>().Kill();
		Engine.Frame();
		foreach (Character hero in room.heroes) hero.GetComponent<HealthComponent>().Kill();
		Engine.Run(0.5f);
		// Each of the four heroes reports its death before the single OnDefeated.
		Assert.Equal(new[] { "hero", "hero", "hero", "hero", "defeated" }, events);
		Assert.Equal(Game.State.GameOver, room.game.state);
		panel = GameCanvas.Get().GetComponentInChildren<EndGamePanel>();
		Assert.StartsWith("DefeatPanel", panel.name);
		Assert.True(panel.m_defeatBanner.activeSelf);
		Assert.Equal("Defeated", panel.m_loseTextObject.GetComponent<SuperTextMesh>().text);
		// The share is half the room's reward, rounded down, so 25 gives 12.
		int share = Mathf.FloorToInt(Room.Get().m_rewards[0].amount * 0.5f);
		Assert.Equal(share, panel.rewardAmount);
		Assert.Equal(share, InventoryManager.Get().GetItemCount("Gold"));
		// A defeat unlocks no room.
		Assert.Equal(0, PlayerInfo.Get().unlockedRooms);

		Reset();   // a share that rounds to nothing gives the 5 gold the panel shows
		room = BattleRoom.Load();
		Room.Get().m_rewards[0].minAmount = Room.Get().m_rewards[0].maxAmount = 5;
		room.Begin();
		foreach (Character hero in room.heroes) hero.GetComponent<HealthComponent>().Kill();
		Engine.Run(0.5f);
		Assert.True(GameCanvas.Get().GetComponentInChildren<EndGamePanel>().rewardAmount == 5 && InventoryManager.Get().GetItemCount("Gold") == 5);
		Assert.Empty(Engine.Exceptions);
	}

	static Projectile ProjectilePrefab(string name, Projectile.Trajectory trajectory)
	{
		Projectile projectile = Engine.Prefab(name).AddComponent<Projectile>();
		projectile.m_trajectory = trajectory;
		return projectile;
	}

	static T WarheadPrefab<T>(string name) where T : Warhead
	{
		T warhead = Engine.Prefab(name).AddComponent<T>();
		// A long lifetime keeps the warheads in the scene, so the tests can find where they
		// landed.
		warhead.m_lifetime = 100f;
		return warhead;
	}

	// Another enemy, cloned from one of the room's goblins; its AI and selector are gone by the next frame, for others
	static GameObject Clone(Character goblin, string name, float x, float y)
	{
		GameObject go = Object.Instantiate(goblin.gameObject, goblin.transform.parent);
		go.name = name;
		go.transform.position = new Vector3(x, y, 0f);
		// Destroy is deferred, so callers wait a frame before adding their own AI and selector.
		Object.Destroy(go.GetComponent<AIController>());
		Object.Destroy(go.GetComponent<TargetSelector>());
		return go;
	}

	static T Shooter<T>(GameObject go, int priority, Projectile projectile, Warhead warhead) where T : AIController
	{
		RangedAttack ranged = go.AddComponent<RangedAttack>();
		// Every shooter's hit deals 5, the number checked against the cleric.
		ranged.m_damage = 5;
		ranged.m_projectilePrefab = projectile;
		ranged.m_warheadPrefab = warhead;
		T ai = go.AddComponent<T>();
		ai.m_priority = priority;
		return ai;
	}

	static Vector3 Up(Transform t) { return t.rotation * Vector3.up; }

	// Once the heroes have acted, AIPlayer runs its enemies by priority: a turret (AIFaceTarget, ClosestEnemySelector)
	// turns to the nearest goblin; a taunted goblin (AIFlick) flicks into its taunter, not its closest hero; a sniper
	// (AIDirectShoot, SingleTargetTargetSelector) shoots its hero; a mortar (AIBalisticShoot, LargestEnemySelector) lobs
	// at the largest goblin, a lobber (AIRandomPositionBallistic) on the floor, and a shooter and a flicker with no target do nothing;
	// every enemy ends exhausted and the turn passes back
	[Fact]
	public void EnemyTurnActsByPriority()
	{
		// Seeded so the lobber's random point and the mortar's miss repeat.
		Engine.Seed(5);
		BattleRoom room = BattleRoom.Load();
		Character knight = room.heroes[0], cleric = room.heroes[3], goblin = room.enemies[0], big = room.enemies[1];
		Projectile arrow = ProjectilePrefab("Arrow", Projectile.Trajectory.Direct), bomb = ProjectilePrefab("Bomb", Projectile.Trajectory.Ballistic);
		GameObject turret = Clone(big, "Turret", -1f, 6f), sniper = Clone(big, "Sniper", 7f, -5f), mortar = Clone(big, "Mortar", 6f, 8f);
		GameObject lobber = Clone(big, "Lobber", -6f, 8f), dud = Clone(big, "Dud", 7f, 0f), idle = Clone(big, "Idle", -7f, 0f);
		// The clones' old AI and selectors are gone after this frame, before the new ones are
		// added.
		Engine.Frame();
		turret.AddComponent<ClosestEnemySelector>();
		AIFaceTarget face = turret.AddComponent<AIFaceTarget>();
		face.m_facingSource = turret.GetComponentInChildren<WeaponNode>().transform;
		goblin.GetComponent<TargetSelector>().tauntTarget = room.heroes[1].gameObject;
		AIFlick flick = goblin.GetComponent<AIFlick>();
		flick.m_minPower = flick.m_maxPower = 12f;
		// Fixed power and no miss angle make the flick go straight into the taunter.
		flick.m_maxMissAngle = 0f;
		flick.m_priority = big.GetComponent<AIFlick>().m_priority = 1;
		// The larger radius makes this goblin the one LargestEnemySelector picks.
		big.GetComponent<CircleCollider2D>().radius = 0.8f;
		sniper.AddComponent<SingleTargetTargetSelector>().m_target = cleric.gameObject;
		sniper.AddComponent<FaceMoveDirection>().m_rotationTarget = sniper.GetComponentInChildren<WeaponNode>().transform;
		Shooter<AIDirectShoot>(sniper, 2, arrow, WarheadPrefab<DamageWarhead>("Hit")).m_drawDebug = false;
		mortar.AddComponent<LargestEnemySelector>();
		Shooter<AIBalisticShoot>(mortar, 3, bomb, WarheadPrefab<Warhead>("MortarMark")).m_maxMissRadius = 1f;
		GameObject floor = new GameObject("Floor");
		// The floor's 14 × 20 scale bounds the lob to x in −7..7 and y in −10..10.
		floor.transform.localScale = new Vector3(14f, 20f, 1f);
		Shooter<AIRandomPositionBallistic>(lobber, 3, bomb, WarheadPrefab<Warhead>("LobMark")).m_roomFloor = floor;
		// With no fallback selector, these two have no target to shoot or flick.
		dud.AddComponent<SingleTargetTargetSelector>().m_alternativeSelector = SingleTargetTargetSelector.AlternativeTargetSelectors.None;
		Shooter<AIBalisticShoot>(dud, 3, bomb, null);
		idle.AddComponent<SingleTargetTargetSelector>().m_alternativeSelector = SingleTargetTargetSelector.AlternativeTargetSelectors.None;
		idle.AddComponent<AIFlick>().m_priority = 4;
		var order = new List<int>();
		var hits = new List<string>();
		foreach (Character enemy in room.game.enemyPlayer.characters.ToList())
		{
			// Read once here, so the listener records the priority each enemy had at setup.
			int priority = enemy.GetComponent<AIController>().m_priority;
			enemy.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnExhaust, (s, a) => order.Add(priority));
		}
		foreach (Character hero in room.heroes)
			hero.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnDamageTaken, (s, a) =>
			{
				GameObject source = null; int damage = 0;
				a.GetValue("source", ref source); a.GetValue("damage", ref damage);
				hits.Add(hero.name + " " + source.name + " " + damage);
			});
		// Taken before Begin, from the turret's weapon to the goblin nearest it.
		Vector3 nearest = goblin.transform.position - face.m_facingSource.position;
		room.Begin();
		// These are the room's two goblins and the six clones.
		Assert.Equal(8, room.game.enemyPlayer.characters.Count);

		foreach (Character hero in room.heroes) hero.Exhaust();
		Assert.True(Engine.RunUntil(() => room.game.currentPlayer == room.game.enemyPlayer, 5f));
		Assert.True(Engine.RunUntil(() => room.game.currentPlayer == room.game.humanPlayer, 60f));
		Assert.All(room.game.enemyPlayer.characters, e => Assert.True(e.isExhausted));
		// AIDirectShoot hands on before it exhausts: the dud (3) has already given up when the sniper (2) is exhausted
		Assert.Equal(new[] { 0, 1, 1, 3, 2, 3, 3, 4 }, order);
		Assert.True(Vector3.Angle(nearest, Up(face.m_facingSource)) < 1.5f);
		Assert.Contains(hits, h => h.StartsWith("Archer Goblin0 "));
		Assert.Contains("Cleric Hit(Clone) 5", hits);
		// Ordered by name, so LobMark comes before MortarMark.
		Warhead[] marks = Object.FindObjectsOfType<Warhead>().Where(w => w.name.EndsWith("Mark(Clone)")).OrderBy(w => w.name).ToArray();
		Assert.Equal(2, marks.Length);
		Assert.InRange((marks[0].transform.position.x), -7f, 7f);
		Assert.InRange((marks[0].transform.position.y), -10f, 10f);
		// The mark is within the mortar's 1-unit miss radius, with 0.01 allowed for rounding.
		Assert.True(((Vector2)(marks[1].transform.position - big.transform.position)).magnitude <= 1.01f);
		Assert.Empty(Engine.Exceptions);
	}

	static FlickProjectile Ranged(Character hero, int damage, Projectile projectile)
	{
		FlickProjectile ranged = hero.gameObject.AddComponent<FlickProjectile>();
		ranged.m_damage = damage;
		ranged.m_projectilePrefab = projectile;
		ranged.m_warheadPrefab = WarheadPrefab<DamageWarhead>("Hit");
		return ranged;
	}

	// An archer armed for a ranged flick (FlickProjectile, as its ability arms it) shoots along the drag: the Direct
	// arrow stops at the goblin in its path and its DamageWarhead takes m_damage; a mage's Ballistic MultiTargetRadial
	// volley lands on the drag's end and its two sides, hitting both goblins and nothing at the empty centre; a puzzle
	// turret (ShootProjectileDirect, after its charge-up) shoots its targets (a missing one skipped); each RangedAttack
	// raises OnRangedAttackFinished once all its shots have landed
	[Fact]
	public void RangedShotsLandAndDamage()
	{
		BattleRoom room = Begin();
		Character archer = room.heroes[1], mage = room.heroes[2];
		HealthComponent left = room.enemies[0].GetComponent<HealthComponent>(), right = room.enemies[1].GetComponent<HealthComponent>();
		// 7 per arrow takes the left goblin from 30 to 23.
		FlickProjectile bow = Ranged(archer, 7, ProjectilePrefab("Arrow", Projectile.Trajectory.Direct));
		FlickProjectile staff = Ranged(mage, 4, ProjectilePrefab("Bomb", Projectile.Trajectory.Ballistic));
		MultiTargetRadial volley = mage.gameObject.AddComponent<MultiTargetRadial>();
		// There is one target at the centre and two on a 2.5-unit circle; the 90° offset puts the
		// two at the drag end's sides, where the goblins stand.
		volley.m_numTargetsPerCircle = new[] { 1, 2 };
		volley.m_targetRadiusPerCircle = 2.5f;
		volley.m_baseAngleOffset = 90f;
		staff.SetMultiTarget(volley);
		GameObject turret = new GameObject("Turret");
		turret.transform.position = new Vector3(6f, 8f, 0f);
		turret.AddComponent<GameEventResponder>();
		RangedAttack cannon = turret.AddComponent<RangedAttack>();
		cannon.m_damage = 3;
		cannon.m_projectilePrefab = ProjectilePrefab("Ball", Projectile.Trajectory.Direct);
		cannon.m_warheadPrefab = WarheadPrefab<DamageWarhead>("Hit");
		ShootProjectileDirect shooter = turret.AddComponent<ShootProjectileDirect>();
		shooter.projectileType = ShootProjectileDirect.ShootProjectileType.ShootAtTargets;
		// The null target is skipped, so only the right goblin is shot.
		shooter.m_target = new[] { right.gameObject, null };
		shooter.m_chargeUpVisual = Engine.Prefab("ChargeUp");
		// The charge-up lasts 0.3 s, so after 0.2 s nothing has landed yet.
		shooter.m_chargeUpVisual.AddComponent<DestroySelfAfterTime>().m_duration = 0.3f;
		var finished = new List<string>();
		foreach (GameObject shooting in new[] { archer.gameObject, mage.gameObject, turret })
			shooting.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnRangedAttackFinished, (s, a) => finished.Add(s.name));
		Engine.Frame();
		archer.GetComponent<FlickController>().AddFlickAction(bow.LaunchAttack, null);
		mage.GetComponent<FlickController>().AddFlickAction(staff.LaunchAttack, null);

		Vector2 at = room.ScreenPoint(archer);
		BattleRoom.Drag(at, at + (room.ScreenPoint(left) - at).normalized * 300f);
		Assert.True(Engine.RunUntil(() => finished.Count == 1, 5f));
		Assert.Equal(23, left.currentHealth);
		Assert.Equal(30, right.currentHealth);

		// Aimed at the empty centre (0, 4) between the goblins.
		BattleRoom.Drag(room.ScreenPoint(mage), room.camera.WorldToScreenPoint(new Vector3(0f, 4f, 0f)));
		Engine.Run(0.5f);
		// The volley is still in flight after 0.5 s, so there is no second finish yet.
		Assert.Single(finished);
		Assert.True(Engine.RunUntil(() => finished.Count == 2, 5f));
		// Each side shot deals 4: left goes from 23 to 19, right from 30 to 26.
		Assert.Equal(19, left.currentHealth);
		Assert.Equal(26, right.currentHealth);
		Assert.Contains(Object.FindObjectsOfType<DamageWarhead>(), w => ((Vector2)w.transform.position - new Vector2(0f, 4f)).magnitude < 0.1f);

		shooter.FireProjectile();
		Engine.Run(0.2f);
		Assert.Equal(26, right.currentHealth);
		Assert.True(Engine.RunUntil(() => finished.Count == 3, 5f));
		// The turret's 3 takes the right goblin from 26 to 23.
		Assert.Equal(23, right.currentHealth);
		Assert.Equal(new[] { "Archer", "Mage", "Turret" }, finished);
		Assert.Empty(Object.FindObjectsOfType<Projectile>());
		Assert.Empty(Engine.Exceptions);
	}
}
