/*
 * Runs the XenoSquad gameplay screen on top of the generic gameplay screen and also serves as a
 * network message handler. Each Update copies the player's stun and seeing-red amounts into screen
 * noise and red tint. In a running network game it also sends the player's position and firing
 * state at most five times a second. Draw uses the player's camera while the game runs, and
 * otherwise a camera built from the world setup. HandleMessage sorts incoming messages by code and
 * passes their unpacked form to the world, player, bullet, event and minimap systems.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Prilerel;
using Prilerel.Screens;
using Prilerel.GameObjects;
using Prilerel.Helpers;

using Prilerel.Bullets;
using Prilerel.Network;
using Prilerel.Network.NetMessages;
using Prilerel.Network.NetworkMessages;
using Prilerel.Networking.NetMessages;

using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using XenoSquad.GameObjects.Player;

using Prilerel.Items;
using static Prilerel.MiniMapBase.MapPointSystem;
using static XenoSquad.ArenaStatEvents;



namespace XenoSquad.Screens
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public class XenoSquadScreen : GameplayScreen<XenoSquadWorld, XenoSquadPlayer>, INetworkMessageHandler
    {

        #region Fields

        // How fast du we update the player?
        private const double _playerPositionUpdateFrequency = 1.0 / 5;
        /// <summary>
        /// Total game seconds at the last position send. It starts at 0, so the first send happens
        /// once game time passes 0.2 seconds.
        /// </summary>
        private double _playerUpdateLastSeconds;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public XenoSquadScreen()
        {
            // Immediatly allow drawing & updating screen.
            TransitionOnTime = TimeSpan.Zero;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Camera camera;
            // Before the game runs, the player camera is not used. A new camera is built every
            // frame from the world setup, showing the scene from the start position toward the
            // configured look-at point.
            if (GameManager.IsRunning())
            {
                camera = Player.Camera;
            }
            else
            {
                camera = new Camera();
                camera.Initialize(GameManager.AspectRatio, true);
                // Yaw and pitch come from the unit vector pointing from the start position to the
                // look-at point and are written by ref into the camera. The view matrix is updated
                // only after this, so it reflects those angles.
                ExtraVectorMath.GetRotationAngles(Vector3.Normalize(World.Setup.StartCameraLookingAt - World.Setup.StartCameraPosition), ref camera.RightLeftRotation, ref camera.UpDownRotation);
                camera.UpdateViewMatrix(World.Setup.StartCameraPosition);
            }
            base.Draw(gameTime, camera);
        }

        #endregion

        /// <summary>
        /// Override in subclassed to determine gameplay music.
        /// </summary>
        protected override void UpdateMusic(DateTime gameplayTime)
        {
        }

        #region Update

        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
                      
            // With no player, the noise and red amounts keep their previous values.
            if (Player != null)
            {
                // A dead player shows no stun noise. The red tint follows SeeingRedAmount whether
                // the player is dead or alive.
                if (!Player.Dead)
                {
                    this.NoiseAmount = Player.StunnedAmount;
                }
                else
                {
                    this.NoiseAmount = 0;
                }

                this.ScreenRedAmount = Player.SeeingRedAmount;            
            }

            // Positions are sent only in a network game that is running; SendPlayerPosition limits
            // how often they go out.
            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame && GameManager.IsRunning())
            {
                SendPlayerPosition(gameTime);
            }
        }

        #endregion

        #region Input handling

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputState input)
        {
            // Until the game runs, all input is ignored, including the base handling.
            if (!GameManager.IsRunning())
                return;

            // ControllingPlayer must have a value here, because reading Value of an empty nullable
            // throws. The back button toggles the stats display, and the base handler still
            // receives the same input afterwards.
            if (PlayerInputHandler.IsBackButton(input, ControllingPlayer.Value))
            {
                GameManager.Game.GameController.ToggleStatsDisplay();
            }

            base.HandleInput(gameTime, input);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The static world reference is cleared before the base dispose, so any later read of
        /// XenoSquadWorld.XenoSquadGameWorld gets null.
        /// </summary>
        protected override void Dispose(bool disposeResources)
        {
            // just unset the XenoSquad World reference: the original world will garbage collect and be released.
            XenoSquad.GameWorld.XenoSquadWorld.XenoSquadGameWorld = null;

            base.Dispose(disposeResources);
        }

        #endregion

        #region Network Message

        /// <summary>
        /// Limits sends by total game time with a 0.2 second interval. At 60 frames per second the
        /// check first passes after 13 frames (13/60 ≈ 0.217 s &gt; 0.2), so about 4.6 messages go
        /// out each second.
        /// </summary>
        private void SendPlayerPosition(GameTime gameTime)
        {
            double seconds = gameTime.TotalGameTime.TotalSeconds;
            if ((seconds - _playerUpdateLastSeconds) > _playerPositionUpdateFrequency)
            {
                // The timestamp is reset before packing, so a null message still waits a full
                // interval before the next attempt.
                _playerUpdateLastSeconds = seconds;

                NetworkMessage nm = PositionAndFiringMessage.PackMessage(Player);
                if (nm != null)
                    PrilerelNetworkHandler.NetworkHandler.SendMessageIO(nm);
            }
        }

        /// <summary>
        /// Fixed name reported by this INetworkMessageHandler.
        /// </summary>
        public string Name { get { return "XenoSquadScreen"; } }

        /// <summary>
        /// Returns true for every code it has a case for, even when the message is then ignored,
        /// and false only for codes it does not know.
        /// </summary>
        public bool HandleMessage(NetworkMessage message, GameTime gameTime)
        {
            switch ((PrilerelNetMessages)message.Code)
            {
                // Spawn messages are claimed, but nothing is done with them here.
                case PrilerelNetMessages.GAME_PLAYER_SPAWN:
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_POSITION_UPDATE:
                    // Position updates with no sender are dropped but still reported as handled.
                    if (message.Gamer_From != null)
                    {
                        PositionAndFiringMessage pm = PositionAndFiringMessage.UnPackMessage(message, gameTime);
                        XenoSquadPlayerSystem.Network_PlayerPositionAndFireUpdate(pm);
                    }
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_SET_VOXEL:
                    {
                        SetVoxelMessage setMessage = SetVoxelMessage.UnPackMessage(message);
                        // Only a set that the world accepts counts as a VoxelsSet event for the
                        // sending gamer.
                        if (World.SetVoxel_FromNetwork(setMessage, message.Gamer_From))
                        {
                            ExoDroneEventType setEvent = ExoDroneEventType.VoxelsSet;
                            ArenaEvents.IncrementEvent(message.Gamer_From.UniqueID, setEvent); //Increment set event.
                        }
                    }
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_SET_VOXEL_ACK:
                    {
                        SetVoxelMessage_ACK setmessageAck = SetVoxelMessage_ACK.UnPackMessage(message);
                        // XP is granted only when the ack targets the local player, so Player must
                        // not be null here. The world applies the ack in every case. The last XP
                        // argument is false here and true in the remove ack.
                        if (setmessageAck.AckTargetPlayerUniqueId == Player.UniqueId)
                        {
                            XenoSquadPlayerSystem.MaybeGrantBuildDigXP(Player, setmessageAck.Position, setmessageAck.VoxelType, false);
                        }
                        World.SetVoxel_ACK(setmessageAck, message.Gamer_From);
                    }
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_SET_VOXEL_REWIND:
                    SetVoxelMessage_REWIND setmessageRewind = SetVoxelMessage_REWIND.UnPackMessage(message);
                    // The rewind receives the local player as well as the sender.
                    World.SetVoxel_REWIND(setmessageRewind, message.Gamer_From, Player);
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_REMOVE_VOXEL:
                    {
                        RemoveVoxelMessage removeMessage = RemoveVoxelMessage.UnPackMessage(message);
                        // An accepted removal also updates the player system. It records a
                        // VoxelsRemoved event for the sender, tagged with the removed voxel type
                        // as an integer.
                        if (World.RemoveVoxel_FromNetwork(removeMessage, message.Gamer_From))
                        {
                            XenoSquadPlayerSystem.Net_RemoveVoxel(removeMessage, message.Gamer_From);

                            ExoDroneEventType removeEvent = ExoDroneEventType.VoxelsRemoved;
                            ArenaEvents.IncrementEvent(message.Gamer_From.UniqueID, removeEvent, (Int32)removeMessage.RemoveVoxType); // Increment removed event
                        }
                    }
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_REMOVE_VOXEL_ACK:
                    {
                        RemoveVoxelMessage_ACK removemessageAck = RemoveVoxelMessage_ACK.UnPackMessage(message);
                        // When the ack targets the local player, XP is granted and a VoxelsRemoved
                        // event is counted under the local id. The set ack above counts no event.
                        if (removemessageAck.AckTargetPlayerUniqueId == Player.UniqueId)
                        {
                            XenoSquadPlayerSystem.MaybeGrantBuildDigXP(Player, removemessageAck.Position, removemessageAck.VType, true);

                            ExoDroneEventType removeAckEvent = ExoDroneEventType.VoxelsRemoved;
                            ArenaEvents.IncrementEvent(removemessageAck.AckTargetPlayerUniqueId, removeAckEvent, (Int32)removemessageAck.VType); // Increment removed event
                        }
                        // Unlike the set ack, which is applied with the sender, the remove ack is
                        // applied with the local player.
                        World.RemoveVoxelACK(removemessageAck, Player);
                    }
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_REMOVE_VOXEL_REWIND:
                    RemoveVoxelMessage_REWIND removeMessageRewind = RemoveVoxelMessage_REWIND.UnPackMessage(message);
                    World.RemoveVoxel_REWIND(removeMessageRewind);
                    return true;

                case PrilerelNetMessages.GAME_FIRE_BULLET:
                    {
                        FireBulletMessage fireMessage = FireBulletMessage.UnPackMessage(message);
                        // A fired bullet is replayed in this world through the bullet system, on
                        // behalf of the sending gamer.
                        BulletSystem.Net_Fire(fireMessage, message.Gamer_From, World);
                    }
                    return true;

                case PrilerelNetMessages.GAME_EXPLODE:
                    ExplodeMessage explodeMessage = ExplodeMessage.UnPackMessage(message);
                    // The explosion is applied with the sender and without the world, unlike the
                    // fire case above.
                    BulletSystem.Net_Explode(explodeMessage, message.Gamer_From);
                    return true;

                case PrilerelNetMessages.GAME_FIRE_HIT_PLAYER:
                    Message_FireHit_Player fireHitMessage = Message_FireHit_Player.UnPackMessage(message);
                    XenoSquadPlayerSystem.Net_FireHitPlayer(fireHitMessage, message.Gamer_From);
                    return true;

                case PrilerelNetMessages.GAME_EXPLOSION_HIT_PLAYER:
                    Message_ExplosionHit_Player explosionHitMessage = Message_ExplosionHit_Player.UnPackMessage(message);
                    XenoSquadPlayerSystem.Net_ExplosionHitPlayer(explosionHitMessage, message.Gamer_From);
                    return true;

                case PrilerelNetMessages.GAME_DAMAGE_PLAYER:
                    Message_DamagePlayer damageMessage = Message_DamagePlayer.UnPackMessage(message);
                    // Unlike the hit cases above, damage from a client is applied without the
                    // sender.
                    XenoSquadPlayerSystem.DamagePlayerFromClient(damageMessage);
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_REMOVE_VOXEL_BATCH:
                    RemoveVoxelBatchMessage removeVoxelBatch = RemoveVoxelBatchMessage.UnPackMessage(message);
                    // Batch removals go to the world with the sender; the batch ack below is
                    // applied without any gamer.
                    World.RemoveVoxelBatch_FromNetwork(removeVoxelBatch, message.Gamer_From);

                    return true;

                case PrilerelNetMessages.GAME_PLAYER_REMOVE_VOXEL_BATCH_ACK:
                    RemoveVoxelBatchMessage_ACK removeBatchAck = RemoveVoxelBatchMessage_ACK.UnPackMessage(message);
                    World.RemoveVoxelBatchACK_FromNetwork(removeBatchAck);

                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_DROP:
                    DropItemMessage_Drop dropItemMessageDrop = DropItemMessage_Drop.UnPackMessage(message);
                    World.DropItem_DROP_FromNetwork(dropItemMessageDrop, message.Gamer_From);
                    
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_PICKUP:
                    DropItemMessage_PickUp dropItemMessagePickUp = DropItemMessage_PickUp.UnPackMessage(message);
                    World.DropItem_PICKUP_FromNetwork(dropItemMessagePickUp, message.Gamer_From);

                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_REWIND:
                    DropItemMessage_Rewind dropItemMessageRewind = DropItemMessage_Rewind.UnPackMessage(message);
                    // Rewind, delete and strip-ammo drop messages pass no gamer to the world. Drop
                    // and pickup pass the sender, and the ack passes the local gamer's player.
                    World.DropItem_REWIND_FromNetwork(dropItemMessageRewind);

                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_ACK:
                    DropItemMessage_ACK dropItemMessageAck = DropItemMessage_ACK.UnPackMessage(message);
                    // The ack is applied against the local gamer's tag as a player. If the tag is
                    // not a PrilerelPlayer, null is passed.
                    World.DropItem_ACK_FromNetwork(dropItemMessageAck, PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag as PrilerelPlayer);
                    
                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_DELETE:
                    DropItemMessage_Delete dropItemMessageDelete = DropItemMessage_Delete.UnPackMessage(message);
                    World.DropItem_DELETE_FromNetwork(dropItemMessageDelete);

                    return true;

                case PrilerelNetMessages.GAME_PLAYER_DROP_ITEM_STRIPAMMO:
                    DropItemMessage_StripAmmo dropItemMessageStripAmmo = DropItemMessage_StripAmmo.UnPackMessage(message);
                    World.DropItem_STRIPAMMO_FromNetwork(dropItemMessageStripAmmo);

                    return true;
                // Minimap point changes go to the statically imported MapPointManager instead of
                // the world.
                case PrilerelNetMessages.GAME_MINIMAP_POINT_MODIFY:
                    MapPointModifyMessage mapPointModifyMessage = MapPointModifyMessage.UnPackMessage(message);
                    MapPointManager.ModifyMapPoint(mapPointModifyMessage);
                    return true;

                // Unknown codes return false, leaving the message unhandled by this screen.
                default:
                    return false;
            }
        }

        #endregion

    }
}
