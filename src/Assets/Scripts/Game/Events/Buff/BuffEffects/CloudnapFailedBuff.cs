/*
 * Plays out a failed cloudnap. On apply the parent is stopped and removed from play, then Update
 * lifts it along negative z until it reaches m_cloudnappedMaxRise. RemoveEffect then starts a
 * coroutine that drops it back to z 0, shakes the camera, returns the character to play and
 * destroys this object. The landing sound plays from OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class CloudnapFailedBuff : DurationEffect
{
    [Header("CloudnapFailedBuff Effects")]
    public float m_cloudnappedRiseRate = 5;
    public float m_cloudnappedFallRate = 15;
    public float m_cloudnappedMaxRise = 2.0f;

    public AudioClip m_onApplySFX;
    public AudioClip m_onLandOnBoardSFX;

    private float m_riseTime = 0f;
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
            // X = A * sin(Bt) + t
            m_riseTime += Time.deltaTime;
            // Height follows 0.525 * (sin(2.5 * yT) + yT), a steady climb with a sine wobble.
            // Example: a rise rate of 5 after 0.2 s gives yT 1 and a height of about 0.84; with
            // the defaults the height passes 2 near yT 2.93, a little under 0.6 s.
            float yT = m_cloudnappedRiseRate * m_riseTime;
            float yPos = 0.525f * (Mathf.Sin(yT * 2.5f) + yT);
            transform.parent.position = new Vector3(transform.parent.position.x, transform.parent.position.y, -yPos);
            if (transform.parent.position.z <= -m_cloudnappedMaxRise)
            {
                m_isRising = false;
                RemoveEffect();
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
   
    protected override void OnApplyEffect()
    {
        Character character = transform.parent.GetComponent<Character>();
        if (character != null) {
            Rigidbody2D rb = transform.parent.GetComponent<Rigidbody2D>();
            if (rb != null) {
                rb.velocity = Vector3.zero;
            }
            character.RemoveFromPlay();
        }
    }

    protected override void OnRemoveEffect()
    {

    }

    /// <summary>
    /// Overrides the base removal so the parent falls back before cleanup; the coroutine can only
    /// start while this component is active and enabled.
    /// </summary>
    protected override void RemoveEffect()
    {
        RemoveListener();
        if (isActiveAndEnabled)
        {
            StartCoroutine(FallBackToBoard());
        }
    }


    private IEnumerator FallBackToBoard()
    {
        // Negative z is height above the board; the line after the loop snaps z to exactly 0,
        // since the last step can overshoot.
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
        if(character != null)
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
