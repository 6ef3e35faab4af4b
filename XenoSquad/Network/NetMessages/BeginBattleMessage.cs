using Prilerel.IO;
using Prilerel.Network;

namespace XenoSquad.Network.NetMessages
{
  /// <summary>
  /// Network message that carries one float, the elapsed time, for the BEGIN_BATTLE code.
  /// </summary>
  public class BeginBattleMessage
  {
    public float UsedTime { get; private set; }

    public static NetworkMessage PackMessage(float usedTime)
    {
      // The initial capacity of 4 bytes fits the single float written.
      var writeBuffer = new DynamicCustomBinaryBuffer(4);

      writeBuffer.Write(usedTime);

      return new NetworkMessage()
      {
        Code = SquadNetCode.BEGIN_BATTLE,
        BigEndian = NetworkMessage.EndianNess,
        Buffer = writeBuffer,
      };
    }

    public static BeginBattleMessage UnPackMessage(NetworkMessage message)
    {
      DynamicCustomBinaryBuffer readBuffer = message.Buffer;
      // The float is byte-swapped only when the sender's endianness differs from this machine's.
      // Fields must be read in the order PackMessage wrote them.
      bool doByteSwap = message.BigEndian != NetworkMessage.EndianNess;
      return new BeginBattleMessage
      {
        UsedTime = readBuffer.ReadFloat(doByteSwap),
      };
    }
  }
}
