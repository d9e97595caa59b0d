/*
 * Abstract duration effect whose immunity check always returns false; applying it only logs an
 * error, and removing it does nothing.
 */
using UnityEngine;

public abstract class EffectImmunity : DurationEffect
{
    protected EffectImmunity()
    {
    }

    public bool IsImmuneTo(Effect effect)
    {
        return false;
    }

    protected override void OnApplyEffect()
    {
        Debug.LogError("Attempted to use an incomplete class: EffectImmunity!");
    }

    protected override void OnRemoveEffect()
    {
    }
}
