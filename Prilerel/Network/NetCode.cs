/*
 * Holds the byte codes that tag network messages. Each is a compile-time constant, and the values
 * run from 0 to 52 with no gaps or repeats. Related codes sit in runs that share a name prefix,
 * such as SYNC, DROPITEM, REMOVE_VOXEL, SETVOXEL, FIRE, MAPPOINT and DOOR. Because they are const,
 * their values are copied into every assembly that uses them, so renumbering a code means
 * rebuilding all of its users.
 */
namespace Prilerel.Network
{
    public class NetCode
    {

        //-------------------------------
        // Networking
        //-------------------------------

        /// <summary>
        /// Universal Codes to compare against
        /// </summary>
        public const byte NONE = 0;
        /// <summary>
        /// Codes 1 to 9 have no cast; an int literal within byte range converts to a byte constant
        /// implicitly, so these behave the same as the cast values below.
        /// </summary>
        public const byte SYNCREQUEST = 1;
        public const byte SYNCWORLDINFO = 2;
        public const byte SYNCVLOCKLOG = 3;
        public const byte SYNCPLAYERFILE = 4;
        public const byte SYNCWORLDITEMS = 5;
        public const byte SYNCBIOMETYPELOG = 6;
        public const byte AUTOSAVEPLAYERFILE = 7;
        public const byte SYNC_UNIQUEID = 8;
        public const byte XNA_SOUND_OFF = 9;

        /// <summary>
        /// The explicit (byte) casts from here on change nothing at run time, but a value above 255
        /// would fail to compile either way.
        /// </summary>
        public const byte HOST_ENDS_GAME = (byte)10;
        public const byte PLAYER_POSITION_BROADCAST = (byte)11;
        public const byte DROPITEM_DROP = (byte)12;
        public const byte DROPITEM_PICKUP = (byte)13;
        public const byte DROPITEM_ACK = (byte)14;
        public const byte DROPITEM_REWIND = (byte)15;
        public const byte DROPITEM_DELETE = (byte)16;
        public const byte DROPITEM_STRIP_AMMO = (byte)17;
        public const byte TERRAIN_GEN_UPDATE_CLIENTS = (byte)18;
        public const byte TERRAIN_GEN_INFORM_HOST = (byte)19;
        /// <summary>
        /// Acknowledge and rewind codes follow the request they pair with by name, for example
        /// REMOVE_VOXEL 20, REMOVE_VOXEL_ACK 21 and REMOVE_VOXEL_REWIND 22.
        /// </summary>
        public const byte REMOVE_VOXEL = (byte)20;
        public const byte REMOVE_VOXEL_ACK = (byte)21;
        public const byte REMOVE_VOXEL_REWIND = (byte)22;
        public const byte REMOVE_VOXEL_BATCH = (byte)23;
        public const byte REMOVE_VOXEL_BATCH_ACK = (byte)24;
        public const byte SETVOXEL = (byte)25;
        public const byte SETVOXEL_ACK = (byte)26;
        public const byte SETVOXEL_REWIND = (byte)27;
        public const byte TIMEOFDAY = (byte)28;
        public const byte FIRE_BEGIN = (byte)29;
        public const byte FIRE_STOP = (byte)30;
        public const byte FIRE_ONCE = (byte)31;
        public const byte FIRE_HIT_PLAYER = (byte)32;
        public const byte FIRE_EXPLODE = (byte)33;
        public const byte EXPLOSION_HIT_PLAYER = (byte)34;
        public const byte DAMAGE_PLAYER = (byte)35;
        public const byte DISPLAY_NETWORK_MESSAGE = (byte)36;

        public const byte MAPPOINT_SYNC = (byte)37;
        public const byte MAPPOINT_ISSUE = (byte)38;
        public const byte MAPPOINT_REQUEST = (byte)39;
        public const byte MAPPOINT_MODIFY = (byte)40;
        public const byte START_GAME_AS_HOST = (byte)41;
        public const byte CONNECTED_TO_HOST = (byte)42;
        public const byte PLAYER_JOINED = (byte)43;
        public const byte HOST_DISCONNECT = (byte)44;
        public const byte PLAYER_DISCONNECT = (byte)45;
        /// <summary>
        /// These error codes share the same numeric space as the message codes, so a new message
        /// code must not reuse 46 to 48.
        /// </summary>
        public const byte PACKETREADER_WRITE_ERROR = (byte)46;
        public const byte PACKETREADER_READ_ERROR = (byte)47;
        public const byte INIT_ERROR = (byte)48;
        public const byte OBSERVER_MODE = (byte)49;
        public const byte DOOROPERATE = (byte)50;
        public const byte DOORCHANGESIZE = (byte)51;
        /// <summary>
        /// START_GAME is the highest byte code at 52. The int OVERRIDE after it is one past that,
        /// so it must move up whenever a new code is appended.
        /// </summary>
        public const byte START_GAME = (byte)52;

        //Keep at bottom.
        public const int OVERRIDE = 53;
    }
}
