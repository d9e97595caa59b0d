/*
 * Tracks an object's hit points and runs the damage pipeline. Damage first forwards to any
 * redirection targets; otherwise it checks immortality, death and temporary immunity, fires
 * BeforeTakingDamage, shrinks the amount with ProjectDamageTaken, fires the lethal-damage event,
 * and applies the result through ModifyHealth, which clamps to max, shows combat text and notifies
 * listeners. When health reaches zero, Kill fires the death events, tells the owning player, plays
 * sounds and effects, and destroys the object. A non-lethal hit can start HurtFlash, which swaps
 * the material and holds m_tempImmunity for m_hurtFlashDuration. SetInitialDamage only takes
 * effect if it is called before Start.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

public class HealthComponent : MonoBehaviour 
{
	public class OnHealthModifiedEvent : UnityEvent<int> {}
	public class OnKilledEvent : UnityEvent {}

	/// <summary>
	/// Copied from maxHealth in Start; after that it changes only through the property.
	/// </summary>
	private int m_originalHealth = 0;
	public int m_maxHealth = 5;
	public bool m_isImmortal = false;

	public float m_hurtFlashDuration = 0.1f;

    [Header("Effects")]
	public MeshRenderer m_hurtTargetMesh;
	public Material m_hurtMaterial;
	public GameObject m_hurtEffectPrefab;
	public GameObject m_deathEffectPrefab;

	private int m_currentHealth = 0;
	/// <summary>
	/// True only while HurtFlash runs; Damage refuses hits during that time unless ignoreImmunity
	/// is set.
	/// </summary>
	private bool m_tempImmunity = false;

    //damage reduction
    public float m_damageReductionPerecent = 0;
    public int m_damageSubtraction = 0;

    //List used for damage redirection
    private List<HealthComponent> m_redirectDamage = new List<HealthComponent>();

    [Header("Sound effects")]
    public AudioClip m_deathSoundPrimary;

    public AudioClip[] m_deathSoundSecondary;

    private OnHealthModifiedEvent m_onHealthModified = new OnHealthModifiedEvent();
	private OnKilledEvent m_onKilled = new OnKilledEvent();

    private Character m_character;

    private InfoNode m_infoNode;

    private int m_initialDamage = 0;

    private GameEventResponder m_eventResponder;
    private CombatTextAdditive m_combatText;

    public int maxHealth { get { return m_maxHealth; } set { m_maxHealth = value; } }
    public int currentHealth { get { return m_currentHealth; } set { m_currentHealth = value; } }
    public int originalHealth { get { return m_originalHealth; } set { m_originalHealth = value; } }

    void Awake()
	{
        m_character = GetComponent<Character>();
    }

	void Start()
    {
		// Initial damage is applied only here and never drops health below 1. For example, max 5
		// with initial damage 7 gives 5-7=-2, which is then reset to 1.
		currentHealth = maxHealth;
        if(m_initialDamage > 0)
        {
            currentHealth -= m_initialDamage;
            if(currentHealth <= 0)
            {
                m_currentHealth = 1;
            }
        }

        originalHealth = maxHealth;

		m_eventResponder = GetComponent<GameEventResponder>();

        if(!m_isImmortal)
        {
            // Immortal objects skip the info-node lookup.
            Utility.GetRequiredComponentInChilden(gameObject, ref m_infoNode);
        }

        // A default death clip is fetched only for Character objects that have no primary clip and
        // no secondary clips. The early return skips the rest of Start, so anything that must
        // always run belongs above this block.
        if (m_deathSoundPrimary == null)
        {
            if (m_deathSoundSecondary.Length > 0)
            {
                return;         //this method for hitting an object only has one "ow" sound per script so return that's fine
            }

            
            Character character = GetComponent<Character>();
            if(character != null)
            {
                m_deathSoundPrimary = AudioManager.Get().GetSharedAudioClip("AudioBooksScreamTobehEdit");
                
            }
        }
        
    }
	
	public float GetHealthPercentage()
	{
		// For example, 3 of 5 health gives 0.6.
		return (float)m_currentHealth / (float)m_maxHealth;
	}

	public void GiveTemporaryImmunity()
	{
        // Inactive objects can't start coroutines. While immunity is already running, no second
        // flash starts, so the window is not extended.
        if (!gameObject.activeInHierarchy)
            return;

		if (!m_tempImmunity)
			StartCoroutine (HurtFlash ());
	}

	// returns whether or not damage was done
	public bool Damage(int damage, GameObject damageSource, bool triggerImmunity = true, bool ignoreImmunity = false)
	{
        //redirect damage to other healths if needed
        if (m_redirectDamage.Count > 0)
        {
            // The flags are ANDed, so the result is true only if every redirect target took
            // damage. This component's own health, events and immunity are untouched. The same
            // target added twice is damaged twice per hit.
            bool ret = true;
            foreach (HealthComponent redirectTo in m_redirectDamage)
            {
                ret &= redirectTo.Damage(damage, damageSource, triggerImmunity, ignoreImmunity);
            }
            return ret;
        }

		// The same args object goes to every event below and later to Kill, so the "damage" entry
		// added further down is visible to later listeners.
		GameEventArgs eventArgs = new GameEventArgs();
		eventArgs.Add("source", damageSource);
		eventArgs.Add("target", gameObject);


        // don't actually take any damage if this thing is immortal
        if (m_isImmortal)
        {
            if (m_eventResponder != null)
                m_eventResponder.TriggerEvent(GameEventTrigger.OnDamageIgnored, gameObject, eventArgs);

            return false;
        }
		// do not take damage when we're in temp. immunity
		if (IsDead () || (m_tempImmunity && !ignoreImmunity) || damage <= 0)
			return false;

		// before taking any damage callback
		if (m_eventResponder != null)
		{
			// BeforeTakingDamage fires before reduction, so its listeners can change immunity or
			// reduction values and alter the outcome below.
			m_eventResponder.TriggerEvent (GameEventTrigger.BeforeTakingDamage, damageSource, eventArgs);
		}

		// For example, 10 damage with 0.25 reduction and subtraction 2 gives ceil(7.5)=8, then
		// 8-2=6.
		int actualDamage = ProjectDamageTaken (damage);
		// check to see if we should cancel that damage
		if (actualDamage <= 0 || (m_tempImmunity && !ignoreImmunity))
		{
			// Repeating the immunity test here catches immunity granted by BeforeTakingDamage
			// listeners.
			if (m_eventResponder != null) {
				m_eventResponder.TriggerEvent (GameEventTrigger.OnDamageIgnored, gameObject, eventArgs);
            }
			return false;
		}
		eventArgs.Add ("damage", actualDamage);

		// before taking lethal damage callback
		if (m_eventResponder != null)
		{
			// The lethal test uses health before the hit: 6 damage against 6 health fires it.
			if (actualDamage >= m_currentHealth)
				m_eventResponder.TriggerEvent (GameEventTrigger.BeforeTakingLethalDamage, damageSource, eventArgs);

			// nullify the damage if immunity status was given by during the last event
			if (m_tempImmunity && !ignoreImmunity)
			{
				m_eventResponder.TriggerEvent (GameEventTrigger.OnDamageIgnored, gameObject, eventArgs);
				return false;
			}
		}

        ModifyHealth (-actualDamage);

		// damage dealt callback
		if (damageSource != null)
		{
			// trigger the damage dealt event for the attacker
			GameEventResponder responder = damageSource.GetComponent<GameEventResponder>();
			if (responder != null)
			{
				// This event goes to the attacker's responder, with the attacker as sender.
				responder.TriggerEvent (GameEventTrigger.OnDamageDealt, damageSource, eventArgs);
			}
		}

		// damage taken callback
		if (m_eventResponder != null)
		{
			m_eventResponder.TriggerEvent (GameEventTrigger.OnDamageTaken, gameObject, eventArgs);
		}

		if (m_hurtEffectPrefab != null)
        {
            GameObject hurtEffect = Instantiate(m_hurtEffectPrefab, transform, false);
            
        }
            


		// Kill destroys the object, so a lethal hit never starts the hurt flash.
		if (IsDead ())
		{
			// we were killed
			Kill (eventArgs);
			return true;
		}
		// we weren't filled, but we might give some immunity
		if (triggerImmunity)
			GiveTemporaryImmunity ();

		return true;
	}

	public void Heal(int heal)
	{
		ModifyHealth (heal);
	}
    public void HealPercentage(float healPercent)
    {
        // For example, max 5 at 0.5 heals floor(2.5)=2. A negative percentage lowers health.
        ModifyHealth(Mathf.FloorToInt(m_maxHealth * healPercent));
    }

    public void SetInitialDamage(int initialDamage)
    {
        m_initialDamage = initialDamage;
    }

	/// <summary>
	/// Positive values heal and negative values hurt. Only the top is clamped, so health can fall
	/// below zero. Kill is never called from here, so callers that lower health must check IsDead
	/// themselves.
	/// </summary>
	public void ModifyHealth(int health)
	{
        if (m_isImmortal) return;

        // A zero change skips the combat text and the event.
        if (health == 0)
            return;

		currentHealth += health;

		if (currentHealth > maxHealth)
			currentHealth = maxHealth;

        ShowCombatText(health);

		m_onHealthModified.Invoke (health);
    }

    void ShowCombatText(int healthChange)
    {
        // Damage adds into one cached text object, flagged when the hit is lethal. Each heal
        // instead spawns its own text, offset up and right.
        if (!Game.Get().isCombatTextEnabled) return;

        if (healthChange < 0)
        {

            if(m_combatText == null)
            {
                CombatTextAdditive prefab = Resources.Load<CombatTextAdditive>("CombatText");

                m_combatText = Instantiate(prefab, transform);

                m_combatText.parentCharacter = gameObject;
            }

            if(currentHealth <= 0)
            {
                m_combatText.IncreaseDamageCombatText(healthChange, true);
            }
            else
            {
                m_combatText.IncreaseDamageCombatText(healthChange);
            }
            

            
        }
        else
        {
            CombatTextAdditive prefab = Resources.Load<CombatTextAdditive>("CombatText");

            CombatTextAdditive combatText =  Instantiate(prefab, transform);

            combatText.parentCharacter = gameObject;
            combatText.transform.localPosition += new Vector3(0.2f, 0.2f, 0);

            combatText.IncreaseDamageCombatText(healthChange, true);
        }


        
    }

    public void ClearCombatText()
    {
        Destroy(m_combatText.gameObject);
    }

    /// <summary>
    /// The Boost/Reduce pairs here are plain additions, so callers must undo with the same amount;
    /// nothing clamps the totals.
    /// </summary>
    public void BoostDamageReductionPercent(float amount)
    {
        m_damageReductionPerecent += amount;
    }

    public void ReduceDamageReductionPercent(float amount)
    {
        m_damageReductionPerecent -= amount;
    }

    public void BoostDamageSubtraction(int amount)
    {
        m_damageSubtraction += amount;
    }
    public void ReduceDamageSubtraction(int amount)
    {
        m_damageSubtraction -= amount;
    }

    public void Kill()
	{
		Kill (null);
	}

	public void Kill(GameEventArgs args)
	{
		// Kill() passes null here, so a fresh args object gets the target filled in.
		if (args == null)
			args = new GameEventArgs();
		if (!args.ContainsKey ("target")) {
			args.Add ("target", gameObject);
		}
		
		if (m_eventResponder != null)
		{
			// dying callback
			m_eventResponder.TriggerEvent (GameEventTrigger.OnDeath, gameObject, args);
		}

        if (gameObject.GetComponent<Hero>() != null)
        {
            GameEventBroadcaster.Broadcast(GameEventTrigger.OnHeroDeath, gameObject, args);
        }

		// Health is zeroed only after OnDeath and OnHeroDeath, so those listeners still see the
		// health value from before death.
		currentHealth = 0;

		if (m_character != null)
		{
			m_character.owner.CharacterKilled (m_character);
        }

		m_onKilled.Invoke ();


        //Sound on character death
        if (m_deathSoundPrimary != null)
        {
            AudioManager.PlaySound(m_deathSoundPrimary);
        }

        if (m_deathSoundSecondary.Length > 0)
        {
            // The integer Random.Range excludes its max, so any index from 0 to Length-1 can be
            // picked.
            AudioClip clip = m_deathSoundSecondary[UnityEngine.Random.Range(0, m_deathSoundSecondary.Length)];
            AudioManager.PlaySound(clip);
        }

        if (m_character != null)
        {
            if (m_deathEffectPrefab != null)
            {
                // The prefab's own position is added as an offset to the character's position, and
                // the effect is parented to the room so it outlives this object.
                GameObject deathEffect = Instantiate(m_deathEffectPrefab, m_character.transform.position + m_deathEffectPrefab.transform.position, m_deathEffectPrefab.transform.rotation, Room.Get().transform);

                // The effect is scaled by this object's x scale only.
                deathEffect.transform.localScale *= transform.localScale.x;
            }

            if (m_character.owner == Game.Get().humanPlayer)
            {
                //Solution/Scripts/Unity/AnimationEvents
                Camera.main.GetComponentInParent <CameraAnimations>().InvokeCameraShake(1.5f);
                // The camera shake and brief freeze happen only when the dead character belongs to
                // the human player.
                Game.Get().FreezeForSeconds(0.15f, Game.GetFreezeMethod());
            }
        }

        if (m_combatText != null)
            m_combatText.transform.parent = transform.parent;

        Destroy(gameObject);
    }

    public bool IsDead()
	{
		// Immortal objects never count as dead, whatever their health.
		return m_currentHealth <= 0 && !m_isImmortal;
	}

    public bool IsFullHealth()
    {
		return currentHealth >= m_maxHealth || m_isImmortal;
	}

	IEnumerator HurtFlash()
	{
		m_tempImmunity = true;
		// The material restored is the one present when the flash began.
		Material originalMaterial = null;
		if (m_hurtTargetMesh != null)
		{
			originalMaterial = m_hurtTargetMesh.material;
			if (m_hurtMaterial != null)
				m_hurtTargetMesh.material = m_hurtMaterial;
		}
		yield return new WaitForSeconds (m_hurtFlashDuration);
		if (m_hurtTargetMesh != null)
			m_hurtTargetMesh.material = originalMaterial;
		m_tempImmunity = false;
	}
	
	public void AddOnHealthModifiedAction(UnityAction<int> action)
	{
		m_onHealthModified.AddListener (action);
	}

	public void RemoveOnHealthModifiedAction(UnityAction<int> action)
	{
		m_onHealthModified.RemoveListener (action);
	}

	public void AddOnKilledAction(UnityAction action)
	{
		m_onKilled.AddListener (action);
	}

	public void RemoveOnKilledAction(UnityAction action)
	{
		m_onKilled.RemoveListener (action);
	}

    public void SetIsImmortal(bool isImmortal)
    {
        m_isImmortal = isImmortal;
    }

    public int ProjectDamageTaken(int damageDealt)
    {
        // Ceil rounds partial damage up before the flat subtraction, and the result never goes
        // below 0. A reduction of 1 or more blocks everything.
        int damage = Mathf.CeilToInt(damageDealt * (1 - m_damageReductionPerecent));
        damage = Mathf.Max(0, damage - m_damageSubtraction);

        return damage;
    }

    public void AddDamageRedirection(HealthComponent redirectTo)
    {
        // Only a direct self-reference is rejected here.
        if(redirectTo == this)
        {
            Debug.LogError("You can't make a health component redirect damage to itself - that would create a stack overflow!");
            return;
        }

        m_redirectDamage.Add(redirectTo);
    }

    public void RemoveDamageRedirection(HealthComponent redirectTo)
    {
        // Remove drops only the first occurrence of the target.
        if (m_redirectDamage.Contains(redirectTo))
            m_redirectDamage.Remove(redirectTo);
    }
}
