/*
 * Player actions numbered from zero in declared order, so inserting a member shifts the value of
 * every later one.
 */
namespace Prilerel
{
    public enum GameActions
    {
        Inventory,
        Interact,
        FlashLight,
        TabLeft,
        TabRight,
        MoveForward,
        MoveBack,
        StrafeLeft,
        StrafeRight,
        RotateLeft,
        RotateRight,
        RotateUp,
        RotateDown,
        Jetpack,
        GravityUp,
        GravityDown,
        GravityLeft,
        GravityRight,
        Binoculars,
        Drop,
        Jump,
        HelmetUp,
        HelmetDown,
        HelmetRight,
        HelmetLeft
    }
}
