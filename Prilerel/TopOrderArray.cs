/*
 * Finds the indices of the two largest positive values in a float array in one pass.
 */
namespace Prilerel
{
    public struct TopIndexOrder
    {
        public int First { get; set; }
        public int Second { get; set; }
    }
    public class TopOrderArray
    {
        /// <summary>
        /// Tracks the best value (a, first) and the runner-up (b, second), starting from 0 and -1,
        /// so entries at or below 0 are never chosen and an empty or non-positive array yields -1,
        /// -1. E.g. with [0.2, 0.9, 0.5], 0.9 demotes index 0 to second, then 0.5 beats 0.2, giving
        /// First 1 and Second 2.
        /// </summary>
        public static TopIndexOrder GetOrder(float[] orderArray)
        {
            int first = -1;
            int second = -1;
            float a = 0;
            float b = 0;
            for (int i = 0; i < orderArray.Length; ++i)
            {
                if (orderArray[i] > a)
                {
                    b = a;
                    second = first;
                    a = orderArray[i];
                    first = i;
                }
                else if (orderArray[i] > b)
                {
                    b = orderArray[i];
                    second = i;
                }
            }
            return new TopIndexOrder()
            {
                First = first,
                Second = second
            };
        }
    }
}
