namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    /// <summary>
    /// Growth that follows a pattern over a range of steps, from Start to End (e.g. 0 to 3).
    /// </summary>
    public class PatternGrowth : GrowthTrait
    {
        public int Start { get; private set; }
        public int End { get; private set; }

        public PatternGrowth(int start, int end)
        {
            Start = start;
            End = end;
        }
    }
}
