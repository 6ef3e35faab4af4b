/*
 * Packs the two team scores into a network message tagged with the score-synch code, and reads
 * them back on the receiving side in the same order, first team first.
 */
using Prilerel.IO;
using Prilerel.Network;

namespace XenoSquad.Network.NetMessages
{
    public class SynchScoresMessage
    {
        public int Team1Score { get; set; }

        public int Team2Score { get; set; }

        public static NetworkMessage PackMessage(int team1Score, int team2Score)
        {
            DynamicCustomBinaryBuffer buffer =
                new DynamicCustomBinaryBuffer(sizeof(short) + sizeof(short));

            // Scores are cast to short, so in C#'s default unchecked context a value outside the
            // 16-bit range wraps; for example, 40000 is sent as -25536.
            buffer.Write((short)team1Score);
            buffer.Write((short)team2Score);

            return new NetworkMessage
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = SquadNetCode.SYNCH_SCORES
            };
        }

        public static SynchScoresMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // Bytes are swapped on read only when the sender's byte-order flag differs from this
            // machine's.
            bool reversed = msg.BigEndian != NetworkMessage.EndianNess;


            return new SynchScoresMessage
            {
                Team1Score = buffer.ReadShort(reversed),
                Team2Score = buffer.ReadShort(reversed)
            };

        }
    }
}
