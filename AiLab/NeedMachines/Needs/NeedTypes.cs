/*
 * Defines the need kinds and NeedTuple, which pairs one kind with an integer amount; no range is
 * enforced.
 */
namespace AiLab.NeedMachines.Needs
{
    public struct NeedTuple
    {
        public NeedTypes NeedType;
        public int Amount;
    }

    public enum NeedTypes
    {
        BREATHE,
        THIRST,
        HUNGER,
        FATIGUE,
        SHELTER,
        HYGIENE,
        BOREDOM,
        SOCIAL,
        EMPLOYMENT,
        SECURITY,
        ENVIRONMENT
    }
}
