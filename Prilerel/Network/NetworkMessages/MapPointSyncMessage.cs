namespace Prilerel.Network.NetworkMessages
{
  /// <summary>
  /// Wrapper class for sending and receiving map point sync requests across the network.
  /// </summary>
  public class MapPointSyncMessage
  {
    /// <summary>
    /// Creates a map point sync request as a simplistic NetworkMessage for sending over the network.
    /// </summary>
    /// <returns>Network message.  This does not call Send().</returns>
    public static NetworkMessage PackMessage()
    {
      // The request carries no payload, only the code 37; both ends must agree on that number.
      return new NetworkMessage
      {
        BigEndian = NetworkMessage.EndianNess,
        Code = NetCode.MAPPOINT_SYNC
      };
    }

    /// <summary>
    /// Unpacks a NetworkMessage as a MapPointSyncMessage.
    /// </summary>
    /// <param name="msg">Network Message object being read.</param>
    /// <returns>Sync message parsed from message.</returns>
    public static MapPointSyncMessage UnPackMessage(NetworkMessage msg)
    {
      // There is nothing to read, so the buffer is not inspected.
      var cm = new MapPointSyncMessage();

      return cm;
    }
  }
}
