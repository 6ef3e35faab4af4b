namespace Prilerel.Network {
    public class MobNetCode {
        /// <summary>
        /// Mob message codes start at 0x35 and run upward one apiece; a new code must not clash
        /// with other message code ranges.
        /// </summary>
        private const byte START = 0x35;

        public const byte MOBSPAWNREQ = 0x35;
        public const byte MOBSPAWN = 0x36;
        public const byte MOBRELEASE = 0x37;
        public const byte MOBASSIGN = 0x38;
        public const byte MOBUPDATE = 0x39;
        public const byte MOB_HITPLAYER = 0x3A;
        public const byte FIRE_HIT_MOB = 0x3B;
        public const byte UPDATE_LIFE_MODE = 0x3C;
        
        public const int OVERRIDE = 61;

    }
}
