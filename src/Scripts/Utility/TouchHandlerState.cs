/*
 * Carries a touch's start, duration, and the handled and blocked flags.
 */
using UnityEngine;

public class TouchHandlerState
{
    public Vector2 startPosition;
    public float duration;
    public bool handled;
    public bool blocked;
}
