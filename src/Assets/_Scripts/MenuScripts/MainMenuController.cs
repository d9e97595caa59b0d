/*
 * Keeps two main-menu badges current: the unopened-chest count and the number of heroes that can
 * afford an upgrade. Start fills both at once and subscribes them to value-change events on the
 * "Chest" and "Gold" items. It then broadcasts OnMenuStart.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuController : MonoBehaviour
{

	public GameObject m_unopenedChestNotification;
	public GameObject m_heroesReadyToTrain;

	void Start ()
	{

		UpdateUnopenedChestCount();
		UpdateHeroesReadyToTrain();
		InventoryManager inventoryManger = InventoryManager.Get();
		GameEventResponder itemChangeResponder = inventoryManger.GetItemInfo( "Chest" ).GetComponent<GameEventResponder>();
		if( itemChangeResponder != null )
		{
			itemChangeResponder.StartListening( GameEventTrigger.OnItemValueChanged, UpdateUnopenedChestCount);
		}
		
		GameEventResponder goldItemChangeResponder = inventoryManger.GetItemInfo( "Gold" ).GetComponent<GameEventResponder>();
		if( goldItemChangeResponder != null )
		{
			// Hero readiness is recounted only when the gold amount changes.
			goldItemChangeResponder.StartListening( GameEventTrigger.OnItemValueChanged, UpdateHeroesReadyToTrain);
		}
		
		GameEventBroadcaster.Broadcast ( GameEventTrigger.OnMenuStart, gameObject );
	}

	private void UpdateUnopenedChestCount( GameObject sender = null, GameEventArgs eventArgs = null )
	{

		InventoryManager inventoryManger = InventoryManager.Get();

		int numUnopenedChests = inventoryManger.GetItemCount( "Chest"  );
			
		// A count of zero or less hides the badge. Otherwise the first child's SuperTextMesh gets
		// text such as "3 " plus the localized "UNOPENED".
		if( numUnopenedChests <= 0 ){
			m_unopenedChestNotification.SetActive( false );
		}
		else
		{
			string unopenedChestText = numUnopenedChests.ToString() + " " + GetLocalization.GetString( "UNOPENED" );
			m_unopenedChestNotification.SetActive( true );
			SuperTextMesh unopenedChestLabel = m_unopenedChestNotification.transform.GetChild(0).GetComponent<SuperTextMesh>();
			unopenedChestLabel.Text = unopenedChestText;
		}
	}


	private void UpdateHeroesReadyToTrain( GameObject sender = null, GameEventArgs eventArgs = null )
	{
		InventoryManager inventoryManger = InventoryManager.Get();
		int goldAmount = inventoryManger.GetItemCount("Gold");

		int numReadyToTrain = 0;
		
		List< HeroItem > heroList = inventoryManger.GetAllItemsOfType<HeroItem>();
		// Each owned hero counts at most once. The first affordable upgrade, checked in the order
		// stats, active, passive, counts it and skips the rest.
		foreach( HeroItem hero in heroList )
		{
			if( hero == null )
			{
				continue;
			}
			if( hero.currentAmount <= 0 )
			{
				continue;
			}

			UpgradeBalanceController upgradeCostController = UpgradeBalanceController.Get();
			int characterCost = upgradeCostController.GetLevelCost( "Stats", hero.m_characterLevel, hero.name );
			if( characterCost <= goldAmount )
			{
				numReadyToTrain++;
				continue;
			}
			
			// With 500 gold, a stats cost of 600 and an active cost of 400 at level 3, the hero
			// counts through this check.
			int activeCost = upgradeCostController.GetLevelCost( "Active", hero.m_activeAbilityLevel, hero.name );
			// Ability upgrades count only below level 6; the stats check has no level limit here.
			if( activeCost <= goldAmount && hero.m_activeAbilityLevel < 6 )
			{
				numReadyToTrain++;
				continue;
			}
			
			int passiveCost = upgradeCostController.GetLevelCost( "Passive", hero.m_passiveAbilityLevel, hero.name );
			if( passiveCost <= goldAmount && hero.m_passiveAbilityLevel < 6 )
			{
				numReadyToTrain++;
				continue;
			}
		}

		if( numReadyToTrain == 0 ){
			m_heroesReadyToTrain.SetActive( false );
		}
		else
		{
			m_heroesReadyToTrain.SetActive( true );
			SuperTextMesh heroesReadyLabel = m_heroesReadyToTrain.transform.GetChild(0).GetComponent<SuperTextMesh>();
			heroesReadyLabel.Text = numReadyToTrain.ToString() + " " + GetLocalization.GetString("HEROES");
		}
	}

}
