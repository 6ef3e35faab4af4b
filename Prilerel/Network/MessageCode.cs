namespace Prilerel.Network
{
    /// <summary>
    /// The NetCode values that GameController handles.
    /// </summary>
    public static class MessageCode
    {
        public const byte Host_Disconnected = NetCode.HOST_DISCONNECT;
        /// <summary>This gamer created a session or joined one.</summary>
        public const byte Game_Start_Session = NetCode.START_GAME_AS_HOST;
        public const byte Game_Start = NetCode.START_GAME;
        public const byte Game_PlayerSynch = NetCode.SYNC_UNIQUEID;
        public const byte Game_Join = NetCode.PLAYER_JOINED;
        public const byte Game_PlayerDisconnect = NetCode.PLAYER_DISCONNECT;
        public const byte Game_Return_To_Lobby = NetCode.HOST_ENDS_GAME;
    }
}
