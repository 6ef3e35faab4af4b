/*
 * Numbers every block type as one byte and names a single light level. VoxelTypeRemap turns each
 * VoxelType_OLD value into a value here by matching names while ignoring case. A block saved under
 * an old number therefore lands on the value its name has in this enum. ItemProperty and
 * VoxelTypeProperty store one of these values per item or material. Several names share one value,
 * so there are more members than distinct values.
 */
namespace PrilerelContentProcesser
{
    /// <summary>
    /// Light levels fit in one byte; only the default sunlight level has a name.
    /// </summary>
    public enum Lighting : byte
    {
        DEFAULT_SUNLIGHT = 15,
    };

    /// <summary>
    /// Backed by byte, so every member must lie in 0 to 255; that is why VoxelTypeRemap's 256-entry
    /// table covers any stored value.
    /// </summary>
    public enum VoxelType:byte
    {
        /// <summary>
        /// NONE is 0 here and in VoxelType_OLD, so empty blocks keep their number through the
        /// remap.
        /// </summary>
        NONE = 0,
        
        //special case - normally sunlight does default 15 intensity.... 
        ICE = 1,
        /// <summary>
        /// No VoxelType_OLD name is GRANITE, so no old name is remapped onto it.
        /// </summary>
        GRANITE = 2,
        /// <summary>
        /// Numbers from here through OBSIDIAN differ from VoxelType_OLD; for example, old
        /// REGOLITH_RED_CAPPED is 2 and becomes 3 by name.
        /// </summary>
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
        /// <summary>
        /// Apart from ASH, no VoxelType_OLD name matches any member from here through GRAVPANEL.
        /// </summary>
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
        /// ASH was 43 in VoxelType_OLD; matched by name, it becomes 65.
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
        /// MAX is 99, one past GRAVPANEL, and ends the unbroken run that starts at 0.
        /// </summary>
        MAX = 99,



        /// <summary>
        /// SWITCH, DOOR_OPEN and DOOR_OPENING keep their old numbers 128, 129 and 131, so the remap
        /// leaves them in place; 130 has no name.
        /// </summary>
        SWITCH = 128,
        DOOR_OPEN = 129,
        DOOR_OPENING = 131,
        /// <summary>
        /// RELAY through CONTAINMENT move from old 30–34 up to 132–136.
        /// </summary>
        RELAY = 132,
        SOLAR_PANEL = 133,
        CORE = 134,
        CENTRIFORGE = 135,
        CONTAINMENT = 136,
        /// <summary>
        /// 137 is skipped; GRAVPAD comes from old 36 and LIGHT from old 49.
        /// </summary>
        GRAVPAD = 138,
        LIGHT = 139,

        /// <summary>
        /// REGOLITH, ERROR and MAXSIZE keep 253, 254 and 255 from VoxelType_OLD.
        /// </summary>
        REGOLITH = 253,
        ERROR = 254,
        MAXSIZE = 255, // for remaps reference only

        /// <summary>
        /// Names other parts of the program read: each names the member it equals, so an old name
        /// still parses to the same value in VoxelTypeRemap.
        /// </summary>
        Air = NONE,
        /// <summary>
        /// Air and AIR differ only by case, so a case-ignoring parse of either name gives 0, just
        /// as NONE does.
        /// </summary>
        AIR = NONE,
        None = NONE,
        EMPTY = NONE,
        Invalid = NONE,
        /// <summary>
        /// Because several names share 254 and several share 0, ToString on those values may return
        /// any one of them, not necessarily ERROR or NONE.
        /// </summary>
        NULL = ERROR,
        Null = ERROR,
        Unloaded = ERROR,
        Overflow = ERROR,
        IAI_ERROR = ERROR,
        Ice = ICE,
        Bedrock = BEDROCK,
        Regolith = REGOLITH,
        GravPad = GRAVPAD,
        Sand = SAND,
        /// <summary>
        /// Basalt and DiamondOre do not stand for separate blocks; they give LIGHT_BASALT (7) and
        /// DIAMOND (18).
        /// </summary>
        Basalt = LIGHT_BASALT,
        CopperOre = COPPER_ORE,
        DiamondOre = DIAMOND,
        Crystal_Red_Line = CRYSTAL_RED,
        Doorway = DOOR_FRAME,
        /// <summary>
        /// WATER refers to Water, which is declared further down; enums allow this as long as no
        /// value depends on itself, so WATER is 100 and Generator is 188.
        /// </summary>
        WATER = Water,
        Generator = PowerGenerator,

        /// <summary>
        /// Block types read by the terrain, items and player code that no member above stands for,
        /// in the free numbers 100 to 127 and from 140 up.
        /// </summary>
        Water = 100,
        WaterTable = 101,
        Dirt = 102,
        MagmaSand = 103,
        Stone = 104,
        Clay = 105,
        Rock = 106,
        Rock3 = 107,
        RockCap = 108,
        RockCap2 = 109,
        Ore1 = 110,
        Ore2 = 111,
        Ore3 = 112,
        Ore4 = 113,
        Ore1Sparse = 114,
        Ore2Sparse = 115,
        AsteroidCrust = 116,
        AsteroidRock = 117,
        Bedrock2 = 118,
        Cinder = 119,
        CorruptedGround = 120,
        CraterDirt = 121,
        CraterHole1 = 122,
        CraterHole2 = 123,
        SandSlopeX = 124,
        SandSlopeSmoothX = 125,
        Gyro = 126,
        GyroCap = 127,
        /// <summary>
        /// Numbering resumes at 140, right after LIGHT (139), and runs without gaps up to 196.
        /// </summary>
        Grass1 = 140,
        Grass_Light = 141,
        Grass_Glow = 142,
        Grass_Moss = 143,
        GrassForze_Tops = 144,
        SnowTundraGrass = 145,
        VT_IM_Snow = 146,
        VT_IM_SnowTundraSand_01 = 147,
        IM_Snow_Airborn = 148,
        StoneHardRock_Blue = 149,
        StoneHardRock_Grey = 150,
        StoneHardRock_Red = 151,
        LargeCrystal = 152,
        MedTileNoRoof = 153,
        GreenFungus = 154,
        BlackFungus = 155,
        VoidSpawning = 156,
        BlueLight = 157,
        RedLight = 158,
        PinkLight = 159,
        YellowLight = 160,
        Chemical3 = 161,
        Chemical7 = 162,
        LumiMosaicPink16OrgReg = 163,
        LumiMosaicOrange16RedOrg = 164,
        LumiMosaicLight14PapayaRegFlat = 165,
        StalactLmngBlueBlkLumiRows = 166,
        StalactOrgGreenLumiRows = 167,
        Flame = 168,
        Flame_E = 169,
        Invisible = 170,
        TorchUnlit = 171,
        TorchLit = 172,
        Crystal = 173,
        Topaz = 174,
        Amethyst = 175,
        Emerald = 176,
        Ruby = 177,
        Chromium = 178,
        Corundum = 179,
        Valuable = 180,
        Purple = 181,
        Cymrarite = 182,
        Vermillion = 183,
        Epsilon = 184,
        SagittariusA = 185,
        GravityInhibitor = 186,
        GravitySingularity = 187,
        PowerGenerator = 188,
        TeleporterCap = 189,
        TeleporterPad = 190,
        Teleporter = 191,
        Music = 192,
        Ladder = 193,
        AlieniumCapIn = 194,
        AlieniumCapOut = 195,
        /// <summary>
        /// Numbers 197 to 252 are unassigned, below REGOLITH.
        /// </summary>
        AlieniumConduit = 196,
    };
}
