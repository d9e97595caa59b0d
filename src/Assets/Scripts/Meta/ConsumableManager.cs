/*
 * Runs the in-battle consumable buttons. Start caches the Room object and writes each button's
 * stock count. SpendConsumable maps a button index to ConsumableType and logs an attempt. If the
 * inventory holds one, it applies the effect and removes one. Otherwise it opens the
 * rewarded-video panel, found by object name, sets its prompt and rewires its accept button to
 * apply the effect directly. Each effect logs a success event.
 */
using UnityEngine;
using UnityEngine.UI;



public class ConsumableManager : MonoBehaviour
{

	public GameObject m_damageBoostPrefab;

	public float m_healAmount = 0.4f;
	public float m_damageBoostAmount = 0.8f;

	/// <summary>
	/// Remembers the last type asked for, so the panel's prompt and accept action match it.
	/// </summary>
	public ConsumableType m_spentConsumable;

	public GameObject m_healPartyButton;
	public GameObject m_boostStrengthButton;
	public GameObject m_chargeAbilityButton;

	private InventoryManager m_inventoryManager;
	private GameObject m_roomObject;

	/// <summary>
	/// SpendConsumable compares button indices with these values in declaration order: 0, 1 and 2.
	/// </summary>
	public enum ConsumableType
	{
		HealingPotion,
		UndoTurn,
		BoostDamage
	}

	void Start()
	{
		m_roomObject = GetRoomObject();

		SetConsumableCount(m_healPartyButton, "HealingPotion");
		SetConsumableCount(m_boostStrengthButton, "BoostDamage");
		SetConsumableCount(m_chargeAbilityButton, "ChargeAbility");
	}


	public void SetConsumableCount(GameObject button, string consumableName)
	{
		InventoryManager inventoryManager = InventoryManager.Get();
		SuperTextMesh countText = button.GetComponentInChildren<SuperTextMesh>();

		int consumableCount = inventoryManager.GetItemCount(consumableName);

		// A zero or negative count shows "+" instead of a number.
		if(consumableCount <= 0)
			countText.Text = "+";
		else
			countText.Text = consumableCount.ToString();
	}

	public void SpendConsumable(int consumableIndex)
	{
		GameSparksManager gsm = GameSparksManager.Get();
		m_inventoryManager = InventoryManager.Get();

		if(consumableIndex == (int)ConsumableType.HealingPotion) {
			m_spentConsumable = ConsumableType.HealingPotion;
			gsm.FireUseConsumableAttemptAnalytics("HealingPotion");
			if(m_inventoryManager.GetItemCount("HealingPotion") > 0) {
				// The effect is applied before the item is taken from the inventory.
				HealParty();
				m_inventoryManager.RemoveItemAmount("HealingPotion",1);
				return;
			}
		} else if(consumableIndex == (int)ConsumableType.UndoTurn) {
			m_spentConsumable = ConsumableType.UndoTurn;
			gsm.FireUseConsumableAttemptAnalytics("UndoTurn");
			if(m_inventoryManager.GetItemCount("UndoTurn") > 0) {
				RestartTurn();
				m_inventoryManager.RemoveItemAmount("UndoTurn",1);
				return;
			}
		} else if(consumableIndex == (int)ConsumableType.BoostDamage) {
			m_spentConsumable = ConsumableType.BoostDamage;
			gsm.FireUseConsumableAttemptAnalytics("BoostDamage");
			if(m_inventoryManager.GetItemCount("BoostDamage") > 0) {
				BoostStrength();
				m_inventoryManager.RemoveItemAmount("BoostDamage",1);
				return;
			}
		}

		GameObject RWElement = GameObject.Find("RWAnimateIn");
		if(RWElement != null) {
			PositionAnimation rewardedVideoPanelAnimator = RWElement.GetComponent<PositionAnimation>();

			rewardedVideoPanelAnimator.PlayAnimation();

			Text rewardedVideoText = GameObject.Find("RewardedVideoText").GetComponent<Text>();

			rewardedVideoText.text = GetConsumableString(m_spentConsumable);

			Button rewardedVideoAccept = GameObject.Find("AcceptRWInvite").GetComponent<Button>();
			// Clearing the listeners first stops repeated calls from stacking several actions on
			// one click; the accept action does not touch the inventory.
			rewardedVideoAccept.onClick.RemoveAllListeners();

			if(m_spentConsumable == ConsumableType.HealingPotion) {
				rewardedVideoAccept.onClick.AddListener(HealParty);
			} else if(m_spentConsumable == ConsumableType.UndoTurn) {
				rewardedVideoAccept.onClick.AddListener(RestartTurn);
			} else if(m_spentConsumable == ConsumableType.BoostDamage) {
				rewardedVideoAccept.onClick.AddListener(BoostStrength);
			}
		}
		
	}

	private GameObject GetRoomObject()
	{
		return FindObjectOfType<Room>().gameObject;
	}

	private void HealParty()
	{
		// Only direct children of the Room that carry a Hero are healed, and each one needs a
		// HealthComponent. m_roomObject is set in Start, so this must run after Start.
		foreach(Transform child in m_roomObject.transform)
		{
			
			Hero component = child.GetComponent<Hero>();
			
			if(component != null)
			{
				child.GetComponent<HealthComponent>().HealPercentage(m_healAmount);
			}
		}

		GameSparksManager gsm = GameSparksManager.Get();
		gsm.FireUseConsumableSuccessAnalytics("HealingPotion");
	}

	private void BoostStrength()
	{

		Debug.Log("Buffing Strength");

		// Unlike HealParty, this finds every active Hero in the scene, not only the Room's
		// children.
		Hero[] heroes = FindObjectsOfType<Hero>();

		foreach(var hero in heroes)
		{
			int heroDamage = hero.GetComponent<FlickAttack>().damage;

			GameObject damageBuffPrefab = Instantiate(m_damageBoostPrefab, hero.transform);

			damageBuffPrefab.transform.position = hero.transform.position;

			damageBuffPrefab.name = "BuffStrengthConsumable";

			BonusDamageBuff bonusDmg = damageBuffPrefab.GetComponent<BonusDamageBuff>();

			// Bonus is the floor of damage × m_damageBoostAmount; damage 13 at 0.8 gives 10.
			bonusDmg.bonusDamage = Mathf.FloorToInt(heroDamage*m_damageBoostAmount);
		}

		GameSparksManager gsm = GameSparksManager.Get();
		gsm.FireUseConsumableSuccessAnalytics("BoostDamage");
	}

	private void RestartTurn()
	{
		GameSparksManager gsm = GameSparksManager.Get();
		gsm.FireUseConsumableSuccessAnalytics("UndoTurn");
	}

	private string GetConsumableString(ConsumableType consumable)
	{
		if(consumable == ConsumableType.HealingPotion)
		{
			return "Use Healing Potion?";
		} else if(consumable == ConsumableType.UndoTurn) {
			return "Use Restart Turn? (Not Implimented)";
		} else if(consumable == ConsumableType.BoostDamage) {
			return "Use Boost Strength? (Not Implimented)";
		}

		// Any other value gets this generic prompt.
		return "Watch Rewarded Video? (Not Implimented)";
	}
}
