/*
 * Contract for a named handler whose HandleMessage returns a bool for each message.
 */
using Microsoft.Xna.Framework;

namespace Prilerel.Network
{
    public interface INetworkMessageHandler
    {
        string Name { get; }

        bool HandleMessage(NetworkMessage message, GameTime gameTime);
    }
}
