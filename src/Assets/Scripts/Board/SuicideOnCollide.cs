/*
 * Kills its own object when something strikes it hard enough. On each OnCollide event from its
 * GameEventResponder, it looks up the striking object's FlickAttack and compares the hit speed
 * with m_minimumForceRequired.
 */
using UnityEngine;

public class SuicideOnCollide : MonoBehaviour {

    public float m_minimumForceRequired;
    private Rigidbody2D m_rigidBody;
    private HealthComponent m_health;
    private GameEventResponder m_responder;

    // Use this for initialization
    void Start () {

        Utility.GetRequiredComponent(gameObject, ref m_rigidBody, string.Empty);
        Utility.GetRequiredComponent(gameObject, ref m_health, string.Empty);
        Utility.GetRequiredComponent(gameObject, ref m_responder, string.Empty);

        m_responder.StartListening(GameEventTrigger.OnCollide, OnCollide);
	}

    private void OnCollide(GameObject source, GameEventArgs args) {

        // If not hit from monster, return off
        GameObject initiator = null;
        // The colliding object arrives under the "target" key. Events without it, or from objects
        // lacking a FlickAttack, are ignored.
        args.GetValue("target", ref initiator);
        if (initiator == null) {
            return;
        }

        FlickAttack attack = initiator.GetComponent<FlickAttack>();
        if (attack == null)
        {
            return;
        }

        if (attack.GetHitVelocityMagnitude() >= m_minimumForceRequired) {
            // Deals damage equal to current health, then unsubscribes so a later collision cannot
            // repeat it.
            m_health.Damage(m_health.currentHealth, null, false, true);
            m_responder.StopListening(GameEventTrigger.OnCollide, OnCollide);

            DelayedExplosion explosion = GetComponentInChildren<DelayedExplosion>();
            if (explosion != null) {
                // The direction runs from the striker toward this object.
                explosion.TestImmediateCollision((transform.position - initiator.transform.position).normalized, initiator);
            }
        }
    }

    private void OnDestroy()
    {
        if (m_responder != null) {
            m_responder.StopListening(GameEventTrigger.OnCollide, OnCollide);
        }
    }
}
