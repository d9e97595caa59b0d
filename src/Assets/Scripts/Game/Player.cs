using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
	public int m_playerId;
	public Color m_colour;
	public string m_turnString;
	private int m_maxDamage;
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
		if (this.m_characters.Contains (character))
			return;
		this.m_characters.Add (character);
		FlickAttack component = ((Component) character).GetComponent<FlickAttack> ();
		if (!((UnityEngine.Object) component != (UnityEngine.Object) null) || component.damage <= this.m_maxDamage)
			return;
		this.m_maxDamage = component.damage;
	}

	public bool IsPlayersTurn ()
	{
		return (UnityEngine.Object)this == (UnityEngine.Object) Game.Get ().currentPlayer;
	}

	public void RemoveCharacter (Character character)
	{
		this.m_characters.Remove (character);
		Game instance = Game.Get ();
		if ((UnityEngine.Object) instance != (UnityEngine.Object) null)
		{
			instance.RegisterCheckForEndOfGame ();
			instance.RegisterCheckForEndOfTurn ();
		}
	}

	public bool AreAllCharactersExhausted ()
	{
		foreach (Character character in this.m_characters)
		{
			if ((UnityEngine.Object) character == (UnityEngine.Object) null || character.IsDead () || !character.IsInPlay ())
				continue;
			if (!character.isExhausted || character.exhaustPending)
				return false;
		}
		return true;
	}

	public bool AreAllChractersDead ()
	{
		foreach (Character character in this.m_characters)
		{
			if (!character.IsDead ())
				return false;
		}
		if ((UnityEngine.Object) this != (UnityEngine.Object) Game.Get ().humanPlayer)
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
		GameObject gameObject = GameObject.Find ("TurnInfo");
		if ((bool) (Object) gameObject)
		{
			Text component = gameObject.GetComponent<Text> ();
			component.text = this.m_turnString;
			((Graphic) component).color = this.m_colour;
		}
		Game instance = Game.Get ();
		if (instance.HasFirstTurnStarted ())
		{
			foreach (Character character in this.m_characters)
				character.Unexhaust ();
		}
		if (!instance.HasFirstTurnStarted ())
		{
			instance.SetFirstTurnStarted ();
			GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartFirstTurn, null, null);
		}
		GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartTurn, null, null);
		int index = instance.m_currentPlayerIndex;
		switch (index)
		{
			case 0:
				GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartPlayerTurn, null, null);
				break;
			case 1:
				GameEventBroadcaster.Broadcast (GameEventTrigger.OnStartEnemyTurn, null, null);
				break;
		}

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
