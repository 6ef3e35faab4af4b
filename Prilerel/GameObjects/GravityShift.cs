namespace Prilerel.GameObjects
{
    public enum GravityShift
    {
        None,
        Reset,
        Up,
        Down,
        Left,
        Right,

        // Names the players request the shifts by.
        ResetGravity = Reset,
        RotateUp = Up,
        RotateDown = Down,
        RotateLeft = Left,
        RotateRight = Right
    }
}
