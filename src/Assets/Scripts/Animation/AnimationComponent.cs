/*
 * Shared base for the animation components. It holds the easing choice, the loop and reverse
 * flags, timing and a completion event, and decides what happens when a run ends. A subclass
 * overrides PlayAnimation to do the motion, then either calls EndAnimation itself or starts Wait
 * so that EndAnimation runs after a delay. EndAnimation restarts the run when looping, destroys
 * the object, or raises the completion event. GetEasingFunction is a static helper that maps a
 * progress value through the selected curve, so it can be called without an instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class AnimationComponent : MonoBehaviour
{
    [Header("Base Animation Settings")]

    public EasingFunctions.EasingMethod m_easingFunction;
    public EasingFunctions.EasingType m_easingType;


    public bool m_loopAnimation;

    /// <summary>
    /// Tells a subclass how to read its destination value. In this document's AnimationQueue,
    /// Absolute destinations are left unscaled, RelativeAdditive ones are multiplied by an
    /// intensity and RelativeFactor ones are scaled around one. AbsoluteUIPosition matches neither
    /// of those branches, so it is left unscaled as well.
    /// </summary>
    public enum TransformType
    {
        Absolute,
        RelativeAdditive,
        RelativeFactor,
        AbsoluteUIPosition
    };

    public TransformType m_transformType;

    public bool m_reverseAnimation;
    [HideInInspector]
    public bool m_currentlyReversingAnimation;

    public bool m_isCurrentlyAnimating;

    [Header("Animation Complete Event")]
    public UnityEvent m_onAnimationComplete;
    /// <summary>
    /// When true, the completion event is raised from OnDestroy instead of from EndAnimation. The
    /// event then fires on destruction, including when other code destroys the object first.
    /// </summary>
    public bool m_destroyObjectOnAnimationEnd = true;
    public bool m_playAnimationOnStart = true;
    public float m_animationTime = 2f;

    /// <summary>
    /// Raises the completion event on any destruction while m_destroyObjectOnAnimationEnd is set.
    /// This is how listeners hear about the end on the destroy path of EndAnimation.
    /// </summary>
    void OnDestroy()
    {
        if (m_onAnimationComplete != null && m_destroyObjectOnAnimationEnd)
            m_onAnimationComplete.Invoke();
    }

    /// <summary>
    /// Picks exactly one of three outcomes. A looping run replays at once and never raises the
    /// event. Otherwise the object is destroyed, and the event comes from OnDestroy. If destruction
    /// is off, the event is invoked here directly.
    /// </summary>
    public void EndAnimation()
    {
        m_isCurrentlyAnimating = false;

        if (m_loopAnimation)
        {
            m_currentlyReversingAnimation = false;
            // PlayAnimation is virtual, so the concrete subclass's override is what runs here.
            PlayAnimation();
        }
        else if(m_destroyObjectOnAnimationEnd)
            Destroy(gameObject);
        else if (m_onAnimationComplete != null)
            m_onAnimationComplete.Invoke();
    }

    /// <summary>
    /// Empty on the base class, so a bare AnimationComponent does nothing when played.
    /// </summary>
    virtual public void PlayAnimation()
    {
        
    }
    
    /// <summary>
    /// Coroutine helper for subclasses. It waits the given seconds of scaled game time and then
    /// runs the end logic; started with m_animationTime at its default of 2, the run ends two
    /// seconds later.
    /// </summary>
    public IEnumerator Wait(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);

        EndAnimation();
    }

    /// <summary>
    /// Maps a progress value k through the chosen curve and direction. Linear returns k untouched.
    /// Every other listed method creates a fresh instance of its easing class and calls In, Out or
    /// InOut, falling back to In when the type is none of those three.
    /// </summary>
    public static float GetEasingFunction(float k, EasingFunctions.EasingMethod easingFunction, EasingFunctions.EasingType easingType)
    {
        switch (easingFunction)
        {
            case EasingFunctions.EasingMethod.Linear:
                return k;

            case EasingFunctions.EasingMethod.Quadratic:
                var quadratic = new EasingFunctions.Quadratic();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return quadratic.In(k);

                    case EasingFunctions.EasingType.Out:
                        return quadratic.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return quadratic.InOut(k);

                    default:
                        return quadratic.In(k);
                }

            case EasingFunctions.EasingMethod.Cubic:
                var cubic = new EasingFunctions.Cubic();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return cubic.In(k);

                    case EasingFunctions.EasingType.Out:
                        return cubic.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return cubic.InOut(k);

                    default:
                        return cubic.In(k);
                }

            case EasingFunctions.EasingMethod.Quartic:
                var quartic = new EasingFunctions.Quartic();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return quartic.In(k);

                    case EasingFunctions.EasingType.Out:
                        return quartic.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return quartic.InOut(k);

                    default:
                        return quartic.In(k);
                }


            case EasingFunctions.EasingMethod.Quintic:
                var quintic = new EasingFunctions.Quintic();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return quintic.In(k);

                    case EasingFunctions.EasingType.Out:
                        return quintic.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return quintic.InOut(k);

                    default:
                        return quintic.In(k);
                }


            case EasingFunctions.EasingMethod.Exponential:
                var exponential = new EasingFunctions.Exponential();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return exponential.In(k);

                    case EasingFunctions.EasingType.Out:
                        return exponential.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return exponential.InOut(k);

                    default:
                        return exponential.In(k);
                }


            case EasingFunctions.EasingMethod.Sinusoidal:
                var sinusoidal = new EasingFunctions.Sinusoidal();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return sinusoidal.In(k);

                    case EasingFunctions.EasingType.Out:
                        return sinusoidal.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return sinusoidal.InOut(k);

                    default:
                        return sinusoidal.In(k);
                }


            case EasingFunctions.EasingMethod.Circular:
                var circular = new EasingFunctions.Circular();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return circular.In(k);

                    case EasingFunctions.EasingType.Out:
                        return circular.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return circular.InOut(k);

                    default:
                        return circular.In(k);
                }


            case EasingFunctions.EasingMethod.Elastic:
                var elastic = new EasingFunctions.Elastic();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return elastic.In(k);

                    case EasingFunctions.EasingType.Out:
                        return elastic.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return elastic.InOut(k);

                    default:
                        return elastic.In(k);
                }


            case EasingFunctions.EasingMethod.Back:
                var back = new EasingFunctions.Back();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return back.In(k);

                    case EasingFunctions.EasingType.Out:
                        return back.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return back.InOut(k);

                    default:
                        return back.In(k);
                }


            case EasingFunctions.EasingMethod.Bounce:
                var bounce = new EasingFunctions.Bounce();

                switch (easingType)
                {
                    case EasingFunctions.EasingType.In:
                        return bounce.In(k);

                    case EasingFunctions.EasingType.Out:
                        return bounce.Out(k);

                    case EasingFunctions.EasingType.InOut:
                        return bounce.InOut(k);

                    default:
                        return bounce.In(k);
                }
        }

        // Reached only for a method value not handled above. Returning k unchanged makes an
        // unrecognised curve behave as linear.
        return k;
    }
}
