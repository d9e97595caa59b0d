/*
 * Burns a target that has health and a rigidbody. Update deals m_fireDamage m_rateOfDamage times
 * per second, kicks the body with an impulse whenever it moves slower than m_minMovmentSpeed, and
 * keeps the fire sound looping until removal. Several OnFireEffect components can sit on one
 * target but share one lifetime visual, which the newest one claims from the others or creates.
 * The component destroys itself once its target is gone.
 */
using UnityEngine;

public class OnFireEffect : DurationEffect
{
    public AudioClip m_onFireSound;

    [Header("On Fire")]
    public int m_fireDamage = 1;
    public float m_rateOfDamage = 3.0f;
    public float m_minMovmentSpeed = 3.0f;
    public float m_speedBoostIntensity = 50.0f;

    [Header("Bounce Settings")]
    public float m_bounceTime = 0.2f;

    private float m_elapsedTime;
    private float m_damageFrequency;

    private Rigidbody2D m_targetRigidBody;
    private HealthComponent m_targetHealth;

    protected override bool CanTarget()
    {
        if (m_target.GetComponent<HealthComponent>() == null)
        {
            return false;
        }

        if (m_target.GetComponent<Rigidbody2D>() == null)
        {
            return false;
        }

        return base.CanTarget();
    }

    protected override void OnApplyEffect()
    {
        if (m_target == null)
        {
            // Destroy(this) removes only this component, not its game object.
            Destroy(this);
            return;
        }

        m_targetHealth = m_target.GetComponent<HealthComponent>();
        m_targetRigidBody = m_target.GetComponent<Rigidbody2D>();

        m_damageFrequency = 1.0f / m_rateOfDamage;
        // Starting the elapsed time at one full interval makes the first Update deal damage at
        // once; a rate of 3 gives an interval of about 0.333 seconds.
        m_elapsedTime = m_damageFrequency;
    }

    protected override void OnRemoveEffect()
    {
        AudioManager.Get().EndLoopingAudio(gameObject, m_onFireSound, false, 0.6f);
    }

    protected override void OnApplyEffectVisuals()
    {
        if (m_onApplyVFXPrefab != null)
        {
            // All visuals are anchored to the first VFX target, so m_vfxTargets must hold at least
            // one entry.
            Vector3 vfxPos = m_vfxTargets[0].transform.position + m_onApplyVFXPrefab.transform.position;
            Quaternion vfxRot = m_vfxTargets[0].transform.rotation * m_onApplyVFXPrefab.transform.rotation;
            GameObject newVfx = Instantiate(m_onApplyVFXPrefab, vfxPos, vfxRot, m_vfxTargets[0].transform);

            if (m_scaleVFXToTarget)
            {
                newVfx.transform.localScale = newVfx.transform.parent.localScale;
            }
        }

        if (m_target == null)
        {
            return;
        }

        //ONLY CREATE ONE LIFETIME EFFECT BETWEEN ALL CURRENT ONFIREEFFECT COMPONENTS!!!!
        if (m_lifetimeVFXPrefab != null)
        {
            // Each OnFireEffect found on the target or its children drops its reference to the
            // shared lifetime visual, so only this one will manage it.
            OnFireEffect[] onFireEffects = m_target.GetComponentsInChildren<OnFireEffect>();

            foreach (OnFireEffect effect in onFireEffects)
            {
                effect.m_lifetimeVFX.Clear();
            }

            BounceAnimation[] bounceAnims = m_target.GetComponentsInChildren<BounceAnimation>();

            foreach (BounceAnimation bounce in bounceAnims)
            {
                // Only instantiated bounce objects named BurnButtBounce(Clone) are taken over;
                // each is adopted as this effect's lifetime visual and has its repeating
                // overridden.
                if(bounce.name != "BurnButtBounce(Clone)")
                {
                    continue;
                }

                m_lifetimeVFX.Add(bounce.gameObject);
                bounce.OverrideRepeating();
            }

            // A new lifetime visual is made only when no existing bounce object was adopted.
            if (m_lifetimeVFX.Count == 0)
            {
                Vector3 vfxPos = m_vfxTargets[0].transform.position + m_lifetimeVFXPrefab.transform.position;
                Quaternion vfxRot = m_vfxTargets[0].transform.rotation * m_lifetimeVFXPrefab.transform.rotation;
                GameObject newVfx = Instantiate(m_lifetimeVFXPrefab, vfxPos, vfxRot, m_vfxTargets[0].transform);
                m_lifetimeVFX.Add(newVfx);

                if (m_scaleVFXToTarget)
                {
                    newVfx.transform.localScale = newVfx.transform.parent.localScale;
                }
            }
        }
    }

    protected override void OnRemoveEffectVisuals()
    {
        if (m_lifetimeVFX.Count != 0)
        {
            GameObject lifetimeVFX = m_lifetimeVFX[0];

            // A lifetime visual that was already destroyed is simply forgotten.
            if (lifetimeVFX == null)
            {
                m_lifetimeVFX.Clear();
            }
            else
            {
                BounceAnimation bounceAnim = lifetimeVFX.GetComponent<BounceAnimation>();

                if (bounceAnim == null)
                {
                    m_lifetimeVFX.Clear();
                    Destroy(lifetimeVFX);
                }
                else
                {
                    // A bounce animation is not destroyed here; it is told to stop repeating and
                    // stays in the list.
                    bounceAnim.StopRepeating();
                }
            }
        }

        if (m_onRemoveVFXPrefab != null)
        {
            Vector3 vfxPos = m_vfxTargets[0].transform.position + m_onRemoveVFXPrefab.transform.position;
            Quaternion vfxRot = m_vfxTargets[0].transform.rotation * m_onRemoveVFXPrefab.transform.rotation;
            GameObject newVfx = Instantiate(m_onRemoveVFXPrefab, vfxPos, vfxRot, m_vfxTargets[0].transform);

            if (m_scaleVFXToTarget)
            {
                newVfx.transform.localScale = newVfx.transform.parent.localScale;
            }
        }
    }

    private void Update()
    {
        if (m_target == null)
        {
            Destroy(this);
            return;
        }

        m_elapsedTime += Time.deltaTime;
        if (m_elapsedTime >= m_damageFrequency)
        {
            // Subtracting the interval keeps leftover time: with 0.4 elapsed and a 0.333 interval,
            // 0.067 carries over. At most one hit lands per frame.
            m_elapsedTime -= m_damageFrequency;
            m_targetHealth.Damage(m_fireDamage, gameObject, true, false);
        }

        float currentSpeed = m_targetRigidBody.velocity.magnitude;
        if (currentSpeed < m_minMovmentSpeed)
        {
            // Below the game's puck moving threshold the body is treated as stopped and pushed in
            // a random direction; otherwise it is pushed along its current heading.
            if (currentSpeed < Game.Get().puckMovingThreshold)
            {
                // Multiplying by mass makes the impulse produce the same change in velocity
                // whatever the body's mass, here up to about 0.71 times m_speedBoostIntensity.
                m_targetRigidBody.AddForce(new Vector2(Random.value - 0.5f, Random.value - 0.5f) * Random.value * m_speedBoostIntensity * m_targetRigidBody.mass, ForceMode2D.Impulse);
            }
            else
            {
                m_targetRigidBody.AddForce(m_targetRigidBody.velocity.normalized * Random.value * m_speedBoostIntensity * m_targetRigidBody.mass, ForceMode2D.Impulse);
            }
        }

        // The looping sound is requested every frame while burning.
        AudioManager.Get().StartLoopingAudio(gameObject, m_onFireSound, 0.5f, true);
    }

    public override bool IsBuff()
    {
        return false;
    }
}
