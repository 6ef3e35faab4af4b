namespace Prilerel.GameObjects
{
    public enum GravityShift
    {
        None,
        Reset,
        Up,
        Down,
        Left,
        Right
    }
}
