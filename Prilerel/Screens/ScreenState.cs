/*
 * Four screen states in order. TransitionOn is 0, so it is the default.
 */
namespace Prilerel.Screens
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
