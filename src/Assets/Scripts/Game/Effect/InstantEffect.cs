/*
 * Base for effects with nothing to undo: removal, removal visuals and the post-apply hook are all
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class InstantEffect : Effect
{
    protected override void OnRemoveEffect()
    {
    }

    protected override void OnRemoveEffectVisuals()
    {        
    }

    protected override void OnApplyEffectComplete()
    {
    }
}
