/*
 * Tracks one side's characters and answers the turn and game-over questions that Game asks about
 * them, such as whether they are all exhausted, dead or stationary. StartTurn does several things
 * in order: it updates the on-screen turn label, unexhausts the characters, broadcasts
 * start-of-turn events, and then runs the listeners added through AddOnTurnStartAction. EndTurn
 * only runs the turn-end listeners. RemoveCharacter and CharacterKilled report back to Game so it
 * can re-check for end of turn, end of game or defeat.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
	public int m_playerId;
	public Color m_colour;
	public string m_turnString;
	/// <summary>
	/// Highest FlickAttack damage among the added characters. It only ever rises and is not lowered
	/// when characters are removed.
	/// </summary>
	private int m_maxDamage;
	/// <summary>
	/// Null until SetLastFlicked is called, so IsLastFlicked(null) returns true before then.
	/// </summary>
	private GameObject m_lastFlicked;
	public List<Character> characters
	{
		get { return m_characters; }
	}
	private List<Character> m_characters = new List<Character>();

	private UnityEvent m_onTurnStart = new UnityEvent();
	private UnityEvent m_onTurnEnd = new UnityEvent();

	private void Start ()
	{
	}

	private void Update ()
	{
	}

	public void AddCharacter (Character character)
	{
		// Duplicates are ignored, so each character is listed once and its damage is checked once.
		if (this.m_characters.Contains (character))
			return;
		this.m_characters.Add (character);
		FlickAttack flickAttack = character.GetComponent<FlickAttack> ();
		// Characters without a FlickAttack still join the list but do not change m_maxDamage.
		if (flickAttack == null || flickAttack.damage <= this.m_maxDamage)
			return;
		this.m_maxDamage = flickAttack.damage;
	}

	public bool IsPlayersTurn ()
	{
		return this == Game.Get ().currentPlayer;
	}

	public void RemoveCharacter (Character character)
	{
		this.m_characters.Remove (character);
		Game game = Game.Get ();
		// When Game.Get() returns null, the end-of-game and end-of-turn checks are skipped, but
		// the character has already been removed.
		if (game != null)
		{
			game.RegisterCheckForEndOfGame ();
			game.RegisterCheckForEndOfTurn ();
		}
	}

	public bool AreAllCharactersExhausted ()
	{
		foreach (Character character in this.m_characters)
		{
			// Null, dead and out-of-play characters are skipped, so an empty or all-dead list
			// counts as exhausted.
			if (character == null || character.IsDead () || !character.IsInPlay ())
				continue;
			// A character whose exhaust is still pending counts as active, which keeps the turn
			// going.
			if (!character.isExhausted || character.exhaustPending)
				return false;
		}
		return true;
	}

	public bool AreAllChractersDead ()
	{
		// An empty list passes this loop, so a player with no characters counts as dead.
		foreach (Character character in this.m_characters)
		{
			if (!character.IsDead ())
				return false;
		}
		// Only the non-human side can be kept alive by a spawner that still blocks game over.
		if (this != Game.Get ().humanPlayer)
		{
			foreach (Spawner spawner in Object.FindObjectsOfType<Spawner> ())
			{
				if (spawner.IsBlockingGameOver ())
					return false;
			}
		}
		return true;
	}

	public bool AreAllCharactersStationary ()
	{
		foreach (Character character in m_characters)
		{
			if (!character.IsStationary ())
				return false;
		}
		return true;
	}

	public void StartTurn ()
	{
		GameObject turnInfo = GameObject.Find ("TurnInfo");
		if (turnInfo != null)
		{
			Text turnText = turnInfo.GetComponent<Text> ();
			turnText.text = this.m_turnString;
			turnText.color = this.m_colour;
		}
		Game game = Game.Get ();
		// The very first turn skips unexhausting. The flag is set just below, so every later
		// StartTurn unexhausts.
		if (game.HasFirstTurnStarted ())
		{
			foreach (Character character in this.m_characters)
				character.Unexhaust ();
		}
		if (!game.HasFirstTurnStarted ())
		{
			game.SetFirstTurnStarted ();
			GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartFirstTurn, null, null);
		}
		GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartTurn, null, null);
		// Index 0 broadcasts the player-turn event and index 1 the enemy-turn event; any other
		// index broadcasts neither.
		switch (game.m_currentPlayerIndex)
		{
			case 0:
				GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartPlayerTurn, null, null);
				break;
			case 1:
				GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartEnemyTurn, null, null);
				break;
		}

		// Listeners run after all the broadcasts above.
		m_onTurnStart.Invoke ();
	}

	public void EndTurn ()
	{
		m_onTurnEnd.Invoke ();
	}

	public void AddOnTurnStartAction (UnityAction action)
	{
		m_onTurnStart.AddListener (action);
	}

	public void AddOnTurnEndAction (UnityAction action)
	{
		m_onTurnEnd.AddListener (action);
	}

	public void CharacterKilled (Character deadCharacter)
	{
		// The dead character passed in is not used; the whole roster is re-checked instead.
		if (!this.AreAllChractersDead ())
			return;
		Game.Get ().PlayerDefeated (this);
	}

	public int GetMaxDamage ()
	{
		return m_maxDamage;
	}

	public void SetLastFlicked (GameObject lastFlicked)
	{
		m_lastFlicked = lastFlicked;
	}

	public bool IsLastFlicked (GameObject gameObject)
	{
		return m_lastFlicked == gameObject;
	}
}
