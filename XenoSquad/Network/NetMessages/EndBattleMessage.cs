using Prilerel;
using Prilerel.Network;
using Prilerel.IO;

namespace XenoSquad.Network.NetMessages
{
    /// <summary>
    /// Used to tell all gamers which team won the battle.
    /// </summary>
    public class EndBattleMessage
    {
        /// <summary>
        /// Victorious Team
        /// </summary>
        public int VictoriousTeam { get; set; }

        /// <summary>
        /// Send a Team that won
        /// </summary>
        /// <param name="victoriousTeam">Victorious Team</param>
        /// <returns>Network message to end a game</returns>
        public static NetworkMessage PackMessage(int victoriousTeam)
        {
            // Single byte payload, written as signed so a negative team value survives the round
            // trip.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(1);
            buffer.Write((sbyte)victoriousTeam);

            return new NetworkMessage
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = SquadNetCode.END_BATTLE,
            };
        }

        /// <summary>
        /// Unpacks the message.
        /// </summary>
        /// <param name="msg">Network Message</param>
        /// <returns>EndBattleMessage</returns>
        public static EndBattleMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            // No endianess flag required since this getting sent to all gamers who are on the same plattform
            int victoriousTeam = buffer.ReadSByte();

            return new EndBattleMessage {VictoriousTeam = victoriousTeam};
        }
    }
}
