/*
 * Event kinds, numbered from 1 so the default zero names none.
 */
namespace XenoSquad
{
    public enum ExoDroneEventType
    {
        RoundFired = 1,
        RoundHit,
        CritHit,
        HitByRound,
        Killed,
        Kills,
        VoxelsSet,
        VoxelsRemoved
    }
}
