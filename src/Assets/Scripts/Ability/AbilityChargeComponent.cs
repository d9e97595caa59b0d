/*
 * Accumulates a character's ability charge from gameplay events and reports it as a 0–1 fraction.
 * Start fetches the responder, health and flick attack components and subscribes the handlers. The
 * damage, heal, buff, kill and turn-start handlers each turn their event into an amount and pass
 * it to IncreaseCharge. IncreaseCharge caps the charge at m_chargeMax, raises OnChargeChanged, and
 * raises OnChargeComplete when the cap is reached. OnActivate empties the charge so it can fill
 * again, and OnDestroy removes the subscriptions that Start added.
 */
using UnityEngine;
using UnityEngine.Events;

public class AbilityChargeComponent : MonoBehaviour
{
    private GameEventResponder m_responder = null;
    private HealthComponent m_health = null;
    private FlickAttack m_attack = null;

    /// <summary>
    /// Current charge, capped at m_chargeMax by IncreaseCharge and reset to 0 by OnActivate.
    /// </summary>
    private float m_charge = 0.0f;

    [Tooltip("Every time your charge reaches this number you can use your activate ability.")]
    public float m_chargeMax = 100.0f;

    [Tooltip("Health lost is treated as a 0-1 scale of max health.  So 20% health lost will mean 0.2 x m_chargeFromHealthLost charge is gained.")]
    public float m_chargeFromHealthLost = 50.0f;

    [Tooltip("Damage dealt is treated as a 0-1 scale of max damage.  So 100% of max damage for a hit will mean 1.0 x m_chargeFromDamageDealt charge is gained.")]
    public float m_chargeFromDamageDealt = 10.0f;

    [Tooltip("The amount of charge you gain at the start of your turn.")]
    public float m_chargeFromStartPlayerTurn = 25.0f;

    [Tooltip("Health healed is treated as a 0-1 scale of max heal.  So a character who was only 5 health down healed by a max health 15 heal would mean 0.333 x m_chargeFromHealAlly charge is gained.")]
    public float m_chargeFromHealAlly = 0.0f;

    [Tooltip("A flat rate awarded each time the character buffs an ally with a passive ability.")]
    public float m_chargeFromBuffAlly = 0.0f;

    [Tooltip("A flat rate awarded each time the character kills an enemy.")]
    public float m_chargeFromKillEnemy = 0.0f;

    public float chargeMax
    {
        get
        {
            return m_chargeMax;
        }
        // Changes only the threshold; m_charge is not adjusted here.
        set
        {
            m_chargeMax = value;
        }
    }

    public float chargeCurrent
    {
        get
        {
            return m_charge;
        }
    }

    private void Start()
    {
        Utility.GetRequiredComponent(gameObject, ref m_responder);
        Utility.GetRequiredComponent(gameObject, ref m_health);
        Utility.GetRequiredComponent(gameObject, ref m_attack);

        m_responder.StartListening(GameEventTrigger.OnActivate, OnActivate);
        m_responder.StartListening(GameEventTrigger.OnDamageTaken, OnDamageTaken);
        m_responder.StartListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);
        // Turn starts come from the static broadcaster rather than this object's responder, so
        // each listening instance gains charge on every turn start.
        GameEventBroadcaster.StartListening(GameEventTrigger.OnStartPlayerTurn, OnStartPlayerTurn);

        // The optional sources are subscribed only when their rate is positive, and OnDestroy
        // applies the same checks when unsubscribing, so the pairs stay matched only while these
        // rates keep their Start values.
        if(m_chargeFromHealAlly > 0.0f)
        {
            m_responder.StartListening(GameEventTrigger.OnHealAlly, OnHealAlly);
        }
        if(m_chargeFromBuffAlly > 0.0f)
        {
            m_responder.StartListening(GameEventTrigger.OnBuffAlly, OnBuffAlly);
        }
        if(m_chargeFromKillEnemy > 0.0f)
        {
            m_responder.StartListening(GameEventTrigger.OnKillEnemy, OnKillEnemy);
        }
    }

    private void OnActivate(GameObject source, GameEventArgs args)
    {
        m_charge = 0.0f;

        GameEventArgs eventArgs = new GameEventArgs();
        // Listeners get the same 0–1 chargePercent key that IncreaseCharge sends.
        eventArgs.Add("chargePercent", 0.0f);
        m_responder.TriggerEvent(GameEventTrigger.OnChargeChanged, gameObject, eventArgs);
    }

    private void OnDamageTaken(GameObject source, GameEventArgs args)
    {
        int damage = 0;
        args.GetValue<int>("damage", ref damage);

        // Damage is taken as a fraction of max health and clamped, so a hit larger than max health
        // counts as 1. Example: max health 50 and damage 10 give 0.2, which at the default rate of
        // 50 adds 10 charge.
        float healthLost = Mathf.Clamp((float)damage / (float)m_health.maxHealth, 0.0f, 1.0f);
        IncreaseCharge(healthLost * m_chargeFromHealthLost);
    }

    private void OnDamageDealt(GameObject source, GameEventArgs args)
    {
        int damage = 0;
        args.GetValue<int>("damage", ref damage);

        // Damage is scaled against the flick attack's max damage, so a hit at or above max damage
        // gives the full m_chargeFromDamageDealt.
        float healthLost = Mathf.Clamp((float)damage / (float)m_attack.maxDamage, 0.0f, 1.0f);
        IncreaseCharge(healthLost * m_chargeFromDamageDealt);
    }

    private void OnStartPlayerTurn(GameObject source, GameEventArgs args)
    {
        IncreaseCharge(m_chargeFromStartPlayerTurn);
    }

    private void OnHealAlly(GameObject source, GameEventArgs args)
    {
        int healAmount = 0;
        int maxHealAmount = 0;
        args.GetValue<int>("heal", ref healAmount);
        args.GetValue<int>("maxHeal", ref maxHealAmount);

        // Example: a heal of 5 out of a possible 15 gives 0.333 of m_chargeFromHealAlly.
        float healPercent = Mathf.Clamp((float)healAmount / (float)maxHealAmount, 0.0f, 1.0f);
        IncreaseCharge(healPercent * m_chargeFromHealAlly);
    }

    private void OnBuffAlly(GameObject source, GameEventArgs args)
    {
        IncreaseCharge(m_chargeFromBuffAlly);
    }

    private void OnKillEnemy(GameObject source, GameEventArgs args)
    {
        IncreaseCharge(m_chargeFromKillEnemy);
    }

    private void OnDestroy()
    {
        // Removed outside the null check because this subscription goes through the static
        // broadcaster, not m_responder.
        GameEventBroadcaster.StopListening(GameEventTrigger.OnStartPlayerTurn, OnStartPlayerTurn);

        if(m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.OnActivate, OnActivate);
            m_responder.StopListening(GameEventTrigger.OnDamageTaken, OnDamageTaken);
            m_responder.StopListening(GameEventTrigger.OnDamageDealt, OnDamageDealt);
            if (m_chargeFromHealAlly > 0.0f)
            {
                m_responder.StopListening(GameEventTrigger.OnHealAlly, OnHealAlly);
            }
            if (m_chargeFromBuffAlly > 0.0f)
            {
                m_responder.StopListening(GameEventTrigger.OnBuffAlly, OnBuffAlly);
            }
            if (m_chargeFromKillEnemy > 0.0f)
            {
                m_responder.StopListening(GameEventTrigger.OnKillEnemy, OnKillEnemy);
            }
        }
    }

    /// <summary>
    /// percent is a fraction of the cap: 0.25 with a cap of 100 adds 25.
    /// </summary>
    public void IncreaseChargeByPercentMax(float percent)
    {
        IncreaseCharge(percent * chargeMax);
    }

    public void IncreaseCharge(float amount)
    {
        // Once full, further gains are ignored and no events fire, so OnChargeComplete is raised
        // only on the call that reaches the cap.
        if(m_charge >= m_chargeMax)
        {
            return;
        }

        FlickController flickController = GetComponent<FlickController>();
        if(flickController != null && flickController.HasQueuedFlickAction())
        {
            // Don't charge up while a flick is mid-air!
            return;
        }

        bool chargeComplete = false;

        // Overshoot is discarded: a charge of 90 plus 25 with a cap of 100 ends at 100 and marks
        // the charge complete.
        m_charge += amount;
        if(m_charge >= m_chargeMax)
        {
            m_charge = m_chargeMax;
            chargeComplete = true;
        }

        GameEventArgs eventArgs = new GameEventArgs();
        eventArgs.Add("chargePercent", GetChargePercent());
        // OnChargeChanged is raised before OnChargeComplete, and both carry the same arguments.
        m_responder.TriggerEvent(GameEventTrigger.OnChargeChanged, gameObject, eventArgs);

        if(chargeComplete)
        {
            m_responder.TriggerEvent(GameEventTrigger.OnChargeComplete, gameObject, eventArgs);
        }
    }

    public bool IsCharging()
    {
        return m_charge < m_chargeMax;
    }

    public bool IsFullyCharged()
    {
        return m_charge >= m_chargeMax;
    }

    /// <summary>
    /// Returns a fraction, not a percentage: 25 out of 100 gives 0.25.
    /// </summary>
    public float GetChargePercent()
    {
        return m_charge / m_chargeMax;
    }

    // This method will round m_chargeMax, so this can be called multiple times
    public void ScaleMaxCharge(float multiplier)
    {
        // Multipliers compound: a cap of 100 scaled by 1.1 twice becomes 110, then 121.
        m_chargeMax = (Mathf.Round(m_chargeMax * multiplier));
    }
}
