namespace Prilerel.Screens.Menu
{
    public enum XboxButtonType
    {
        A,
        B,
        X,
        Y,
        RightBumper,
        LeftBumper,
        BothBumpers,
        RightTrigger,
        LeftTrigger,
        BothTriggers
    }
}
