/*
 * Creates a marine mob for each marine template it is given. Each mob gets the next number from a
 * counter that starts at 100000 and rises by one per mob created.
 */
using Prilerel.Mobs;
using Prilerel.Maps;

namespace XenoSquad.GameObjects.Mobs
{
    public class XenoSquadMobAllocator:IMobAllocator
    {
        const int MOB_UNIQUE_ID_START = 100000;

        private int _mobUniqueIdIndex = MOB_UNIQUE_ID_START;

        public XenoSquadMobAllocator()
        {
        }

        public Mob AllocateMob(MobDefinitionTemplate template)
        {
            MarineMobDefinitionTemplate mobTemplate = (template as MarineMobDefinitionTemplate);

            if (mobTemplate != null)
            {
                Mob mob = new MarineMob(mobTemplate, _mobUniqueIdIndex);

                _mobUniqueIdIndex++;

                return mob;
            }

            // Any other template type, including null, yields null and leaves the counter
            // unchanged.
            return null;
        }
    }
}
