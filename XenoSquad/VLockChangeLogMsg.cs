using Prilerel.Network;
using Prilerel.Primitive;

namespace XenoSquad
{
    /// <summary>
    /// Carries the world's block-edit log (VLockChangeLog) from the host to a gamer who joins a
    /// game in play, under NetCode.SYNCVLOCKLOG.
    /// </summary>
    public class VLockChangeLogMsg
    {
        public static NetworkMessage PackMessage()
        {
            return new NetworkMessage()
            {
                Buffer = VLockChangeLog.SerializeLog(),
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.SYNCVLOCKLOG,
            };
        }

        /// <summary>
        /// Merges the received edits into this gamer's log, swapping bytes when the sender's byte
        /// order differs.
        /// </summary>
        public static void UnPack_Append(NetworkMessage msg)
        {
            VLockChangeLog.DeserializeAndAppendLog(msg.Buffer, msg.BigEndian != NetworkMessage.EndianNess);
        }
    }
}
