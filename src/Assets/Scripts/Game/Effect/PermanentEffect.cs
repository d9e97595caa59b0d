/*
 * Adds nothing to OngoingEffect and has no end-trigger countdown; removal comes through
 * Effect.OnDestroy.
 */
using UnityEngine;

public abstract class PermanentEffect : OngoingEffect
{    
}
