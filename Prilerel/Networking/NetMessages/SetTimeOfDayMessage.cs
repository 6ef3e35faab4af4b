/*
 * Turns a time of day into a network message and back by storing only its offset from
 * GlobalHelpers.StartTime as a float count of minutes, so both ends must share the same StartTime.
 * For example, a time 90 minutes after StartTime is written as 90.0 and read back as StartTime
 * plus 90 minutes.
 */
#region

using System;
using Prilerel.IO;
using Prilerel.Network;

#endregion

namespace Prilerel.Networking.NetMessages
{
    public class SetTimeOfDayMessage
    {
        public const int MSGPackLength = 9;

        public SetTimeOfDayMessage(DateTime time)
        {
            Time = time;
        }

        public DateTime Time;

        public static NetworkMessage PackMessage(DateTime time)
        {
            var buffer = new DynamicCustomBinaryBuffer(MSGPackLength);
            // A time earlier than StartTime gives a negative minute count. A float keeps about
            // seven significant digits, so very large offsets lose their fractions of a minute.
            float minutes = (float) (time - GlobalHelpers.StartTime).TotalMinutes;
            buffer.Write(minutes);

            return new NetworkMessage
                   {
                       Code = NetCode.TIMEOFDAY,
                       BigEndian = NetworkMessage.EndianNess,
                       Buffer = buffer,
                       Gamer_To = null
                   };
        }

        public static DateTime UnPack(NetworkMessage msg)
        {
            // The flag passed to ReadFloat is true when the sender's byte-order flag differs from
            // this machine's.
            bool LE = msg.BigEndian != NetworkMessage.EndianNess;
            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            var minutes = buffer.ReadFloat(LE);
          
            return GlobalHelpers.StartTime.AddMinutes(minutes);
        }
    }
}
