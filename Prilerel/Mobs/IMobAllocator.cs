/*
 * Contract that builds a Mob from a MobDefinitionTemplate.
 */
using Prilerel.Maps;

namespace Prilerel.Mobs
{
    public interface IMobAllocator
    {
        Mob AllocateMob(MobDefinitionTemplate template);
    }
}
