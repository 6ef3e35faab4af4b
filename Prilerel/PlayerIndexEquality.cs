/*
 * Equality comparer for PlayerIndex keys that compares the enum values directly and hashes with
 * the enum's own hash code.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel
{
    public class PlayerIndexEquality : IEqualityComparer<PlayerIndex>
    {
        /// <summary>
        /// Shared instance; the comparer holds no state.
        /// </summary>
        public static PlayerIndexEquality Default = new PlayerIndexEquality();

        #region IEqualityComparer<PlayerIndex> Members

        public bool Equals(PlayerIndex x, PlayerIndex y)
        {
            return (x == y);
        }

        public int GetHashCode(PlayerIndex obj)
        {
            return obj.GetHashCode();
        }

        #endregion
    }
}
