/*
 * Attaches a shield object to its parent character. While active, a joint on the shield connects
 * to the parent's rigidbody, and the parent's health redirects damage to the shield's health.
 * Whenever the shield ignores damage, the parent gets temporary immunity, and if the event names a
 * source with health, that source receives the electricity effect. Removal disconnects the joint,
 * ends the redirection and grants one more temporary immunity. A shield on the wrong side's layer
 * for its parent's owner destroys itself at start.
 */
using UnityEngine;

public class SpiritShieldBuff : ComplexDurationEffect
{
    [Header("Shield Effects")]
    public InstantEffect m_electricityEffect;

    private Spawnable m_spawnable;
    private GameEventResponder m_shieldResponder;
    private Joint2D m_joint;
    private Rigidbody2D m_parentRigidbody;
    private HealthComponent m_healthComponent;
    private HealthComponent m_shieldHealthComponent;

    // Use this for initialization
    protected override void Start()
    {
        // All components are fetched before base.Start runs; OnApplyEffect relies on the joint,
        // the parent rigidbody and both health components.
        Utility.GetRequiredComponent(gameObject, ref m_spawnable);
        Utility.GetRequiredComponent(gameObject, ref m_shieldResponder);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_parentRigidbody);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_healthComponent);
        Utility.GetRequiredComponent(gameObject, ref m_shieldHealthComponent);

        m_joint = GetComponent<Joint2D>();
        
        base.Start();

        m_shieldResponder.StartListening(GameEventTrigger.OnDamageIgnored, OnDamageIgnored);

        // A hero shield on an enemy-owned character, or an enemy shield on a human-owned one, is
        // destroyed; the listener added above is removed in OnDestroy.
        if (gameObject.layer == LayerMask.NameToLayer("HeroShield") && transform.parent.GetComponent<Character>().owner == Game.Get().enemyPlayer)
        {
            Destroy(gameObject);
        }

        if (gameObject.layer == LayerMask.NameToLayer("EnemyShield") && transform.parent.GetComponent<Character>().owner == Game.Get().humanPlayer)
        {
            Destroy(gameObject);
        }
    }

    private void OnDamageIgnored(GameObject source, GameEventArgs args)
    {
        GiveTemporaryImmunity();

        if (args == null)
        {
            return;
        }

        GameObject projectileSource = null;
        // The projectile's source is read from the event arguments; if it is absent,
        // projectileSource stays null and no electricity is applied.
        args.GetValue("source", ref projectileSource);

        if (m_electricityEffect != null && projectileSource != null)
        {
            HealthComponent healthComponent = projectileSource.GetComponent<HealthComponent>();

            if (healthComponent != null)
            {
                m_electricityEffect.ApplyToTarget(projectileSource, source);
            }
        }
    }

    private void GiveTemporaryImmunity()
    {
        HealthComponent health = transform.parent.GetComponent<HealthComponent>();

        if (health != null)
        {
            health.GiveTemporaryImmunity();
        }
    }

    protected override void OnApplyEffect()
    {
        if (m_joint != null)
        {
            m_joint.connectedBody = m_parentRigidbody;
        }

        m_healthComponent.AddDamageRedirection(m_shieldHealthComponent);
    }

    protected override void OnRemoveEffect()
    {
        if (m_joint != null)
        {
            m_joint.connectedBody = null;
        }

        m_healthComponent.RemoveDamageRedirection(m_shieldHealthComponent);

        GiveTemporaryImmunity();
    }

    public override bool IsBuff()
    {
        return true;
    }

    protected void FixedUpdate()
    {
        
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(m_shieldResponder != null)
        {
            m_shieldResponder.StopListening(GameEventTrigger.OnDamageIgnored, OnDamageIgnored);
        }
    }
}
