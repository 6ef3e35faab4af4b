/*
 * GetPlayer always returns null, because no IPlayerMod instance is created.
 */
#region USING STATEMENTS
#endregion

namespace Prilerel.PC
{
    public static class ModCheck
    {
        public static IPlayerMod GetPlayer()
        {            
            IPlayerMod player = null;
            return player;
        }
    }
}
