using Prilerel.Network;

namespace XenoSquad
{
    /// <summary>
    /// The engine message codes XenoSquadScreen handles during play, by name; each value is the
    /// NetCode or SquadNetCode its message is sent with.
    /// </summary>
    public enum PrilerelNetMessages : byte
    {
        /// <summary>
        /// The engine's own position broadcast: XenoSquad sends positions as
        /// GAME_PLAYER_POSITION_UPDATE, so this one is taken and ignored.
        /// </summary>
        GAME_PLAYER_SPAWN = NetCode.PLAYER_POSITION_BROADCAST,
        GAME_PLAYER_POSITION_UPDATE = SquadNetCode.UPDATE_POSITON_AND_FIRING,
        GAME_PLAYER_SET_VOXEL = NetCode.SETVOXEL,
        GAME_PLAYER_SET_VOXEL_ACK = NetCode.SETVOXEL_ACK,
        GAME_PLAYER_SET_VOXEL_REWIND = NetCode.SETVOXEL_REWIND,
        GAME_PLAYER_REMOVE_VOXEL = NetCode.REMOVE_VOXEL,
        GAME_PLAYER_REMOVE_VOXEL_ACK = NetCode.REMOVE_VOXEL_ACK,
        GAME_PLAYER_REMOVE_VOXEL_REWIND = NetCode.REMOVE_VOXEL_REWIND,
        GAME_PLAYER_REMOVE_VOXEL_BATCH = NetCode.REMOVE_VOXEL_BATCH,
        GAME_PLAYER_REMOVE_VOXEL_BATCH_ACK = NetCode.REMOVE_VOXEL_BATCH_ACK,
        GAME_FIRE_BULLET = NetCode.FIRE_ONCE,
        GAME_EXPLODE = NetCode.FIRE_EXPLODE,
        GAME_FIRE_HIT_PLAYER = NetCode.FIRE_HIT_PLAYER,
        GAME_EXPLOSION_HIT_PLAYER = NetCode.EXPLOSION_HIT_PLAYER,
        GAME_DAMAGE_PLAYER = NetCode.DAMAGE_PLAYER,
        GAME_PLAYER_DROP_ITEM_DROP = NetCode.DROPITEM_DROP,
        GAME_PLAYER_DROP_ITEM_PICKUP = NetCode.DROPITEM_PICKUP,
        GAME_PLAYER_DROP_ITEM_ACK = NetCode.DROPITEM_ACK,
        GAME_PLAYER_DROP_ITEM_REWIND = NetCode.DROPITEM_REWIND,
        GAME_PLAYER_DROP_ITEM_DELETE = NetCode.DROPITEM_DELETE,
        GAME_PLAYER_DROP_ITEM_STRIPAMMO = NetCode.DROPITEM_STRIP_AMMO,
        GAME_MINIMAP_POINT_MODIFY = NetCode.MAPPOINT_MODIFY,
        XenoSquadScreen_GAMER_READY = SquadNetCode.GAMER_READY
    }
}
