/// <summary>
/// LightfootAbility: Gives the owner a free move after a flick that didn't touch (or hit too hard) other characters
/// </summary>
using UnityEngine;

/// <summary>
/// Flow between handlers: OnFlick arms the free move, and any disallowed collision or heavy melee
/// hit during that move disarms it. OnStopMoving then grants the move by calling Unexhaust while
/// the per-turn budget lasts.
/// </summary>
public class LightfootAbility : MonoBehaviour
{
	public bool m_firstTurnOnly;
	public bool m_allowedToTouchAllies;
	public bool m_allowedToTouchEnemies;
	/// <summary>
	/// The limit is inclusive: with 3, a melee hit of 3 keeps the free move and a hit of 4 cancels
	/// it.
	/// </summary>
	public int m_allowedToHitEnemiesThisMuch;
	public int m_maxFreeMovesPerTurn = 1;

	private AbilityComponent m_ability;
	private Character m_abilityCharacter;
	private GameEventResponder m_responder;
	/// <summary>
	/// Counts down once per flicked stop, whether or not a free move was granted, and is refilled
	/// at each turn start.
	/// </summary>
	private int m_movesLeftThisTurn;
	private bool m_isFlicked;
	private bool m_allowLightfootEffect;

	//Called when the object is initialized
	private void Start()
	{
		Utility.GetRequiredComponent<AbilityComponent>(gameObject, ref m_ability);
		// The Character and the responder are read from the parent, so this component must sit on
		// a child object of the character.
		Utility.GetRequiredComponent<Character>(transform.parent.gameObject, ref m_abilityCharacter);
		Utility.GetRequiredComponent<GameEventResponder>(transform.parent.gameObject, ref m_responder);

		m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);
		// The collision cancellers are registered only for the kinds of contact that are not
		// allowed, while OnDestroy unregisters both kinds either way.
		if(!m_allowedToTouchAllies)
			m_responder.StartListening(GameEventTrigger.OnCollideWithAlly, DisallowFreeMove);
		if(!m_allowedToTouchEnemies)
			m_responder.StartListening(GameEventTrigger.OnCollideWithEnemy, DisallowFreeMove);
		// Always registered, because a zero or positive hit threshold is checked per hit instead.
		m_responder.StartListening(GameEventTrigger.OnDealMeleeDamage, DisallowFreeMoveConditional);
		m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
		GameEventBroadcaster.StartListening(GameEventTrigger.OnStartTurn, OnStartTurn);
		// With m_firstTurnOnly set, the component removes itself after the first player turn ends.
		if(m_firstTurnOnly)
			GameEventBroadcaster.StartListening(GameEventTrigger.OnEndPlayerTurn, OnEndPlayerTurn);

		m_movesLeftThisTurn = m_maxFreeMovesPerTurn;
	}

	private void OnDestroy()
	{
		// A null responder means Start did not get far enough to register anything, so there is
		// nothing to remove.
		if(m_responder == null)
			return;

		m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
		m_responder.StopListening(GameEventTrigger.OnCollideWithAlly, DisallowFreeMove);
		m_responder.StopListening(GameEventTrigger.OnCollideWithEnemy, DisallowFreeMove);
		m_responder.StopListening(GameEventTrigger.OnDealMeleeDamage, DisallowFreeMoveConditional);
		m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
		GameEventBroadcaster.StopListening(GameEventTrigger.OnStartTurn, OnStartTurn);
		GameEventBroadcaster.StopListening(GameEventTrigger.OnEndPlayerTurn, OnEndPlayerTurn);
	}

	private void OnFlick(GameObject source, GameEventArgs args)
	{
		// Both flags are set on every flick, so each move starts allowed until a collision or hit
		// clears m_allowLightfootEffect.
		m_allowLightfootEffect = true;
		m_isFlicked = true;
	}

	//Touching a disallowed character cancels the free move
	private void DisallowFreeMove(GameObject source, GameEventArgs args)
	{
		m_allowLightfootEffect = false;
	}

	//Hitting an enemy too hard cancels the free move
	private void DisallowFreeMoveConditional(GameObject source, GameEventArgs args)
	{
		int damage = 0;
		args.GetValue("damage", ref damage);

		// A missing "damage" value leaves damage at 0, which never cancels unless the threshold is
		// negative.
		if(damage > m_allowedToHitEnemiesThisMuch)
			m_allowLightfootEffect = false;
	}

	private void OnStopMoving(GameObject source, GameEventArgs args)
	{
		// Stops that did not follow this character's flick are ignored and do not use up the
		// budget.
		if(!m_isFlicked)
			return;

		// With a budget of 1, the first clean flicked stop sees 1 > 0 and unexhausts, leaving 0,
		// so a second flick that turn grants nothing.
		if(m_allowLightfootEffect && m_movesLeftThisTurn > 0)
		{
			m_abilityCharacter.Unexhaust();
		}

		m_allowLightfootEffect = false;
		m_isFlicked = false;
		// The decrement also runs when the move was cancelled, so a disallowed flick still uses
		// one of the turn's allowance.
		m_movesLeftThisTurn--;
	}

	private void OnStartTurn(GameObject source, GameEventArgs args)
	{
		m_movesLeftThisTurn = m_maxFreeMovesPerTurn;
	}

	private void OnEndPlayerTurn(GameObject source, GameEventArgs args)
	{
		// Removes only this component; its OnDestroy then drops every listener.
		Destroy(this);
	}
}
