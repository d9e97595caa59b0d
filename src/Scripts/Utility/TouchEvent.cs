/// <summary>
/// Eleven touch event kinds, numbered 0 (Down) to 10 (Released) in declaration order.
/// </summary>
public enum TouchEvent
{
    Down,
    Up,
    Tapped,
    Held,
    HeldOver,
    Dragged,
    DragEnd,
    Entered,
    Left,
    Hover,
    Released
}
