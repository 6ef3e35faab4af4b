/*
 * Names controller buttons and button pairs; every alias below DpadRight reuses an earlier value,
 * so DpadRight, at 10, stays the highest.
 */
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
        BothTriggers,
        DpadRight,

        // Names the screens use for the buttons above.
        XboxButtonA = A,
        XboxButtonB = B,
        XboxButtonX = X,
        XboxButtonY = Y,
        ButtonB = B,
        Button_B = B,
        /// <summary>
        /// A switch cannot list an alias beside its target, since both are one value.
        /// </summary>
        A_xX = A,
        B_yO = B,
        X_xS = X,
        Action = A,
        Back = B
    }
}
