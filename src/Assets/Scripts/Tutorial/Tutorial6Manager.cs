/*
 * Runs a tutorial level built around an optional chest. When the game starts it begins one of two
 * stories, depending on whether a chest is set. A further story plays when the chest's vanish
 * countdown expires, and the level ends by defeating m_enemyPlayer when the chest dies.
 */
using UnityEngine;
using UnityEngine.Events;

public class Tutorial6Manager : MonoBehaviour
{
	public GameObject m_chest;
	public Player m_enemyPlayer;
	public StorySystem m_startGameStory;
	public StorySystem m_alternateStartStory;
	public StorySystem m_snarkyStory;

	//-------------------------------
	void Start()
	{
		//We need to hte character to be placed first, so start listening for that
		GameEventBroadcaster.StartListening(GameEventTrigger.OnStartGame, StartStory);
		
		if(m_chest != null)
		{
			m_chest.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnDeath, FinishLevel);
		}
	}
	//-------------------------------
	void StartStory(GameObject sender, GameEventArgs args)
	{
		// Unsubscribing first means the story starts only on the first OnStartGame.
		GameEventBroadcaster.StopListening(GameEventTrigger.OnStartGame, StartStory);
		
		if(m_chest == null)
		{
			m_alternateStartStory.gameObject.SetActive(true);
			m_alternateStartStory.BeginStory();
			
		}
		else
		{
			m_startGameStory.gameObject.SetActive(true);
			m_startGameStory.BeginStory();
			m_chest.GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnCountdownToVanishExpired, OnChestDisappear);
		}
	}
	//-------------------------------
	void OnChestDisappear(GameObject sender, GameEventArgs args)
	{
		m_snarkyStory.gameObject.SetActive(true);
		m_snarkyStory.BeginStory();
	}
	//-------------------------------
	void FinishLevel(GameObject sender, GameEventArgs args)
	{
		m_chest.GetComponent<GameEventResponder>().StopListening(GameEventTrigger.OnDeath, FinishLevel);
		Game.Get().PlayerDefeated(m_enemyPlayer);
	}
}
