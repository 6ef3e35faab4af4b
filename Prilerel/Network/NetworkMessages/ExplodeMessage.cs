/*
 * Packs an explosion event into a network message and reads it back. UnPackMessage must read the
 * fields in exactly the order PackMessage writes them, and it swaps bytes when the sender's and
 * receiver's endianness differ.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;
using Microsoft.Xna.Framework;


namespace Prilerel.Network.NetworkMessages
{
    public class ExplodeMessage
    {        
        public int bulletID;
        public int bulletNetworkId;
        public int weaponId;
        public Vector3 ExplodePosition;

        /// <summary>
        /// Defaulted to BigEndian 
        /// </summary>
        public static NetworkMessage PackMessage(int bulletID, int bulletNetworkId, Vector3 explodePosition, int weaponId)
        {
            // Initial size is 16 bytes: a ushort bullet id, two ints, and three two-byte
            // components for the position.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(2 + 4 + 4 + (2 * 3));
            // The cast keeps only the low 16 bits, so a bullet id of 70000 arrives as 4464.
            buffer.Write((ushort)bulletID);
            buffer.Write(bulletNetworkId);
            buffer.Write(weaponId);
            buffer.Write_HalfSingleVector3(explodePosition);
            return new NetworkMessage() { Buffer = buffer, Code = NetCode.FIRE_EXPLODE, BigEndian = NetworkMessage.EndianNess, Gamer_To = null };
        }

        /// <summary>
        /// Defaulted to BigEndian
        /// </summary>
        public static ExplodeMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // True when the sender's endianness flag differs from the local one, so every
            // multi-byte read is byte-swapped.
            bool reverseEnds = msg.BigEndian != NetworkMessage.EndianNess;
            return new ExplodeMessage()
            {
                bulletID = buffer.ReadUshort(reverseEnds),
                bulletNetworkId = buffer.ReadInt32(reverseEnds),
                weaponId = buffer.ReadInt32(reverseEnds),
                ExplodePosition = buffer.Read_HalfSingleVector3(reverseEnds)
            };
        }
    }
}
