using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network.XNA
{
    /// <summary>
    /// The sessions of one NetworkSession.Find. A failed search (null) gives an empty list.
    /// </summary>
    public class NetworkSessionList_XNA : NetworkSessionList
    {
        private readonly AvailableNetworkSessionCollection _sessions;

        public NetworkSessionList_XNA(AvailableNetworkSessionCollection sessions)
        {
            _sessions = sessions;
            if (sessions != null)
                foreach (AvailableNetworkSession session in sessions)
                    Add(new NetworkSessionInfo_XNA(session));
        }

        public override void Dispose()
        {
            if (_sessions != null) _sessions.Dispose();
        }
    }
}
