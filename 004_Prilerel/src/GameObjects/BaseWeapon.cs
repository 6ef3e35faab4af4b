namespace Prilerel.GameObjects
{
    public enum WeaponFireActionType
    {
        Bolt,
        SemiAuto,
        Burst3,
        FullAuto
    }

    public enum WeaponType
    {
        Light,
        Medium,
        Heavy
    }
}
