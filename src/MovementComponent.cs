/*
 * Checks the Rigidbody2D every physics step and turns speed crossing the game's threshold into
 * OnStartMoving and OnStopMoving events. It keeps the game's count of moving pucks through
 * PuckStartedMoving and PuckStoppedMoving and requests an end-of-turn check on every stop.
 * ExpectMovement covers launches that produce no motion, death or destruction flushes a pending
 * stop, and collisions are forwarded as OnCollide events.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MovementComponent : MonoBehaviour 
{
    private GameEventResponder m_responder;
    private Rigidbody2D m_rigidbody;
    private Vector3 m_lastVelocity = Vector3.zero;
    private bool m_wasMoving = false;
    private bool m_isDead = false;
    private int m_expectMovementInUpdates = -1;

	public bool m_countsInPucksMovingTotal = true;

    public AudioSource m_movementAudioSource;

    /// <summary>
    /// This is static, so all instances share it; each Start rewrites it from Game.
    /// </summary>
    private static float puckMovingThresholdSquared;

	private void Start () 
	{
        Utility.GetRequiredComponent(gameObject, ref m_responder);
        Utility.GetRequiredComponent(gameObject, ref m_rigidbody);

        puckMovingThresholdSquared = Game.Get().puckMovingThresholdSquared;
		
        // hook up our events
        m_responder.StartListening(GameEventTrigger.OnDeath, OnDeath);

        if (m_movementAudioSource == null)
        {
            try
            {
                m_movementAudioSource = GetComponent<AudioSource>();
            }
            catch
            {
                return;
            }
        }
	}

    private void FixedUpdate()
    {
        if (m_isDead)
            return;

        // Comparing squared magnitude avoids a square root.
        bool isMoving = m_rigidbody.velocity.sqrMagnitude > puckMovingThresholdSquared;

        if (m_expectMovementInUpdates >= 0)
        {
            // stop expecting movement once we detect it
            if(isMoving)
            {
                m_expectMovementInUpdates = -1;
            }
            // decrement the update count, and trigger the 
            // "started moving" and "stopped moving" events if needed
            else
            {
                // ExpectMovement sets 2, and two still updates go 2→1→0. A start/stop pair then
                // fires so the turn can still end. Any detected motion cancels this instead.
                m_expectMovementInUpdates--;
                if (m_expectMovementInUpdates == 0)
                {
                    StartedMoving();
                    StoppedMoving();
                    m_expectMovementInUpdates = -1;
                }
            }
        }
        
        // dealing with detecing the changes in motion
        if (isMoving)
        {
            if (!m_wasMoving)
                StartedMoving();
        }
        else if(m_wasMoving)
        {
            StoppedMoving();
        }

        // remember the velocity, if we stopped moving we need it later
        m_lastVelocity = m_rigidbody.velocity;

        // remember whether or not we were moving, for next frame processing
        m_wasMoving = isMoving;
    }

    public void StartedMoving()
    {
        GameEventArgs eventArgs = new GameEventArgs();
        eventArgs.Add("velocity", m_rigidbody.velocity);


		if (m_countsInPucksMovingTotal)
			Game.Get().PuckStartedMoving();
		
		m_responder.TriggerEvent(GameEventTrigger.OnStartMoving, gameObject, eventArgs);		
    }

    public void StoppedMoving()
    {
        GameEventArgs eventArgs = new GameEventArgs();
        eventArgs.Add("velocity", m_lastVelocity);
        eventArgs.Add("fromDeath", false);

		if (m_countsInPucksMovingTotal)
        {
			Game.Get().PuckStoppedMoving();
        }

		m_responder.TriggerEvent(GameEventTrigger.OnStopMoving, gameObject, eventArgs);

        if (m_movementAudioSource != null)
        {
            m_movementAudioSource.Stop();
        }

        Game.Get().RegisterCheckForEndOfTurn();
    }

    public bool IsStationary()
	{
		bool isMoving = true;

		// This is the same as returning !m_wasMoving.
		return m_wasMoving != isMoving;
	}

    public void OnDeath(GameObject source, GameEventArgs args)
    {
        m_isDead = true;

        // If the object is moving when it dies, a stop fires so the moving-puck count is
        // decremented.
        if (!IsStationary())
            StoppedMoving();

		if (m_responder != null)
		{
			m_responder.StopListening(GameEventTrigger.OnDeath, OnDeath);
		}
    }

    private void OnDestroy()
    {
        // Covers destruction that was never preceded by an OnDeath event.
        if(!m_isDead)
            OnDeath(null, null);
    }

	public void ExpectMovement()
	{
		m_expectMovementInUpdates = 2;
	}

    private void OnCollisionEnter2D(Collision2D collision)
    {
        GameEventArgs args = new GameEventArgs();
        args.Add("target", collision.gameObject);
        // Uses the first contact point only.
        args.Add("contact", collision.contacts[0].point);
        m_responder.TriggerEvent(GameEventTrigger.OnCollide, gameObject, args);

    }
}
