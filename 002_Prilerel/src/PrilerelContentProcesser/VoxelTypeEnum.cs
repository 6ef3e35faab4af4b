namespace PrilerelContentProcesser
{
    public enum Lighting : byte
    {
        DEFAULT_SUNLIGHT = 15,
    };

    /// <summary>
    /// Stored as one byte per voxel, so all values must stay in 0 to 255. Numbers are matched to
    /// VoxelType_OLD by name, so renaming a member sends old data to LIGHT_BASALT.
    /// </summary>
    public enum VoxelType:byte
    {
        NONE = 0,
        
        //special case - normally sunlight does default 15 intensity.... 
        ICE = 1,
        /// <summary>
        /// GRANITE has no old name, so no old value maps to it.
        /// </summary>
        GRANITE = 2,
        REGOLITH_RED_CAPPED = 3,
        REGOLITH_RED_NOT_CAPPED = 4,
        REGOLITH_YELLOW_CAPPED = 5,
        REGOLITH_YELLOW_NOT_CAPPED = 6,
        LIGHT_BASALT = 7,
        DARK_BASALT = 8,
        BEDROCK = 9,
        SILICON = 10,
        COPPER_ORE = 11,
        ALUMINUM_ORE = 12,
        IRON_ORE = 13,
        GOLD_ORE = 14,
        TITANIUM_ORE=15,
        ENDURIUM_ORE_LOW = 16,
        ENDURIUM_ORE_HIGH = 17,

        DIAMOND = 18,
        OBSIDIAN = 19,

        //tried to put in isModel section, but once those exist without the main part they vanish, instead of having opposite color?


        //item crafting.....
        CRYSTAL_RED = 20,
        CRYSTAL_BLUE = 21,
        CRYSTAL_GREEN = 22,
        CRYSTAL_YELLOW = 23,
        CRYSTAL_CYAN = 24,
        CRYSTAL_MAGENTA = 25,
        CRYSTAL_WHITE = 26,

        //structural
        CONCRETE = 27,
        FERROCRETE = 28,
        TITANOCRETE = 29,
        CERAMIC = 30,
        GLASS = 31,
        GLASS_FOGGY = 32,
        CRASH_FOAM = 33,
        XENOTECH_WALL = 34,
        GRATED_FLOOR = 35,
        INTERIOR_WALL = 36,
        INTERIOR_WALL2 = 37,
        INTERIOR_WALL_LIGHTED = 38,

        DOOR_CLOSED1 = 39,

        //support
        CONDUIT = 40,

        //models
        DOOR_FRAME = 41,
        CORAL_TRUNK = 42,
        SANDSTONE_RED = 43,
        SANDSTONE_YELLOW = 44,
        SANDSTONE_RYR = 45,
        SANDSTONE_YRY = 46,
        SIGNAL_DELAY = 47,
        SIGNAL_REPEAT = 48,
        VENATOR_EGGS = 49,
        VENATOR_NEST = 50,
        STRUCTURAL_FERROCRETE = 51,
        BANDED_WALL = 52,
        SANDSTONE = 53,
        SANDSTONE_BROWN = 54,
        SANDSTONE_SBS = 55,
        SANDSTONE_BSB = 56,
        SAND = 57,
        XENOLIGHT = 58,
        XENOWALL2 = 59,
        XENOGLASS = 60,
        SAND_BROWN = 61,
        BASALT2 = 62,

        ALUM_CROSSBARS = 63,
        ALUM_FACADE = 64,
        /// <summary>
        /// ASH was 43 in the old numbering and maps here by name.
        /// </summary>
        ASH = 65,
        BEVELED_COPPER = 66,
        BEVELED_STEEL = 67,
        PORTAL_LIGHT = 68,
        WALL_PLATING = 69,
        FIRE_TILE = 70,
        CRYSTAL_PURPLE = 71,
        CRYSTAL_ORANGE = 72,
        BLOODSTONE = 73,
        MOTHEROFPEARL = 74,
        FENCING = 75,
        PLASMACAGE = 76,
        GRATE = 77,
        HEWNGRANITE = 78,
        FINISHEDGRANITE = 79,

        SANDSTONEBLOCKS = 80,
        SANDSTONECHUNKS = 81,
        SANDSTONEBLOCKS_BROWN = 82,
        SANDSTONEBROWN_FINISHED = 83,
        SANDSTONEBLOCKS_YELLOW = 84,
        SANDSTONEBLOCKS_RED = 85,
        SANDSTONECHUNKS_YELLOW = 86,
        SANDSTONECHUNKS_RED = 87,

        //misc
        ASTEROID_DARK = 88,
        ASTEROID_LIGHT = 89,
        REINFORCED_GLASS = 90,
        CRATE = 91,
        BIOCRATE = 92,
        GOLDBARS = 93,
        SILVERBARS = 94,
        COPPERBARS = 95,
        ENDURIUMBARS = 96,
        AMMOCRATE = 97,
        GRAVPANEL = 98,

        /// <summary>
        /// Normal block types sit below MAX. Model types start at 128 and leave gaps such as 130
        /// and 137.
        /// </summary>
        MAX = 99,



        /// <summary>
        /// SWITCH, DOOR_OPEN and DOOR_OPENING keep the same numbers they had in the old enum.
        /// </summary>
        SWITCH = 128,
        DOOR_OPEN = 129,
        DOOR_OPENING = 131,
        RELAY = 132,
        SOLAR_PANEL = 133,
        CORE = 134,
        CENTRIFORGE = 135,
        CONTAINMENT = 136,
        GRAVPAD = 138,
        LIGHT = 139,

        /// <summary>
        /// These reserved values at the top of the byte range are the same in both enums.
        /// </summary>
        REGOLITH = 253,
        ERROR = 254,
        MAXSIZE = 255, // for remaps reference only
    };
}
