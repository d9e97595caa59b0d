/*
 * After an idle wait, spawns a hand notification at the head of each non-exhausted character, but
 * only while this object's Player is the current player. m_elapsedTime doubles as state: a
 * negative value means paused. The first 0.5 s pass before the character list is fetched and
 * listeners are registered. Pucks stopping or an enemy turn ending resets the timer to the initial
 * wait, and the player's turn ending pauses it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterReadyHandCursor : MonoBehaviour {

	public GameObject m_flickNotificationPrefab;
	public float m_initialWaitTime = 10.0f;
	public float m_additionalWaitTime = 20.0f;

	float m_elapsedTime;
	float m_actualWaitTime;
	List<Character> m_characters;
	bool m_hasCharacterList;

	void Update () {

		if( m_elapsedTime < 0 ) {
			return;
		}

		if( !m_hasCharacterList && m_elapsedTime > 0.5f ) {
			StartListeningToFlickEvents();
			m_elapsedTime = 0;
			m_hasCharacterList = true;
		}
		m_elapsedTime += Time.deltaTime;
		// With the defaults, hands first appear 10 s after listening starts, then every 20 s until
		// an event resets the wait to 10 s.
		if( m_hasCharacterList && m_elapsedTime >= m_actualWaitTime ) {
			PlayWaitingAnimation();
			m_elapsedTime = 0;
		}
	}

	void StartListeningToFlickEvents() {
		m_characters = Game.Get().humanPlayer.characters;
		GameEventBroadcaster.StartListening( GameEventTrigger.OnPucksStopped, RestartWaitTime );
		GameEventBroadcaster.StartListening( GameEventTrigger.OnEndPlayerTurn, Disable );
		GameEventBroadcaster.StartListening( GameEventTrigger.OnEndEnemyTurn, Enable );
		m_actualWaitTime = m_initialWaitTime;
	}

	public void RestartWaitTime() {
		m_elapsedTime = 0f;
	}

	void RestartWaitTime(GameObject sender, GameEventArgs args) {
		m_elapsedTime = 0f;
		m_actualWaitTime = m_initialWaitTime;
	}

	void Disable(GameObject sender, GameEventArgs args) {
		m_elapsedTime = -1f;
	}

	void Enable(GameObject sender, GameEventArgs args) {
		RestartWaitTime(null,null);
	}

	void PlayWaitingAnimation() {
		//Just disable it
		if( Game.Get().currentPlayer != GetComponent<Player>() ) {
			m_elapsedTime = -1f;
			return;
		}

		m_actualWaitTime = m_additionalWaitTime;
		if( m_characters == null ) {
			return;
		}
		foreach( Character character in m_characters ) {
			if( character.isExhausted ) {
				continue;
			}
			GameObject newHand = Instantiate( m_flickNotificationPrefab, character.transform );
			newHand.transform.localPosition = character.GetHeadNode().transform.localPosition;
		}
	}
}
