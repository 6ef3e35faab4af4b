/*
 * Serializes each player's team assignment into a SYNCH_TEAM network message and reads it back as
 * a map from player id to team. Both sides use the same layout: one count byte, then an id and a
 * team for each player, in team-list order.
 */
using System;
using System.Collections.Generic;
using Prilerel.Network;
using Prilerel.IO;
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;

namespace XenoSquad.Network.NetMessages
{
    public class TeamMessage
    {
        public Dictionary<int, byte> Teams { get; private set; }

        public static NetworkMessage PackMessage(List<PrilerelPlayer>[] teams)
        {
            // The total across all team lists sets the buffer size and becomes the leading count
            // byte.
            int count = 0;
            for (int i = 0; i < teams.Length; i++)
            {
                count += teams[i].Count;
            }

            // One count byte plus five bytes per player, matching the reader's Int32 id and byte
            // team; six players need 31 bytes.
            var buffer = new DynamicCustomBinaryBuffer(5 * count + 1);
            buffer.Write((byte)count);
            for (int i = 0; i < teams.Length; i++)
            {
                foreach (var player in teams[i])
                {
                    buffer.Write(player.UniqueId);
                    buffer.Write(player.TeamId);
                }
            }

            var message = new NetworkMessage
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = SquadNetCode.SYNCH_TEAM
            };

            return message;
        }

        public static TeamMessage UnPackMessage(NetworkMessage msg)
        {
            var data = msg.Buffer;
            var count = data.ReadByte();
            var teams = new Dictionary<int, byte>();
            // Ids are byte-swapped only when the sender's byte order differs from this machine's.
            bool swapBytes = NetworkMessage.EndianNess != msg.BigEndian;
            while (count-- > 0)
            {
                // If an id repeats, the later entry overwrites the earlier one, so the last team
                // read for that player wins.
                teams[data.ReadInt32(swapBytes)] = data.ReadByte();
            }
            var teamMsg = new TeamMessage
            {
                Teams = teams
            };
            return teamMsg;
        }
    }
}
