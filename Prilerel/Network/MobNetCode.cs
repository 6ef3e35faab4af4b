namespace Prilerel.Network {
    public class MobNetCode {
        /// <summary>
        /// Mob message codes start where SquadNetCode's end (its OVERRIDE) and run upward one
        /// apiece; a new code must not clash with other message code ranges.
        /// </summary>
        private const byte START = (byte)SquadNetCode.OVERRIDE;

        public const byte MOBSPAWNREQ = START;
        public const byte MOBSPAWN = START + 1;
        public const byte MOBRELEASE = START + 2;
        public const byte MOBASSIGN = START + 3;
        public const byte MOBUPDATE = START + 4;
        public const byte MOB_HITPLAYER = START + 5;
        public const byte FIRE_HIT_MOB = START + 6;
        public const byte UPDATE_LIFE_MODE = START + 7;
        
        public const int OVERRIDE = START + 8;

    }
}
