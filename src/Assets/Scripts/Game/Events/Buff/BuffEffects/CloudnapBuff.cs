/*
 * Grants a limited number of cloudnaps. They are triggered by the owner's own hits (damage dealt
 * or enemy collision, chosen by m_dealDamageFirst) and by enemies that attack the owner. The other
 * character is lifted away with CloudnappedBuff, or gets CloudnapFailedBuff if it is too large.
 * Listeners are registered in Start and removed in OnRemoveEffect, which also destroys this
 * object. Each success counts toward m_numEnemiesToCloudnap and can push the owner forward.
 */
using UnityEngine;

public class CloudnapBuff : DurationEffect
{
    [Header("Cloudnap Effects")]
    public int m_numEnemiesToCloudnap;
    public bool m_dealDamageFirst;
    public bool m_affectsLargerEnemies;
    public float m_speedBoostPerCloudnap;
    public CloudnappedBuff m_cloudnappedBuff;
    public CloudnapFailedBuff m_cloudnappedFailedBuff;
    
    private GameEventResponder m_cloudnapResponder;
    private int m_numEnemiesCloudnapped;

    /// <summary>
    /// Listeners go on the parent's responder; OnRemoveEffect picks the event to stop from
    /// m_dealDamageFirst, mirroring the choice made here.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_cloudnapResponder);

        if (m_dealDamageFirst) {
            m_cloudnapResponder.StartListening(GameEventTrigger.OnDamageDealt, TriggerCloudnappingInYourTurn);
        } else {
            m_cloudnapResponder.StartListening(GameEventTrigger.OnCollideWithEnemy, TriggerCloudnappingInYourTurn);
        }
        m_cloudnapResponder.StartListening(GameEventTrigger.OnHitByAttack, TriggerCloudnappingInEnemyTurn);
    }

    private void TriggerCloudnappingInYourTurn(GameObject source, GameEventArgs args)
    {
        GameObject enemy = null;
        args.GetValue("target", ref enemy);
        if (enemy != null) {
            AttemptCloudnapping(enemy);
        }
    }

    private void TriggerCloudnappingInEnemyTurn(GameObject source, GameEventArgs args)
    {
        GameObject enemy = null;
        args.GetValue("attacker", ref enemy);

        // An attack whose attacker is the owner itself is ignored.
        if (enemy == transform.parent.gameObject) {
            return;
        }
        
        if (enemy != null) {
            AttemptCloudnapping(enemy);
        }
    }

    private void AttemptCloudnapping(GameObject enemy)
    {
        // Example: with a cap of 2, the second success removes the effect; with a cap of 0 nothing
        // is ever cloudnapped.
        if (m_numEnemiesCloudnapped >= m_numEnemiesToCloudnap) {
            return;
        }

        HealthComponent health = enemy.GetComponent<HealthComponent>();
        if (health == null || health.currentHealth <= 0) {
            return;
        }

        // Immunity is given before the character and size checks, so a target that ends up with
        // the failed buff is made immune as well.
        health.GiveTemporaryImmunity();

        Character character = enemy.GetComponent<Character>();
        if (character == null) {
            return;
        }

        // 1.5 is half of 3  (size of enemy)
        if (!m_affectsLargerEnemies)
        {
            // A scale x above 1.51 counts as large; failed attempts apply their own buff and do
            // not count toward the cap.
            if (enemy.transform.localScale.x > 1.51f)
            {
                m_cloudnappedFailedBuff.ApplyToTarget(character.gameObject, m_source);
                return;
            }
        }

        m_cloudnappedBuff.ApplyToTarget(character.gameObject, m_source);
        m_numEnemiesCloudnapped++;

        if (m_speedBoostPerCloudnap > 0) {
            Rigidbody2D rb = transform.parent.GetComponent<Rigidbody2D>();
            // Force goes along the current direction of travel; a zero velocity normalizes to
            // zero, so a stationary owner gets no push.
            rb.AddForce(rb.velocity.normalized * m_speedBoostPerCloudnap);
        }

        if (m_numEnemiesCloudnapped == m_numEnemiesToCloudnap) {
            RemoveEffect();
        }
    }
   
    protected override void OnApplyEffect()
    {        
    }

    protected override void OnRemoveEffect()
    {
        if (m_cloudnapResponder != null) {
            if (m_dealDamageFirst) {
                m_cloudnapResponder.StopListening(GameEventTrigger.OnDamageDealt, TriggerCloudnappingInYourTurn);
            } else {
                m_cloudnapResponder.StopListening(GameEventTrigger.OnCollideWithEnemy, TriggerCloudnappingInYourTurn);
            }
            m_cloudnapResponder.StopListening(GameEventTrigger.OnHitByAttack, TriggerCloudnappingInEnemyTurn);
        }

        Destroy(gameObject);
    }

    public override bool IsBuff()
    {
        return true;
    }
}
