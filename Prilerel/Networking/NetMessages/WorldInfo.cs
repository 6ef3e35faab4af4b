/*
 * Carries the world settings sent in a SYNCWORLDINFO network message and converts them to and from
 * a binary buffer. PackMessage writes seed, id, time, spawn height, spawn index and terrain type
 * in a fixed order and tags the message with the local endianness. UnPack reads the same fields
 * back in the same order, byte-swapping when the sender's endianness differs.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Network;
using Prilerel.IO;
using Prilerel;

namespace Prilerel.Networking.NetMessages
{
    public class WorldInfo
    {
        public const int MSGPackLength = 21;

        public uint WorldSeed;
        public uint WorldId;
        public byte SpawnHeight;
        public ushort Spawn;
        public DateTime Time;
        public byte TerrainSystemType;

        public WorldInfo(uint seed, uint worldId, DateTime time, byte height, ushort spawn, byte terrainSystemType)
        {
            WorldSeed = seed;
            WorldId = worldId;
            Time = time;
            SpawnHeight = height;
            Spawn = spawn;
            TerrainSystemType = terrainSystemType;
        }

        public static NetworkMessage PackMessage(uint seed, uint id, System.DateTime time, byte height, ushort spawn, byte terrainSystemType)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);
            buffer.Write(seed);                                                // 02
            buffer.Write(id);                                                  // 06
            buffer.Write((float)(time - GlobalHelpers.StartTime).TotalMinutes);// 10 - Convert to minutes as a float for network because of space
            buffer.Write(height);                                              // 11
            buffer.Write(spawn);                                               // 13 - Index of spawn in Shared.WorldSpawnList
            buffer.Write(terrainSystemType);                                   // 14 - Index of TerrainSystemType in XM_TerrainSystem
            return new NetworkMessage() { Code = NetCode.SYNCWORLDINFO, BigEndian = Network.NetworkMessage.EndianNess, Buffer = buffer };
        }

        public static WorldInfo UnPack(NetworkMessage msg)
        {
            // Single bytes need no swap, which is why height and terrain type are read without
            // this flag.
            bool swapBytes = msg.BigEndian != Network.NetworkMessage.EndianNess;
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            uint seed = buffer.ReadUInt32(swapBytes);
            uint id = buffer.ReadUInt32(swapBytes);
            float time = buffer.ReadFloat(swapBytes);
            byte height = buffer.ReadByte();
            ushort spawn = buffer.ReadUshort(swapBytes);
            byte terrainSystem = buffer.ReadByte();
            // The time travels as float minutes since GlobalHelpers.StartTime, and AddMinutes
            // rebuilds it: a time 90 seconds after the start is sent as 1.5 and restored as
            // StartTime plus 1.5 minutes, with float precision limiting very large offsets.
            return new WorldInfo(seed, id, GlobalHelpers.StartTime.AddMinutes(time), height, spawn, terrainSystem);
        }
    }
}
