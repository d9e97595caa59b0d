/*
 * Builds effect prefabs in code, applies them to the heroes and goblins of a freshly loaded
 * BattleRoom, and checks stats, health, hierarchy and lifetimes as the engine steps. Each test
 * gets a fresh engine from the constructor and a begun room from Begin. Prefab sets every field
 * before any clone exists. Time is then driven with Engine.Frame, Engine.Run or broadcast events
 * such as Turn. Hit, ShieldPrefab and the EffectApply extension at the end supply collisions, a
 * shield prefab and the Apply(target, source) shorthand. Every test ends by asserting
 * Engine.Exceptions is empty, so anything recorded there fails it even when the other asserts
 * pass.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameEventTrigger;

public class EffectTests
{
	/// <summary>
	/// xUnit creates a new instance for each test, so Reset runs once before every [Fact].
	/// </summary>
	public EffectTests() { Engine.Reset(); }

	/// <summary>
	/// Tests index up to room.heroes[3], so they rely on a room with at least four heroes; the
	/// enemy count defaults to two.
	/// </summary>
	static BattleRoom Begin(int enemies = 2) { BattleRoom room = BattleRoom.Load(enemies); room.Begin(); return room; }
	// An effect prefab, its fields set as in the inspector
	static T Prefab<T>(string name, Action<T> set) where T : Component { T c = Engine.Prefab(name).AddComponent<T>(); set(c); return c; }

	/// <summary>
	/// Makes the effect count global OnStartPlayerTurn broadcasts as its end events; with m_life
	/// this sets how many Turn calls it survives.
	/// </summary>
	static void UntilTurn(DurationEffect e) { e.m_responderSource = DurationEffect.ResponderSource.Broadcast; e.m_endTrigger = OnStartPlayerTurn; }
	/// <summary>
	/// Advances turn-counting effects by broadcasting directly, without playing a round or moving
	/// any puck.
	/// </summary>
	static void Turn() { GameEventBroadcaster.Broadcast(OnStartPlayerTurn); }
	static int Health(Component c) { return c.GetComponent<HealthComponent>().currentHealth; }
	/// <summary>
	/// With no buff, the heroes here read 12, and the expected damages below are built on that.
	/// </summary>
	static int Damage(Component c) { return c.GetComponent<FlickAttack>().damage; }
	/// <summary>
	/// Used to find the head, weapon or info node where an effect's VFX clone is expected.
	/// </summary>
	static Transform Node<T>(Component c) where T : Component { return c.GetComponentInChildren<T>().transform; }

	// An effect is cloned under its target, VFX on its head, weapon or info node; a non-stackable duplicate is refused,
	// stackable ones add up, a null target gets nothing; destroying one undoes it
	[Fact]
	public void AppliedEffectsSitUnderTargetWithVfxAndAreUndoneWhenDestroyed()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1];
		GameObject glow = Engine.Prefab("Glow"), spark = Engine.Prefab("Spark"), badge = Engine.Prefab("Badge");
		badge.AddComponent<AttachToNode>().m_nodeName = "Info";
		// A modifier of 1 adds 100%, so 12 becomes 24; being non-stackable, the second Rage below
		// must be refused.
		AttackMultiplierBuff rage = Prefab<AttackMultiplierBuff>("Rage", e => { e.m_modifierAmount = 1f; e.m_stackable = false; e.m_vfxTargetType = Effect.VFXTargetType.Head; e.m_lifetimeVFXPrefab = glow; });
		// Vigor is left stackable, so two applies add 5 each and take max health from 40 to 50,
		// with one spark per apply on the weapon node.
		MaxHealthBuff vigor = Prefab<MaxHealthBuff>("Vigor", e => { e.m_modifierAmount = 5; e.m_vfxTargetType = Effect.VFXTargetType.Weapon; e.m_onApplyVFXPrefab = spark; });
		// The shove leaves its VFX target type unset; the badge still lands on the info node
		// because of its AttachToNode with node name Info.
		PushBackEffect shove = Prefab<PushBackEffect>("Shove", e => { e.m_force = 100f; e.m_onApplyVFXPrefab = badge; });

		// The returned clone is parented to the target, not the source.
		Effect applied = rage.Apply(knight, archer);
		Assert.Same(knight.transform, applied.transform.parent);
		Assert.Equal("Glow(Clone)", Node<HeadNode>(knight).GetChild(0).name);
		rage.Apply(knight, archer);
		Effect[] vigors = { vigor.Apply(knight, archer), vigor.Apply(knight, archer) };
		shove.Apply(knight, archer);
		// A null target yields null and changes nothing.
		Assert.Null(rage.ApplyToTarget(null));
		Engine.Frame();
		// One Rage only: 12 doubled; Assert.Single confirms the duplicate left no clone.
		Assert.Equal(24, Damage(knight));
		Assert.Single(knight.GetComponentsInChildren<AttackMultiplierBuff>());
		Assert.Equal(50, knight.GetComponent<HealthComponent>().maxHealth);
		Assert.Equal(2, Node<WeaponNode>(knight).childCount);
		Assert.Equal("Badge(Clone)", Node<InfoNode>(knight).GetChild(0).name);
		// The shove's force of 100 has set the knight moving.
		Assert.True(knight.GetComponent<Rigidbody2D>().velocity.sqrMagnitude > 0f);

		// Destroying one Rage and one Vigor undoes only their share: damage back to 12, the head
		// node empty, and max health 50 − 5 = 45.
		Object.Destroy(applied.gameObject);
		Object.Destroy(vigors[0].gameObject);
		Engine.Frame();
		Assert.Equal(12, Damage(knight));
		Assert.Equal(0, Node<HeadNode>(knight).childCount);
		Assert.Equal(45, knight.GetComponent<HealthComponent>().maxHealth);

		// without a source: a different non-stackable effect holds beside it, its own duplicate is refused
		Prefab<SpeedMultiplierBuff>("Calm", e => { e.m_buffAmount = 0.5f; e.m_stackable = false; }).ApplyToTarget(archer.gameObject);
		rage.ApplyToTarget(archer.gameObject);
		rage.ApplyToTarget(archer.gameObject);
		Engine.Frame();
		Assert.Equal(24, Damage(archer));
		Assert.Empty(Engine.Exceptions);
	}

	// A buff ends after its N turn starts (RenewLife restarts the count); one on its target's event counts only its
	// source's; a two-stage effect ends after both stages' events
	[Fact]
	public void TimedEffectsEndAfterTheirEndEvents()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], goblin = room.enemies[0];
		// Adds 3 to the base 12, giving 15, for two turn starts.
		BonusDamageBuff blessing = Prefab<BonusDamageBuff>("Blessing", e => { UntilTurn(e); e.m_bonusDamage = 3; e.m_life = 2; });
		// With m_senderMustBeSource, only an OnDamageTaken sent by the source, here the goblin,
		// ends it.
		SpeedMultiplierBuff haste = Prefab<SpeedMultiplierBuff>("Haste", e => { e.m_buffAmount = 0.5f; e.m_responderSource = DurationEffect.ResponderSource.Target; e.m_endTrigger = OnDamageTaken; e.m_senderMustBeSource = true; });
		// Cast so the test can read and renew its life countdown.
		DurationEffect timed = (DurationEffect)blessing.Apply(knight, mage);
		haste.Apply(archer, goblin);
		Engine.Frame();
		Assert.Equal(15, Damage(knight));

		// First turn start: 2 → 1. RenewLife restores the count, so the next turn leaves damage at
		// 15, and only the second turn after renewal ends it.
		Turn();
		Assert.Equal(1, timed.GetLifeCountDown());
		timed.RenewLife();
		Turn();
		Engine.Frame();
		Assert.Equal(15, Damage(knight));
		Turn();
		Engine.Frame();
		Assert.Equal(12, Damage(knight));
		// A destroyed Unity object compares equal to null through ==, which Assert.Null would not
		// see.
		Assert.True(timed == null);

		GameEventResponder events = archer.GetComponent<GameEventResponder>();
		// Sent by the knight, who is not Haste's source, so the 1.5 speed multiplier holds; the
		// goblin's event then ends it.
		events.TriggerEvent(OnDamageTaken, knight.gameObject);
		Assert.Equal(1.5f, archer.GetComponent<FlickAttack>().speedMultiplier);
		events.TriggerEvent(OnDamageTaken, goblin.gameObject);
		Assert.Equal(1f, archer.GetComponent<FlickAttack>().speedMultiplier);

		// Spawns the two-stage shield under the mage. Two turn starts end its first stage, but it
		// lasts until its second-stage OnEndPlayerTurn broadcast.
		Spawnable.Spawn(mage.gameObject, ShieldPrefab(OnEndPlayerTurn).GetComponent<Spawnable>(), mage.gameObject);
		Engine.Frame();
		Turn();
		Turn();
		Engine.Frame();
		Assert.NotNull(mage.GetComponentInChildren<SpiritShieldBuff>());
		GameEventBroadcaster.Broadcast(OnEndPlayerTurn);
		Engine.Frame();
		Assert.Null(mage.GetComponentInChildren<SpiritShieldBuff>());
		Assert.Empty(Engine.Exceptions);
	}

	// Each stat buff raises its stat while applied and restores it when removed; a charge buff on a hero without
	// ability charge does nothing
	[Fact]
	public void StatBuffsRaiseTheirStatWhileAppliedAndRestoreIt()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1];
		// Added by hand so the charge rows have a component to read; the archer has none, which
		// the last step relies on.
		AbilityChargeComponent charge = knight.gameObject.AddComponent<AbilityChargeComponent>();
		FlickAttack attack = knight.GetComponent<FlickAttack>();
		HealthComponent health = knight.GetComponent<HealthComponent>();
		Rigidbody2D body = knight.GetComponent<Rigidbody2D>();
		// Each row holds a prefab, a reader for the stat it touches, and the value expected while
		// applied. For example, Strength's 0.5 gives 12 × 1.5 = 18, and Sharpen gives 12 + 3 = 15.
		var table = new (Component prefab, Func<float> stat, float raised)[]
		{
			(Prefab<AttackMultiplierBuff>("Strength", e => e.m_modifierAmount = 0.5f), () => attack.damage, 18f),
			(Prefab<BonusDamageBuff>("Sharpen", e => e.m_bonusDamage = 3), () => attack.damage, 15f),
			(Prefab<MaxDamageBuff>("Whetstone", e => e.m_modifierAmount = 4), () => attack.damage, 16f),
			(Prefab<SpeedMultiplierBuff>("Haste", e => e.m_buffAmount = 0.5f), () => attack.speedMultiplier, 1.5f),
			(Prefab<AbilityChargeBuff>("Focus", e => e.m_chargeFromDamageDealtMultiplier = 2f), () => charge.m_chargeFromDamageDealt, 20f),
			(Prefab<AbilityChargeBuff>("Numb", e => e.m_chargeFromDamageDealtMultiplier = 0f), () => charge.m_chargeFromDamageDealt, 0f),
			(Prefab<FrictionModifierEffect>("Ice", e => e.m_frictionAmount = 0.5f), () => body.drag, 0.5f),
			(Prefab<MaxHealthBuff>("Vigor", e => e.m_modifierAmount = 10), () => health.maxHealth, 50f),
			(Prefab<ModifyStat>("Amulet", e => { e.m_modificationType = ModifyStat.ModificationType.IncreaseHP; e.m_changeAmount = 10f; }), () => health.maxHealth, 50f),
			(Prefab<ModifyStat>("Charm", e => { e.m_modificationType = ModifyStat.ModificationType.FasterCharge; e.m_changeAmount = 0.5f; }), () => charge.chargeMax, 50f),
		};
		Engine.Frame();
		foreach (var row in table)
		{
			// Read after a frame, this is both the baseline and the value expected again once the
			// clone is destroyed.
			float normal = row.stat();
			Effect effect = row.prefab as Effect;
			// Prefabs that are not Effect components take the Instantiate branch and are cloned
			// under the knight.
			GameObject applied = effect != null ? effect.Apply(knight, archer).gameObject : Object.Instantiate(row.prefab.gameObject, knight.transform);
			Engine.Frame();
			// Compared to three decimal places, since most stats are floats.
			Assert.Equal(row.raised, row.stat(), 3);
			Object.Destroy(applied);
			Engine.Frame();
			Assert.Equal(normal, row.stat(), 3);
		}

		// table[4] is Focus; applying it to the archer, who lacks an AbilityChargeComponent, must
		// change nothing and add no exception.
		Object.Destroy(((Effect)table[4].prefab).Apply(archer, knight).gameObject);
		Engine.Frame();
		Assert.Empty(Engine.Exceptions);
	}

	// Conditional hit buffs and damage reductions act on a flick's hit only when their condition holds
	[Fact]
	public void ConditionalBuffsAndReductionsActOnlyWhenTheirConditionHolds()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		Character brute = room.enemies[0], slinger = room.enemies[1];
		slinger.gameObject.AddComponent<RangedAttack>();
		// At 200 health no hit kills a goblin, so every damage figure below stays readable.
		foreach (Character goblin in room.enemies) goblin.GetComponent<HealthComponent>().maxHealth = goblin.GetComponent<HealthComponent>().currentHealth = 200;
		// First blood doubles the hit (×2), and the attack bonus adds 0.5 (×1.5).
		Prefab<BackstabBuff>("Backstab", e => { e.m_bonusAttackMultiplier = 0.5f; e.m_bonusFirstBloodMultiplier = 1f; }).Apply(mage, mage);
		Prefab<AttackBuffConditional>("Bully", e => { e.m_multiplierBonus = 1f; e.m_condition = AttackBuffConditional.Condition.Injured; }).Apply(knight, knight);
		Prefab<AttackMultiplierBuffConditional>("Sniper", e => { e.m_multiplierBonus = 1f; e.m_condition = AttackMultiplierBuffConditional.Condition.Ranged; }).Apply(archer, archer);
		Engine.Frame();

		Assert.Equal(24, Hit(mage, brute));   // first blood on a full-health goblin
		// After the mage's own OnFlick its hit is plain 12; the next hit gives 12 × 1.5 = 18.
		mage.GetComponent<GameEventResponder>().TriggerEvent(OnFlick, mage.gameObject);
		Assert.Equal(12, Hit(mage, brute));   // its own flick: no backstab
		Assert.Equal(18, Hit(mage, brute));   // knocked along, on an injured goblin
		// Bully needs an injured target: the slinger's first hit is at full health (12), the
		// second is not (24).
		Assert.Equal(12, Hit(knight, slinger));
		Assert.Equal(24, Hit(knight, slinger));
		// Sniper doubles only against the slinger, the one given a RangedAttack: 12 on the brute,
		// 24 on it.
		Assert.Equal(12, Hit(archer, brute));
		Assert.Equal(24, Hit(archer, slinger));
		Prefab<AttackBuffConditional>("Once", e => { e.m_multiplierBonus = 1f; e.m_endTrigger = OnDamageDealt; }).Apply(cleric, cleric);
		Prefab<AttackMultiplierBuffConditional>("OnceMore", e => { e.m_multiplierBonus = 1f; e.m_endTrigger = OnDamageDealt; }).Apply(cleric, cleric);
		Engine.Frame();
		// Both events fire in one frame. The first ends both one-hit buffs, whose m_endTrigger is
		// OnDamageDealt.
		GameEventArgs second = new GameEventArgs { { "target", brute.gameObject } };
		foreach (GameEventTrigger e in new[] { OnDamageDealt, OnAttackHit })   // their one hit's damage ends them; a second hit that frame
			cleric.GetComponent<GameEventResponder>().TriggerEvent(e, cleric.gameObject, second);
		Assert.Equal(12, Damage(cleric));   // is not boosted
		Object.Destroy(brute.GetComponent<FlickAttack>());   // a goblin without attack: non-combat, not melee
		Prefab<AttackMultiplierBuffConditional>("Bystander", e => { e.m_multiplierBonus = 1f; e.m_condition = AttackMultiplierBuffConditional.Condition.NonCombat; }).Apply(archer, archer);
		Prefab<AttackMultiplierBuffConditional>("Duel", e => { e.m_multiplierBonus = 1f; e.m_condition = AttackMultiplierBuffConditional.Condition.Melee; }).Apply(cleric, cleric);
		Engine.Frame();
		// The brute, stripped of its attack, is NonCombat for the archer (24) and not Melee for
		// the cleric (12).
		Assert.Equal(24, Hit(archer, brute));
		Assert.Equal(12, Hit(cleric, brute));

		// The Melee condition holds for the cleric's hit on the brute: 12 halved to 6.
		Prefab<DamageReductionConditional>("Armour", e => { e.m_damageReductionPercent = 0.5f; e.m_condition = DamageReductionConditional.Condition.Melee; }).Apply(brute, brute);
		GameObject towerShield = Engine.Prefab("TowerShield");
		towerShield.AddComponent<AbilityComponent>().m_trigger = OnHitByAttack;
		towerShield.AddComponent<ReduceDamageFromFront>().m_increaseFromFrontPercentage = 1f;
		// The head node is rotated to face the move direction, which sets the front the tower
		// shield measures against.
		slinger.gameObject.AddComponent<FaceMoveDirection>().m_rotationTarget = Node<HeadNode>(slinger);
		GameObject ability = Object.Instantiate(towerShield, slinger.transform);
		// Wired by hand, so an OnHitByAttack activation calls HitByAttack on the same ability
		// clone.
		ability.GetComponent<AbilityComponent>().m_baseActivation.AddListener(ability.GetComponent<ReduceDamageFromFront>().HitByAttack);
		Engine.Frame();
		Assert.Equal(6, Hit(cleric, brute));
		Assert.Equal(3, Hit(cleric, slinger, 1f));  // from the front it faces
		Assert.Equal(24, Hit(cleric, slinger));     // from behind
		// Snapshot before the spikes, so each goblin is checked for exactly 10 less, free of
		// armour or front reduction.
		int[] before = room.enemies.Select(Health).ToArray();
		foreach (Character goblin in room.enemies) Prefab<DamageEffect>("Spikes", e => e.m_damage = 10).Apply(goblin, cleric);
		Assert.Equal(before.Select(h => h - 10), room.enemies.Select(Health));   // not melee, and each lasts only its hit
		Assert.Empty(Engine.Exceptions);
	}

	// Each instant effect does its one thing to each target it may have, and nothing to one it may not
	[Fact]
	public void InstantEffectsDoTheirOneThing()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3];
		// Only the mage gets charge, so Pep on the archer has nothing to charge.
		AbilityChargeComponent charge = mage.gameObject.AddComponent<AbilityChargeComponent>();
		DamageEffect hurt = Prefab<DamageEffect>("Hurt", e => e.m_damage = 10);
		DamageEffect smite = Prefab<DamageEffect>("Smite", e => { e.m_damage = 5; e.m_enemiesOnly = true; });
		GenericHeal heal = Prefab<GenericHeal>("Heal", e => e.m_healAmount = 6);
		GenericAbilityCharge pep = Prefab<GenericAbilityCharge>("Pep", e => { e.m_chargePercent = 20f; e.m_chargeAmount = 5f; });
		PushBackEffect shove = Prefab<PushBackEffect>("Shove", e => { e.m_force = 300f; e.m_excludeHeroes = true; });
		Engine.Frame();

		// Smite is enemies-only: goblins 30 → 25, the archer stays at 40; Hurt on room.game
		// changes no one's health.
		foreach (Character goblin in room.enemies) smite.Apply(goblin, knight);
		smite.Apply(archer, knight);
		hurt.Apply(room.game, knight);
		Assert.Equal(new[] { 25, 25 }, room.enemies.Select(Health));
		Assert.Equal(40, Health(archer));

		// The knight drops 40 → 30, then heals 6 to 36. The cleric, already at 40, stays there,
		// and the goblin stays at 25.
		hurt.Apply(knight, archer);
		foreach (Character target in new[] { knight, cleric, room.enemies[0] }) heal.Apply(target, archer);
		Assert.Equal(new[] { 36, 40, 25 }, new[] { knight, cleric, room.enemies[0] }.Select(Health));

		pep.Apply(mage, cleric);
		pep.Apply(archer, cleric);
		// The mage's charge after its own Pep, the archer's having had nowhere to go.
		Assert.Equal(25f, charge.chargeCurrent, 3);

		// m_excludeHeroes leaves the archer still, while the goblin moves along the line away from
		// the knight (positive dot product).
		shove.Apply(room.enemies[1], knight);
		shove.Apply(archer, knight);
		Vector2 away = room.enemies[1].transform.position - knight.transform.position;
		Assert.True(Vector2.Dot(room.enemies[1].GetComponent<Rigidbody2D>().velocity, away) > 0f);
		Assert.Equal(Vector2.zero, archer.GetComponent<Rigidbody2D>().velocity);
		Assert.Empty(Engine.Exceptions);
	}

	// Until the turn ends fire burns and jostles a goblin, flattening squashes one; a delayed explosion kills a third;
	// immortality holds a hero at 1 health, then kills it; fire on a thing without health is refused
	[Fact]
	public void StatusAilmentsDoTheirThingAndEnd()
	{
		BattleRoom room = Begin(3);
		Character archer = room.heroes[1], burning = room.enemies[0], flat = room.enemies[1], bomber = room.enemies[2];
		// Inactive while FlashTarget is added and set, so its field is filled before the component
		// is activated, as in a prefab.
		bomber.gameObject.SetActive(false);   // a bomber prefab holds its FlashTarget
		bomber.gameObject.AddComponent<FlashTarget>().m_flashTarget = bomber.gameObject;
		bomber.gameObject.SetActive(true);
		Object.Destroy(Object.FindObjectOfType<DeathOnExit>().gameObject);   // else a flattened puck has left the board
		OnFireEffect fire = Prefab<OnFireEffect>("Fire", e => { UntilTurn(e); e.m_fireDamage = 2; e.m_speedBoostIntensity = 2f; });
		fire.Apply(burning, archer);
		// Game has no HealthComponent, so this fire is refused.
		fire.Apply(room.game, archer);
		Prefab<FlattenEffect>("Flatten", UntilTurn).Apply(flat, archer);
		// The bomb flashes slowly for 0.3 s and quickly up to 0.6 s, then explodes within the
		// following one-second run.
		Prefab<DelayedExplosion>("Bomb", e => { e.m_explodeOnCollide = false; e.m_slowFlashDuration = 0.3f; e.m_fullFlashDuration = 0.6f;
			e.m_slowFlashLength = 0.1f; e.m_quickFlashLength = 0.05f; e.m_explosionEffectPrefab = Engine.Prefab("Boom"); }).Apply(bomber, archer);
		Prefab<ImmortalityThenDeath>("LastStand", UntilTurn).Apply(archer, archer);
		Engine.Frame();
		// Flattening sets z scale to 0.01 and turns the collider off until the turn ends.
		Assert.Equal(0.01f, flat.transform.localScale.z);
		Assert.False(flat.GetComponent<Collider2D>().enabled);

		Engine.Run(1f);
		// From 30, at 2 per tick, this allows three to five fire ticks within the second.
		Assert.InRange(Health(burning), 20, 24);
		Assert.True(burning.GetComponent<Rigidbody2D>().velocity.sqrMagnitude > 0f);
		Assert.True(bomber == null);
		Assert.NotNull(Room.Get().transform.Find("Boom(Clone)"));
		// Damage returns false while immortality holds, and health is kept at 1.
		Assert.False(archer.GetComponent<HealthComponent>().Damage(10, burning.gameObject));
		Assert.Equal(1, Health(archer));

		// After the turn start: the fire's damage stops, the flattened goblin is restored, and the
		// immortal archer dies, leaving three heroes.
		Turn();
		Engine.Frame();
		int burnt = Health(burning);
		Engine.Run(1f);
		Assert.Equal(burnt, Health(burning));
		Assert.Equal(Vector3.one, flat.transform.localScale);
		Assert.True(flat.GetComponent<Collider2D>().enabled);
		Assert.True(archer == null);
		Assert.Equal(3, room.game.humanPlayer.characters.Count);
		Assert.Empty(Engine.Exceptions);
	}

	// The knight's cloudnap fails on a large goblin, which bobs up and lands; a small one is lifted out of play, struck
	// by lightning, and comes back when the next turn starts; the cloudnap is then spent
	[Fact]
	public void CloudnappedEnemyIsLiftedOutOfPlayAndComesBackLargeOneFails()
	{
		BattleRoom room = Begin();
		room.camera.gameObject.AddComponent<Animator>().states.Add("CameraShake");
		Character knight = room.heroes[0], small = room.enemies[0], large = room.enemies[1];
		// Scale 2 makes this goblin the large one that the cloudnap fails on.
		large.transform.localScale = Vector3.one * 2f;
		CloudnappedBuff napped = Prefab<CloudnappedBuff>("Cloudnapped", e => { UntilTurn(e); e.m_lightningDamage = 4; });
		CloudnapFailedBuff failed = Prefab<CloudnapFailedBuff>("CloudnapFailed", e => e.m_responderSource = DurationEffect.ResponderSource.None);
		// Only one enemy may be cloudnapped, so a success uses up the knight's Cloudnap.
		Prefab<CloudnapBuff>("Cloudnap", e => { e.m_numEnemiesToCloudnap = 1; e.m_cloudnappedBuff = napped; e.m_cloudnappedFailedBuff = failed; }).Apply(knight, knight);
		Engine.Frame();

		// A cloudnapping hit deals no damage; the large goblin bobs (z < 0), is out of play, then
		// lands at z 0 with its failed buff gone.
		Assert.Equal(0, Hit(knight, large));
		Assert.False(large.IsInPlay());
		Assert.True(large.transform.position.z < 0f);
		Assert.True(Engine.RunUntil(() => large.IsInPlay(), 3f));
		Assert.Equal(0f, large.transform.position.z);
		Assert.Null(large.GetComponentInChildren<CloudnapFailedBuff>());

		Assert.Equal(0, Hit(knight, small));
		Engine.Run(3f);
		Assert.False(small.IsInPlay());
		Assert.False(small.GetComponent<Collider2D>().enabled);
		Assert.True(small.transform.position.z < -1f);
		// The hit dealt nothing, so 30 − 4 lightning damage = 26.
		Assert.Equal(26, Health(small));
		Assert.Null(knight.GetComponentInChildren<CloudnapBuff>());

		// The napped buff ends on this turn start, bringing the small goblin back to z 0 with its
		// collider on.
		Turn();
		Assert.True(Engine.RunUntil(() => small.IsInPlay(), 3f));
		Assert.Equal(0f, small.transform.position.z);
		Assert.True(small.GetComponent<Collider2D>().enabled);
		Assert.Null(small.GetComponentInChildren<CloudnappedBuff>());
		Assert.Empty(Engine.Exceptions);
	}

	// The cleric's activated ability shields each of its targets (a hero shield on a goblin undoes itself); damage goes
	// to the shield; its projectile shield zaps a shooter; once the shield breaks, the owner takes damage again
	[Fact]
	public void SpiritShieldTakesItsOwnersDamage()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], cleric = room.heroes[3], goblin = room.enemies[0];
		// Shield with 10 health that lasts two turn starts, with no second-stage event.
		SpiritShieldBuff shield = ShieldPrefab();
		shield.m_electricityEffect = Prefab<DamageEffect>("Zap", e => e.m_damage = 3);
		// A child of the shield prefab, made immortal, that reacts to projectile hits.
		GameObject ward = Engine.Prefab("ProjectileShield", shield.gameObject);
		ward.AddComponent<GameEventResponder>();
		ward.AddComponent<HealthComponent>().m_isImmortal = true;
		ward.AddComponent<SpiritProjectileShield>();
		GameObject abilityPrefab = Engine.Prefab("SpiritShieldAbility");
		abilityPrefab.AddComponent<AbilityComponent>().m_trigger = OnActivate;
		abilityPrefab.AddComponent<SpiritShieldAbility>().m_spiritShieldEffect = shield.GetComponent<Spawnable>();
		SpiritShieldAbility ability = Object.Instantiate(abilityPrefab, cleric.transform).GetComponent<SpiritShieldAbility>();
		// The goblin is listed, but as a hero shield on an enemy its shield undoes itself.
		ability.m_spiritShieldTargets = new[] { cleric.gameObject, knight.gameObject, goblin.gameObject };
		ability.GetComponent<AbilityComponent>().m_baseActivation.AddListener((sender, args) => ability.SummonShield());
		DamageEffect claw = Prefab<DamageEffect>("Claw", e => e.m_damage = 6);
		Engine.Frame();

		cleric.GetComponent<GameEventResponder>().TriggerEvent(OnActivate, cleric.gameObject);
		Engine.Run(0.2f);
		// Only the cleric and knight keep a shield after the spawn settles.
		Assert.Equal(new[] { cleric, knight }, new[] { cleric, knight, goblin }.Where(c => c.GetComponentInChildren<SpiritShieldBuff>() != null));
		HealthComponent clericShield = cleric.GetComponentInChildren<SpiritShieldBuff>().GetComponent<HealthComponent>();
		Assert.Same(cleric.gameObject, clericShield.GetComponent<Spawnable>().GetCreator());
		// Claw 6: both shielded heroes stay at 40, the goblin drops 30 → 24, and the cleric's
		// shield drops 10 → 4.
		foreach (Character c in new[] { cleric, knight, goblin }) claw.Apply(c, goblin);
		Assert.Equal(new[] { 40, 40, 24 }, new[] { cleric, knight, goblin }.Select(Health));
		Assert.Equal(4, clericShield.currentHealth);

		Engine.Run(0.2f);
		// Index 0 is the shield's own HealthComponent, index 1 the projectile shield; its 3 zap
		// takes the goblin from 24 to 21.
		clericShield.GetComponentsInChildren<HealthComponent>()[1].Damage(5, goblin.gameObject);   // a goblin's shot on the projectile shield
		Assert.Equal(21, Health(goblin));

		Engine.Run(0.2f);
		// This claw breaks the 4-health shield without reaching the cleric; the next one takes the
		// cleric from 40 to 34.
		claw.Apply(cleric, goblin);
		Engine.Run(0.2f);
		Assert.True(clericShield == null);
		claw.Apply(cleric, goblin);
		Assert.Equal(34, Health(cleric));
		Assert.Empty(Engine.Exceptions);
	}

	// Relays heal their hero on its own, an ally's (not its own) or a global event; a dying goblin gets its last
	// stand instead and dies next turn; the room endows every hero, and one spawned later
	[Fact]
	public void RelaysApplyTheirEffectWhenTheirEventComes()
	{
		BattleRoom room = Begin();
		Character knight = room.heroes[0], archer = room.heroes[1], mage = room.heroes[2], cleric = room.heroes[3], goblin = room.enemies[0];
		GenericHeal heal = Prefab<GenericHeal>("Heal", e => e.m_healAmount = 5);
		DamageEffect hurt = Prefab<DamageEffect>("Hurt", e => e.m_damage = 10);
		// The last-stand effect goes on the goblin itself, not into the room.
		BeforeDeathEffect lastStand = goblin.gameObject.AddComponent<BeforeDeathEffect>();
		lastStand.m_spawnToRoom = false;
		lastStand.m_effectPrefab = Prefab<ImmortalityThenDeath>("LastStand", UntilTurn);
		// The mage and cleric start at 30 before any relay exists.
		foreach (Character hero in new[] { mage, cleric }) hurt.Apply(hero, goblin);
		int relayed = 0;
		((TriggerOnSelfEvent)Prefab<TriggerOnSelfEvent>("Thorns", e => { e.m_selfEvent = OnDamageTaken; e.m_triggerEffect = heal; })
			.Apply(knight, knight)).m_onTriggeredEvent.AddListener((sender, args) => relayed++);
		Prefab<TriggerOnAlliedEvent>("Empathy", e => { e.m_alliedEvent = OnDamageTaken; e.m_triggerEffect = heal; }).Apply(cleric, cleric);
		Prefab<TriggerOnGlobalEvent>("Dawn", e => { e.m_globalEvent = OnStartPlayerTurn; e.m_triggerEffect = heal; }).Apply(mage, mage);
		Engine.Run(0.2f);

		// Knight 40 − 10 + 5 (thorns) = 35. The archer stays at 30. Each hero's hurt heals the
		// cleric by 5, from 30 to 40. relayed counts the knight's one trigger.
		hurt.Apply(knight, goblin);
		hurt.Apply(archer, goblin);
		Assert.Equal(new[] { 35, 30, 30, 40 }, room.heroes.Select(Health));
		Assert.Equal(1, relayed);
		// The cleric's own damage does not trigger Empathy: 40 → 30.
		hurt.Apply(cleric, goblin);
		Assert.Equal(30, Health(cleric));

		// The lethal crush leaves the goblin on its last stand at 1 health, where further damage
		// keeps it.
		Prefab<DamageEffect>("Crush", e => e.m_damage = 50).Apply(goblin, knight);
		Engine.Run(0.2f);
		hurt.Apply(goblin, knight);
		Assert.Equal(1, Health(goblin));
		// This turn start runs Dawn on the mage (30 → 35) and ends the goblin's last stand.
		Turn();
		Engine.Frame();
		Assert.Equal(35, Health(mage));
		Assert.True(goblin == null);

		// Vigor's +10 takes every hero's max health from 40 to 50, including the one spawned at
		// the new point.
		Room.Get().gameObject.AddComponent<EndowAllHeroesWithEffect>().m_effectPrefab = Prefab<MaxHealthBuff>("Vigor", e => e.m_modifierAmount = 10);
		Engine.Frame();
		GameEventBroadcaster.Broadcast(OnHeroSpawned);
		GameObject spawn = new GameObject("HeroSpawnPoint4");
		spawn.transform.SetParent(Room.Get().transform);
		spawn.AddComponent<HeroSpawnPoint>().m_partyMemberIndex = 1;
		Engine.Run(0.1f);
		Assert.Equal(5, room.game.humanPlayer.characters.Count);
		Assert.All(room.game.humanPlayer.characters, h => Assert.Equal(50, h.GetComponent<HealthComponent>().maxHealth));
		Assert.Empty(Engine.Exceptions);
	}

	// A collision as the physics sends it: the attacker, just below (side 1: above) the target, moves into it at full
	// damage speed; returns the damage the target took
	static int Hit(Character attacker, Character target, float side = -1f)
	{
		// Moves the attacker next to the target, runs one short physics stretch for the collision,
		// then puts it back stopped. After 0.2 s more, returns how much health the target lost.
		int before = Health(target);
		Vector3 home = attacker.transform.position;
		Rigidbody2D body = attacker.GetComponent<Rigidbody2D>();
		// side −1 puts it 1.05 below the target moving up at 15; side 1 puts it above, moving
		// down.
		attacker.transform.position = target.transform.position + new Vector3(0f, 1.05f * side, 0f);
		body.velocity = new Vector2(0f, -15f * side);
		Engine.Run(0.05f);
		body.velocity = Vector2.zero;
		// Returned home and stopped so it does not stay in contact and hit again during the next
		// run.
		attacker.transform.position = home;
		Engine.Run(0.2f);
		return before - Health(target);
	}

	// A spirit shield prefab: a spawnable with 10 health, lasting two turn starts, then its second stage's event
	static SpiritShieldBuff ShieldPrefab(GameEventTrigger secondEnd = None)
	{
		GameObject prefab = Engine.Prefab("SpiritShield");
		// On the HeroShield layer; the Spawnable records its creator.
		prefab.layer = LayerMask.NameToLayer("HeroShield");
		prefab.AddComponent<Spawnable>();
		prefab.AddComponent<GameEventResponder>();
		prefab.AddComponent<HealthComponent>().m_maxHealth = 10;
		SpiritShieldBuff shield = prefab.AddComponent<SpiritShieldBuff>();
		UntilTurn(shield);
		// Two turn starts end the first stage; the second stage waits for a broadcast of
		// secondEnd.
		shield.m_life = 2;
		shield.m_secondResponderSource = DurationEffect.ResponderSource.Broadcast;
		shield.m_secondEndTrigger = secondEnd;
		return shield;
	}
}

static class EffectApply
{
	/// <summary>
	/// Forwards both components' game objects, so tests can pass Characters or the Game directly.
	/// </summary>
	public static Effect Apply(this Effect effect, Component target, Component source) { return effect.ApplyToTarget(target.gameObject, source.gameObject); }
}
