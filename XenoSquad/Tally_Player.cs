/*
 * Keeps per-player counts of game events, keyed by event type and subtype, and converts them to
 * and from a binary form. The layout is the player ID as Int32, the entry count as UInt16, then
 * each key as UInt32 and value as Int32. Deserialize reads the fields back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.IO;

namespace XenoSquad
{
    public class Tally_Player
    {
        public Dictionary<uint, int> PlayerTally;
        public int PlayerID;

        public Tally_Player(int playerID)
        {
            PlayerID = playerID;
            PlayerTally = new Dictionary<uint, int>();
        }

        static public uint Key(ExoDroneEventType type)
        {
            // The type goes in the upper 16 bits: type 3 gives 0x30000.
            uint test = ((uint)type) << 16;
            return test;
        }

        static public uint Key(ExoDroneEventType type, Int32 subtype)
        {
            // The subtype fills the lower 16 bits, so type 3 with subtype 5 gives 0x30005; a
            // subtype needing more than 16 bits adds into the type bits.
            uint test = (((uint)type) << 16) + (uint)subtype;
            return test;
        }

        public DynamicCustomBinaryBuffer Serialize()
        {
            int valueCount = PlayerTally.Count();
            // Pre-sized for 6 header bytes plus 8 bytes per entry, so three entries need 30 bytes.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer((4 + 2) + (valueCount * (4 + 4)));//playerID + tally count + pair (8bytes) * count

            Serialize(buffer);

            return buffer;
        }

        public void Serialize(DynamicCustomBinaryBuffer buffer)
        {
            buffer.Write(PlayerID);

            int valueCount = PlayerTally.Count();
            buffer.Write((UInt16)valueCount);
        
            foreach (KeyValuePair<uint, int> entry in PlayerTally)
            {
                buffer.Write(entry.Key);
                buffer.Write(entry.Value);
            }
        }

        public static Tally_Player Deserialize(DynamicCustomBinaryBuffer buffer, bool swapBytes)
        {
            int playerID = buffer.ReadInt32(swapBytes);

            Tally_Player toReturn = new Tally_Player(playerID);

            int valueCount = buffer.ReadUshort(swapBytes);
            for(int i = 0; i < valueCount; i++)
            {
                uint eventKey = buffer.ReadUInt32(swapBytes);
                int value = buffer.ReadInt32(swapBytes);

                // Indexer assignment keeps the last value if a key repeats.
                toReturn.PlayerTally[eventKey] = value;
            }

            return toReturn;
        }
    }
}
