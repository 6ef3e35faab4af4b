namespace Prilerel.Network {
    /// <summary>
    /// Message codes are byte values starting at 53, and SYNCH_COUNTDOWN takes 60 while
    /// BEGIN_BATTLE is 56, so the numbers do not follow declaration order.
    /// </summary>
    public class SquadNetCode {
        const byte START = 53;

        /// <summary>
        /// PREMISE : Host is ready to start game.
        /// Sync GameComponents.
        /// PointOfNoReturn.Set(); 
        /// GameWorld.Instance.ParkingMode = false; 
        /// Client should be in the map select screen
        /// </summary>
        public const byte START_GAME_READY = START;
        /// <summary>
        /// PREMISE : Sent when client gets a START_GAME_READY
        /// </summary>
        public const byte GAMER_READY = 54;
        /// <summary>
        /// PREMISE : Classes are updated during Primary UI, team sends packet with team classes.
        /// </summary>
        public const byte CLASS_UPDATE = 55;
        /// <summary>
        /// PREMISE : Sent by host and updated clients. 
        /// MenuItemsScreen : auto move to PrimaryHudScreen : start engame
        /// </summary>
        public const byte SYNCH_COUNTDOWN = 60; 
        /// <summary>
        /// PREMISE : basically notify all clients for screen switch
        /// </summary>
        public const byte BEGIN_BATTLE = 56;
        /// <summary>
        /// PREMISE : Battle over sync all clients.
        /// </summary>
        public const byte END_BATTLE = 57;
        /// <summary>
        /// Codes 58 through 64 must stay distinct from the others; a repeated value would make two
        /// messages indistinguishable.
        /// </summary>
        public const byte BATTLE_STATS = 58;

        /// <summary>
        /// PREMISE : syncs the locations and firing index of all players. uses NetPlayer.Instance;
        /// </summary>
        public const byte UPDATE_POSITON_AND_FIRING = 59;
        
        /// <summary>
        /// PREMISE : Sends the map
        /// </summary>
        public const byte UPDATE_MAP = 61;
        public const byte SYNCH_TEAM = 62;
        public const byte SYNCH_SCORES = 63;
        public const byte FORCED_RESPAWN = 64;

        /// <summary>
        /// In case you need to expand the XenoNetPackets
        /// </summary>
        public const int OVERRIDE = 65;
    }
}
