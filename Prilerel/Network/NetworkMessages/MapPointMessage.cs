using Microsoft.Xna.Framework;
using Prilerel.IO;
using Prilerel.MiniMapBase;

namespace Prilerel.Network.NetworkMessages
{
  public class MapPointMessage
  {
    public int TeamID { get; set; }
    public MapPoint.MapPointType Type { get; set; }
    public int UniqueID { get; set; }
    public Vector3 Position { get; set; }

    /// <summary>
    /// Packs a MapPoint into a simplistic NetworkMessage for sending over the network.
    /// </summary>
    /// <param name="mapPoint">Map point being sent.</param>
    /// <returns>Network message.  This does not call Send().</returns>
    public static NetworkMessage PackMessage(MapPoint mapPoint)
    {
      // Layout: type byte, team sbyte, int32 id, Vector3 position. UnPackMessage must read the
      // fields in the same order.
      var buffer = new DynamicCustomBinaryBuffer(18);
      buffer.Write((byte)mapPoint.Type);
      // TeamID is narrowed to a signed byte, so only values from -128 to 127 survive the trip.
      buffer.Write((sbyte) mapPoint.TeamID);
      buffer.Write(mapPoint.UniqueID);
      buffer.Write(mapPoint.Position);

      var message = new NetworkMessage
      {
        Code = NetCode.MAPPOINT_ISSUE,
        BigEndian = NetworkMessage.EndianNess,
        Buffer = buffer
      };

      // Note: Do not call Send() here.

      return message;
    }

    /// <summary>
    /// Unpacks a NetworkMessage as a MapPointMessage.
    /// </summary>
    /// <param name="msg">Network Message object being read.</param>
    /// <returns>Map point message parsed from message.</returns>
    public static MapPointMessage UnPackMessage(NetworkMessage msg)
    {
      var buffer = msg.Buffer;

      // Multi-byte fields are swapped only when the sender's byte order differs from ours; the
      // single-byte fields need no swap.
      bool needsSwap = msg.BigEndian != NetworkMessage.EndianNess;

      var mpm = new MapPointMessage
      {
        Type = (MapPoint.MapPointType)buffer.ReadByte(),
        TeamID = buffer.ReadSByte(),
        UniqueID = buffer.ReadInt32(needsSwap),
        Position = buffer.ReadVector3(needsSwap),
      };

      return mpm;
    }
  }


  /// <summary>
  /// Wrapper class for sending and receiving map point modify messages across the network.
  /// </summary>
  public class MapPointModifyMessage
  {
    /// <summary>
    /// What changed, sent as PlaySound: a team change (1) makes the recipient play the sound.
    /// </summary>
    public enum ModifyState : byte
    {
      TeamID = 1
    }

    /// <summary>
    /// Sender's MapPoint reference ID
    /// </summary>
    public int UniqueID { get; set; }

    /// <summary>
    /// Should the recipient play a sound from this action?
    /// </summary>
    public byte PlaySound { get; set; }

    /// <summary>
    /// Sender's TeamID (team who owns the MapPoint)
    /// </summary>
    public int TeamID { get; set; }

    /// <summary>
    /// World space position
    /// </summary>
    public Vector3 Position { get; set; }

    /// <summary>
    /// Packs a MapPoint change into a simplistic NetworkMessage for sending over the network.
    /// </summary>
    /// <param name="mapPoint">Map point being sent.</param>
    /// <param name="playSound">Play a sound on receipt?</param>
    /// <returns>Network message.  This does not call Send().</returns>
    public static NetworkMessage PackMessage(MapPoint mapPoint, byte playSound)
    {
      var buffer = new DynamicCustomBinaryBuffer(18);
      // Team is written as an unsigned byte here, unlike the sbyte in MapPointMessage, so a
      // negative TeamID comes back as 128 to 255.
      buffer.Write((byte) mapPoint.TeamID);
      // The field order here differs from MapPointMessage: team comes first, then sound.
      buffer.Write(playSound);
      buffer.Write(mapPoint.UniqueID);
      buffer.Write(mapPoint.Position);

      var message = new NetworkMessage
      {
        Code = NetCode.MAPPOINT_MODIFY,
        BigEndian = NetworkMessage.EndianNess,
        Buffer = buffer
      };

      // Note: Do not call Send() here.
      return message;
    }

    /// <summary>
    /// Unpacks a NetworkMessage as a MapPointModifyMessage.
    /// </summary>
    /// <param name="msg">Network Message object being read.</param>
    /// <returns>Map point modify message parsed from message.</returns>
    public static MapPointModifyMessage UnPackMessage(NetworkMessage msg)
    {
      var buffer = msg.Buffer;
      var needsSwap = msg.BigEndian != NetworkMessage.EndianNess;

      // The fields must be read in exactly the order PackMessage writes them.
      return new MapPointModifyMessage
      {
        TeamID = buffer.ReadByte(),
        PlaySound = buffer.ReadByte(),
        UniqueID = buffer.ReadInt32(needsSwap),
        Position = buffer.ReadVector3(needsSwap)
      };
    }
  }
}
