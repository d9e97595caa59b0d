/*
 * Relays OnDamageIgnored events from this object's responder to the responder on its parent,
 * passing the original source and arguments unchanged, so hits ignored by this projectile shield
 * reach the parent shield's handlers. The object must have a parent when Start runs.
 */
using UnityEngine;

public class SpiritProjectileShield : MonoBehaviour
{
    private GameEventResponder m_projectileShieldresponder;
    private GameEventResponder m_mainShieldResponder;

    
    protected void Start()
    {
        Utility.GetRequiredComponent(gameObject, ref m_projectileShieldresponder);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_mainShieldResponder);

        m_projectileShieldresponder.StartListening(GameEventTrigger.OnDamageIgnored, OnDamageIgnored);
    }

    private void OnDamageIgnored(GameObject source, GameEventArgs args)
    {
        m_mainShieldResponder.TriggerEvent(GameEventTrigger.OnDamageIgnored, source, args);
    }

    protected void OnDestroy()
    {
        if(m_projectileShieldresponder != null)
        {
            m_projectileShieldresponder.StopListening(GameEventTrigger.OnDamageIgnored, OnDamageIgnored);
        }
    }
}
