using Prilerel.Network;

namespace XenoSquad.Network.NetMessages
{
    /// <summary>
    /// The message codes the profile screens handle, by name; each is the NetCode or SquadNetCode
    /// its message is sent with.
    /// </summary>
    public static class NetMessages
    {
        /// <summary>A client joining a game in play asks for the world, and so for the profiles.</summary>
        public const byte MsgRequestProfile = NetCode.SYNCREQUEST;
        public const byte MsgJoinResum = NetCode.PLAYER_JOINED;
        public const byte MsgLeft = NetCode.PLAYER_DISCONNECT;
        /// <summary>The host is ready to start and waits for every profile.</summary>
        public const byte MsgResponseProfile = SquadNetCode.START_GAME_READY;
        public const byte MsgClassData = SquadNetCode.CLASS_UPDATE;
        public const byte MsgHostCountDown = SquadNetCode.SYNCH_COUNTDOWN;
    }
}
