namespace PrilerelContentProcesser
{
    /// <summary>
    /// Numbers used by older saved data; read them through VoxelTypeRemap.gs_remap and never
    /// renumber them.
    /// </summary>
    public enum VoxelType_OLD:byte
    {
        NONE = 0,
        
        //special case - normally sunlight does default 15 intensity.... 
        ICE = 1,
        /// <summary>
        /// Values here are not in numeric order, so ASH at 43 sits between entries 1 and 2.
        /// </summary>
        ASH = 43,
        REGOLITH_RED_CAPPED = 2,
        REGOLITH_RED_NOT_CAPPED = 40,
        REGOLITH_YELLOW_CAPPED = 41,
        REGOLITH_YELLOW_NOT_CAPPED = 42,
        LIGHT_BASALT = 3,
        DARK_BASALT = 4,
        BEDROCK = 6,
        SILICON = 5,
        COPPER_ORE = 9,
        ALUMINUM_ORE = 38,
        IRON_ORE = 8,
        GOLD_ORE = 13,
        TITANIUM_ORE=11,
        ENDURIUM_ORE_LOW = 14,
        ENDURIUM_ORE_HIGH = 15,

        DIAMOND = 23,
        OBSIDIAN = 37,

        //tried to put in isModel section, but once those exist without the main part they vanish, instead of having opposite color


        //item crafting.....
        CRYSTAL_RED = 16,
        CRYSTAL_BLUE = 17,
        CRYSTAL_GREEN = 18,
        CRYSTAL_YELLOW = 19,
        CRYSTAL_CYAN = 20,
        CRYSTAL_MAGENTA = 21,
        CRYSTAL_WHITE = 22,

        //structural
        CONCRETE = 24,
        FERROCRETE = 25,
        TITANOCRETE = 26,
        CERAMIC = 27,
        GLASS = 28,
        GLASS_FOGGY = 39,
        CRASH_FOAM = 29,
        XENOTECH_WALL = 7,
        GRATED_FLOOR = 45,
        INTERIOR_WALL = 46,
        INTERIOR_WALL2 = 47,
        INTERIOR_WALL_LIGHTED = 48,

        DOOR_CLOSED1 = 12,

        //support
        CONDUIT = 44,

        //models
        SWITCH = 128,
        DOOR_OPEN = 129,
        DOOR_OPENING = 131,
        /// <summary>
        /// Model types below 128 get new numbers of 128 or more in the current enum, for example
        /// RELAY 30 becomes 132.
        /// </summary>
        RELAY = 30,
        SOLAR_PANEL = 31,
        CORE = 32,
        CENTRIFORGE = 33,
        CONTAINMENT = 34,
        /// <summary>
        /// DOOR_FRAME 35 maps to 41 in the current enum and leaves the model range.
        /// </summary>
        DOOR_FRAME = 35,
        GRAVPAD = 36,
        LIGHT = 49,

        /// <summary>
        /// MAX is matched by name, so the old 50 turns into the new 99.
        /// </summary>
        MAX = 50,

        REGOLITH = 253,
        ERROR = 254,
        MAXSIZE = 255, // for remaps reference only
    };
}
