/*
 * Encodes and decodes the mob-assign network message under MobNetCode.MOBASSIGN. The message is
 * two 32-bit ints: the entity id, then the new owner id. UnPack must read in the same order
 * PackMessage writes. It byte-swaps when the sender's endianness flag differs from this machine's.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.IO;
using Prilerel.Network;
using AiLab.EntityObjects;

namespace AiLab.Networking.Mobs {
    public class MobAssignMsg {

        /// <summary>
        /// Eight bytes, exactly the two ints written.
        /// </summary>
        public const int MSGPackLength = sizeof(int) + sizeof(int);
        public const int NoOwnerRemoveEntity = -1;

        public int mobID;
        public int ownerID;

        public static NetworkMessage PackMessage(EntityBase entity, int newOwnerId)
        {

            DynamicCustomBinaryBuffer buffy = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffy.Write(entity._entityID);
            buffy.Write(newOwnerId);

            return new NetworkMessage() {
                Code = MobNetCode.MOBASSIGN,
                BigEndian = NetworkMessage.EndianNess,
                Buffer = buffy
            };
        }


        public static MobAssignMsg UnPack(NetworkMessage msg){
            bool mustSwap = NetworkMessage.EndianNess != msg.BigEndian;
            DynamicCustomBinaryBuffer buffy = msg.Buffer;

            int entityId = buffy.ReadInt32(mustSwap);
            int newOwnerId = buffy.ReadInt32(mustSwap);

            MobAssignMsg mobAssignMsg = new MobAssignMsg();
            mobAssignMsg.mobID = entityId;
            mobAssignMsg.ownerID = newOwnerId;

            return mobAssignMsg;
        }
    }
}
