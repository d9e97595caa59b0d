/*
 * Drives one level-up popup for a named hero. LevelUpHero picks the upgrade kind, using the
 * upgradeType property when it is set and the hero's inventory record otherwise. It fills either
 * the character panel with health and strength gains or the ability panel with the localized
 * ability name and next-level text. It then plays "LevelUpNotificationIn". Public hooks play the
 * sound, ask the parent spawner for the next level-up, and hide the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LevelUpNotificationManager : MonoBehaviour {
	
	string		m_activeHero;
	int 		m_activeHeroCurrentLevel;

	public Image			m_portrait;
	public Image			m_portraitGradient;
	HeroItem.UpgradeType 	m_upgradeType;

	public SuperTextMesh	m_currentLevel;
	public SuperTextMesh	m_nextLevel;

	public AudioClip		m_levelUpAudio;

	[Header("Character Level Up")]

	public GameObject 	m_characterLevelContainer;
	public SuperTextMesh 	m_currentHP;
	public SuperTextMesh 	m_nextHP;
	public SuperTextMesh 	m_currentStrength;
	public SuperTextMesh 	m_nextStrength;
	public GameObject 	m_HPUpArrow;
	public GameObject 	m_strengthUpArrow;


	[Header("Ability Level UP")]

	public GameObject 	m_abilityLevelContainer;
	public SuperTextMesh 	m_abilityName;
	public SuperTextMesh 	m_abilityUpgradeDescription;


	/// <summary>
	/// LevelUpNotificationSpawner sets this before LevelUpHero. If it is left at None, LevelUpHero
	/// replaces it with the hero's own upgradeType.
	/// </summary>
	public HeroItem.UpgradeType upgradeType
	{
		get{ return m_upgradeType; }
		set{ m_upgradeType = value; }
	}
	
	public void LevelUpHero( string heroName )
	{

		m_activeHero = heroName;
		InventoryManager inventoryManager = InventoryManager.Get();
		HeroItem activeHero = inventoryManager.GetItemInfo<HeroItem>( heroName );
		// An explicitly set type takes priority over the one stored on the hero.
		if( m_upgradeType == HeroItem.UpgradeType.None )
		{
			m_upgradeType = activeHero.upgradeType;
		}
		switch ( m_upgradeType )
		{
			case HeroItem.UpgradeType.CharacterLevel :
				DisplayCharacterLevelUp();
				break;
			case HeroItem.UpgradeType.ActiveLevel :
				DisplayAbilityLevelUp();
				break;
			case HeroItem.UpgradeType.PassiveLevel :
				DisplayAbilityLevelUp();
				break;
			// With no valid type, nothing is shown and the hero's timeSentToUpgrade is reset to 0.
			case HeroItem.UpgradeType.None :
				Debug.LogError( "Level Up Notification Manager does not have a valid upgrade type" );
				activeHero.timeSentToUpgrade = 0;
				break;
				
		}

	}

	public void PlayLevelUpAudio(){
		if( m_levelUpAudio != null ){
			AudioManager.PlaySound(m_levelUpAudio);
		}
	}

	public void UpdateTrainingManager(){
		// The spawner is found through the parents, because SpawnLevelUpNotification instantiates
		// the popup under the spawner's transform.
		LevelUpNotificationSpawner spawner = GetComponentInParent<LevelUpNotificationSpawner>();
		spawner.NextLevelUpFromTrainingManager();
	}


	void DisplayAbilityLevelUp()
	{
		gameObject.SetActive( true );
		m_abilityLevelContainer.SetActive(true);
		m_characterLevelContainer.SetActive(false);

		InventoryManager inventoryManager = InventoryManager.Get();
		HeroItem activeHero = inventoryManager.GetItemInfo<HeroItem>( m_activeHero );

		string abilityLabel = string.Empty;
		string upgradeDescription = string.Empty;
		string localizedString;

		if( m_upgradeType == HeroItem.UpgradeType.PassiveLevel ){
			// One is subtracted here and added back for the label, so passiveAbilityLevel 3 shows
			// "3" beside "+1".
			m_activeHeroCurrentLevel = activeHero.passiveAbilityLevel - 1;
			abilityLabel = GetLocalization.GetString("PASSIVEABILITY").ToUpper() + ":\n";
			// Keys start with the upper-cased hero name. Hero "Knight" at passive level 3 reads
			// "KNIGHT_PASSIVE_NAME" and "KNIGHT_NEXTPASSIVE_LVL3".
			localizedString = m_activeHero.ToUpper()+"_PASSIVE";
			abilityLabel += GetLocalization.GetString(localizedString+"_NAME");
			localizedString = m_activeHero.ToUpper()+"_NEXTPASSIVE_LVL"+activeHero.passiveAbilityLevel;
			upgradeDescription = GetLocalization.GetString(localizedString);
		}
		else if( m_upgradeType == HeroItem.UpgradeType.ActiveLevel ){
			m_activeHeroCurrentLevel = activeHero.activeAbilityLevel - 1;
			abilityLabel = GetLocalization.GetString("ACTIVEABILITY").ToUpper() + ":\n";
			localizedString = m_activeHero.ToUpper()+"_ACTIVE";
			abilityLabel += GetLocalization.GetString(localizedString+"_NAME");
			localizedString = m_activeHero.ToUpper()+"_NEXTACTIVE_LVL"+activeHero.activeAbilityLevel;
			Debug.Log(localizedString);
			upgradeDescription = GetLocalization.GetString(localizedString);
		}

		m_abilityName.Text = abilityLabel;
		m_currentLevel.Text = (m_activeHeroCurrentLevel+1).ToString();
		m_nextLevel.Text = "+1";
		m_abilityUpgradeDescription.Text = upgradeDescription;

		m_portrait.sprite = activeHero.m_heroPrefab.m_portraitImage;
		m_portraitGradient.color = activeHero.m_heroColour;

		GetComponent<Animator>().Play( "LevelUpNotificationIn" );

	}

	void DisplayCharacterLevelUp()
	{
		gameObject.SetActive( true );
		m_characterLevelContainer.SetActive(true);
		m_abilityLevelContainer.SetActive(false);

		InventoryManager inventoryManager = InventoryManager.Get();
		HeroItem activeHero = inventoryManager.GetItemInfo<HeroItem>( m_activeHero );

		// Equipment bonuses from both slots go into both the old and new totals, so they cancel
		// out of the shown gain. A slot whose lookup returns null adds nothing.
		int itemDamage = 0;
		int itemHealth = 0;
		EquipmentItem equippedWeapon0 = inventoryManager.GetItemInfo<EquipmentItem>( activeHero.equipmentSlot0 );
		if( equippedWeapon0 != null )
		{
			itemDamage += equippedWeapon0.itemDamage;
			itemHealth += equippedWeapon0.itemHealth;
		}
		EquipmentItem equippedWeapon1 = inventoryManager.GetItemInfo<EquipmentItem>( activeHero.equipmentSlot1 );
		if( equippedWeapon1 != null )
		{
			itemDamage += equippedWeapon1.itemDamage;
			itemHealth += equippedWeapon1.itemHealth;
		}

		// Stats are compared at this level and the one after it.
		m_activeHeroCurrentLevel = activeHero.m_characterLevel - 1;

		HeroBalanceController levelController = HeroBalanceController.Get();
		// For example, m_characterLevel 5 compares levels 4 and 5. Base health of 100 and 110 plus
		// 20 from items gives 120 and 130, so the labels read "130" and "+10".
		int oldHealth = levelController.GetMaxHealth( m_activeHero, m_activeHeroCurrentLevel ) + itemHealth;
		int nextHealth = levelController.GetMaxHealth(m_activeHero, m_activeHeroCurrentLevel+1 ) + itemHealth;
		int oldStrength = levelController.GetMaxAttack( m_activeHero, m_activeHeroCurrentLevel ) + itemDamage;
		int newStrength = levelController.GetMaxAttack( m_activeHero, m_activeHeroCurrentLevel+1 ) + itemDamage;

		m_currentLevel.Text = (m_activeHeroCurrentLevel+1).ToString();
		m_nextLevel.Text = "+1";
		// The current labels show the new totals, and the next labels show only the gain.
		m_currentHP.Text = nextHealth.ToString();
		// Equal values hide the arrow and the gain label, as when a level adds no health.
		if( nextHealth == oldHealth )
		{
			m_HPUpArrow.SetActive(false);
			m_nextHP.gameObject.SetActive(false);
		}
		else
		{
			m_nextHP.gameObject.SetActive(true);
			m_nextHP.Text = "+" + (nextHealth-oldHealth).ToString();
		}

		m_currentStrength.Text = newStrength.ToString();
		if( newStrength == oldStrength )
		{
			m_strengthUpArrow.SetActive(false);
			m_nextStrength.gameObject.SetActive(false);
		}
		else
		{
			m_nextStrength.gameObject.SetActive(true);
			m_nextStrength.Text = "+" + (newStrength-oldStrength).ToString();
		}

		m_portrait.sprite = activeHero.m_heroPrefab.m_portraitImage;
		m_portraitGradient.color = activeHero.m_heroColour;

		GetComponent<Animator>().Play( "LevelUpNotificationIn" );

	}

	public void DisableNotification(){
		gameObject.SetActive(false);
	}


}
