using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using Prilerel.Network;
using System;
using Prilerel.IO;

namespace XenoSquad.Network.NetMessages
{
    public class BattleStatsMessage
    {
        /// <summary>
        /// Wraps an already filled buffer in a NetworkMessage tagged BATTLE_STATS, using the shared
        /// NetworkMessage endianness setting so the receiver reads it in the same byte order.
        /// </summary>
        public static NetworkMessage PackMessage(DynamicCustomBinaryBuffer buffer)
        {
            return new NetworkMessage()
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = SquadNetCode.BATTLE_STATS,
            };
        }
    }
}
