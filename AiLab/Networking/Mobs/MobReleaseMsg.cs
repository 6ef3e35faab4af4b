/*
 * Packs an entity's ID into a network message with the MOBRELEASE code, and reads it back into a
 * MobReleaseMsg on the receiving side. PackMessage writes the ID and stamps the message with the
 * local byte order. UnPack compares that stamp with its own byte order to decide whether the Int32
 * must be byte-swapped.
 */
using System;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Microsoft.Xna.Framework.Graphics;
using AiLab.EntityObjects;


namespace AiLab.Networking.Mobs
{
    public class MobReleaseMsg
    {
        #region Fields

        /// <summary>
        /// Initial buffer size in bytes, sized for the single Int32 that UnPack reads.
        /// </summary>
        public const int MSGPackLength = 4;

        public int mobID;

        #endregion

        #region Initialization

        public MobReleaseMsg()
        {
        }
        #endregion

        #region Functionality

        public static NetworkMessage PackMessage(EntityBase entity)
        {
            DynamicCustomBinaryBuffer buf = new DynamicCustomBinaryBuffer(MSGPackLength);
            buf.Write(entity._entityID);

            return new NetworkMessage
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = MobNetCode.MOBRELEASE,
                Buffer = buf
            };
        }

        public static MobReleaseMsg UnPack(NetworkMessage msg)
        {
            // True when the sender's byte order differs from ours, so ReadInt32 swaps the bytes.
            bool switchEndian = msg.BigEndian != NetworkMessage.EndianNess;
            DynamicCustomBinaryBuffer buf = msg.Buffer;

            int mobID = buf.ReadInt32(switchEndian);

            return new MobReleaseMsg()
            {
                mobID = mobID,
            };
        }
        #endregion
    }
}
