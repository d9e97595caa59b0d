/*
 * Turns a flicked physics body into a melee attack. Start registers LaunchAttack with the
 * FlickController; a launch applies a mass-scaled force, can switch the object onto the ghost
 * layer, and listens for OnStopMoving so OnAttackFinished can undo that. While the object moves,
 * collision and trigger callbacks pass each newly touched collider to ResolveAttack, which raises
 * game events and turns the speed stored in FixedUpdate into damage between minDamage and
 * maxDamage. A per-collider contact count stops repeated contacts with one collider from resolving
 * again until all of them have ended, and the count is cleared at launch and at finish. Hit
 * feedback scales the effect, camera shake and freeze by the projected damage relative to the
 * human player's max damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlickAttack : AttackComponent
{
	/// <summary>
	/// Layer used for the duration of a Ghost flick; IsGhosted tests for it.
	/// </summary>
	private const int GHOST_LAYER = 15;

	/// <summary>
	/// Ghost clears isTrigger and moves the object to GHOST_LAYER from launch until
	/// OnAttackFinished; Solid leaves the layer and collider as they are.
	/// </summary>
	public AttackCollisonType m_attackCollisionType;

	/// <summary>
	/// Layer and isTrigger saved at a Ghost launch so OnAttackFinished can restore them.
	/// </summary>
	private int m_normalLayer;
	private bool m_normalTriggerFlag;
	[Tooltip("The damage to deal when colliding at minDamageVelocity")]
	[Header("Velocity Damage")]
	public int m_minDamage;
	[Tooltip("The minimum velocity at which to deal damage")]
	public float m_minDamageVelocity;
	[Tooltip("The maximum velocity at which to deal damage - Any faster and the damage will just clamp")]
	public float m_maxDamageVelocity = 10.0f;

	[Header("Visual Effects")]
	public GameObject m_attackEffect;
	/// <summary>
	/// Spawned hit effects are placed at z = -offset.
	/// </summary>
	public float m_attackEffectHeightOffset;
	public PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base m_trail;

	[Header("Audio Effects")]
	public AudioClip m_lightImpactSound;
	public AudioClip m_impactSound;
	public AudioClip m_heavyImpactSound;
	public AudioClip m_launchSound;
	public AudioClip m_hitWall;

	/// <summary>
	/// Velocity from the last FixedUpdate; hit checks read this and use the body's current velocity
	/// only when this is near zero.
	/// </summary>
	private Vector3 m_lastVelocity;
	/// <summary>
	/// Scales the launch force; it is changed additively and treated as zero when negative.
	/// </summary>
	private float m_speedMultiplier = 1.0f;
	private Rigidbody2D m_rigidBody;
	private Collider2D m_collider;

	private GameEventResponder m_eventResponder;

	private bool m_canAttackInRivalTurn;
	private bool m_ignoreImmunity;

	private bool m_isFlicking;
	/// <summary>
	/// Lets OnFirstHitThisFlick fire once per launch.
	/// </summary>
	private bool m_hasHitThisFlick;

	/// <summary>
	/// Projected damage of the last hit divided by the human player's max damage; HandleCollision
	/// uses it to size the hit effect.
	/// </summary>
	private float m_damageRatio;

	// Keep track of number of colliders that this object is currently intersecting
	private Dictionary<Collider2D, int> m_intersectingColliders = new Dictionary<Collider2D, int>();

	/// <summary>
	/// With modifiers: (m_minDamage + m_bonusDamage) * max(multiplier, 0), truncated and raised to
	/// at least 1, e.g. (3 + 1) * 0.4 = 1.6 gives 1. Without modifiers the raw field is returned,
	/// even zero.
	/// </summary>
	public int minDamage
	{
		get
		{
			if (m_subjectToModifiers)
			{
				int newDamage = (int)((m_minDamage + m_bonusDamage) * Mathf.Max(m_attackMultiplier, 0));
				return Mathf.Max(newDamage, 1);
			}
			return m_minDamage;
		}
		set { m_minDamage = value; }
	}

	/// <summary>
	/// The top of the velocity damage range is the base class damage value.
	/// </summary>
	public int maxDamage
	{
		get
		{
			return damage;
		}
	}

	public enum AttackCollisonType
	{
		Solid,
		Ghost
	}

	public float speedMultiplier { get { return m_speedMultiplier;  } }

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Returns early without a Rigidbody2D, leaving the collider, responder, flick action and sound
	/// fallbacks unset.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		m_rigidBody = GetComponent<Rigidbody2D>();

		if (m_rigidBody == null)
		{
			Debug.LogError("Can't start FlickAttack without an attached Rigidbody2D");
			return;
		}

		m_eventResponder = GetComponent<GameEventResponder>();
		m_collider = GetComponent<Collider2D>();

		// Registers LaunchAttack so flicks on this object start the attack.
		FlickController flickController = GetComponent<FlickController>();
		if (flickController != null)
		{
			flickController.AddFlickAction(LaunchAttack, null);
		}

		// Sounds not set in the inspector fall back to shared clips from the AudioManager.
		if (m_impactSound == null)
		{
			m_impactSound = AudioManager.Get().GetSharedAudioClip("MibetraMeleeDamagePuckMedium_Draft_01", true);
		}

		if (m_lightImpactSound == null)
		{
			m_lightImpactSound = AudioManager.Get().GetSharedAudioClip("MibetraMeleeDamagePuckWeak_Draft_01", true);
		}

		if (m_heavyImpactSound == null)
		{
			m_heavyImpactSound = AudioManager.Get().GetSharedAudioClip("MibetraMeleeDamagePuckStrong_Draft_02", true);
		}

		if (m_launchSound == null)
		{
			m_launchSound = AudioManager.Get().GetSharedAudioClip("MibetraLaunchPuck", false);
		}

		if (m_hitWall == null)
		{
			m_hitWall = AudioManager.Get().GetSharedAudioClip("AudioBlocksPuckHitTerrain2ZaldaliaEdit", false);
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Three bands: up to 0.3 plays the light clip with 0.5 + scale (0.3 gives 0.8), up to 0.7 the
	/// medium clip with scale, above that the heavy clip with scale - 0.2 (1.0 gives 0.8).
	/// </summary>
	public void PlayMeleeDamageSound(float soundScale)
	{
		if (soundScale <= 0.3)
		{
			AudioManager.PlaySound(m_lightImpactSound, 0.5f + soundScale);
		}
		else if (soundScale <= 0.7)
		{
			AudioManager.PlaySound(m_impactSound, soundScale);
		}
		else
		{
			AudioManager.PlaySound(m_heavyImpactSound, (soundScale - 0.2f));
		}
	}

	private void FixedUpdate()
	{
		// Looks the body up on each physics step instead of using m_rigidBody.
		Rigidbody2D body = GetComponent<Rigidbody2D>();
		if (body != null)
		{
			m_lastVelocity = body.velocity;
		}
	}

	/// <summary>
	/// Same near-zero fallback that ResolveAttack uses for its damage speed.
	/// </summary>
	public float GetHitVelocityMagnitude()
	{
		float velocityMagnitude = m_lastVelocity.magnitude;
		if (velocityMagnitude <= 0.0001f)
		{
			return m_rigidBody.velocity.magnitude;
		}
		return velocityMagnitude;
	}

	/// <summary>
	/// Only the first overlap with a collider resolves an attack; further entries only raise its
	/// count.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collider)
	{
		if (!m_intersectingColliders.ContainsKey(collider))
		{
			m_intersectingColliders.Add(collider, 1);
			HandleGhostCollision(collider);
		}
		else
		{
			m_intersectingColliders[collider]++;
		}
	}

	/// <summary>
	/// An exit from a collider with no count, e.g. one still overlapping when LaunchAttack cleared
	/// the counts, is resolved as a hit; otherwise the count drops and the entry is removed at
	/// zero.
	/// </summary>
	private void OnTriggerExit2D(Collider2D collider)
	{
		if (!m_intersectingColliders.ContainsKey(collider))
		{
			HandleGhostCollision(collider);
		}
		else
		{
			m_intersectingColliders[collider]--;
			if (m_intersectingColliders[collider] == 0)
			{
				m_intersectingColliders.Remove(collider);
			}
		}
	}

	/// <summary>
	/// Maps speed onto 0.75–1.0 for the wall clip: min 2, max 10 and speed 6 give 0.5, which is
	/// clamped to 0.75.
	/// </summary>
	private void PlayHitWallSoundEffect()
	{
		float velocityMagnitude = m_lastVelocity.magnitude;
		float baseMagnitude = m_maxDamageVelocity - m_minDamageVelocity;
		float damageRatio = (velocityMagnitude - m_minDamageVelocity) / baseMagnitude;
		damageRatio = Mathf.Clamp(damageRatio, 0.75f, 1.00f);
		AudioManager.PlaySound(m_hitWall, damageRatio);
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		Collider2D collisionCollider = collision.collider;
		if (!m_intersectingColliders.ContainsKey(collisionCollider))
		{
			m_intersectingColliders.Add(collisionCollider, 1);
			HandleCollision(collision);
		}
		else
		{
			m_intersectingColliders[collisionCollider] ++;
		}
	}

	private void OnCollisionExit2D(Collision2D collision)
	{
		// Terrain contacts play the wall sound on separation, before the contact count changes.
		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Terrain"))
		{
			PlayHitWallSoundEffect();
		}

		Collider2D collisionCollider = collision.collider;
		if (!m_intersectingColliders.ContainsKey(collisionCollider))
		{
			HandleCollision(collision);
		}
		else
		{
			m_intersectingColliders[collisionCollider]--;
			if (m_intersectingColliders[collisionCollider] == 0)
			{
				m_intersectingColliders.Remove(collisionCollider);
			}
		}
	}

	/// <summary>
	/// Effect scale runs from 0.2 to 1.0: 0.2 + 0.8 * min(m_damageRatio * multiplier, 1), so a
	/// ratio of 0.25 with multiplier 2 gives 0.6.
	/// </summary>
	private void HandleCollision(Collision2D collision)
	{
		if (ResolveAttack(collision.collider) && m_attackEffect != null)
		{
			float effectScale = 0.2f + (0.8f * Mathf.Min(m_damageRatio * m_attackMultiplier, 1));
			ShowHitFeedback(collision.collider.gameObject, m_attackEffect, effectScale);
		}

	}

	/// <summary>
	/// Trigger version of HandleCollision with the same effect scaling.
	/// </summary>
	private void HandleGhostCollision(Collider2D collider)
	{
		if (ResolveAttack(collider) && m_attackEffect != null)
		{
			float effectScale = 0.2f + (0.8f * Mathf.Min(m_damageRatio * m_attackMultiplier, 1));
			ShowHitFeedback(collider.gameObject, m_attackEffect, effectScale);
		}
	}

	/// <summary>
	/// Places the effect on the side of the hit object that faces this one, one localScale.x from
	/// its centre in the XY plane, under the Room.
	/// </summary>
	public void ShowHitFeedback(GameObject collidedObject, GameObject effectPrefab, float scale = 1f)
	{
		Vector3 directionFromCenter = transform.position - collidedObject.transform.position;
		directionFromCenter.z = 0.0f;
		directionFromCenter.Normalize();
		float colliderWidth = collidedObject.transform.localScale.x;
		Vector3 spawnPosition = collidedObject.transform.position + (directionFromCenter * (colliderWidth));
		spawnPosition.z = -m_attackEffectHeightOffset;
		GameObject effectInstance = Instantiate(effectPrefab, spawnPosition, new Quaternion(), Room.Get().transform);
		effectInstance.transform.localScale = new Vector3(scale, scale, scale);

		// freeze and camera shake
		float freezeScale = scale * 0.15f;

		// Send feedback if we are the last player to flick and that player is the human player
		if (m_character.owner == Game.Get().humanPlayer)
		{
			// Camera shake and freeze happen only for the human player's most recently flicked
			// object; the FaceMoveDirection scale-up applies to any object that player owns.
			if (m_character.owner.IsLastFlicked(gameObject))
			{
				Camera.main.GetComponentInParent<CameraAnimations>().InvokeCameraShake(scale * 0.5f);
				Game.Get().FreezeForSeconds(freezeScale, Game.GetFreezeMethod());
			}

			FaceMoveDirection faceMoveDirection = GetComponent<FaceMoveDirection>();
			if (faceMoveDirection != null)
			{
				faceMoveDirection.ScaleUp(1f + (scale * 0.5f), freezeScale);
			}
		}
	}

	/// <summary>
	/// Returns true only when damage was dealt. Allies only raise OnCollideWithAlly. Enemy
	/// characters raise collide events even if damage is later skipped. Outside the active player's
	/// turn nothing more happens unless m_canAttackInRivalTurn is set, and targets without a
	/// HealthComponent can only register on a DummyHitReceiver.
	/// </summary>
	public bool ResolveAttack(Collider2D collider)
	{
		Player currentPlayer = Game.Get().currentPlayer;
		Character characterComponent = GetComponent<Character>();

		if (characterComponent == null)
		{
			return false;
		}

		bool isAllied = characterComponent.IsAllied(collider.gameObject);
		// True when this character is allied with the player whose turn it is.
		bool isActivePlayer = characterComponent.IsAllied(currentPlayer);
		bool meleeAttackHitEnemy = (collider.gameObject.GetComponent<Character>() != null && !isAllied);

		GameEventResponder targetEventResponder = collider.GetComponent<GameEventResponder>();

		GameEventArgs meleeEventArgs = new GameEventArgs();
		meleeEventArgs.Add("attacker", gameObject);
		meleeEventArgs.Add("target", collider.gameObject);

		if (isAllied)
		{
			if (m_eventResponder != null)
			{
				m_eventResponder.TriggerEvent(GameEventTrigger.OnCollideWithAlly, gameObject, meleeEventArgs);
			}

			return false;
		}

		if (meleeAttackHitEnemy && m_eventResponder != null)
		{
			m_eventResponder.TriggerEvent(GameEventTrigger.OnCollideWithEnemy, gameObject, meleeEventArgs);

			if (!m_hasHitThisFlick && m_isFlicking)
			{
				m_eventResponder.TriggerEvent(GameEventTrigger.OnFirstHitThisFlick, gameObject, meleeEventArgs);
				m_hasHitThisFlick = true;
			}

		}

		if (!isActivePlayer && !m_canAttackInRivalTurn)
		{
			return false;
		}

		HealthComponent healthComponent = collider.GetComponent<HealthComponent>();
		if (healthComponent == null)
		{
			DummyHitReceiver hitReceiver = collider.GetComponent<DummyHitReceiver>();
			if (hitReceiver != null && !isAllied && isActivePlayer)
			{
				hitReceiver.RegisterHit(gameObject, collider.gameObject);
			}

			return false;
		}

		// OnHitByAttack is raised on this object's responder and on the target's.
		if (m_eventResponder != null)
		{
			m_eventResponder.TriggerEvent(GameEventTrigger.OnAttackHit, gameObject, meleeEventArgs);
			m_eventResponder.TriggerEvent(GameEventTrigger.OnHitByAttack, gameObject, meleeEventArgs);
		}

		if (targetEventResponder != null)
		{
			targetEventResponder.TriggerEvent(GameEventTrigger.OnHitByAttack, gameObject, meleeEventArgs);
		}

		// velocity damage
		int finalDamage = 0;
		float velocityMagnitude = m_lastVelocity.magnitude;
		if (velocityMagnitude <= 0.0001f)
		{
			velocityMagnitude = m_rigidBody.velocity.magnitude;
		}

		float soundScale = 0.3f;

		// Stays zero when the hit is slower than m_minDamageVelocity.
		m_damageRatio = 0f;

		// check if our speed is fast enough to deal damage
		if (velocityMagnitude >= m_minDamageVelocity)
		{
			float baseMagnitude = m_maxDamageVelocity - m_minDamageVelocity;
			// Linear in speed between the thresholds: min 2, max 10, speed 6 gives 0.5, so
			// minDamage 4 and maxDamage 10 deal 4 + (int)(6 * 0.5) = 7.
			float damageRatio = (velocityMagnitude - m_minDamageVelocity) / baseMagnitude;
			damageRatio = Mathf.Clamp(damageRatio, 0f, 1f);

			// Used for multiple effects, including sound, effect, scaling, etc.
			soundScale = damageRatio;

			int minMaxDifference = maxDamage - minDamage;
			int scaledDamage = (int)(minMaxDifference * damageRatio);
			finalDamage = scaledDamage + minDamage;

			// For effects purposes, we need to figure out how big this attack was in comparison to how much HP the active player has.
			m_damageRatio = healthComponent.ProjectDamageTaken(finalDamage) / (float)Game.Get().humanPlayer.GetMaxDamage();
		}

		PlayMeleeDamageSound(soundScale);
		meleeEventArgs.Add("damage", finalDamage);

		// No damage still raises MeleeAttackResolved, but the hit is reported as a miss so no
		// effect is shown.
		if (finalDamage <= 0)
		{
			if (m_eventResponder != null)
				m_eventResponder.TriggerEvent(GameEventTrigger.MeleeAttackResolved, gameObject, meleeEventArgs);
			return false;
		}

		// Damage is applied before the kill check, so IsDead reflects this hit.
		healthComponent.Damage(finalDamage, gameObject, true, m_ignoreImmunity);

		if (m_eventResponder != null)
			m_eventResponder.TriggerEvent(GameEventTrigger.OnDealMeleeDamage, gameObject, meleeEventArgs);
		if (healthComponent.IsDead() && m_eventResponder != null)
		{
			m_eventResponder.TriggerEvent(GameEventTrigger.OnKillEnemy, gameObject, meleeEventArgs);
		}

		if (m_eventResponder != null)
			m_eventResponder.TriggerEvent(GameEventTrigger.MeleeAttackResolved, gameObject, meleeEventArgs);
		return true;
	}

	/// <summary>
	/// Contact counts and the first-hit flag reset before the exhaustion check; an exhausted
	/// character gets no force, sound or events.
	/// </summary>
	public void LaunchAttack(Vector3 direction, float power, Vector3 target = default(Vector3))
	{
		m_intersectingColliders.Clear();
		m_isFlicking = true;
		m_hasHitThisFlick = false;

		if (m_character.isExhausted)
		{
			return;
		}

		MovementComponent movementComponent = m_character.GetComponent<MovementComponent>();
		movementComponent.ExpectMovement();

		m_character.Exhaust(m_eventResponder, GameEventTrigger.OnStopMoving);

		if (m_attackCollisionType == AttackCollisonType.Ghost)
		{
			// Saves the trigger flag and layer before ghosting so OnAttackFinished can put them
			// back.
			m_normalTriggerFlag = m_collider.isTrigger;
			m_collider.isTrigger = false;
			m_normalLayer = gameObject.layer;
			gameObject.layer = GHOST_LAYER;
			m_character.HideBase();

			if (m_eventResponder != null)
			{
				m_eventResponder.TriggerEvent(GameEventTrigger.OnBecomeGhost, gameObject, null);
			}
		}

		float mass = m_rigidBody.mass;

		// Multiplying by mass makes the resulting speed depend on power and the speed multiplier,
		// not on the body's weight.
		Vector3 force = direction * power * mass * Mathf.Max(m_speedMultiplier, 0f);
		Rigidbody2D body = GetComponent<Rigidbody2D>();
		body.AddForce(force);

		if (m_trail != null)
		{
			m_trail.Emit = true;
			ParticleSystem psystem = m_trail.GetComponent<ParticleSystem>();
			if (psystem != null)
			{
				psystem.Play();
			}
		}

		AudioManager.PlaySound(m_launchSound, 1f);

		if (m_eventResponder != null)
		{
			// OnAttackFinished is hooked here and unhooked inside itself, so it runs once per
			// launch.
			m_eventResponder.StartListening(GameEventTrigger.OnStopMoving, OnAttackFinished);
			m_eventResponder.TriggerEvent(GameEventTrigger.OnFlick, gameObject, null);
		}

		m_character.owner.SetLastFlicked(gameObject);
	}

	/// <summary>
	/// Undoes the launch: stops the trail, restores the ghost collider and layer, clears contact
	/// counts, and clears the owner's last-flicked slot only if it still points at this object.
	/// </summary>
	public void OnAttackFinished(GameObject sender = null, GameEventArgs eventArgs = null)
	{
		m_isFlicking = false;

		// trail
		if (m_trail != null)
		{
			m_trail.Emit = false;
			ParticleSystem psystem = m_trail.GetComponent<ParticleSystem>();
			if (psystem != null)
			{
				psystem.Stop();
			}
		}

		// clean up extra movement stuff
		if (m_attackCollisionType == AttackCollisonType.Ghost)
		{
			if (m_eventResponder != null)
			{
				m_eventResponder.TriggerEvent(GameEventTrigger.OnBecomeSolid, gameObject, null);
			}

			m_collider.isTrigger = m_normalTriggerFlag;
			gameObject.layer = m_normalLayer;
			m_character.ShowBase();
		}
			
		m_intersectingColliders.Clear();

		// clean up other events
		if (m_eventResponder != null)
		{
			m_eventResponder.StopListening(GameEventTrigger.OnStopMoving, OnAttackFinished);
		}

		if (m_character.owner.IsLastFlicked(gameObject))
		{
			m_character.owner.SetLastFlicked(null);
		}


		m_eventResponder.TriggerEvent(GameEventTrigger.OnFlickEnded, gameObject, null);
	}

	/// <summary>
	/// Additive, so boosting and reducing by the same value cancel out.
	/// </summary>
	public void BoostSpeedMultiplier(float multiplier)
	{
		m_speedMultiplier += multiplier;
	}

	public void ReduceSpeedMultiplier(float multiplier)
	{
		m_speedMultiplier -= multiplier;
	}

	public void SetCanAttackInRivalTurn(bool canAttackInRivalTurn)
	{
		m_canAttackInRivalTurn = canAttackInRivalTurn;
	}

	public void SetIgnoreImmunity(bool ignoreImmunity)
	{
		m_ignoreImmunity = ignoreImmunity;
	}

	/// <summary>
	/// True from a Ghost launch until OnAttackFinished restores the layer.
	/// </summary>
	public bool IsGhosted()
	{
		return gameObject.layer == GHOST_LAYER;
	}
}
