namespace Prilerel

{
    /// <summary>
    /// Edge state of an input across frames.
    /// </summary>
    public enum PressState
    {
        NONE,
        NEW_PRESS,
        HELD,
        RELEASED,

        // Names the callers read for the same states.
        None = NONE,
        NEW = NEW_PRESS,
        Pressed = NEW_PRESS,
        Start = NEW_PRESS,
        Held = HELD,
        Hold = HELD,
        Released = RELEASED
    }
}
