/*
 * Runs a button that spends one consumable on the player's party, picking the effect by the item
 * prefab's name. ChargeAbility fills ability charge, BoostDamage attaches damage buffs and
 * HealingPotion heals by a percentage. UseConsumable first checks that the effect would help
 * someone, then applies it, takes one item unless consumables are free, and refreshes the count
 * label. Attempt, failure and success are reported to analytics when that manager exists.
 * SetConsumableCount keeps the label and the button's interactable state in step with the
 * inventory.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UseConsumableButton : MonoBehaviour
{
	[Tooltip("A helper utility to apply the ")]
	public	InventoryItem m_consumableItemPrefab;
	public RewardedVideoSpace m_rewardedVideoIfEmpty;
	/// <summary>
	/// Fetched again from the children on every SetConsumableCount call.
	/// </summary>
	SuperTextMesh m_consumableCount;
	public  GameObject	m_damageBoostPrefab;
	/// <summary>
	/// The fraction passed to HealPercentage for each character that is healed.
	/// </summary>
	float		m_healPercentage = 0.5f;
    /// <summary>
    /// The bonus damage given to every buff that BoostStrength creates.
    /// </summary>
    int          m_damageBoostAmount = 8; 
	public	bool		m_freeConsumables = false;
    public  AudioClip m_useConsumableSound = null;

	/// <summary>
	/// Buffs this button has created. Unity's overloaded null check makes destroyed buffs compare
	/// equal to null, which lets PrecheckStrengthBuff allow a new boost.
	/// </summary>
	List<BonusDamageBuff>	m_bonusDamageBuffs;

    Button m_button;
    void Start ()
    {
        m_button = gameObject.GetComponent<Button>();
        // Runs after m_button is assigned, so the interactable state can be updated.
        SetConsumableCount();
        m_bonusDamageBuffs = new List<BonusDamageBuff>();
    }

	public void SetConsumableCount()
	{
		InventoryManager invManager = InventoryManager.Get();
        m_consumableCount = gameObject.GetComponentInChildren<SuperTextMesh>();
        if (m_consumableCount == null)
        {
            return;
        }
		int consumableCount = invManager.GetItemCount( m_consumableItemPrefab.name );
		// Free mode shows an infinity sign and skips the interactable update entirely.
		if( m_freeConsumables )
		{
			m_consumableCount.Text = "∞";
			return;
		}
		if (m_button != null)
		{
			m_button.interactable = consumableCount > 0;
		}
		if( consumableCount <= 0 )
		{
            // When the stock is empty and the rewarded video was already given, the label is left
            // unchanged.
            if (m_rewardedVideoIfEmpty != null && m_rewardedVideoIfEmpty.rewardGiven)
            {
                if(m_button != null)
                {
                    m_button.interactable = false;
                }
               
                return;
            }
            else
            {
                m_button.interactable = false;

                m_consumableCount.Text = "0";
            }
		}
		else if( consumableCount > 99 )
		{
			// Counts above 99 are clamped for display, e.g. 150 shows as 99.
			m_consumableCount.Text = "99";
		}
		else
			m_consumableCount.Text = consumableCount.ToString();
	}

	bool PrecheckStrengthBuff()
	{
        // Returns false while any buff from an earlier boost still exists, so boosts don't stack.
        // An empty list allows the first boost.
        foreach (BonusDamageBuff brt in m_bonusDamageBuffs)
        {
            if(brt != null)
            {
                return false;
            }
        }
		return true;
	}

	bool PrecheckAbilityCharge()
	{
		// True as soon as one character has a charge component below its max. Characters without
		// that component are skipped.
		foreach(Character actor in Game.Get().humanPlayer.characters )
		{
			if( actor == null )
				continue;
			AbilityChargeComponent chargeComponent = actor.GetComponent<AbilityChargeComponent>();
			if( chargeComponent == null )
				continue;
			if(chargeComponent.chargeCurrent >= chargeComponent.chargeMax)
				continue;
			return true;
		}
		return false;
	}

	bool PrecheckHealParty()
	{
		// True if any character is below max health. Every non-null character is expected to carry
		// a HealthComponent.
		foreach( Character actor in Game.Get().humanPlayer.characters )
		{
			if( actor == null )
				continue;
			HealthComponent healthComponent = actor.GetComponent<HealthComponent>();
			if( healthComponent.currentHealth < healthComponent.maxHealth )
				return true;
		}
		return false;
	}

    public bool CanUseAbility()
    {
        // Chooses a check by the prefab name. An unknown name logs an error and blocks use.
        if(m_consumableItemPrefab.name == "ChargeAbility") { return PrecheckAbilityCharge(); }
		else if(m_consumableItemPrefab.name == "BoostDamage") { return PrecheckStrengthBuff(); }
		if(m_consumableItemPrefab.name == "HealingPotion") { return PrecheckHealParty(); }
		Debug.LogError("UseConsumableButton: CanUseAbility, failed because m_consumableItemPrefab " + m_consumableItemPrefab.name + " does not match any valid types");
		return false;
    }

	public	void UseConsumable()
	{
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if (gameSparksManager != null)
        {
            gameSparksManager.FireUseConsumableAttemptAnalytics(m_consumableItemPrefab.name);
        }

        // This failure event sends the same labels whatever the item type is.
        if ( CanUseAbility() == false )
        {
            if (gameSparksManager != null)
            {
                gameSparksManager.FireUseConsumableFailedAnalytics("AbilityCharge" ,"NoValidTargets" );
            }
            return;
        }

        InventoryManager	invManager = InventoryManager.Get();
		int consumableCount = invManager.GetItemCount( m_consumableItemPrefab.name );
		// Free mode skips the stock check. With zero stock and no free mode, control falls through
		// to the rewarded-video branch.
		if( consumableCount > 0 || m_freeConsumables )
		{
			if( m_consumableItemPrefab.name == "ChargeAbility" )
			{
				ChargeAbility();
			}
			else if( m_consumableItemPrefab.name == "BoostDamage" )
			{
				BoostStrength();
			}
			else if( m_consumableItemPrefab.name == "HealingPotion" )
			{
				HealParty();
			}
			else
			{
				Debug.LogError("UseConsumableButton: UseConsumable, failed because m_consumableItemPrefab " + m_consumableItemPrefab.name + " does not match any valid types");
			}
			if( m_freeConsumables == false )
			{
				// The item is taken after the effect, and SetConsumableCount runs again so the
				// label and button show the new stock.
				invManager.RemoveItemAmount(m_consumableItemPrefab.name, 1);
				SetConsumableCount();
			}
		}
        else if (m_rewardedVideoIfEmpty != null )
        {
            if(AdvertisingManager.Get().HasAdAvailable(m_rewardedVideoIfEmpty) && m_rewardedVideoIfEmpty.adState != AdSpace.AdState.Offered)
            {
            }
        }
	}

	public	void ChargeAbility()
	{
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        foreach ( Character actor in Game.Get().humanPlayer.characters )
		{
			if( actor == null )
				continue;
			AbilityChargeComponent chargeComponent = actor.GetComponent<AbilityChargeComponent>();
			if( chargeComponent == null )
				continue;
			// Characters already full are skipped. Every other one receives chargeMax, the full
			// capacity, as its increase.
			if(chargeComponent.chargeCurrent >= chargeComponent.chargeMax)
				continue;
			chargeComponent.IncreaseCharge( chargeComponent.chargeMax );

		}
        AudioManager.PlaySound(m_useConsumableSound, 1f);
        if (gameSparksManager != null)
        {
            gameSparksManager.FireUseConsumableSuccessAnalytics("ChargeAbility");
        }
    }
	

	public	void HealParty()
	{
		Debug.Log("UseConsumableButton: HealParty, called");
		foreach( Character actor in Game.Get().humanPlayer.characters )
		{
			if( actor == null )
				continue;
			HealthComponent healthComponent = actor.GetComponent<HealthComponent>();
            // Characters at full health are skipped, so only those who are hurt get healed by
            // m_healPercentage.
            if (healthComponent.currentHealth == healthComponent.maxHealth)
            {
                continue;
            }
			healthComponent.HealPercentage( m_healPercentage );
		}
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        AudioManager.PlaySound(m_useConsumableSound, 1f);
        if (gameSparksManager != null)
        {
            gameSparksManager.FireUseConsumableSuccessAnalytics( "HealingPotion");
        }
    }

	void BoostStrength()
	{
		Debug.Log("UseConsumableButton: BoostStrength, called");
		foreach( Character actor in Game.Get().humanPlayer.characters )
		{
			if( actor == null )
				continue;
			Debug.Log("UseConsumableButton: BoostStrength on " + actor.name );
			// Every non-null character gets its own buff, parented to it and placed at its
			// position. Each buff is recorded for the stacking check.
			GameObject bonusDamageGameObject = Instantiate(m_damageBoostPrefab, actor.transform);
			bonusDamageGameObject.transform.position = actor.transform.position;
			bonusDamageGameObject.name = "BuffStrengthConsumable";
			BonusDamageBuff bonusDamageBuff = bonusDamageGameObject.GetComponent<BonusDamageBuff>();
			bonusDamageBuff.bonusDamage = m_damageBoostAmount;
			m_bonusDamageBuffs.Add(bonusDamageBuff);
		}
        AudioManager.PlaySound(m_useConsumableSound, 1f);
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if (gameSparksManager != null)
        {
            gameSparksManager.FireUseConsumableSuccessAnalytics("BoostDamage");
        }
    }

}
