/*
 * Fills the item detail panel from an encoded item string whose prefix picks the kind: equipment,
 * consumable, coins, hero level-up or hero unlock. The matching helper decodes the rest of the
 * string. It looks up data in the inventory, balance controller, localization or chest manager,
 * then sets the name, description and image. It also shows the damage/health row for equipment and
 * heroes and hides it for coins and consumables. Any string whose prefix matches none of these
 * leaves the panel unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class ChestItemDescription : MonoBehaviour
{

	public TextMeshProUGUI m_itemDescription;
	public GameObject m_damageAndHealthContainer;
	public SuperTextMesh m_damageText;
	public SuperTextMesh m_healthText;
	public Color32 m_positiveColor;
	public SuperTextMesh m_itemName;
	public Image m_itemImage;

	public ChestGeneration m_chestManager;
	/// <summary>
	/// Must be assigned before coin or consumable strings are shown, since those paths ask it for
	/// sprites.
	/// </summary>
	public ChestGeneration chestManager { get { return m_chestManager; } set { m_chestManager = value; } }


	public void SetItemDescription(string itemName)
	{
		// Each test reads a fixed-length prefix, so the string must be at least as long as every
		// prefix tested before the one it matches; "Equipment" needs 9 characters first of all.
		if(itemName.Substring(0,9) == "Equipment")
		{
			SetEquipment(itemName);
		}
		else if(itemName.Substring(0,10) == "Consumable")
		{
			SetConsumable(itemName);
		}
		else if(itemName.Substring(0,5) == "Coins")
		{
			SetCoins(itemName);
		}
		else if(itemName.Substring(0,11) == "HeroLevelUp")
		{
			// "HeroLevelUp" is 11 characters and "HeroUnlock" is 10, so the rest of the string is
			// the hero's item name.
			SetHero(itemName.Substring(11),false);
		}
		else if(itemName.Substring(0,10) == "HeroUnlock")
		{
			SetHero(itemName.Substring(10),true);
		}
	}

	private void SetHero(string itemName, bool heroUnlocked)
	{
		InventoryManager inventoryManager = InventoryManager.Get();
		HeroBalanceController balanceController = HeroBalanceController.Get();
		HeroItem heroInfo = inventoryManager.GetItemInfo<HeroItem>(itemName);

		m_damageAndHealthContainer.SetActive(true);
		m_itemName.Text = heroInfo.localisedName;

		// Values are read at the hero's current level; a level-up compares them with level - 1 to
		// show the gain.
		int attack = balanceController.GetMaxAttack(heroInfo.name,heroInfo.m_characterLevel);
		int health = balanceController.GetMaxHealth(heroInfo.name,heroInfo.m_characterLevel);

		// Moves the image to sibling position 1, which changes its draw order among its siblings;
		// only the hero path does this.
		m_itemImage.transform.SetSiblingIndex(1);

		if(heroUnlocked)
		{
			m_itemDescription.text = heroInfo.localisedName +" "+ GetLocalization.GetString("HERO_UNLOCKED");
			m_damageText.Text = attack.ToString();
			m_healthText.Text = health.ToString();
		}
		else
		{
			m_itemDescription.text = heroInfo.localisedName +" "+ GetLocalization.GetString("HERO_LEVELLEDUP");

			int previousAttack = balanceController.GetMaxAttack(heroInfo.name,heroInfo.m_characterLevel -1);
			int previousHealth = balanceController.GetMaxHealth(heroInfo.name,heroInfo.m_characterLevel -1);

			// Shows the gain rather than the total. For example, attack 120 now and 100 at the
			// previous level shows "+20".
			m_damageText.Text = "+" + (attack - previousAttack).ToString();
			m_healthText.Text = "+" + (health - previousHealth).ToString();
			m_damageText.color = m_positiveColor;
			m_healthText.color = m_positiveColor;
		}


		m_itemImage.sprite = heroInfo.m_heroPrefab.m_portraitImage;
	}

	private void SetCoins(string itemName)
	{
		string amount;
		string localisationString;

		// Expects "Coins_<Size>_<amount>". For example, "Coins_Large_500" gives sprite 2, key
		// LARGECOINS and the description "<localized>: 500".
		string[] substrings = itemName.Split('_');

		amount = substrings[2];

		m_damageAndHealthContainer.SetActive(false);

		Sprite sprite;

		switch(substrings[1])
		{
			case "Small": sprite = m_chestManager.GetCoinItemImage(0);
			localisationString = "SMALLCOINS";
				break;
			case "Medium": sprite = m_chestManager.GetCoinItemImage(1);
			localisationString = "MEDIUMCOINS";
				break;
			case "Large": sprite = m_chestManager.GetCoinItemImage(2);
			localisationString = "LARGECOINS";
				break;
			case "Mega": sprite = m_chestManager.GetCoinItemImage(3);
			localisationString = "MEGACOINS";
				break;
			case "Jackpot": sprite = m_chestManager.GetCoinItemImage(4);
			localisationString = "JACKPOTCOINS";
				break;
			// An unknown size falls back to the small-coin sprite and text.
			default: sprite = m_chestManager.GetCoinItemImage(0);
				localisationString = "SMALLCOINS";
				break;
		}

		m_itemImage.sprite = sprite;
		m_itemName.Text = GetLocalization.GetString(localisationString);
		m_itemDescription.text = GetLocalization.GetString(localisationString)+ ": "+amount;
	}

	private void SetEquipment(string itemName)
	{
		InventoryManager inventoryManager = InventoryManager.Get();
		// Strips the 9-character "Equipment" prefix to get the inventory key.
		string itemNameSubstring = itemName.Substring(9);
		EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(itemNameSubstring);

		m_damageAndHealthContainer.SetActive(true);
		m_healthText.Text = "+" + item.itemHealth.ToString();
		m_damageText.Text = "+" + item.itemDamage.ToString();
		// Colour is set only for positive stats and never reset here, so a zero stat keeps
		// whatever colour the text already had.
		if(item.itemHealth > 0)
			m_healthText.color = m_positiveColor;
		if(item.itemDamage > 0)
			m_damageText.color = m_positiveColor;

		// Localization keys come from the upper-cased item key plus "_NAME" or "_DESC".
		string itemLocalisation = itemNameSubstring.ToUpper()+"_NAME";

		m_itemName.Text = GetLocalization.GetString(itemLocalisation);

		itemLocalisation = itemNameSubstring.ToUpper()+"_DESC";

		m_itemDescription.text = GetLocalization.GetString(itemLocalisation);
		m_itemImage.sprite = item.itemImage;
	}

	private void SetConsumable(string itemName)
	{
		// Expects "Consumable", then a one-character count at index 10, then the type name. For
		// example, "Consumable3HealingPotion" gives amount "3" and type "HealingPotion"; a count
		// of 10 or more would not fit this layout.
		string itemNameSubstring = itemName.Substring(11);
		string itemAmount = itemName.Substring(10,1);

		string localisationString;
		string tutorialStirng;

		switch(itemNameSubstring)
		{
			case "BoostDamage": localisationString = "CONSUMABLE_BOOSTSTRENGTH";
				tutorialStirng = "TUTORIAL_A6_5";
				break;
			case "HealingPotion": localisationString = "CONSUMABLE_HEALPARTY";
				tutorialStirng = "TUTORIAL_A6_4";
				break;
			case "ChargeAbility": localisationString = "CONSUMABLE_CHARGEABILITY";
				tutorialStirng = "TUTORIAL_A6_6";
				break;
			case "AllConsumables": localisationString = "CONSUMABLE_ONEOFEACH";
				tutorialStirng = string.Empty;
				break;
			// An unknown type is shown as the one-of-each bundle.
			default: localisationString = "CONSUMABLE_ONEOFEACH";
				tutorialStirng = string.Empty;
				break;
		}

		string consumableString = GetLocalization.GetString(localisationString);

		m_itemName.Text = itemAmount + " "+consumableString;

		m_damageAndHealthContainer.SetActive(false);

		m_itemImage.sprite = m_chestManager.GetConsumableSprite(itemNameSubstring);

		// Types with a tutorial key show that tutorial text; the bundle repeats the amount and
		// name instead.
		if(tutorialStirng == string.Empty || tutorialStirng == null)
			m_itemDescription.text = itemAmount + " "+consumableString;
		else
			m_itemDescription.text = GetLocalization.GetString(tutorialStirng);

	}
}
