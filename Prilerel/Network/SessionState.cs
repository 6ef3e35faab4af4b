namespace Prilerel.Network
{
    /// <summary>
    /// The state of a network session
    /// </summary>
    public enum SessionState
    {
        None,
        Lobby,
        Playing,
        Ended,
        Idle = Lobby,
        NetworkSession = Playing
    }
}
