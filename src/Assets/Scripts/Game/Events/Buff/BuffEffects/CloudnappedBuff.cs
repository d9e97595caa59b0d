/*
 * Carries a character off the top of the screen and later drops it back. Applying stops the
 * parent, raises OnColliderDisable and removes it from play. Update then moves it along negative z
 * until it is above the screen, dealing lightning damage once on the way. End triggers count down
 * its life, and at zero RemoveEffect raises OnColliderEnable and starts the fall. The fall lands
 * at z 0, shakes the camera, returns the character to play and destroys this object.
 */
using UnityEngine;
using System.Collections;

public class CloudnappedBuff : DurationEffect
{
    [Header("CloudnappedBuff Effects")]
    public float m_cloudnappedRiseRate = 5;
    public float m_cloudnappedFallRate = 15;

    public AudioClip m_onApplySFX;
    public AudioClip m_onLandOnBoardSFX;
    public int m_lightningDamage;
    public GameObject m_lightningVisualEffectPrefab;

    private bool m_isRising = true;

    protected override void Start()
    {
        base.Start();
        if (m_onApplySFX != null)
        {
            AudioManager.PlaySoundWithPitchShift(m_onApplySFX, 1.0f, 1.0f);
        }
    }

    void Update()
    {
        if (m_isRising) {
            // The rise is linear: m_cloudnappedRiseRate world units per second toward negative z.
            transform.parent.position = new Vector3(transform.parent.position.x, transform.parent.position.y, transform.parent.position.z - m_cloudnappedRiseRate * Time.deltaTime);

            Vector2 screenPosition = (Vector2)Camera.main.WorldToScreenPoint(transform.parent.position);
            // Lightning fires once, when the parent's screen y reaches 80% of the screen height;
            // on a 1080 pixel tall screen that is 864. m_lightningDamage is then zeroed, so later
            // frames skip this block.
            if(m_lightningDamage > 0 && screenPosition.y >= Screen.height * 0.8f)
            {
                if (m_lightningVisualEffectPrefab != null)
                {
                    Instantiate(m_lightningVisualEffectPrefab, transform.parent.position + m_lightningVisualEffectPrefab.transform.position, m_lightningVisualEffectPrefab.transform.localRotation, Room.Get().transform);
                }

                HealthComponent targetHealth = transform.parent.GetComponent<HealthComponent>();
                if (targetHealth != null)
                {
                    targetHealth.Damage(m_lightningDamage, null, true, false);
                }
                m_lightningDamage = 0;
            }
            // Rising stops once the parent is 5% above the top edge, and the parent stays there
            // until removal.
            if (screenPosition.y >= Screen.height * 1.05f)
            {
                m_isRising = false;
            }
        }
    }

    protected override void OnDestroy()
    {
        if (m_onLandOnBoardSFX != null)
        {
            AudioManager.PlaySound(m_onLandOnBoardSFX, 1.0f);
        }
    }

    private void OnTurnEnd(GameObject source, GameEventArgs args)
    {
        OnTriggerEndCondition(source, args);
    }

    protected override void OnApplyEffect()
    {        
        Character character = transform.parent.GetComponent<Character>();
        if (character != null) {
            Rigidbody2D rb = transform.parent.GetComponent<Rigidbody2D>();
            if (rb != null) {
                rb.velocity = Vector3.zero;
            }
            GameEventResponder gameEventResponder = transform.parent.GetComponent<GameEventResponder>();
            if(gameEventResponder != null)
            {
                gameEventResponder.TriggerEvent(GameEventTrigger.OnColliderDisable, gameEventResponder.gameObject);
            }
            character.RemoveFromPlay();
        }
    }

    public override void OnTriggerEndCondition(GameObject sender, GameEventArgs args = null)
    {
        // With m_senderMustBeSource set, triggers from anyone other than the applier do not count
        // down life.
        if (m_senderMustBeSource && sender != m_source)
        {
            return;
        }

        DecrementLife();
        if (m_lifeCountDown <= 0)
        {
            RemoveListener();
            RemoveEffect();
        }
    }

    protected override void OnRemoveEffect()
    {

    }
    protected override void RemoveEffect()
    {
        RemoveListener();
        GameEventResponder gameEventResponder = transform.parent.GetComponent<GameEventResponder>();
        if (gameEventResponder != null)
        {
            gameEventResponder.TriggerEvent(GameEventTrigger.OnColliderEnable, null);
        }
        // The fall coroutine, and with it ReturnToPlay, only runs while this component is active
        // and enabled.
        if (isActiveAndEnabled)
        {
            StartCoroutine(FallBackToBoard());
        }
    }

    private IEnumerator FallBackToBoard()
    {
        while (transform.parent.position.z < 0)
        {
            transform.parent.position += new Vector3(0, 0, m_cloudnappedFallRate * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        transform.parent.position = new Vector3(transform.parent.position.x, transform.parent.position.y, 0f);

        GameObject mainCamera = GameObject.FindWithTag("MainCamera");
        mainCamera.GetComponent<Animator>().Play("CameraShake", -1, 0f);

        OnRemoveEffect();
        OnRemoveEffectVisuals();
        Character character = transform.parent.GetComponent<Character>();
        if (character != null)
        {
            character.ReturnToPlay();
        }
        Destroy(gameObject);
    }

    public override bool IsBuff()
    {
        return false;
    }
}
