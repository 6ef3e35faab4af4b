namespace Prilerel.Network
{
    /// <summary>
    /// The NetCode values that NetworkHandler_XNA puts in the receive queue itself, for session
    /// events; GameController reads them as MessageCode.
    /// </summary>
    public static class NetworkOpcode
    {
        /// <summary>A session was created with this gamer as host.</summary>
        public const byte Request = NetCode.START_GAME_AS_HOST;
        public const byte Error = NetCode.INIT_ERROR;
        /// <summary>The host ended the game; the session is back in its lobby.</summary>
        public const byte Disconnect = NetCode.HOST_ENDS_GAME;
        /// <summary>The host started the game.</summary>
        public const byte MapPullAndClose = NetCode.START_GAME;
        public const byte GamerConnected = NetCode.PLAYER_JOINED;
        public const byte GamerDisconnect = NetCode.PLAYER_DISCONNECT;
        /// <summary>The session ended (Object holds the reason); GameController takes it as Host_Disconnected.</summary>
        public const byte NotificationWindow = NetCode.HOST_DISCONNECT;
    }
}
