/*
 * A Need subclass that seeds its stored value with a random number when it is initialized.
 */
using AiLab.NeedMachines.Souls;
using static Prilerel.GlobalHelpers;

namespace AiLab.NeedMachines.Needs
{
    public class SurvivalNeed : Need
    {
        //~ Constructors -------------------------------------------------
        public SurvivalNeed(Soul soul, NeedTypes type) : base(soul, type) {}

        protected override void Initialize()
        {
            // The random result is cast to byte, so the bounds have to fit within 0 to 255.
            _value = (byte)GlobalRandom.Next(DEFAULT_MIN, NEED_MAX);
        }
    }
}
