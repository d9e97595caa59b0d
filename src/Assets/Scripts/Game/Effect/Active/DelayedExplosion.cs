/*
 * Counts down a bomb on its parent object. It flashes the parent slowly, then quickly, and removes
 * itself when time runs out, when the parent collides, or when TestImmediateCollision finds a hit.
 * Removal spawns the explosion prefab under the room at the chosen m_explosionPosition and then
 * kills the parent's health, so every trigger path only has to set the position and call
 * RemoveEffect. An armed SuicideOnMoved on the parent starts the timer at the end of the slow
 * phase.
 */
using UnityEngine;

public class DelayedExplosion : DurationEffect
{
    [Header("Delayed Explosion")]
    public float m_slowFlashDuration;
    public float m_fullFlashDuration;
    public float m_slowFlashLength;
    public float m_quickFlashLength;
    public GameObject m_explosionEffectPrefab;
    public bool m_explodeOnCollide = true;

    private HealthComponent m_health;
    private GameEventResponder m_collideResponder;
    private FlashTarget m_flashTarget;
    private CircleCollider2D m_circleCollider;
    private GameObject m_explosionEffect;
    private Vector3 m_explosionPosition;
    /// <summary>
    /// Seconds elapsed since the effect began, advanced in Update; it may start at
    /// m_slowFlashDuration instead of zero.
    /// </summary>
    private float m_duration;
    private bool     m_flashOn;

    /// <summary>
    /// The explosion instance created during removal; null until the effect has been removed with a
    /// live health component.
    /// </summary>
    public GameObject explosionEffect
    {
        get { return m_explosionEffect; }
    }

    protected override void OnApplyEffect()
    {
        if (transform.parent == null)
        {
            return;
        }

        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_health);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_flashTarget);
        Utility.GetRequiredComponent(transform.parent.gameObject, ref m_circleCollider);

        SuicideOnMoved suicideMechanic = transform.parent.GetComponent<SuicideOnMoved>();
        if (suicideMechanic != null && suicideMechanic.IsArmed())
        {
            m_duration = m_slowFlashDuration;
        }

        if (m_explodeOnCollide)
        {
            Utility.GetRequiredComponent(transform.parent.gameObject, ref m_collideResponder);
            m_collideResponder.StartListening(GameEventTrigger.OnCollide, OnCollide);
        }
    }

    /// <summary>
    /// Sweeps the parent's collider circle one unit along direction against the hero, enemy, wall
    /// and terrain layers, skipping triggers, the parent itself and ignore. A remaining hit places
    /// the explosion halfway between the two transforms and removes the effect.
    /// </summary>
    public void TestImmediateCollision(Vector3 direction, GameObject ignore)
    {
        int mask = LayerMask.GetMask(new string[]
        {
            "Hero",
            "Enemy",
            "Wall",
            "Terrain"
        });

        RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.parent.position, m_circleCollider.radius, direction, 1.0f, mask);

        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider.isTrigger)
            {
                continue;
            }

            if (hit.collider.gameObject == transform.parent.gameObject)
            {
                continue;
            }

            if (hit.collider.gameObject == ignore)
            {
                continue;
            }

            m_explosionPosition = (transform.parent.position + hit.collider.transform.position) * 0.5f;
            RemoveEffect();
        }
    }

    
    private void Update()
    {
        m_duration += Time.deltaTime;

        bool flash = m_flashOn;
        
        if (m_duration < m_slowFlashDuration)
        {
            // Flash is on during even-numbered intervals: with m_slowFlashLength 0.5, at 0.7
            // seconds floor(1.4) is 1, so it is off.
            flash = Mathf.Floor(m_duration / m_slowFlashLength) % 2.0f == 0.0f;
        }
        else if (m_duration < m_fullFlashDuration)
        {
            flash = Mathf.Floor((m_duration - m_slowFlashDuration) / m_quickFlashLength) % 2.0f == 0.0f;
        }
        else
        {
            // Past the full duration the bomb detonates where the parent now stands.
            m_explosionPosition = transform.parent.position;
            RemoveEffect();
            return;
        }

        // The flash state is only sent to the target when it changes, not every frame.
        if (flash != m_flashOn)
        {
            m_flashTarget.Flash(flash);
            m_flashOn = flash;
        }
    }

    protected override void OnRemoveEffect()
    {
        if (m_explodeOnCollide && m_collideResponder != null)
        {
            m_collideResponder.StopListening(GameEventTrigger.OnCollide, OnCollide);
        }
        
        if (transform.parent == null)
        {
            return;
        }

        if (m_health != null)
        {
            m_health.SetIsImmortal(false);

            Vector3 position = m_explosionPosition + m_explosionEffectPrefab.transform.position;
            m_explosionEffect = Instantiate(m_explosionEffectPrefab, position, m_explosionEffectPrefab.transform.rotation, Room.Get().transform);
            m_health.Kill();
        }
    }

    public override bool IsBuff()
    {
        return false;
    }

    private void OnCollide(GameObject sender, GameEventArgs args)
    {
        Vector2 collision = Vector2.zero;
        args.GetValue("contact", ref collision);
        m_explosionPosition = new Vector3(collision.x, collision.y, 0.0f);
        RemoveEffect();
    }
}
