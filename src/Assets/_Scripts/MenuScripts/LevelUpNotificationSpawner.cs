/*
 * Creates level-up popups as children of this object and passes their request for the next
 * level-up on to the TrainingManager.
 */
using UnityEngine;

public class LevelUpNotificationSpawner : MonoBehaviour {

	public GameObject 		m_levelUpNotificationPrefab;
	public TrainingManager 	m_trainingManager;

	public void SpawnLevelUpNotification( string heroName, HeroItem.UpgradeType upgradeType )
	{
		GameObject level_up_notification = Instantiate(m_levelUpNotificationPrefab, this.transform);
		LevelUpNotificationManager levelUpNotificationManager
			= level_up_notification.GetComponent<LevelUpNotificationManager>();
		// The type must be set before LevelUpHero, which reads it to choose the panel.
		levelUpNotificationManager.upgradeType = upgradeType;
		levelUpNotificationManager.LevelUpHero( heroName );
		level_up_notification.transform.localPosition = new Vector3( 0, 0, 0 );
	}

	public void NextLevelUpFromTrainingManager(){
		m_trainingManager.GetNextLevelUpTimePublic();
	}
}
