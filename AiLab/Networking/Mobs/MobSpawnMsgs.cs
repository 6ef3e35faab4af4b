/*
 * Packs and unpacks the two mob-spawn network messages: a request carrying entity type, voxel
 * position and client id, and a spawn notice carrying mob id, owner id, type and position. Each
 * PackMessage writes its fields into a binary buffer in a fixed order and stamps the local byte
 * order. The matching UnPack reads the same fields in the same order and asks for multi-byte
 * values to be reversed when the stamped order differs from the local one. Any change to one
 * side's field order or widths must be mirrored on the other.
 */
using System;
using Prilerel.Network;
using Prilerel.IO;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using AiLab.EntityObjects;

namespace AiLab.Networking.Mobs
{
    public class MobSpawnRequestMsg
    {
        /// <summary>
        /// 14 bytes: one type byte, X as a 4-byte int, Y as one byte, Z as a 4-byte int and the
        /// 4-byte client id.
        /// </summary>
        public const int MSGPackLength = 14;
        //~ Fields -------------------------------------------------
        public byte EntityType;
        public Vector3 Position;
        public int ClientUniqueId;

        //~ Constructors -------------------------------------------------
        public MobSpawnRequestMsg() { }

        //~ Static Methods -------------------------------------------------
        public static NetworkMessage PackMessage(int eType, Vector3i pos, int clientUniqueId)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write((byte)eType);
            buffer.Write(pos.X);
            // Only the low 8 bits of Y are sent, and UnPack reads it back as one byte, so heights
            // above 255 do not survive the trip.
            buffer.Write((byte)pos.Y);
            buffer.Write(pos.Z);
            buffer.Write(clientUniqueId);

            return new NetworkMessage
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = MobNetCode.MOBSPAWNREQ,
                Buffer = buffer
            };
        }

        public static MobSpawnRequestMsg UnPack(NetworkMessage msg)
        {
            // Reversal matters only for the multi-byte reads; single bytes are read as they are.
            bool requiresReversing = msg.BigEndian != NetworkMessage.EndianNess;

            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            byte eType = buffer.ReadByte();
            Vector3i pos;
            pos.X = buffer.ReadInt32(requiresReversing);
            pos.Y = buffer.ReadByte();
            pos.Z = buffer.ReadInt32(requiresReversing);
            Vector3 position = pos.asVector3();
            int clientUniqueId = buffer.ReadInt32(requiresReversing);


            return new MobSpawnRequestMsg
            {
                EntityType = eType,
                Position = position,
                ClientUniqueId = clientUniqueId
            };
        }
    }

    public class MobSpawnMsg
    {
        /// <summary>
        /// 21 bytes: mob id and owner id as 4-byte ints, one type byte, and 12 for the position's
        /// three floats.
        /// </summary>
        public const int MSGPackLength = 21;

        //~ Fields -------------------------------------------------
        public int mobID;
        public int ownerID;
        public byte entityType;
        public Vector3 position;

        //~ Constructors -------------------------------------------------
        public MobSpawnMsg() { }

        //~ Static Methods -------------------------------------------------
        public static NetworkMessage PackMessage(EntityBase entity)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            // This write order is the wire layout that UnPack below reads back field by field.
            buffer.Write(entity._entityID);
            buffer.Write(entity._clientControllerID);
            buffer.Write(entity._entityType);
            buffer.Write(entity.Position);

            return new NetworkMessage
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = MobNetCode.MOBSPAWN,
                Buffer = buffer
            };
        }

        public static MobSpawnMsg UnPack(NetworkMessage msg)
        {
            bool requiresReversing = msg.BigEndian != NetworkMessage.EndianNess;

            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            int mobID = buffer.ReadInt32(requiresReversing);
            int ownerID = buffer.ReadInt32(requiresReversing);
            byte entityType = buffer.ReadByte();
            Vector3 position = buffer.ReadVector3(requiresReversing);

            return new MobSpawnMsg
            {
                mobID = mobID,
                ownerID = ownerID,
                entityType = entityType,
                position = position,
            };
        }
    }
}
