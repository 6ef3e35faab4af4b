namespace Prilerel.GameObjects
{
    public enum WeaponFireActionType
    {
        Bolt,
        SemiAuto,
        Burst3,
        FullAuto,

        // Names RangeWeapon fires by: held fire at the reset rate (Choice, Dichotomy), a new
        // press fires at once (Charge), three-round bursts (Burst).
        Choice = FullAuto,
        Dichotomy = Bolt,
        Charge = SemiAuto,
        Burst = Burst3
    }

    public enum WeaponType
    {
        Light,
        Medium,
        Heavy,
        Pistol = Light
    }
}
