/*
 * Wraps one XNA AvailableNetworkSession for the shared session list, reading the gamer count and
 * host gamertag from it each time they are asked for.
 */
using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network.XNA
{
    /// <summary>
    /// A session found by NetworkSession.Find; JoinGame joins its Session.
    /// </summary>
    public class NetworkSessionInfo_XNA : NetworkSessionInfo
    {
        public AvailableNetworkSession Session { get; private set; }

        public NetworkSessionInfo_XNA(AvailableNetworkSession session)
        {
            Session = session;
        }

        public override int CurrentGamerCount { get { return Session.CurrentGamerCount; } }
        public override string HostGamertag { get { return Session.HostGamertag; } }
        /// <summary>
        /// JoinTag repeats HostGamertag, so the join list labels each session by its host.
        /// </summary>
        public override string JoinTag { get { return Session.HostGamertag; } }
    }
}
