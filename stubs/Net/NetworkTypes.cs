// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net enums and small types: NetworkSessionType,
// NetworkSessionState, NetworkSessionEndReason, SendDataOptions, NetworkSessionProperties and the
// session event args (GamerJoined/GamerLeft/HostChanged/InviteAccepted/NetworkSessionEnded/
// GameStarted/GameEnded EventArgs).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession,
        RemovedByHost
    }

    /// <summary>Every packet is delivered whole and in order within this process.</summary>
    public enum SendDataOptions
    {
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3
    }

    /// <summary>Eight optional integer slots that describe a session and filter a Find.</summary>
    public class NetworkSessionProperties
    {
        readonly int?[] _values = new int?[8];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }

        /// <summary>True when every slot set in the search is set to the same value here.</summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null) return true;
            for (int i = 0; i < _values.Length; i++)
                if (search._values[i].HasValue && search._values[i] != _values[i]) return false;
            return true;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        public NetworkGamer OldHost { get; private set; }
        public NetworkGamer NewHost { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(bool isCurrentSession) { IsCurrentSession = isCurrentSession; }
        public bool IsCurrentSession { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason) { EndReason = endReason; }
        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }
}
