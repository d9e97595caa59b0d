/*
 * Kills its own object once it has been moved fast enough. FixedUpdate arms it when the
 * rigidbody's speed reaches m_minimumSpeedRequired, and the kill happens either at once
 * (m_instant) or on the next OnStopMoving event. A threshold below 0.001 arms it from Start, so
 * any stop triggers it.
 */
using UnityEngine;

public class SuicideOnMoved : MonoBehaviour {

    public float m_minimumSpeedRequired;
    public bool m_instant;

    private Rigidbody2D m_rigidBody;
    private HealthComponent m_health;
    private GameEventResponder m_responder;
    private float m_minimumSpeedRequiredSquared;
    private bool m_armed = false;

    public bool IsArmed() { return m_armed; }

    // Use this for initialization
    void Start () {

        Utility.GetRequiredComponent(gameObject, ref m_rigidBody, string.Empty);
        Utility.GetRequiredComponent(gameObject, ref m_health, string.Empty);
        Utility.GetRequiredComponent(gameObject, ref m_responder, string.Empty);

        if (m_minimumSpeedRequired < 0.001f) {
            m_armed = true;
            m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        }
        else
        {
            // The threshold is squared so FixedUpdate can compare it against sqrMagnitude without
            // a square root; a threshold of 2 becomes 4.
            m_minimumSpeedRequiredSquared = m_minimumSpeedRequired * m_minimumSpeedRequired;
        }
	}

    private void FixedUpdate() {

        // Ignore this logic when its already armed
        if (m_armed) {
            // Once armed, speed no longer matters, so later frames cannot subscribe a second time
            // or deal the damage again.
            return;
        }

        if (m_rigidBody.velocity.sqrMagnitude >= m_minimumSpeedRequiredSquared)
        {
            m_armed = true;

            if (m_instant) {
                m_health.Damage(m_health.currentHealth, null, false, true);
            }
            else {
                m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);
            }
        }
    }

    private void OnStopMoving(GameObject source, GameEventArgs args)
    {
        if (m_armed)
        {
            m_health.Damage(m_health.currentHealth, null, false, true);
            m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        }
    }

    private void OnDestroy()
    {
        if (m_responder != null) {
            m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        }
    }
}
