using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AbilityTests
{
	/// <summary>
	/// Every fact starts from a reset engine with seed 3, so nothing carries over from another
	/// fact.
	/// </summary>
	public AbilityTests() { Engine.Reset(); Engine.Seed(3); }

	// An ability prefab as the inspector holds it: AbilityComponent (type, trigger) beside the ability's own component,
	// the activation wired to one of its methods
	static T Ability<T>(GameEventTrigger trigger = GameEventTrigger.None, string method = null) where T : Component
	{
		GameObject prefab = Engine.Prefab(typeof(T).Name);
		AbilityComponent ability = prefab.AddComponent<AbilityComponent>();
		// Only an OnActivate trigger makes it Active; every other trigger, None included, gives
		// Passive.
		ability.m_abilityType = trigger == GameEventTrigger.OnActivate ? AbilityComponent.AbilityType.Active : AbilityComponent.AbilityType.Passive;
		ability.m_trigger = trigger;
		// When T is AbilityComponent, the one just added is returned, so the prefab holds a single
		// AbilityComponent.
		T part = prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
		// Without a method name the activation has no persistent call, only the runtime listeners
		// a fact adds.
		if (method != null) ability.m_baseActivation.AddPersistentListener(part, method);
		return part;
	}

	// The room, each hero prefab with an ability charge, a FlickProjectile for aimed shots, and a LeveledAbilityList whose
	// level 1 is the hero's ability (by party index; null: none) and level 2 a plain one
	static BattleRoom Room(int enemies, params Component[] abilities)
	{
		return BattleRoom.Load(enemies, hero =>
		{
			AbilityChargeComponent charge = hero.gameObject.AddComponent<AbilityChargeComponent>();
			// Charge per event: 50 for damage dealt, 40 per heal, and 10 per buff or kill. The
			// facts below sum these.
			charge.m_chargeFromDamageDealt = 50f;
			charge.m_chargeFromHealAlly = 40f;
			charge.m_chargeFromBuffAlly = charge.m_chargeFromKillEnemy = 10f;
			FlickProjectile shot = hero.gameObject.AddComponent<FlickProjectile>();
			shot.m_damage = 5;
			shot.m_warheadPrefab = Engine.Prefab("Blast").AddComponent<DamageWarhead>();
			// Abilities match heroes by HeroNames order. A shorter list or a null entry leaves
			// that hero without a LeveledAbilityList.
			Component ability = abilities.ElementAtOrDefault(System.Array.IndexOf(BattleRoom.HeroNames, hero.m_name));
			if (ability == null) return;
			LeveledAbilityList list = hero.gameObject.AddComponent<LeveledAbilityList>();
			list.m_abilityType = ability.GetComponent<AbilityComponent>().m_abilityType;
			list.m_abilities = new[] { ability.GetComponent<AbilityComponent>(), Engine.Prefab("Level2").AddComponent<AbilityComponent>() };
			// Level 2 takes level 1's type, so SetLevel(2) swaps the ability without changing
			// Active or Passive.
			list.m_abilities[1].m_abilityType = list.m_abilityType;
		});
	}

	// An ability's own trigger area, kept to itself by a kinematic body, as a child trigger in a prefab is
	static T Area<T>(T ability, float radius) where T : Component
	{
		ability.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
		CircleCollider2D area = ability.gameObject.AddComponent<CircleCollider2D>();
		area.isTrigger = true;
		area.radius = radius;
		return ability;
	}

	static float Charge(Character hero) { return hero.GetComponent<AbilityChargeComponent>().chargeCurrent; }
	static int Health(Character c) { return c.GetComponent<HealthComponent>().currentHealth; }
	static GameObject Child(GameObject parent, string name) { GameObject c = new GameObject(name); c.transform.SetParent(parent.transform, false); return c; }

	// A finger dragged from the character by pixels in a direction (a flick), and frames until the pucks rest
	static void Flick(BattleRoom room, Character hero, Vector2 direction, float pixels = 300f)
	{
		Vector2 at = room.ScreenPoint(hero);
		BattleRoom.Drag(at, at + direction.normalized * pixels);
		// Gives up after 10 seconds rather than waiting forever if the pucks never settle.
		Engine.RunUntil(() => room.game.AreAllBodiesAtRest() && !room.game.arePucksMoving, 10f);
	}

	static void Toward(BattleRoom room, Character hero, Component target, float pixels = 300f) { Toward(room, hero, target.transform.position, pixels); }
	static void Toward(BattleRoom room, Character hero, Vector3 target, float pixels = 300f)
	{
		// Screen-space offset from the hero to the target, so the drag points at it wherever the
		// camera is.
		Flick(room, hero, (Vector2)room.camera.WorldToScreenPoint(target) - room.ScreenPoint(hero), pixels);
	}

	// Turn starts and hits fill the charge, damage taken too; an early press of the ability button shows
	// ContextualFeedback's reason and activates nothing; once full the button is lit, its press raises OnActivate
	// (the AbilityComponent's activation runs) and the charge resets
	[Fact]
	public void ChargeFillsAndTheFullButtonActivatesTheAbility()
	{
		BattleRoom room = Room(2, Ability<AbilityComponent>(GameEventTrigger.OnActivate));
		Character knight = room.heroes[0];
		LeveledAbilityList list = knight.GetComponent<LeveledAbilityList>();
		// The list holds an instantiated copy, so the listener below goes on the clone, not on the
		// prefab.
		Assert.Equal("AbilityComponent(Clone)", list.loadedAbility.name);
		int activations = 0;
		list.loadedAbility.m_baseActivation.AddListener((s, a) => activations++);

		PlayerInfo.Get().m_currentRoom = 3;
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<RectTransform>();
		ContextualFeedback feedback = Child(canvas, "Feedback").AddComponent<ContextualFeedback>();
		feedback.m_canvas = canvas.AddComponent<Canvas>();
		feedback.m_contextualFeedbackPrefab = Engine.Prefab("FeedbackBox");
		feedback.m_contextualFeedbackPrefab.AddComponent<RectTransform>();
		Engine.Prefab("Text", feedback.m_contextualFeedbackPrefab).AddComponent<SuperTextMesh>();
		GameObject panel = Child(canvas, "HeroAbility");
		foreach (string part in new[] { "AbilityChargeFill", "AbilityImage", "AbilityButton", "DisabledOverlay", "Highlight" }) Child(panel, part);
		Image fill = panel.transform.Find("AbilityChargeFill").gameObject.AddComponent<Image>();
		panel.transform.Find("AbilityImage").gameObject.AddComponent<Image>();
		panel.transform.Find("AbilityButton").gameObject.AddComponent<Button>();
		UIAbilityComponent button = panel.AddComponent<UIAbilityComponent>();
		button.hero = knight.GetComponent<Hero>();
		GameObject highlight = panel.transform.Find("Highlight").gameObject;

		room.Begin();
		// 25 after the first turn start. The fill shows 25 of a 100 maximum as 0.25.
		Assert.Equal(25f, Charge(knight));
		Assert.Equal(0.25f, fill.fillAmount);
		// Pressed at 25 of 100: only the feedback text appears, with no activation and no charge
		// spent.
		button.ActivateAbility();
		Assert.Equal("This ability is not ready yet", feedback.m_feedbackObject.GetComponentInChildren<SuperTextMesh>().Text);
		Assert.Equal(0, activations);
		Assert.Equal(25f, Charge(knight));

		Toward(room, knight, room.enemies[0]);
		Assert.True(Health(room.enemies[0]) < 30);
		// 25 + 50 for the damage dealt = 75.
		Assert.Equal(75f, Charge(knight));
		// The other heroes flick away to end the first turn. The enemy turn comes within the
		// 30-second wait.
		foreach (Character hero in room.heroes.Skip(1)) Flick(room, hero, new Vector2(0f, -1f), 200f);
		Assert.True(Engine.RunUntil(() => room.game.numberOfTurns == 2, 30f));
		// 75 + 25 for the second turn start = 100, which lights the highlight.
		Assert.Equal(100f, Charge(knight));
		Assert.True(highlight.activeSelf);
		Assert.NotNull(panel.GetComponent<LookAtMeAnimation>());
		foreach (Character hero in room.heroes.Skip(1))
			Assert.Equal(50f + (40 - Health(hero)) * 50f / 40f, Charge(hero), 3);
		// Makes sure the formula above was exercised by at least one hit.
		Assert.Contains(room.heroes, h => Health(h) < 40);

		button.ActivateAbility();
		Assert.Equal(1, activations);
		Assert.Equal(0f, Charge(knight));
		Assert.Equal(0f, fill.fillAmount);
		Assert.False(highlight.activeSelf);

		// a broadcast-triggered ability on an owner without events activates on the broadcast
		AbilityComponent totem = Engine.Prefab("Totem").AddComponent<AbilityComponent>();
		totem.m_trigger = GameEventTrigger.OnPucksStopped;
		totem.m_triggerSource = AbilityComponent.TriggerSource.Broadcast;
		// The listener goes on the instantiated clone under Pole, the one that hears the
		// broadcast.
		Object.Instantiate(totem, new GameObject("Pole").transform).m_baseActivation.AddListener((s, a) => activations++);
		GameEventBroadcaster.Broadcast(GameEventTrigger.OnPucksStopped);
		Assert.Equal(2, activations);
		// a fully charged hero with no active ability: its button is hidden, and its turn start shows nothing
		Character archer = room.heroes[1];
		// Only the knight has a LeveledAbilityList here, so the archer is full yet has nothing to
		// activate.
		archer.GetComponent<AbilityChargeComponent>().IncreaseCharge(100f);
		button.hero = archer.GetComponent<Hero>();
		archer.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnUnexhaust);
		Assert.False(panel.transform.Find("AbilityButton").gameObject.activeSelf || highlight.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// Fireball, RangedAttack and DrinkThis arm the hero's next flick: its release point aims their projectiles, which
	// land and damage the goblins there (DrinkThis' MultiTargetRadial fans three shots, over the gap and both goblins);
	// the shooter stays where it is, unexhausted, and the flick after that is a plain one again
	[Fact]
	public void AimedActivesArmTheNextFlickWithTheirProjectiles()
	{
		Projectile shell = Engine.Prefab("Shell").AddComponent<Projectile>();
		shell.m_trajectory = Projectile.Trajectory.Ballistic;
		Animator swirl = Engine.Prefab("Swirl").AddComponent<Animator>();
		swirl.states.Add("SwirlShrink");
		FireballAbility fireball = Ability<FireballAbility>(GameEventTrigger.OnActivate, "SpawnFireball");
		fireball.m_projectilePrefab = shell;
		fireball.m_warheadPrefab = Engine.Prefab("Burn").AddComponent<DamageWarhead>();
		fireball.m_fireSwirlPrefab = swirl.gameObject;
		RangedAttackAbility arrow = Ability<RangedAttackAbility>(GameEventTrigger.OnActivate, "ActivateRangedAbility");
		arrow.m_projectilePrefab = shell;
		arrow.m_warheadPrefab = fireball.m_warheadPrefab;
		arrow.m_aimSwirlPrefab = swirl.gameObject;
		DrinkThisAbility drink = Ability<DrinkThisAbility>(GameEventTrigger.OnActivate, "SpawnArrows");
		drink.m_projectilePrefab = shell;
		drink.m_aimSwirlPrefab = swirl.gameObject;
		MultiTargetRadial fan = drink.gameObject.AddComponent<MultiTargetRadial>();
		fan.m_numTargetsPerCircle = new[] { 1, 2 };
		fan.m_baseAngleOffset = 90f;
		fan.m_targetRadiusPerCircle = 2.5f;
		BattleRoom room = Room(2, fireball, arrow, drink);
		room.Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2];
		Character[] goblins = room.enemies.ToArray();

		foreach (var (hero, target) in new[] { (knight, room.ScreenPoint(goblins[0])), (archer, room.ScreenPoint(goblins[1])),
			(mage, (Vector2)room.camera.WorldToScreenPoint((goblins[0].transform.position + goblins[1].transform.position) / 2f)) })
		{
			Vector3 at = hero.transform.position;
			hero.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnActivate);
			// Activation only queues the flick action. Nothing is fired before the drag.
			Assert.True(hero.GetComponent<FlickController>().HasQueuedFlickAction());
			BattleRoom.Drag(room.ScreenPoint(hero), target);
			// The drag's release plays the aim swirl's shrink, on the last Animator in the hero's
			// children.
			Assert.Equal("SwirlShrink", hero.GetComponentsInChildren<Animator>().Last().currentState);
			Engine.Run(2f);
			// The shooter's puck is not launched: its position is unchanged and the hero stays
			// unexhausted.
			Assert.Equal(at, hero.transform.position);
			Assert.False(hero.isExhausted);
			Assert.False(hero.GetComponent<FlickController>().HasQueuedFlickAction());
		}
		// Each goblin is down from 30 to 20 once all three heroes have fired.
		Assert.Equal(new[] { 20, 20 }, goblins.Select(Health));
		Assert.All(room.heroes, h => Assert.Equal(40, Health(h)));
		Toward(room, knight, goblins[0]);
		Assert.True(knight.isExhausted);
		// 20 − 12 = 8 is the plain flick's damage, so no projectile is armed any more.
		Assert.Equal(8, Health(goblins[0]));
		Assert.Empty(Engine.Exceptions);
	}

	// Pressed (OnActivate on the hero), BuffAllAllies buffs every ally but its owner, ApplyEffect buffs its owner,
	// SelfHeal heals its owner by its parts of current and original health plus a flat amount, raising the max past the
	// original, and MaxAbilityChargeScale scales its owner's max charge
	[Fact]
	public void TeamAndSelfActivesDoTheirThingToTheirTargets()
	{
		BonusDamageBuff rage = Engine.Prefab("Rage").AddComponent<BonusDamageBuff>();
		rage.m_bonusDamage = 5;
		rage.m_responderSource = DurationEffect.ResponderSource.Broadcast;
		rage.m_endTrigger = GameEventTrigger.OnTurnEnd;
		BuffAllAllies team = Ability<BuffAllAllies>(GameEventTrigger.OnActivate, "Activate");
		team.m_applyEffectPrefab = rage;
		ApplyEffect self = Ability<ApplyEffect>(GameEventTrigger.OnActivate, "Apply");
		self.m_applyEffectPrefab = rage;
		SelfHeal heal = Ability<SelfHeal>(GameEventTrigger.OnActivate, "HealSelf");
		heal.m_healPercentCurrent = 0.5f;
		heal.m_healPercentMax = 0.25f;
		heal.m_healAdditive = 15;
		heal.m_increaseMax = true;
		MaxAbilityChargeScale scale = Ability<MaxAbilityChargeScale>(GameEventTrigger.OnActivate, "ScaleMaxAbilityCharge");
		scale.m_maxChargeMultiplier = 0.75f;
		BattleRoom room = Room(2, team, self, heal, scale);
		room.Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		// The mage is at 20 of 40 before its heal.
		mage.GetComponent<HealthComponent>().Damage(20, room.enemies[0].gameObject);
		foreach (Character hero in room.heroes) hero.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnActivate);

		// Base damage is 12. The knight's BuffAllAllies gives 5 to the other three, and the
		// archer's ApplyEffect gives itself 5 more: 12, 22, 17, 17.
		Assert.Equal(new[] { 12, 22, 17, 17 }, room.heroes.Select(h => h.GetComponent<FlickAttack>().damage));
		// 20 + 0.5 × 20 current + 0.25 × 40 original + 15 = 55, and the max rises to 55 with it.
		Assert.Equal(55, Health(mage));
		Assert.Equal(55, mage.GetComponent<HealthComponent>().maxHealth);
		Engine.Run(0.2f);
		mage.GetComponent<HealthComponent>().Damage(40, room.enemies[0].gameObject);
		// After 40 more damage the mage is at 15. Then 15 + 7.5 + 0.25 × 40 + 15 = 47.5 gives 47,
		// so the part of max still uses the original 40, not 55.
		mage.GetComponent<GameEventResponder>().TriggerEvent(GameEventTrigger.OnActivate);
		Assert.Equal(new[] { 47, 55 }, new[] { Health(mage), mage.GetComponent<HealthComponent>().maxHealth });   // the raised max stays
		// 0.75 × 100 = 75.
		Assert.Equal(75f, cleric.GetComponent<AbilityChargeComponent>().chargeMax);
		// The charge reads 0 after the cleric's activation.
		Assert.Equal(0f, Charge(cleric));
		Assert.Empty(Engine.Exceptions);
	}

	// A flicked hero's collisions with allies (OnCollideWithAlly) drive the touch passives: HealingTouch heals the
	// damaged ally and its owner; Enflame buffs the allies it passes that have not moved yet (not one already flicked);
	// ExtremePep boosts the first ally's charge, then the rest's, and unexhausts the exhausted; CureStatusAilments puts
	// its effect on each ally that touches its owner. Heals and buffs charge the abilities' owners.
	[Fact]
	public void TouchingAnAllyActsOnThatAlly()
	{
		BonusDamageBuff fire = Engine.Prefab("Fire").AddComponent<BonusDamageBuff>();
		fire.m_bonusDamage = 5;
		EnflameAbility enflame = Ability<EnflameAbility>();
		enflame.m_bonusDamageEffect = fire;
		HealingTouchAbility touch = Ability<HealingTouchAbility>();
		touch.m_healAmount = 10;
		touch.m_healSelfAmount = 3;
		ExtremePepAbility pep = Ability<ExtremePepAbility>();
		pep.m_knockForce = 0f;
		pep.m_abilityChargeBoost = 0.5f;
		pep.m_abilityChargeBoostEffect = Engine.Prefab("Sparks");
		pep.m_affectRest = true;
		pep.m_abilityChargeBoostRest = 0.2f;
		pep.m_chanceToUnexhaustRest = 1f;
		CureStatusAilmentsAbility cure = Ability<CureStatusAilmentsAbility>();
		cure.m_visualEffectPrefab = Engine.Prefab("Cured");
		BattleRoom room = Room(2, enflame, touch, pep, cure);
		room.Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		knight.GetComponent<HealthComponent>().Damage(20, room.enemies[0].gameObject);
		// The knight is at 20 of 40 and the archer at 35.
		archer.GetComponent<HealthComponent>().Damage(5, room.enemies[0].gameObject);

		// The archer goes first, so it has already moved when the knight's Enflame passes it.
		Flick(room, archer, new Vector2(-1f, 0f), 200f);
		Flick(room, knight, new Vector2(1f, 0f), 300f);
		Assert.True(knight.isExhausted);
		// The mage's flick boosts the exhausted knight and unexhausts it.
		Flick(room, mage, new Vector2(1f, 0f), 300f);
		Flick(room, cleric, new Vector2(-1f, 0f), 200f);

		// Knight: 20 + 10 from HealingTouch = 30. Archer: 35 + 3 self heal = 38.
		Assert.Equal(new[] { 30, 38 }, new[] { Health(knight), Health(archer) });
		// Enflame's 5 lands on the mage and cleric only, because the archer had already moved.
		Assert.Equal(new[] { 12, 12, 17, 17 }, room.heroes.Select(h => h.GetComponent<FlickAttack>().damage));
		// Knight: 25 + 25 for 20 lost + 2 × 10 Enflame buffs + 0.2 × 100 = 90. Archer: 25 + 6.25
		// for 5 lost + 40 heal = 71.25. Mage: 25 + 2 × 10 for its boosts = 45. Cleric: 25 + 0.5 ×
		// 100 = 75.
		Assert.Equal(new[] { 90f, 71.25f, 45f, 75f }, room.heroes.Select(Charge));
		Assert.False(knight.isExhausted);
		// Cured marks appear only on the knight and the mage, the allies that touched the cleric.
		Assert.Equal(new[] { 1, 0, 1, 0 }, room.heroes.Select(h => h.GetComponentsInChildren<Transform>().Count(t => t.name == "Cured(Clone)")));
		Assert.Empty(Engine.Exceptions);
	}

	// Flick passives change that flick's result. Slice: each enemy entered raises the attack for the flick (24 not 12);
	// Bloodlust: the first kill of its owner's flick unexhausts it and draws the blood (ParticleAttractor) to it, the
	// second does not; BoostDamageOnSecondHit: a warp sends the puck through a goblin again, the second hit is boosted
	// through the brief immunity; Lightfoot: a flick touching nobody is free once a turn, again the next turn.
	// DamageEnemiesInside: a ghost flick's end damages the enemies in its area, not those outside; IncreaseDrag: the
	// puck drags more inside an enemy, as before after; SlideBySniper: enemies slid by, not hit, are shot when it stops
	[Fact]
	public void FlickPassivesChangeThatFlicksResult()
	{
		Projectile shell = Engine.Prefab("Shell").AddComponent<Projectile>();
		shell.m_trajectory = Projectile.Trajectory.Ballistic;
		BloodlustAbility bloodlust = Ability<BloodlustAbility>(GameEventTrigger.OnKillEnemy, "OnKillEnemy");
		bloodlust.m_visualEffectPrefab = Engine.Prefab("Blood");
		bloodlust.m_visualEffectPrefab.AddComponent<ParticleAttractor>();
		LightfootAbility lightfoot = Ability<LightfootAbility>();
		SliceDamageBoost slice = Area(Ability<SliceDamageBoost>(), 1.5f);
		slice.m_baseDamageBoostPercentage = 0.5f;
		slice.m_additiveDamageBoost = 4f;
		BoostDamageOnSecondHit second = Ability<BoostDamageOnSecondHit>();
		second.m_damageBoostAmount = 1f;
		BattleRoom room = Room(4, bloodlust, lightfoot, slice, second);
		room.Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		Character[] goblins = room.enemies.ToArray();
		// Goblin 0 is left at 10, one 12-damage hit from death.
		goblins[0].GetComponent<HealthComponent>().Damage(20, null);

		Toward(room, mage, goblins[1]);
		// 30 − 24 = 6: the slice doubled the 12.
		Assert.Equal(6, Health(goblins[1]));
		// The boost lasts only for that flick.
		Assert.Equal(12, mage.GetComponent<FlickAttack>().damage);

		Vector2 at = room.ScreenPoint(knight);
		BattleRoom.Drag(at, at + (room.ScreenPoint(goblins[0]) - at).normalized * 300f);
		// Stops at the kill, before the pucks settle, to catch the blood while it is in flight.
		Engine.RunUntil(() => !goblins[0], 2f);
		ParticleAttractor blood = Object.FindObjectOfType<ParticleAttractor>();
		Assert.NotNull(blood);
		Engine.RunUntil(() => room.game.AreAllBodiesAtRest() && !room.game.arePucksMoving, 10f);
		Assert.False(knight.isExhausted);
		// The blood effect goes away on its own within 5 seconds.
		Assert.True(Engine.RunUntil(() => !blood, 5f));
		Toward(room, knight, goblins[1]);
		// The second kill (6 left, 12 dealt) unexhausts nothing.
		Assert.False(goblins[1]);
		Assert.True(knight.isExhausted);

		Vector3 path = (goblins[2].transform.position - cleric.transform.position).normalized;
		GameObject warp = new GameObject("Warp");
		// The warp sits 3 past the goblin and sends the puck 6 back along the path, to 3 before
		// it, so the puck crosses the goblin again.
		warp.transform.position = goblins[2].transform.position + path * 3f;
		warp.AddComponent<BoxCollider2D>().isTrigger = true;
		WarpToOtherSide back = warp.AddComponent<WarpToOtherSide>();
		back.xDistance = path.x * 6f;
		back.yDistance = path.y * 6f;
		Toward(room, cleric, goblins[2]);
		// Two plain hits of 12 would leave 6 of 30, so the kill shows the second hit was boosted.
		Assert.False(goblins[2]);
		// The multiplier is back to 1 after the flick.
		Assert.Equal(1f, cleric.GetComponent<FlickAttack>().GetAttackMultiplier());
		Object.Destroy(warp);

		// Flicked downward, away from everyone, so it touches nobody.
		Flick(room, archer, new Vector2(0f, -1f), 200f);
		Assert.False(archer.isExhausted);
		Flick(room, archer, new Vector2(0f, 1f), 200f);
		Assert.True(archer.isExhausted);
		Assert.True(Engine.RunUntil(() => room.game.numberOfTurns == 2, 30f));
		Flick(room, archer, new Vector2(0f, -1f), 200f);
		Assert.False(archer.isExhausted);
		Assert.Empty(Engine.Exceptions);

		// A fresh engine and room for the area passives.
		Engine.Reset();
		DamageEnemiesInside inside = Area(Ability<DamageEnemiesInside>(), 5f);
		inside.m_damage = 7f;
		IncreaseDragThoughEnemies drag = Area(Ability<IncreaseDragThoughEnemies>(), 2f);
		drag.m_dragAmount = 6f;
		SlideBySniperAbility sniper = Area(Ability<SlideBySniperAbility>(), 3f);
		sniper.m_projectilePrefab = shell;
		sniper.m_warheadPrefab = Engine.Prefab("Arrow").AddComponent<DamageWarhead>();
		room = Room(2, inside, drag, sniper);
		room.Begin();
		knight = room.heroes[0]; archer = room.heroes[1]; mage = room.heroes[2];
		goblins = room.enemies.ToArray();

		knight.GetComponent<FlickAttack>().m_attackCollisionType = FlickAttack.AttackCollisonType.Ghost;
		Flick(room, knight, new Vector2(0f, 1f), 150f);
		// 30 − 7 = 23 for the goblin inside the radius-5 area. The other stays at 30.
		Assert.Equal(new[] { 23, 30 }, goblins.Select(Health));

		Rigidbody2D body = archer.GetComponent<Rigidbody2D>();
		float dragAtHit = 0f;
		archer.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnAttackHit, (s, a) => dragAtHit = body.drag);
		Toward(room, archer, goblins[0]);
		// Drag is 6 while inside the goblin and 2 after the puck leaves it.
		Assert.Equal(new[] { 6f, 2f }, new[] { dragAtHit, body.drag });
		int hit = Health(goblins[0]);

		// The mage slides through the gap and hits neither goblin.
		Toward(room, mage, (goblins[0].transform.position + goblins[1].transform.position) / 2f);
		Engine.Run(2f);
		// Each goblin slid by takes one 5-damage shot.
		Assert.Equal(new[] { hit - 5, 25 }, goblins.Select(Health));
		Assert.Empty(Engine.Exceptions);
	}

	// TriggerAbilityBeforeDying saves its owner from a lethal hit its set number of times (activating the ability,
	// which resets the charge), then the hit kills; AreaTaunt draws the targeting of the goblins in its area to its owner
	// (not the nearest hero), and they flick at it in the enemy's turn; ImmoveableInEnemyTurn makes its owner immovably heavy in the enemy's turn,
	// and its owner's mass comes back when the ability is replaced
	[Fact]
	public void DefensivePassivesGuardTheirOwners()
	{
		ImmoveableInEnemyTurn immoveable = Ability<ImmoveableInEnemyTurn>();
		immoveable.m_permanent = true;
		TriggerAbilityBeforeDying save = Ability<TriggerAbilityBeforeDying>();
		save.m_numUses = 2;
		save.m_avoidDeath = true;
		AreaTaunt taunt = Area(Ability<AreaTaunt>(), 30f);
		taunt.m_additionalEffectPrefab = Engine.Prefab("Mark").AddComponent<SpeedMultiplierBuff>();
		// The mage gets no ability. Its mass is the comparison in the enemy turn.
		BattleRoom room = Room(2, immoveable, save, null, taunt);
		room.Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		Character[] goblins = room.enemies.ToArray();

		for (int hit = 0; hit < 2; hit++)
		{
			archer.GetComponent<HealthComponent>().Damage(100, goblins[0].gameObject);
			// While uses remain, each lethal hit is undone to the full 40, and the activation
			// empties the charge.
			Assert.Equal(40, Health(archer));
			Assert.Equal(0f, Charge(archer));
			Engine.Run(0.2f);
		}
		// A third lethal hit, with both uses spent.
		archer.GetComponent<HealthComponent>().Damage(100, goblins[0].gameObject);
		// One frame passes so the death's destroy completes.
		Engine.Frame();
		Assert.False(archer);

		Flick(room, knight, new Vector2(0f, 1f), 200f);
		Flick(room, mage, new Vector2(0f, -1f), 200f);
		Flick(room, cleric, new Vector2(0f, -1f), 200f);
		Assert.All(goblins, g => Assert.Same(cleric.gameObject, g.GetComponent<TargetSelector>().Picktarget()));
		Assert.True(Engine.RunUntil(() => room.game.currentPlayer == room.game.enemyPlayer, 10f));
		Vector3[] from = goblins.Select(g => g.transform.position).ToArray();
		// The knight is immovable at 100000000 in the enemy turn, while the mage keeps its 3.
		Assert.Equal(new[] { 100000000f, 3f }, new[] { knight.GetComponent<Rigidbody2D>().mass, mage.GetComponent<Rigidbody2D>().mass });
		// Replacing the level-1 ability with the plain level 2 gives the knight back its own mass
		// of 1.
		knight.GetComponent<LeveledAbilityList>().SetLevel(2);
		Engine.Frame();
		Assert.Equal(1f, knight.GetComponent<Rigidbody2D>().mass);
		Assert.True(Engine.RunUntil(() => room.game.numberOfTurns == 2, 30f));
		for (int i = 0; i < 2; i++)
			Assert.True(Vector3.Dot((goblins[i].transform.position - from[i]).normalized, (cleric.transform.position - from[i]).normalized) > 0.99f);

		// goblins leaving the taunt area lose its effect; an immoveable ability destroyed before its Start leaves quietly
		Assert.All(goblins, g => Assert.NotNull(g.transform.Find("Mark(Clone)")));
		// Shrinking the taunt's area puts every goblin outside it.
		cleric.GetComponentInChildren<AreaTaunt>().GetComponent<CircleCollider2D>().radius = 0.1f;
		// Destroyed in the frame it is made, so its Start never runs.
		Object.Destroy(Object.Instantiate(immoveable.gameObject, mage.transform));
		Engine.Frame();
		Assert.All(goblins, g => Assert.Null(g.transform.Find("Mark(Clone)")));
		Assert.Empty(Engine.Exceptions);
	}
}
