using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BoardTests
{
	/// <summary>
	/// xUnit makes a new instance per test, so every test starts from a reset engine.
	/// </summary>
	public BoardTests() { Engine.Reset(); }

	// A board piece under the Room at a world point, inactive until woken so its fields are set first, as a scene holds it
	static GameObject Piece(string name, float x, float y)
	{
		GameObject go = new GameObject(name);
		// Unity runs Awake and OnEnable on activation, so fields set before Wake are seen there.
		go.SetActive(false);
		go.transform.SetParent(Room.Get().transform);
		go.transform.position = new Vector3(x, y, 0f);
		return go;
	}

	static void Wake(params Component[] parts) { foreach (Component c in parts) c.gameObject.SetActive(true); }

	static void Box(GameObject go, bool trigger) { go.AddComponent<BoxCollider2D>().isTrigger = trigger; }

	static Rigidbody2D Body(Component c) { return c.GetComponent<Rigidbody2D>(); }

	// Places a puck; the physics' next steps send what it now touches and no longer touches
	static void MoveTo(Component puck, float x, float y)
	{
		puck.transform.position = new Vector3(x, y, puck.transform.position.z);
		// 0.05 s of physics steps sends the enter and exit contacts for the new place.
		Engine.Run(0.05f);
	}

	// A neutral puck (body, health, movement)
	static HealthComponent Puck(string name, float x, float y)
	{
		GameObject go = Piece(name, x, y);
		// Drag 2 is the resting value the ice check expects back.
		go.AddComponent<Rigidbody2D>().drag = 2f;
		go.AddComponent<CircleCollider2D>();
		go.AddComponent<GameEventResponder>();
		go.AddComponent<MovementComponent>();
		new GameObject("Info").AddComponent<InfoNode>().transform.SetParent(go.transform, false);
		go.AddComponent<HealthComponent>().m_maxHealth = 20;
		// Activated last, once the info node and maximum health are in place.
		go.SetActive(true);
		return go.GetComponent<HealthComponent>();
	}

	static T Wall<T>(string name, float x, float y, bool trigger) where T : Component
	{
		GameObject go = Piece(name, x, y);
		Box(go, trigger);
		return go.AddComponent<T>();
	}

	static GameObject EnemyPrefab(string name)
	{
		GameObject p = Engine.Prefab(name);
		// Spawned units land on the Enemy layer.
		p.layer = LayerMask.NameToLayer("Enemy");
		p.AddComponent<Rigidbody2D>().drag = 2f;
		p.AddComponent<CircleCollider2D>();
		p.AddComponent<GameEventResponder>();
		p.AddComponent<Character>();
		p.AddComponent<HealthComponent>().m_maxHealth = 20;
		p.AddComponent<MovementComponent>();
		p.AddComponent<Enemy>();
		Engine.Prefab("Head", p).AddComponent<HeadNode>();
		Engine.Prefab("Weapon", p).AddComponent<WeaponNode>();
		Engine.Prefab("Info", p).AddComponent<InfoNode>();
		return p;
	}

	// The human flicks every hero, the enemy plays, the turn comes back: two turn ends
	static void PlayRound(BattleRoom room)
	{
		Game game = room.game;
		foreach (Character hero in room.heroes)
		{
			Vector2 at = room.ScreenPoint(hero);
			// Each hero is flicked 200 pixels down, with 0.1 s between flicks.
			BattleRoom.Drag(at, at + new Vector2(0f, -200f));
			Engine.Run(0.1f);
		}
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.enemyPlayer, 20f));
		Assert.True(Engine.RunUntil(() => game.currentPlayer == game.humanPlayer, 30f));
	}

	// Spawners count their units as enemies and hold the victory while pending; a TransitionSpawner moves its unit in
	// while it blocks the turn; a Spawner brings its unit after its turns; with no object to spawn, the blocker still ends
	[Fact]
	public void SpawnersBringTheirUnitsAndHoldGameOver()
	{
		BattleRoom room = BattleRoom.Load(1);
		Game game = room.game;
		room.Begin();
		GameObject imp = EnemyPrefab("Imp"), orc = EnemyPrefab("Orc");
		GameObject a = Piece("Spawner", -5f, -8f), b = Piece("TransitionSpawner", 0f, -8f), c = Piece("RandomSpawner", 5f, -8f), d = Piece("EmptySpawner", 5f, 8f);
		a.AddComponent<Spawner>().m_objectToSpawn = imp;
		TransitionSpawner transition = b.AddComponent<TransitionSpawner>(), empty = d.AddComponent<TransitionSpawner>();
		transition.m_numTurnsToSpawn = 1;
		transition.m_objectToSpawn = orc;
		RandomSelectionSpawner random = c.AddComponent<RandomSelectionSpawner>();
		random.m_randomObjectsToChooseFrom = new[] { imp, orc };
		// These two spawn only when called, as a scene event would call them.
		random.m_autoSpawn = empty.m_autoSpawn = false;
		Wake(a.transform, b.transform, c.transform, d.transform);
		Engine.Frame();
		Assert.Equal(4, Room.Get().numberOfEnemies);

		room.enemies[0].GetComponent<HealthComponent>().Kill();
		Engine.Run(0.5f);
		// The pending spawners still count as enemies, so the kill gives no result.
		Assert.Equal(Game.Result.None, game.result);

		random.SpawnObject(); // as the scene's event calls it
		empty.SpawnObject();
		Character arrived = game.enemyPlayer.characters.Last();
		// The arriving unit comes in exhausted and without collisions.
		Assert.True(arrived.isExhausted && !arrived.GetComponent<Collider2D>().enabled);
		Assert.True(game.IsCurrentlyTurnBlocking(c) && game.IsCurrentlyTurnBlocking(d));
		// Both blockers end within 1.1 s, with the unit at the spawner's place and both spawners
		// removed.
		Engine.Run(1.1f);
		Assert.False(game.IsCurrentlyTurnBlocking(c) || game.IsCurrentlyTurnBlocking(d));
		Assert.Equal(new Vector3(5f, -8f, 0f), arrived.transform.position);
		Assert.True(arrived.GetComponent<Collider2D>().enabled && c == null && d == null);

		int turnEnds = 0;
		GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, (sender, args) => turnEnds++);
		PlayRound(room);
		// A round gives the two turn ends, and the remaining spawners fire and remove themselves.
		Assert.True(a == null && b == null && turnEnds == 2);
		Character[] spawned = game.enemyPlayer.characters.Where(e => !e.IsDead()).ToArray();
		Assert.Equal(new[] { "Imp(Clone)", "Orc(Clone)" }, spawned.Select(e => e.name).Skip(1).OrderBy(n => n));
		Assert.All(spawned, e => Assert.Same(Room.Get().transform, e.transform.parent));
		foreach (Character e in spawned) e.GetComponent<HealthComponent>().Kill();
		// Nothing pending is left, so the kills win.
		Assert.True(Engine.RunUntil(() => game.result == Game.Result.Victorious, 5f));

		// ObjectSpawner: ejects a copy at every interval under itself, keeping at most its maximum
		ObjectSpawner objects = new GameObject("ObjectSpawner").AddComponent<ObjectSpawner>();
		objects.m_objectToSpawn = Engine.Prefab("Ball");
		objects.m_objectToSpawn.AddComponent<Rigidbody>();
		objects.m_maxNumberOfObjects = 2;
		objects.m_ejectionForce = 10f;
		objects.m_timeBetweenSpawns = 0.2f;
		// 0.7 s at 0.2 s between spawns gives three spawn times, and the cap of 2 keeps the third
		// out.
		Engine.Run(0.7f);
		Assert.Equal(2, objects.transform.childCount);
		Assert.All(objects.GetComponentsInChildren<Rigidbody>(), r => Assert.NotEqual(Vector3.zero, r.velocity));

		// a Spawner of two, three turns apart: the next spawn's shadow shows two turns before it, and only then
		Spawner twice = Piece("TwiceSpawner", -5f, 8f).AddComponent<Spawner>();
		twice.m_objectToSpawn = imp;
		twice.m_numSpawns = 2;
		twice.m_numTurnsToSpawn = 3;
		twice.m_useExternalTrigger = true;
		twice.m_spawnShadowVisual = Engine.Prefab("Shadow");
		Wake(twice);
		Engine.Frame();
		// After three turns the next spawn is still more than two turns away, so there is no
		// shadow.
		for (int i = 0; i < 3; i++) twice.DecrementCountdown();
		Engine.Frame();
		Assert.Equal(0, twice.transform.childCount);
		// With two turns left, the shadow is its one child.
		twice.DecrementCountdown();
		Assert.Equal(1, twice.transform.childCount);
		Assert.Empty(Engine.Exceptions);
	}

	// Two pads (CollisionTrigger, only for pucks tagged Hero) feed a CountTrigger; its event starts an EventTrigger that
	// raises the VictoryFlag, as does a hero on the PressurePlate (lowered when it steps off); the flag at the top wins.
	// A TimeTrigger fires at its period for its repetitions; OnHitSwitch toggles its gate; a RotatingCog turns with its parent
	[Fact]
	public void TriggersAndPuzzlesActOnTheirConditions()
	{
		BattleRoom room = BattleRoom.Load(1);
		Game game = room.game;
		room.Begin();
		Character[] h = room.heroes.ToArray();
		VictoryFlag flag = Piece("VictoryFlag", 6f, 8f).AddComponent<VictoryFlag>();
		new GameObject("Flag").transform.SetParent(flag.transform, false);
		// Two wins are needed: the counted pads and the plate.
		flag.m_countToWin = 2;
		CountTrigger count = Piece("CountTrigger", 0f, 9f).AddComponent<CountTrigger>();
		count.gameObject.AddComponent<GameEventResponder>();
		count.m_countToTrigger = 2;
		EventTrigger onCount = Piece("EventTrigger", 1f, 9f).AddComponent<EventTrigger>();
		onCount.m_sourceResponder = count.GetComponent<GameEventResponder>();
		onCount.m_triggers.Add(GameEventTrigger.OnCountTrigger);
		onCount.m_onTriggered.AddListener(flag.IncrementWins);
		CollisionTrigger[] pads = { Piece("PadA", -4.5f, -2.5f).AddComponent<CollisionTrigger>(), Piece("PadB", -1.5f, -2.5f).AddComponent<CollisionTrigger>() };
		foreach (CollisionTrigger pad in pads)
		{
			Box(pad.gameObject, true);
			// Pads react only to pucks carrying the Hero tag.
			pad.m_collideWithTags.Add("Hero");
			pad.m_onTriggered.AddListener(count.Trigger);
		}
		GameObject plateObject = Piece("PressurePlate", 1.5f, -2.5f);
		Box(plateObject, true);
		Transform button = new GameObject("PressurePlateButton").transform;
		button.SetParent(plateObject.transform, false);
		// The button rests raised at −0.3 and drops to 0 while pressed.
		button.localPosition = new Vector3(0f, 0f, -0.3f);
		PressurePlate plate = plateObject.AddComponent<PressurePlate>();
		plate.m_pressurePlateType = PressurePlate.PressurePlateType.WhileTriggered;
		plate.m_onTriggered.AddListener(flag.IncrementWins);
		plate.m_onUntriggered.AddListener(flag.DecrementWins);
		GameObject gate = Piece("Gate", 4.5f, 2f);
		OnHitSwitch lever = Piece("Switch", 4.5f, -2.5f).AddComponent<OnHitSwitch>();
		Box(lever.gameObject, false);
		lever.m_switchTargetEnabled = false;
		lever.m_switchTarget = gate;
		lever.m_onEnableAnimation = Engine.Prefab("GateUp");
		lever.m_onDisableAnimation = Engine.Prefab("GateDown");
		int switched = 0, timed = 0;
		lever.m_switchTrigger.AddListener(() => switched++);
		TimeTrigger timer = Piece("TimeTrigger", 0f, 10f).AddComponent<TimeTrigger>();
		timer.m_timeToTrigger = 1f;
		timer.m_numRepetitions = 2;
		timer.m_onTriggered.AddListener(() => timed++);
		Transform cogObject = new GameObject("Cog").transform;
		cogObject.SetParent(h[3].transform, false);
		cogObject.gameObject.AddComponent<RotatingCog>().m_cogDirection = RotatingCog.CogDirection.z;
		Wake(flag, count, onCount, pads[0], pads[1], plate, lever, timer);
		// Heroes 0 and 1 carry Hero among their tags; hero 2 is only a Ghost, and hero 3 has no
		// MultiTag.
		for (int i = 0; i < 3; i++) h[i].gameObject.AddComponent<MultiTag>().m_startingTags = i < 2 ? "Brave Hero" : "Ghost";
		Engine.Frame();
		// The switch's target starts disabled.
		Assert.False(gate.activeSelf);

		MoveTo(h[2], 1.5f, -2.5f); // onto the plate
		Engine.Run(0.3f);
		Assert.Equal(0f, button.localPosition.z);
		MoveTo(h[2], -4.5f, -2.5f); // off the plate, onto pad A: not tagged Hero
		Engine.Run(0.3f);
		// The plate lets go, and the Ghost on pad A is ignored, so the pad stays.
		Assert.True(button.localPosition.z < -0.29f && pads[0] != null);
		MoveTo(h[2], -6f, -5f);
		MoveTo(h[0], -4.5f, -2.5f);
		// Pad A fires once for a Hero and removes itself, while the count waits for its second.
		Assert.True(pads[0] == null && count != null);
		Assert.Equal(-0.7f, flag.transform.Find("Flag").localPosition.z, 3); // the flag is lowered again off the plate
		MoveTo(h[1], -1.5f, -2.5f);
		// The second pad completes the count, and the count and its event trigger are removed once
		// fired.
		Assert.True(count == null && onCount == null);
		Engine.Run(1f);
		// This is one win of two, so there is no result yet.
		Assert.Equal(Game.Result.None, game.result);
		MoveTo(h[2], 1.5f, -2.5f);
		Assert.True(Engine.RunUntil(() => game.result == Game.Result.Victorious, 3f));
		Engine.Run(1.5f);
		// Well over two periods of 1 s have now passed: two firings, then the timer is removed.
		Assert.True(timed == 2 && timer == null);

		MoveTo(h[3], 4.5f, -2.5f); // hits the switch: the gate comes up
		Assert.True(gate.activeSelf && gate.transform.Find("GateUp(Clone)") != null);
		// Moved off and back, so the second hit is a new contact.
		MoveTo(h[3], 4.5f, -4f);
		MoveTo(h[3], 4.5f, -2.5f); // again: the gate goes down
		Assert.True(gate.transform.Find("GateDown(Clone)") != null && switched == 2);
		Assert.NotEqual(0f, cogObject.localEulerAngles.z);

		// repeating pads, a trigger and a solid one: one trigger for each visit
		int visits = 0;
		foreach (bool trigger in new[] { true, false })
		{
			CollisionTrigger again = Piece("RepeatPad", trigger ? -4.5f : -1.5f, 5f).AddComponent<CollisionTrigger>();
			Box(again.gameObject, trigger);
			again.m_collideWithTags.Add("Hero");
			again.m_numRepetitions = 0;
			again.m_onTriggered.AddListener(() => visits++);
			Wake(again);
		}
		MoveTo(h[0], -4.5f, 5f);
		MoveTo(h[0], -4.5f, 8f);
		MoveTo(h[0], -1.5f, 5f);
		MoveTo(h[0], -1.5f, 8f);
		Assert.Equal(2, visits);
		Assert.Empty(Engine.Exceptions);
	}

	// Each wall and hazard does its one thing to the pucks the physics finds touching it
	[Fact]
	public void WallsAndHazardsActOnThePucksTouchingThem()
	{
		BattleRoom room = BattleRoom.Load(1);
		room.Begin();
		Character[] h = room.heroes.ToArray();
		HealthComponent p1 = Puck("P1", -20f, 20f), p2 = Puck("P2", 0f, 20f), p3 = Puck("P3", 0f, 17f);
		// a ring wall that hurts (not heroes) and pushes back; a healing wall; a damage boost wall; an ice surface
		GameObject ring = Piece("Ring", -20f, 20f);
		ring.AddComponent<EdgeCollider2D>();
		CircleEdgeCollider2D circle = ring.AddComponent<CircleEdgeCollider2D>();
		// 16 points on a 3-unit ring.
		circle.Radius = 3f;
		circle.NumPoints = 16;
		HealthWalls hurt = ring.AddComponent<HealthWalls>();
		hurt.m_wallType = HealthWalls.WallType.Damage;
		hurt.m_damageType = HealthWalls.AmountType.AbsoluteDamage;
		hurt.m_absoluteDamage = 5;
		hurt.m_pushBackForce = 10f;
		hurt.m_affectHeroes = false;
		HealthWalls heal = Wall<HealthWalls>("HealWall", -12f, 20f, false);
		heal.m_percentageDamage = 0.25f;
		DamageBoostWall boost = Wall<DamageBoostWall>("BoostWall", -8f, 20f, false);
		EffectSurface ice = Wall<EffectSurface>("Ice", -4f, 20f, true);
		FrictionModifierEffect slippery = Engine.Prefab("Slippery").AddComponent<FrictionModifierEffect>();
		slippery.m_frictionAmount = 0.1f;
		slippery.m_responderSource = DurationEffect.ResponderSource.Target;
		slippery.m_endTrigger = GameEventTrigger.OnExitSurface;
		ice.m_effectPrefab = slippery;
		// a poison cloud (not for its source), two countdowns
		GameObject cloud = Piece("Cloud", 0f, 20f);
		cloud.AddComponent<CircleCollider2D>().isTrigger = true;
		AreaEffect area = cloud.AddComponent<AreaEffect>();
		area.m_duration = 100f;
		area.m_affectSource = false;
		area.SetSource(p3.gameObject);
		var poisoned = new System.Collections.Generic.List<GameObject>();
		area.AddOnCollisonAction((target, source) => poisoned.Add(target));
		CountdownToVanish[] countdowns = new CountdownToVanish[2];
		for (int i = 0; i < 2; i++)
		{
			countdowns[i] = Piece("Countdown" + i, 4f + i, 20f).AddComponent<CountdownToVanish>();
			countdowns[i].gameObject.AddComponent<GameEventResponder>();
			countdowns[i].m_numberOfTurns = i + 1;
		}
		Wake(circle, heal, boost, ice, area, countdowns[0], countdowns[1]);
		Engine.Frame();
		// 17 points, because the ring closes by repeating its first point.
		Assert.Equal(17, ring.GetComponent<EdgeCollider2D>().pointCount);

		MoveTo(p1, -17f, 20f); // onto the ring
		// 5 absolute damage takes p1 from 20 to 15, and the push sends it away from the ring's
		// centre at −20.
		Assert.True(p1.currentHealth == 15 && Body(p1).velocity.x > 0f);
		MoveTo(h[0], -23f, 20f);
		// m_affectHeroes is false, so the hero keeps 40.
		Assert.Equal(40, h[0].GetComponent<HealthComponent>().currentHealth);
		MoveTo(p1, -12.5f, 20f); // against the healing wall
		// A quarter of the maximum 20 heals the 5 back.
		Assert.Equal(20, p1.currentHealth);
		MoveTo(h[0], -8.5f, 20f);
		// The wall raises the knight's flick damage to 15.
		Assert.Equal(15, h[0].GetComponent<FlickAttack>().damage);
		MoveTo(h[0], -4.5f, -5f);
		MoveTo(p1, -8.5f, 20f); // against the boost wall: no attack to boost
		MoveTo(p1, -4f, 20f); // onto the ice
		// The ice sets drag to 0.1; leaving it ends the effect and drag returns to 2.
		Assert.Equal(0.1f, Body(p1).drag);
		MoveTo(p1, -4f, 23f);
		Assert.Equal(2f, Body(p1).drag);
		MoveTo(p3, 0f, 20f);
		// p2 sits in the cloud; p3 is its source and so is never counted.
		Assert.Equal(new[] { p2.gameObject }, poisoned);
		PlayRound(room); // p2 stayed in the cloud for a turn; one countdown vanished
		Assert.Equal(new[] { p2.gameObject, p2.gameObject }, poisoned);
		// The one-turn countdown vanished; the two-turn one is still there.
		Assert.True(countdowns[0] == null && countdowns[1] != null);

		// walls that crush what they close on; a death trap; a bouncy wall; a warp; a wall that opens once its enemy is gone
		CrusherWall crush = Piece("Crusher", 8f, 30f).AddComponent<CrusherWall>();
		crush.m_wallA = Wall<Transform>("WallA", 6f, 30f, false).gameObject;
		crush.m_wallB = Wall<Transform>("WallB", 10f, 30f, false).gameObject;
		InstantKillHole hole = Wall<InstantKillHole>("Hole", 12f, 20f, true);
		Animator trap = hole.gameObject.AddComponent<Animator>();
		trap.states.AddRange(new[] { "DeathTrapUp", "DeathTrapDown" });
		hole.m_deathTrapType = InstantKillHole.TrapTypes.AlwaysActive;
		BouncyWall bouncy = Wall<BouncyWall>("Bouncy", 16f, -20f, false);
		WarpToOtherSide warp = Wall<WarpToOtherSide>("Warp", 20f, 20f, true);
		warp.xDistance = 10f;
		ConditionalRemoveWall gate = Wall<ConditionalRemoveWall>("Gate", 24f, 20f, false);
		Animator opening = gate.gameObject.AddComponent<Animator>();
		opening.states.Add("RemoveWall");
		HealthComponent crushed = Puck("Crushed", 8f, 30f), trapped = Puck("Trapped", 20f, 30f), bounced = Puck("Bounced", 14.8f, -20f), warped = Puck("Warped", 20f, 25f);
		HealthComponent resting = Puck("Resting", 16f, -19.2f); // touches the bouncy wall at rest
		gate.m_objectTrigger = trapped.gameObject;
		trapped.gameObject.AddComponent<DestroyIfOutsideBounds>();
		Wake(crush, crush.m_wallA.transform, crush.m_wallB.transform, hole, bouncy, warp, gate);
		Body(bounced).velocity = new Vector2(5f, 0f);
		Engine.Run(0.6f);
		// The bounced puck, sent at 5 towards the wall at 16, comes back past x = 10.
		Assert.True(crushed.IsDead() && bounced.transform.position.x < 10f);
		// Touching the wall at rest, it gets no bounce.
		Assert.Equal(Vector2.zero, Body(resting).velocity);
		CrusherWall late = Piece("LateCrusher", 8f, 40f).AddComponent<CrusherWall>(); // starts half way through its closing
		late.m_startTime = 0.25f;
		late.m_wallA = Wall<Transform>("LateA", 6f, 40f, false).gameObject;
		late.m_wallB = Wall<Transform>("LateB", 10f, 40f, false).gameObject;
		Wake(late, late.m_wallA.transform, late.m_wallB.transform);
		Engine.Frame();
		Assert.InRange(late.m_wallA.transform.position.x, 6.75f, 7f);
		MoveTo(warped, 20f, 20f); // at rest: stays
		// A puck at rest is not warped.
		Assert.Equal(20f, warped.transform.position.x);
		MoveTo(warped, 20f, 25f);
		Body(warped).velocity = new Vector2(0f, -15f);
		Engine.Run(0.6f);
		// Moving through, it comes out 10 to the left.
		Assert.Equal(10f, warped.transform.position.x);
		MoveTo(trapped, 12f, 20f);
		// The trap kills, turns solid and plays its up state.
		Assert.True(trapped.IsDead() && !hole.GetComponent<Collider2D>().isTrigger && trap.currentState == "DeathTrapUp");
		hole.TrapUpFinishAnimate(); // the trap's animation events
		Assert.Equal("DeathTrapDown", trap.currentState);
		trapped.transform.position = new Vector3(12f, 20f, 5f); // the dead puck flies out of the level
		hole.TrapDownFinishAnimate();
		Engine.Run(0.1f);
		Assert.True(hole.GetComponent<Collider2D>().isTrigger && trapped == null && gate == null && opening.currentState == "RemoveWall");
		hole.m_deathTrapType = InstantKillHole.TrapTypes.ResetOnPuckStopped; // a reset while it comes up waits for its end, once
		trap.states.Add("DeathTrapWaiting");
		Puck("Victim", 12f, 20f);
		Engine.Run(0.05f);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnPucksStopped);
		hole.TrapUpFinishAnimate();
		hole.TrapDownFinishAnimate();
		Engine.Run(0.1f);
		Puck("Victim2", 12f, 20f);
		Engine.Run(0.05f);
		hole.TrapUpFinishAnimate();
		Assert.Equal("DeathTrapWaiting", trap.currentState);

		// barrels that break when hit hard enough; mines that blow once moved fast enough; a paddle moved by its animation;
		// the room's DeathOnExit box
		HealthComponent[] barrels = { Puck("Barrel", -20f, 32f), Puck("Strong barrel", -20f, 34f) };
		HealthComponent[] mines = { Puck("Mine", -10f, 32f), Puck("Instant mine", -10f, 36f) };
		for (int i = 0; i < 2; i++)
		{
			// A force of 1 breaks the first barrel; the 100 needed by the second is not reached.
			barrels[i].gameObject.AddComponent<SuicideOnCollide>().m_minimumForceRequired = i == 0 ? 1f : 100f;
			SuicideOnMoved mine = mines[i].gameObject.AddComponent<SuicideOnMoved>();
			mine.m_minimumSpeedRequired = i == 0 ? 2f : 5f;
			mine.m_instant = i == 1;
		}
		GameObject paddle = Piece("Paddle", 0f, 32f);
		Box(paddle, false);
		paddle.AddComponent<Rigidbody2D>().isKinematic = true;
		paddle.AddComponent<AnimatorToPhysics>();
		paddle.SetActive(true);
		HealthComponent ball = Puck("Ball", 1.2f, 32f), runaway = Puck("Runaway", 0f, -30f), armed = Puck("Armed mine", -10f, 40f);
		armed.gameObject.AddComponent<SuicideOnMoved>(); // no speed needed: it blows once it stops
		MoveTo(h[3], -20f, 30f);
		Body(h[3]).velocity = new Vector2(0f, 12f);
		// 3 is over the first mine's 2, which blows only once stopped, and under the second mine's
		// 5.
		foreach (HealthComponent mine in mines) Body(mine).velocity = new Vector2(3f, 0f);
		Engine.Run(0.1f);
		paddle.transform.position += new Vector3(0.5f, 0f, 0f); // between two physics steps
		Engine.Run(0.05f);
		Assert.True(Body(ball).velocity.x > 50f && barrels[0].IsDead() && !barrels[1].IsDead());
		Assert.False(mines[0].IsDead() || mines[1].IsDead());
		// Above its 5 and instant, the second mine dies at once.
		Body(mines[1]).velocity = new Vector2(6f, 0f);
		Engine.Run(0.05f);
		Assert.True(mines[1].IsDead());
		Assert.True(Engine.RunUntil(() => mines[0].IsDead(), 5f));
		Body(armed).velocity = new Vector2(3f, 0f);
		Assert.True(Engine.RunUntil(() => armed.IsDead(), 5f));
		GameObject spinner = Piece("Spinner", -5f, 44f); // a paddle turned by its animation spins what it touches, far from the origin
		Box(spinner, false);
		spinner.AddComponent<Rigidbody2D>().isKinematic = true;
		spinner.AddComponent<AnimatorToPhysics>();
		spinner.SetActive(true);
		HealthComponent spun = Puck("Spun", -3.85f, 44f);
		Engine.Run(0.05f);
		spinner.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
		Engine.Run(0.05f);
		Assert.InRange(Body(spun).velocity.magnitude, 1f, 50f);
		MoveTo(runaway, 40f, -30f);
		// Past the room's DeathOnExit box, the puck dies.
		Assert.True(runaway.IsDead());
		Assert.Empty(Engine.Exceptions);
	}

	// A hero's death freezes the game by the method the debug menu's button has cycled to; each method drives
	// Time.timeScale and gives it back as 1; a shorter freeze during a longer one is ignored
	[Fact]
	public void ImpactFreezeDrivesTimeScale()
	{
		BattleRoom room = BattleRoom.Load();
		room.Begin();
		DebugMenu menu = new GameObject("DebugMenu").AddComponent<DebugMenu>();
		SuperTextMesh label = menu.gameObject.AddComponent<SuperTextMesh>();
		var scales = new System.Collections.Generic.List<float>();
		foreach (Character hero in room.heroes)
		{
			// Each toggle moves to the next method, so the four heroes die under four methods.
			menu.ToggleFrezeType(label);
			hero.GetComponent<HealthComponent>().Kill();
			Engine.Frame();
			scales.Add(Time.timeScale);
			Engine.Run(0.2f);
			Assert.Equal(1f, Time.timeScale);
		}
		Assert.Equal(new[] { 0f, 0.66f, 0.17f, 0.98f }, scales.Select(x => (float)System.Math.Round(x, 2))); // Hard, Sine, EaseIn, EaseOut
		Assert.Equal("Freeze Type: EASEOUT", label.Text);
		room.game.FreezeForSeconds(1f, Game.FreezeMethod.SlowMotion);
		Engine.Frame();
		// This freeze is shorter than the slow motion under way, so it is ignored.
		room.game.FreezeForSeconds(0.1f, Game.FreezeMethod.Hard);
		Engine.Run(0.5f);
		// Half a second on, the slow motion still holds.
		Assert.Equal(0.18f, Time.timeScale);
		Engine.Run(1f);
		// With the slow motion over, the scale is given back as 1.
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Engine.Exceptions);
	}

	// The room's camera fits its play space at start; the room's shake moves it and brings it back
	[Fact]
	public void CameraFitsTheRoomAndShakes()
	{
		BattleRoom room = BattleRoom.Load();
		RoomCameraController rig = room.camera.GetComponent<RoomCameraController>();
		// the board's top and bottom edges show inside the play space (UI markers at 1700 and 200), as they didn't before;
		// the board, wider than the screen, is stretched
		Vector3 top = room.camera.WorldToScreenPoint(new Vector3(0f, 10f, -3f)), bottom = room.camera.WorldToScreenPoint(new Vector3(0f, -10f, 0f));
		Assert.True(top.y < 1700f && top.y > 1500f && bottom.y > 200f && bottom.y < 400f);
		Assert.True(GameObject.Find("TableTopSmall").transform.localScale.y > 1f);
		Vector3 look = rig.m_lookTarget, at = room.camera.transform.position;
		// The camera looks straight at its look target, within 1°.
		Assert.Equal(0f, Vector3.Angle(room.camera.transform.forward, look - at), 1);

		CameraAnimations shake = room.camera.GetComponent<CameraAnimations>();
		shake.m_animationTime = 0.25f;
		Room.Get().InvokeCameraShake(2f); // the room's animation event
		Engine.Run(0.2f);
		Assert.NotEqual(at, room.camera.transform.position);
		Engine.Run(0.4f);
		// The shake ends back at the exact start position.
		Assert.Equal(at, room.camera.transform.position);
		shake.InvokeEarthquakeCameraShake(3);
		Engine.Run(0.7f);
		Assert.NotEqual(look, rig.m_lookTarget);
		Engine.Run(1f);
		// The earthquake leaves the look target where it was.
		Assert.Equal(look, rig.m_lookTarget);
		Assert.Empty(Engine.Exceptions);
	}
}
