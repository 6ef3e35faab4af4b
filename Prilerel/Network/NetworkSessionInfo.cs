namespace Prilerel.Network
{
    /// <summary>
    /// One session that GetSessionList found: what the join list shows of it and what JoinGame
    /// joins.
    /// </summary>
    public abstract class NetworkSessionInfo
    {
        public abstract int CurrentGamerCount { get; }
        public abstract string HostGamertag { get; }
        /// <summary>The name the join list shows for the session.</summary>
        public abstract string JoinTag { get; }
    }
}
