/*
 * Fills a character panel for a hero: name, health, attack, portrait and localized ability texts,
 * each found through named child objects. The panel deactivates itself in Start, and
 * UpdateToNewHero only fills it in without activating it.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class InGameCharacterSheet : MonoBehaviour {

	public Hero m_hero;

	private void Start ()
	{
		gameObject.SetActive(false);
	}

	public void UpdateToNewHero( Hero newHero ){

		m_hero = newHero;
		string heroName = m_hero.name;
		// Cuts the name at the first '(', so "FireMage(Clone)" becomes "FireMage". A '(' at index
		// 0 is kept because the test is > 0.
		int lastIndex = heroName.IndexOf("(");
		if(lastIndex>0)
		{
			heroName = heroName.Substring(0,lastIndex);
		}
		GameObject HeroClass = transform.FindChild("CharacterClass").gameObject;
		// Puts a space before each capital that does not begin a word, so "FireMage" shows as
		// "Fire Mage". The unspaced name is still used below for keys.
		HeroClass.GetComponent<Text>().text = Regex.Replace(heroName, @"(\B[A-Z])", @" $1");

		GameObject Health = transform.FindChild("Health").gameObject;
		// "\\" is one backslash, giving text such as "40\50".
		string healthText = m_hero.GetComponent<HealthComponent>().currentHealth.ToString()+"\\"+m_hero.GetComponent<HealthComponent>().maxHealth.ToString();
		Health.GetComponent<Text>().text = healthText;

		GameObject AttackStrength = transform.FindChild("AttackStrength").gameObject;
		string attackText = m_hero.GetComponent<FlickAttack>().maxDamage.ToString();
		AttackStrength.GetComponent<Text>().text = attackText;

		GameObject Portrait = transform.FindChild("Portrait").gameObject;
		Portrait.GetComponent<Image>().sprite = m_hero.m_portraitImage;

		HeroItem heroItem = InventoryManager.Get().GetItem(heroName).GetComponent<HeroItem>();
		LeveledAbilityList[] abilityList = m_hero.GetComponents<LeveledAbilityList>();

		foreach( LeveledAbilityList ability in abilityList ){
			if( ability.m_abilityType == AbilityComponent.AbilityType.Active ){
				transform.FindChild("ActiveAbilityHeader").GetComponent<Text>().text = ability.m_abilityName;
				Text ActiveAbilityDescription = transform.FindChild("ActiveAbilityDescription").GetComponent<Text>();
				// The key joins the upper-cased name and the item's level, for example
				// "FIREMAGE_ACTIVE_LVL2".
				string contentString = GetLocalization.GetString( heroName.ToUpper()+"_ACTIVE_LVL"+heroItem.m_activeAbilityLevel.ToString() );
				ActiveAbilityDescription.text = contentString;
			}
			else {
				transform.FindChild("PassiveAbilityHeader").GetComponent<Text>().text = ability.m_abilityName;
				Text PassiveAbilityDescription = transform.FindChild("PassiveAbilityDescription").GetComponent<Text>();
				string contentString = GetLocalization.GetString( heroName.ToUpper()+"_PASSIVE_LVL"+heroItem.m_passiveAbilityLevel.ToString() );
				PassiveAbilityDescription.text = contentString;
			}
		}
	}
}
