/*
 * A trap that kills any object with a HealthComponent inside its trigger. It then turns its
 * collider solid and plays a rise animation with a sound. When TrapUpFinishAnimate runs, the trap
 * resets at once if AlwaysActive or if a reset came during the rise; otherwise it holds a waiting
 * pose. ResetOnPuckStopped and ResetOnTurnEnd reset on a global event, and NeverReset stays up.
 * TrapDownFinishAnimate turns the collider back into a trigger so the trap can fire again.
 */
using UnityEngine;

public class InstantKillHole : MonoBehaviour
{
    public enum TrapTypes
    {
        AlwaysActive,
        ResetOnPuckStopped,
        ResetOnTurnEnd,
        NeverReset,
    };

    public TrapTypes m_deathTrapType;
    public AudioClip m_springActivateSound;

    private bool m_trapIsUp;
    private bool m_currentlyAnimating;
    private bool m_waitingForAnimationEnd;

    /// <summary>
    /// Angle in degrees measured clockwise from +y, 0 to 360. Atan2(x, y) is negative for x &lt; 0,
    /// so it is shifted by 360: (-1,0) gives -90 and returns 270, while (1,0) returns 90.
    /// </summary>
    public static float Vector2Angle(Vector2 v)
    {
 	    if (v.x < 0)
        {
            return 360 - (Mathf.Atan2(v.x, v.y)*Mathf.Rad2Deg * -1);
        }

        return Mathf.Atan2(v.x, v.y)*Mathf.Rad2Deg;
    }

    private void Start()
    {
        if (m_springActivateSound == null)
        {
            // Without an assigned clip, a shared clip is looked up by name.
            m_springActivateSound = AudioManager.Get().GetSharedAudioClip("AudioBooksSpringBoardZaldaliaEdit", false);
        }
    }

    private void OnTriggerStay2D(Collider2D collidedObject)
    {
        HealthComponent health = collidedObject.gameObject.GetComponent<HealthComponent>();
  
        if (health == null)
        {
            return;
        }

        health.Kill();

        // A solid collider gets no more trigger callbacks, so further kills wait until
        // TrapDownFinishAnimate makes it a trigger again.
        gameObject.GetComponent<Collider2D>().isTrigger = false;
        AudioManager.PlaySound(m_springActivateSound);
        ActivateTrapVisual();

        if (m_deathTrapType == TrapTypes.ResetOnPuckStopped)
        {
            GameEventBroadcaster.StartListening(GameEventTrigger.OnPucksStopped, ResetTrap);
        }
        else if (m_deathTrapType == TrapTypes.ResetOnTurnEnd)
        {
            GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, ResetTrap);
        }
    }

    private void ActivateTrapVisual()
    {
        m_trapIsUp = true;
        m_currentlyAnimating = true;

        Animator anim = gameObject.GetComponent<Animator>();
        anim.Play("DeathTrapUp");
    }

    public void TrapUpFinishAnimate()
    {
        m_currentlyAnimating = false;

        if (m_deathTrapType == TrapTypes.AlwaysActive)
        {
            ResetTrap();
            return;
        }

        // A reset that arrived during the rise was recorded, and is carried out now.
        if (m_waitingForAnimationEnd)
        {
            m_waitingForAnimationEnd = false;
            ResetTrap();
            return;
        }

        Animator anim = gameObject.GetComponent<Animator>();

        anim.CrossFade("DeathTrapWaiting", 0.1f);
    }

    public void TrapDownFinishAnimate()
    {
        gameObject.GetComponent<Collider2D>().isTrigger = true;
    }

    private void ResetTrap(GameObject sender = null, GameEventArgs eventArgs = null)
    {
        // During the rise the reset is only flagged here. m_trapIsUp is still true, though, so the
        // down cross-fade below also starts.
        if (m_currentlyAnimating)
        {
            m_waitingForAnimationEnd = true;
        }

        // m_trapIsUp keeps the down animation from being started twice.
        if (m_trapIsUp)
        {
            m_trapIsUp = false;
            Animator anim = gameObject.GetComponent<Animator>();

            anim.CrossFade("DeathTrapDown", 0.1f);
        }
    }
};
