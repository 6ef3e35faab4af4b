namespace Prilerel.Primitive
{
    /// <summary>
    /// Where a model stands in the arena, as BaseModel.GetModelColor reads its level: the red
    /// side, the middle or the blue side.
    /// </summary>
    public enum GridPosition
    {
        Red = 0,
        Mid = 1,
        Blue = 2,
    }
}
