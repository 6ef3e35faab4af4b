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
        RELEASED
    }
}
