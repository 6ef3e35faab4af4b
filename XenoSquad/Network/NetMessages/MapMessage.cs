using Prilerel;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.IO;

namespace XenoSquad.Network.NetMessages
{
    /// <summary>
    /// Used to send a map to people joining the battle.
    /// </summary>
    public class MapMessage
    {
        /// <summary>
        /// Defines the Map we want to use in this battle
        /// </summary>
        public MapInfo MapInfo { get; private set; }
        /// <summary>
        /// Unique Player Id need to direct message to the right gamer
        /// </summary>
        public int UniqueId { get; private set; }
        /// <summary>
        /// Flag to differentiate between joining and updating a map
        /// </summary>
        public bool IsJoining { get; private set; }


        /// <summary>
        /// Packs message we are sending for battle
        /// </summary>
        /// <param name="map">Map to play on</param>
        /// <returns>Packed message</returns>
        public static NetworkMessage PackMessage(MapInfo map)
        {
            // -1 serves as the recipient id for this overload, and the message is sent as an
            // update, not a join.
            return PackMessage(map, -1, false);
        }

        /// <summary>
        /// Packs message we are sending for battle
        /// </summary>
        /// <param name="map">Map to play on</param>
        /// <param name="playerId">Receipient</param>
        /// <param name="join">Joining or updating</param>
        /// <returns>Packed message</returns>
        public static NetworkMessage PackMessage(MapInfo map, int playerId, bool join)
        {
            // Layout: int32 player id, map id byte, victory conditions byte, join flag byte, 7
            // bytes in all.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(7);
            buffer.Write(playerId);
            // Map ids and victory indexes are cut to one byte, so values above 255 wrap when sent.
            buffer.Write((byte) map.MapId); // provides 256 maps to be used! Should be enough ;)
            buffer.Write((byte) map.VictoryConditionsIndex);
            buffer.Write((byte) (join ? 1 : 0));


            return new NetworkMessage
                {
                    Buffer = buffer,
                    BigEndian = NetworkMessage.EndianNess,
                    Code = SquadNetCode.UPDATE_MAP,
                };
        }

        /// <summary>
        /// unpacks message we recieved containing which map to play
        /// </summary>
        /// <param name="msg">Packed message</param>
        /// <returns>Unpacked MapMessage</returns>
        public static MapMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // Only the int32 needs an endianness swap; the single bytes read the same either way.
            bool reverseEndianness = msg.BigEndian != NetworkMessage.EndianNess;
            int playerId = buffer.ReadInt32(reverseEndianness);
            // The reads must follow the write order exactly.
            int mapId = buffer.ReadByte();
            int victoryConditionsInde = buffer.ReadByte();
            // Name and id come from the local map table, so both ends must share the same map
            // list.
            var map=XenoSquadMaps.GetMap(mapId,victoryConditionsInde);

            return new MapMessage
                {
                    UniqueId = playerId,
                    MapInfo = new MapInfo
                        {
                            MapId = map.Id,
                            Name = map.Name,
                            VictoryConditionsIndex = victoryConditionsInde
                        },
                    IsJoining = buffer.ReadByte() == 1
                };
        }
    }
}
