using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network
{
    /// <summary>
    /// Event that lets us delay the network joined until the player is ready
    /// </summary>
    internal class GamerJoinedEvent
    {
        /// <summary>
        /// Keeps the sender and the args so the join can be handled later.
        /// </summary>
        public object Sender;
        public GamerJoinedEventArgs Event;
        public GamerJoinedEvent(object sender, GamerJoinedEventArgs e)
        {
            this.Sender = sender;
            this.Event = e;
        }
    }
}
