/*
 * Runs one match between a human and an enemy player as a single shared instance. It counts moving
 * pucks, decides when a turn or the whole game may end, and drives a time-scale freeze after
 * impacts. Other components report puck motion, add or remove blockers and request checks by
 * setting flags. Update acts on at most one of those flags per frame. A turn ends only when the
 * current player is exhausted, no turn blockers remain and every body with a MovementComponent is
 * below the speed threshold. The game ends once PlayerDefeated has set a result, no game blockers
 * remain and all bodies are at rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using GameSparks.Core;


public class Game : MonoBehaviour
{
	[Header("Player Settings")]
	public Player m_human;
	public Player m_enemy;

	[Header("Turn State")]
	public int m_currentPlayerIndex = 0;
	public Player[] m_turnOrder;

	[Header("Game Settings")]
	public float m_puckMovingThreshold = 1f;
	public float m_characterLevelFactor= 1f;
	public float m_flickDeadZoneRadius= 1.5f;
	public float m_aimFlickTriggerDuration= 0.5f;
	public bool m_showAimArrowFeedback= false;
	public bool m_showAimDeadZoneFeedback= false;
	public bool m_showAimTargetReticuleFeedback= true;

	[Header("Death Pop Global Defaults")]
	public float m_deathPopForceMin= 10f;
	public float m_deathPopForceMax= 15f;
	public float m_deathPopScatterX= 25f;
	public float m_deathPopScatterY= 15f;
	public float m_deathPopSpinMin= 3f;
	public float m_deathPopSpinMax= 8f;
	public float m_deathPopCameraBias= .4f;

	[Header( "Prefabs" )]
	public EndGamePanel m_victoryPanel;
	public EndGamePanel m_defeatPanel;
	public GameObject m_gameCanvas;
	public GameOverBlocker m_gameOverTimeoutBlocker;

	public enum State
	{
		NotStarted,
		InProgress,
		GameOver
	}

	public enum Result
	{
		None,
		Defeated,
		Victorious
	}

	public enum FreezeMethod
	{
		Hard,
		Sine,
		EaseIn,
		EaseOut,
		ExtremeSlowMotion,
		SlowMotion
	}

	/// <summary>
	/// Objects that hold back the end of a turn or of the game. A List keeps duplicates and Remove
	/// drops only one occurrence, so an object added twice must be removed twice.
	/// </summary>
	private List<GameObject> m_blockingTurnOver= new List<GameObject>();
	private List<GameObject> m_blockingGameOver= new List<GameObject>();

	private State m_state;
	private Result m_result;

	private int m_numberOfTurns = 0;

	/// <summary>
	/// Raised by PuckStartedMoving and lowered by PuckStoppedMoving; arePucksMoving is true
	/// whenever it is non-zero.
	/// </summary>
	private int m_movingPucksCount = 0;
	private float m_puckMovingThresholdSquared = 0;
	private bool m_hasFirstTurnStarted = false;
	/// <summary>
	/// Set in NextPlayersTurn and cleared in StartFeedbackComplete, so CheckForEndOfTurn cannot end
	/// the same turn twice while end-of-turn feedback plays.
	/// </summary>
	private bool m_hasTurnEnded = false;

	/// <summary>
	/// Pending checks, each consumed by Update on a later frame rather than run at once.
	/// </summary>
	private bool m_checkStartOfFirstTurn = false;
	private bool m_checkEndOfTurn = false;
	private bool m_checkEndOfGame = false;

	/// <summary>
	/// Total and remaining length of the current freeze; their ratio drives the time-scale curve.
	/// </summary>
	private float m_freezeForSeconds= 0;
	private float m_freezeForSecondsRemaining= 0;
	FreezeMethod m_freezeMethod= FreezeMethod.EaseOut;

	/// <summary>
	/// Static, so it is shared by every instance and survives scene loads; ToggleFreezeMethod
	/// cycles it and GetFreezeMethod reads it.
	/// </summary>
	static FreezeMethod s_impactFreezeMethod= FreezeMethod.EaseOut;
	/// <summary>
	/// Set only for the duration of the calls to NextPlayersTurn and EndGame, so a call from
	/// anywhere else is refused with an error.
	/// </summary>
	static bool s_nextPlayerTurnSanityCheck= false;
	static bool s_gameOverSanityCheck= false;

	bool m_isCombatTextEnabled= true;
   
	/// <summary>
	/// Up points along negative Z and forward along positive Y, so the board lies in the XY plane.
	/// </summary>
	static Vector3 s_upAxis = new Vector3( 0f, 0f, -1f );
	static Vector3 s_downAxis = new Vector3( 0f, 0f, 1f );
	static Vector3 s_forwardAxis = new Vector3( 0f, 1f, 0f );
	static Vector3 s_backAxis = new Vector3( 0f, -1f, 0f );
	static Vector3 s_rightAxis = new Vector3( 1f, 0f, 0f );
	static Vector3 s_leftAxis = new Vector3( -1f, 0f, 0f );

	public static Vector3 UP_AXIS 		{ get { return s_upAxis; } }
	public static Vector3 DOWN_AXIS 	{ get { return s_downAxis; } }
	public static Vector3 FORWARD_AXIS 	{ get { return s_forwardAxis; } }
	public static Vector3 BACK_AXIS 	{ get { return s_backAxis; } }
	public static Vector3 RIGHT_AXIS 	{ get { return s_rightAxis; } }
	public static Vector3 LEFT_AXIS 	{ get { return s_leftAxis; } }

	public float puckMovingThresholdSquared	{ get { return m_puckMovingThresholdSquared; } }
	public float puckMovingThreshold		{ get { return m_puckMovingThreshold; } }


	/// <summary>
	/// Set by the first Game to run Awake; Get returns null before then.
	/// </summary>
	static Game s_instance;

	public static Game Get()
	{
		return s_instance;
	}

	public State state
	{
		get { return m_state;  }
		set { m_state = value; }
	}

	public Result result
	{
		get { return m_result; }
		set { m_result = value; }
	}

	public bool arePucksMoving
	{
		get { return m_movingPucksCount != 0; }
	}

	public Player currentPlayer
	{
		// Index 0 of m_turnOrder is treated as the human's turn and index 1 as the enemy's when a
		// turn ends.
		get { return m_turnOrder[ m_currentPlayerIndex ]; }
	}
	
	public Player enemyPlayer 
	{ 
		get { return m_enemy; }
	}

	public Player humanPlayer
	{ 
		get { return m_human; }
	}

	public int numberOfTurns
	{ 
		get { return m_numberOfTurns; }
	}

	public float flickDeadZoneRadius
	{
		get { return m_flickDeadZoneRadius; }
	}

	public float aimFlickTriggerDuration
	{
		get { return m_aimFlickTriggerDuration; }
	}

	public bool showAimArrowFeedback
	{
		get { return m_showAimArrowFeedback; }
	}

	public bool showAimDeadZoneFeedback
	{
		get { return m_showAimDeadZoneFeedback; }
	}

	public bool showAimTargetReticuleFeedback
	{
		get { return m_showAimTargetReticuleFeedback; }
	}

	public bool isCombatTextEnabled
	{
		get { return m_isCombatTextEnabled; }
	}


	#region Initilization

	void Awake()
	{
		// A second Game logs an error and leaves the first as the instance; its own threshold and
		// state are never set up.
		if( s_instance )
		{
			Debug.LogError( "You can't have 2 Game scripts acitve, please remove one" );
			return;
		}

		s_instance = this;
		m_puckMovingThresholdSquared = m_puckMovingThreshold * m_puckMovingThreshold;

		state = State.NotStarted;
	}

	// Use this for initialization
	void Start () 
	{
		// Creates the game canvas from the prefab, beside this object, only if none exists yet.
		if( GameCanvas.Get() == null )
		{
			GameObject gameCanvas = Instantiate( m_gameCanvas, this.transform.parent );
			gameCanvas.name = "GameCanvas";
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The freeze advances every frame, but only the first pending check runs. For example, if
		// end-of-turn and end-of-game are both pending, the turn check runs now and the game check
		// on the next frame.
		ProcessFreeze();

		if( m_checkStartOfFirstTurn )
		{
			m_checkStartOfFirstTurn = false;
			CheckForStartOfFirstTurn();
		}
		else if( m_checkEndOfTurn )
		{
			m_checkEndOfTurn = false;
			CheckForEndOfTurn();
		} 
		else if( m_checkEndOfGame )
		{
			m_checkEndOfGame = false;
			CheckForEndOfGame();
		}
	}

	public void DisableCombatText()
	{
		m_isCombatTextEnabled = false;		
	}
	public void EnableCombatText()
	{
		m_isCombatTextEnabled = true;		
	}

	#endregion Initilization


	#region Public Interface

	public void PuckStartedMoving()
	{
		m_movingPucksCount++;
	}

	/// <summary>
	/// When the last puck stops, the game-end check runs at once rather than being deferred. A
	/// negative count is only logged.
	/// </summary>
	public void PuckStoppedMoving()
	{		
		m_movingPucksCount--;

		if( m_movingPucksCount == 0 )
		{
			GameEventBroadcaster.Broadcast( GameEventTrigger.OnPucksStopped );
			CheckForEndOfGame();
		}
		
		if( m_movingPucksCount < 0 )
		{
			Debug.LogError( "Hmmmm, we shouldn't have -m_movingPucksCount, find out why this was called before PuckStartedMoving" );
		}
	}

	/// <summary>
	/// Searches the whole scene for Rigidbody2D components on every call and considers only those
	/// with a MovementComponent. With threshold 1, a velocity of (0.6, 0.6) gives a squared speed
	/// of 0.72, which counts as at rest; (1, 0.5) gives 1.25, which counts as moving.
	/// </summary>
	public bool AreAllBodiesAtRest()
	{
		Rigidbody2D[] bodies = FindObjectsOfType (typeof(Rigidbody2D)) as Rigidbody2D [];

		foreach( Rigidbody2D body in bodies )
		{
			if( body != null && body.GetComponent<MovementComponent>() != null )
			{
				if( body.velocity.SqrMagnitude() > m_puckMovingThresholdSquared )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The first turn is not started here; the request is picked up by the next Update, which waits
	/// for turn blockers to clear.
	/// </summary>
	public void StartGame()
	{
		state = State.InProgress;
		GameEventBroadcaster.Broadcast( GameEventTrigger.OnStartGame, this.gameObject );

		GameSparksManager gameSparksManager = GameSparksManager.Get();
		if( gameSparksManager != null )
		{			
			gameSparksManager.FireStartLevelAnalytics();
		}

		RegisterCheckForStartOfFirstTurn();
		EnableCombatText();
    }

	/// <summary>
	/// Runs only through CheckForEndOfGame. The GameOver check stops a second panel from appearing.
	/// A win unlocks room currentRoom + 1. Analytics are skipped with an error when no
	/// GameSparksManager is present.
	/// </summary>
	private void EndGame()
	{
		if( !s_gameOverSanityCheck )
		{
			Debug.LogError( "EndGame was called from Unity - DON'T DO THIS!" );
			return;
		}

		if( state == State.GameOver )
		{
			return;
		}

		state = State.GameOver;

        string winLoss= "Loss";
        EndGamePanel endGamePanel;
		if( result == Result.Victorious )
		{
			endGamePanel= Instantiate( m_victoryPanel, GameCanvas.Get().transform, false ); 
			endGamePanel.EndGameResult( result );

            PlayerInfo playerInfo = PlayerInfo.Get();
            playerInfo.UnlockRoom(playerInfo.currentRoom + 1);
            winLoss= "Win";
        }
        else
		{
			endGamePanel= Instantiate( m_defeatPanel, GameCanvas.Get().transform, false ); 
			endGamePanel.EndGameResult( result );
        }


        GameSparksManager gameSparksManager = GameSparksManager.Get();

        if (gameSparksManager == null)
        {
            Debug.LogError("Error: GameSparksManager not in scene");
            return;
        }
        gameSparksManager.FireEndLevelAnalytics(winLoss);
    }

	/// <summary>
	/// A human defeat always sets Defeated, even after a win was recorded. An enemy defeat after
	/// the human's leaves Defeated in place, so a draw counts as a loss. Every call spawns a
	/// timeout blocker and requests an end-of-game check, even for a player that is neither side.
	/// </summary>
	public void PlayerDefeated( Player defeated )
	{
		if( defeated == m_human )
		{
			m_result= Result.Defeated;
			GameEventBroadcaster.Broadcast( GameEventTrigger.OnDefeated );
		}
		else if( defeated == m_enemy && m_result == Result.Defeated )
		{
			// Result was already defeated, must have been a Draw
		}
		else if( defeated == m_enemy )
		{
			m_result= Result.Victorious;
			GameEventBroadcaster.Broadcast( GameEventTrigger.OnVictorious );
		}
		
		if( m_gameOverTimeoutBlocker != null )
		{
			Instantiate( m_gameOverTimeoutBlocker );
		}

		RegisterCheckForEndOfGame();
	}

	#endregion Public Interface


	#region Private Events

	public void RegisterCheckForEndOfTurn()
	{
		m_checkEndOfTurn = true;
	}

	/// <summary>
	/// The error is only logged; the check is still requested.
	/// </summary>
	public void RegisterCheckForStartOfFirstTurn()
	{
		if( Game.Get().HasFirstTurnStarted() )
		{
			Debug.LogError( "Attempting to RegisterCheckForStartOfFirstTurn when we've already had the first turn!" );
		}

		m_checkStartOfFirstTurn = true;
	}

	private void CheckForEndOfTurn()
	{
		// The blocker count is read again after the Before events, because their listeners may add
		// turn blockers. In that case the turn waits until RemoveTurnBlocker empties the list and
		// requests this check again.
		if( !m_hasTurnEnded && currentPlayer.AreAllCharactersExhausted() && m_blockingTurnOver.Count == 0 && AreAllBodiesAtRest() )
		{
			if( currentPlayer == humanPlayer )
			{
				GameEventBroadcaster.Broadcast( GameEventTrigger.BeforeEndPlayerTurn, currentPlayer.gameObject );
			}
			else
			{
				GameEventBroadcaster.Broadcast( GameEventTrigger.BeforeEndEnemyTurn, currentPlayer.gameObject );
			}
			GameEventBroadcaster.Broadcast( GameEventTrigger.BeforeEndTurn, currentPlayer.gameObject );
			
			if( m_blockingTurnOver.Count == 0 )
			{
				s_nextPlayerTurnSanityCheck= true;
				NextPlayersTurn();
				s_nextPlayerTurnSanityCheck= false;
			}
		}
	}


	/// <summary>
	/// If blockers are present, RemoveTurnBlocker requests this check again once the last one is
	/// removed.
	/// </summary>
	private void CheckForStartOfFirstTurn()
	{
		if( m_blockingTurnOver.Count == 0 )
		{
			currentPlayer.StartTurn();
		}
	}

	private void NextPlayersTurn()
	{
		if( !s_nextPlayerTurnSanityCheck )
		{
			Debug.LogError( "NextPlayersTurn was called from Unity - DON'T DO THIS!" );
			return;
		}

		// If that check ends the game, state leaves InProgress and the turn is not ended.
		CheckForEndOfGame();

		if( state != State.InProgress )
		{
			return;
		}

		m_hasTurnEnded = true;
		currentPlayer.EndTurn();
		GameEventBroadcaster.Broadcast( GameEventTrigger.OnTurnEnd, currentPlayer.gameObject );

		if( m_currentPlayerIndex == 0 )
		{
            GameEventBroadcaster.Broadcast( GameEventTrigger.OnEndPlayerTurn );
            GameSparksManager gameSparksManager = GameSparksManager.Get();
            if (gameSparksManager != null)
            {
                gameSparksManager.FireEndTurnAnalytics();
            }
        }
        else if( m_currentPlayerIndex == 1 )
		{
			GameEventBroadcaster.Broadcast( GameEventTrigger.OnEndEnemyTurn );
		}
		else
		{
			Debug.LogError( "ERROR!  3rd player's turn!!!" );
		}
	}

	/// <summary>
	/// Called after end-of-turn feedback, and only then does play pass on. With two players, index
	/// 1 becomes (1 + 1) % 2 = 0.
	/// </summary>
	public void StartFeedbackComplete()
	{
		m_hasTurnEnded = false;
		m_numberOfTurns++;
		m_currentPlayerIndex = ( m_currentPlayerIndex + 1 ) % m_turnOrder.Length;
		currentPlayer.StartTurn();
	}

	#endregion Private Events


	#region Blockers

	public void AddTurnBlocker( GameObject gameObject )
	{
		m_blockingTurnOver.Add( gameObject );
	}

	/// <summary>
	/// Once the list is empty, either the end-of-turn check or the first-turn check is requested,
	/// depending on whether the first turn has started. Removing an object that was never added
	/// still triggers this when the list is empty.
	/// </summary>
	public void RemoveTurnBlocker( GameObject gameObject )
	{
		m_blockingTurnOver.Remove( gameObject );
		
		if( m_blockingTurnOver.Count == 0 )
		{
			if( this.HasFirstTurnStarted() )
			{
				this.RegisterCheckForEndOfTurn();
			}
			else
			{
				this.RegisterCheckForStartOfFirstTurn();
			}
		}
	}

	public bool IsCurrentlyTurnBlocking( GameObject gameObject )
	{
		return m_blockingTurnOver.Contains( gameObject );
	}
	
	public void SetFirstTurnStarted()
	{
		m_hasFirstTurnStarted= true;
	}

	public bool HasFirstTurnStarted()
	{
		return m_hasFirstTurnStarted;
	}

	public void AddGameBlocker( GameObject gameObject )
	{
		m_blockingGameOver.Add( gameObject );
	}

	/// <summary>
	/// An empty list requests the end-of-game check, which still needs a result and resting bodies.
	/// </summary>
	public void RemoveGameBlocker( GameObject gameObject )
	{
		m_blockingGameOver.Remove( gameObject );
		if( m_blockingGameOver.Count == 0 )
		{
			RegisterCheckForEndOfGame();
		}
	}

	public void RegisterCheckForEndOfGame()
	{
		m_checkEndOfGame = true;
	}

	private void CheckForEndOfGame()
	{
		// A result of None means nobody has been defeated, so the game cannot end even when
		// blockers are clear.
		if( m_blockingGameOver.Count == 0 && result != Result.None && AreAllBodiesAtRest() )
		{
			s_gameOverSanityCheck= true;
			EndGame();
			s_gameOverSanityCheck= false;
		}
	}

	#endregion Blockers


	#region Impact Freeze

    /// <summary>
    /// Cycles Hard, Sine, EaseIn, EaseOut and back to Hard. SlowMotion and ExtremeSlowMotion match
    /// no case and are left unchanged.
    /// </summary>
    public static void ToggleFreezeMethod()
    {
        switch (s_impactFreezeMethod)
        {
            case FreezeMethod.Hard:
                s_impactFreezeMethod = FreezeMethod.Sine;
                break;
            case FreezeMethod.Sine:
                s_impactFreezeMethod = FreezeMethod.EaseIn;
                break;
            case FreezeMethod.EaseIn:
                s_impactFreezeMethod = FreezeMethod.EaseOut;
                break;
            case FreezeMethod.EaseOut:
                s_impactFreezeMethod = FreezeMethod.Hard;
                break;
        }
    }

	public static string GetFreezeMethodString()
	{
		return s_impactFreezeMethod.ToString();
	}

	public static FreezeMethod GetFreezeMethod()
	{
		return s_impactFreezeMethod;
	}

    /// <summary>
    /// A request shorter than the time remaining is ignored; an equal or longer one restarts the
    /// freeze. For example, with 0.3 s left, a 0.2 s request is dropped and a 0.5 s request
    /// replaces the current freeze.
    /// </summary>
    public void FreezeForSeconds(float seconds, FreezeMethod freezeMethod)
    {
		if( seconds < m_freezeForSecondsRemaining )
		{
			return;
		}

        m_freezeForSeconds = seconds;
        m_freezeForSecondsRemaining = seconds;
        m_freezeMethod = freezeMethod;
    }

    /// <summary>
    /// Counts real time through unscaledDeltaTime, so the freeze still ends while timeScale is 0.
    /// Pause halts it. The ratio earlyInFreeze runs from 1 at the start to 0. Sine at a ratio of
    /// 0.5 gives 1 - sin(π/2) = 0, a full stop midway. EaseOut at a ratio of 0.5 gives sin(π/4) ≈
    /// 0.71.
    /// </summary>
    private void ProcessFreeze()
    {
		if( m_freezeForSecondsRemaining <= 0 || AppController.Get().IsPaused() )
        {
            return;
        }

		m_freezeForSecondsRemaining -= Time.unscaledDeltaTime;
        if( m_freezeForSecondsRemaining <= 0 )
        {
            // Time scale returns to exactly 1 whatever it was before the freeze.
            Time.timeScale = 1;
        }
        else
		{
			float earlyInFreeze= m_freezeForSecondsRemaining / m_freezeForSeconds;

            switch( m_freezeMethod )
            {
                case FreezeMethod.Hard:
                    Time.timeScale = 0;
                    break;
                case FreezeMethod.Sine:
					Time.timeScale= 1 - Mathf.Sin( earlyInFreeze * Mathf.PI );
                    break;
                case FreezeMethod.EaseIn:
					Time.timeScale = Mathf.Sin( ( 1 - earlyInFreeze ) * Mathf.PI * .5f );
                    break;
                case FreezeMethod.EaseOut:
					Time.timeScale = Mathf.Sin( earlyInFreeze * Mathf.PI * .5f );
                    break;
				case FreezeMethod.ExtremeSlowMotion:
					Time.timeScale = .01f;
					break;
				case FreezeMethod.SlowMotion:
					Time.timeScale = .18f;
					break;
            }
        }
    }

	#endregion Impact Freeze
}
