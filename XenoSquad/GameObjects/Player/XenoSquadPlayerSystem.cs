/*
 * Keeps the game's player avatars in the shared world avatar list in step with this machine's
 * frame loop and with the network. Update takes a per-frame snapshot of that list, which
 * DrawPlayers and GetPlayer then read. Bullet and explosion hits enter through FireHitPlayer and
 * ExplosionHitPlayer: mob targets are damaged and credited here, the local player goes through
 * DamagePlayer, and other players are sent a direct message whose receiver runs Net_FireHitPlayer
 * or Net_ExplosionHitPlayer. DamagePlayer decides kills and broadcasts a message that other
 * machines handle in DamagePlayerFromClient, to sync HUD damage, stats, the death animation and
 * the shooter's rewards. Initialize must run before RespawnPlayer, since it supplies the world.
 */
using System;
using Prilerel.GameObjects;
using Prilerel.Maps;
using Prilerel.Network;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using XenoSquad.GameObjects.Items;
using Prilerel.Network.NetworkMessages;
using Prilerel.Network.NetMessages;
using Prilerel.World;
using Prilerel;
using Prilerel.Bullets;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Mobs;
using Prilerel.Audio;
using Prilerel.Helpers;
using Prilerel.Primitive.Animated;
using static Prilerel.GlobalHelpers;
using XenoSquad.GameWorld;
using static XenoSquad.ArenaStatEvents;
using Prilerel.Networking.NetMessages;
using Prilerel.Primitive.Models;
using Prilerel.TerrainSystem;
using Prilerel.ClassSystem.SkillSystem;
using XenoSquad.ClassSystem.SkillSystem;
using Prilerel.Items;
using System.Threading;
using System.Collections.Generic;

namespace XenoSquad.GameObjects.Player
{
    class XenoSquadPlayerSystem
    {
        /// <summary>
        /// Set by Initialize and cleared by Flush; RespawnPlayer needs it to place the local player
        /// at a spawn.
        /// </summary>
        private static PrilerelGameWorld _world;
        /// <summary>
        /// Replaced on every Update; DrawPlayers draws from it, and its ThreadID lets GetPlayer
        /// trust it only on the thread that took it.
        /// </summary>
        private static WorldAvatarListSnapShot _internallyManagedSnap;

        /// <summary>
        /// Clearing the snapshot makes GetPlayer fall back to the live list and keeps DrawPlayers
        /// idle until the next Update.
        /// </summary>
        public static void Initialize(PrilerelGameWorld world)
        {
            _world = world;
            _internallyManagedSnap = null;
        }

        /// <summary>
        /// Empties the shared avatar list and drops the snapshot and world; Initialize must run
        /// again before RespawnPlayer can place the local player.
        /// </summary>
        public static void Flush()
        {
            WorldAvatarListSingleton.Instance.Flush();
            _internallyManagedSnap = null;
            _world = null;
        }

        public static void RemovePlayer(PrilerelPlayer player)
        {
            // Animations and sounds are stopped before removal, because once out of the list the
            // avatar is no longer updated or drawn by this class.
            player.StopAnimationsAndSounds();
            WorldAvatarListSingleton.Instance.RemoveWorldAvatar(player);
        }

        public static void Update(GameTime gameTime)
        {
            float msElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Stored in the field so that drawing and lookups later in the frame see the same set
            // of avatars even if the live list changes meanwhile.
            _internallyManagedSnap = WorldAvatarListSingleton.Instance.GetSnapShot();

            for (int i = 0; i < _internallyManagedSnap.Length; i++)
            {
                WorldAvatar wa = _internallyManagedSnap.UnsafeAccess(i);
                // Only non-mob avatars are updated by this loop.
                if (!wa.IsMob)
                    wa.Update(gameTime);
            }
        }

        public static void RespawnPlayer(PrilerelPlayer player)
        {
            // Only this machine's own player is respawned; a call for any other player does
            // nothing.
            if (player.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
            {
                player.Dead = false;
                // Dead is cleared and the state reset before the world picks the spawn position,
                // and spawn immunity is added last.
                player.Reset();
                _world.ResetSpawn(player);

                // Add spawn immunity

                player.BoostManager.AddTempBoost(XSStaticBoostTable.SpawnImmunity);
            }
        }

        public static void DrawPlayers(Camera camera, GameTime gameTime, float sunLight, Vector3 lightDir, XenoSquadWorld xenoWorld)
        {
            // Nothing is drawn before the first Update, or after Initialize or Flush has cleared
            // the snapshot.
            if (_internallyManagedSnap == null)
                return;

            // Requires the game controller to be an ArenaController. Players are drawn team by
            // team: with 2 teams, every team 0 player is drawn before any team 1 player, and a
            // player whose TeamId lies outside 0 to TeamCount-1 is not drawn.
            int count = (GameManager.Game.GameController as ArenaController).TeamCount;
            for (int n = 0; n < count; n++)
            {
                for (int i = 0; i < _internallyManagedSnap.Length; i++)
                {
                    // Avatars that aren't PrilerelPlayer fail the cast and are skipped, and mobs
                    // are skipped even when they are players.
                    PrilerelPlayer vp = _internallyManagedSnap.UnsafeAccess(i) as PrilerelPlayer;
                    if (vp != null)
                    {
                        if (vp.IsMob)
                            continue;
                        if (vp.TeamId != n)
                            continue;
                        vp.DrawPlayer(camera, xenoWorld, gameTime);
                    }
                }
            }
        }

        
        /// <summary>
        /// Its UniqueID is compared against avatar ids throughout this class to tell whether a
        /// player belongs to this machine.
        /// </summary>
        private static PrilerelNetworkGamer LocalGamer
        {
            get
            {
                return PrilerelNetworkHandler.NetworkHandler.ThisGamer;
            }
        }
        

        public static XenoSquadPlayer AddOrGetPlayer()
        {
            return AddOrGetPlayer(LocalGamer);
        }

        /// <summary>
        /// Returns the avatar already listed under the gamer's id, or creates, initializes and
        /// registers a new one; the result is null if an avatar with that id exists but is not a
        /// XenoSquadPlayer.
        /// </summary>
        public static XenoSquadPlayer AddOrGetPlayer(PrilerelNetworkGamer gamer)
        {

            
            WorldAvatar wa = GetPlayer(gamer.UniqueID);
            if (wa == null)
            {
                // Add Local player

                

                XenoSquadPlayer player = gamer.UniqueID == LocalGamer.UniqueID ? CreatePlayer() : new XenoSquadNetworkPlayer();

                BaseModel skinnedModel = BaseModel.GetModel("XENO_MARINE");

                // The player is initialized with its gamer and model before it is added, so the
                // list only receives it once set up.
                player.Initialize(gamer, skinnedModel);

                WorldAvatarListSingleton.Instance.AddWorldAvatar(player);

                wa = player;
                
                
            }
            return wa as XenoSquadPlayer;
        }

        private static XenoSquadPlayer CreatePlayer()
        {
            XSPlayerSetup setup = new XSPlayerSetup();
            setup.Profile = GameSettings.GameSettingsSingleton.GetGamerProfile();
            return new XenoSquadPlayer(setup);
        }

        public static void Network_PlayerPositionAndFireUpdate(PositionAndFiringMessage msg)
        {
            // A position message from an unknown gamer creates that gamer's player on the spot;
            // for the local gamer the cast yields null and the message is ignored.
            XenoSquadNetworkPlayer player = AddOrGetPlayer(msg.Gamer_From) as XenoSquadNetworkPlayer;
            if (player != null)
                player.Network_PlayerPositionAndFireUpdate(msg);
        }

        public static void Net_RemoveVoxel(RemoveVoxelMessage remVoxelMessage, PrilerelNetworkGamer from)
        {
            // Unlike position updates, voxel removal never creates a player, and a message from an
            // unknown or non-network avatar is dropped.
            WorldAvatar xsnp = WorldAvatarListSingleton.Instance.FindAvatar(from.UniqueID);
            XenoSquadNetworkPlayer player = xsnp as XenoSquadNetworkPlayer;
            if (player != null)
                player.Net_RemoveVoxel(remVoxelMessage.Position);
        }

        /// <summary>
        /// Eight locations count as leg hits: foot, shin, thigh and toe on each side.
        /// </summary>
        protected static bool IsLegShot(BoneIntersectSphere.HitLocation hitLocation)
        {
            return hitLocation == BoneIntersectSphere.HitLocation.L_Foot ||
                   hitLocation == BoneIntersectSphere.HitLocation.L_Shin ||
                   hitLocation == BoneIntersectSphere.HitLocation.L_Thigh ||
                   hitLocation == BoneIntersectSphere.HitLocation.L_Toe ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Foot ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Shin ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Thigh ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Toe;
        }

        /// <summary>
        /// Four locations count as arm hits: the arm and forearm on each side.
        /// </summary>
        protected static bool IsArmShot(BoneIntersectSphere.HitLocation hitLocation)
        {
            return hitLocation == BoneIntersectSphere.HitLocation.L_Arm ||
                   hitLocation == BoneIntersectSphere.HitLocation.L_Forearm ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Arm ||
                   hitLocation == BoneIntersectSphere.HitLocation.R_Forearm;
        }
        /// <summary>
        /// Plays at most one kill callout. Head and pelvis kills always get their own sound, before
        /// any random roll.
        /// </summary>
        protected static void MaybePlayVoiceOver(WorldAvatar hitPlayer, WorldAvatar shooter, Bullet bullet, BoneIntersectSphere.HitLocation hitLocation)
        {
            if (hitLocation == BoneIntersectSphere.HitLocation.Head)
            {
                AudioManager.PlaySound("HeadshotKill");
                return;
            }
            else if (hitLocation == BoneIntersectSphere.HitLocation.Pelvis)
            {
                AudioManager.PlaySound("Humiliating");
                return;
            }
            else
            {
                
                // Next(10) gives 0 to 9, so only 8 or 9, a 2 in 10 chance, lets the other callouts
                // run. They are tried in order, fire damage, explosion damage, leg, arm, so a fire
                // bullet to the leg plays only the fire callout; if none match, nothing plays.
                int rando = GlobalRandom.Next(10);
                if (rando > 7)
                {
                    if (bullet.PrimaryDamageType == BulletSetup.Damage_Type.FIRE)
                    {
                        AudioManager.PlaySound("Incineration");
                        return;
                    }
                    if (bullet.PrimaryDamageType == BulletSetup.Damage_Type.EXPLOSION)
                    {
                        AudioManager.PlaySound("ExplosionDeath");
                        return;
                    }
                    if (IsLegShot(hitLocation))
                    {
                        AudioManager.PlaySound("SweepTheLeg");
                        return;
                    }
                    if (IsArmShot(hitLocation))
                    {
                        AudioManager.PlaySound("Maimed");
                        return;
                    }
                }
            }
            
        }
        /// <summary>
        /// Resolves one bullet hit. Damage comes from the shooting mob's or player's
        /// CalculateDamage. A mob hitting a player goes straight to DamagePlayer on this machine,
        /// mob targets are damaged and credited here, and a player hit by a player is sent a
        /// message so its own machine applies the damage.
        /// </summary>
        public static void FireHitPlayer(WorldAvatar hitPlayer, WorldAvatar shooter, Bullet bullet, Weapon weapon, BoneIntersectSphere.HitLocation hitLocation)
        {
            float damage = 0f;
            XenoSquadPlayer xsp = null;
            // Set through CalculateDamage and RegisterKill; when it ends up true, the kill callout
            // is skipped.
            bool maimed = false;

            if (shooter.IsMob)
            {
                MarineMob mob = shooter as MarineMob;
                damage = mob.CalculateDamage(bullet, weapon, hitLocation, 0);
                if (!hitPlayer.IsMob)
                {
                    // The mob's id is passed as shooter, so DamagePlayer credits the kill and the
                    // hit to the mob.
                    DamagePlayer(shooter.UniqueId, hitPlayer, damage, hitLocation, bullet.ItemId, 0);
                    return;
                }
            }
            else
            {
                xsp = shooter as XenoSquadPlayer;
                damage = xsp.CalculateDamage(shooter, bullet, weapon, hitLocation, 0, ref maimed);
                // Hit feedback runs for every player shot, whether the target is a mob or a
                // player.
                DoHitAnotherPlayerFeedback(xsp, hitPlayer);
            }

            if (hitPlayer.IsMob)
            {
                // Read before the damage, so a mob that was already dead takes the damage but
                // yields no XP, kill event or floating message, and each kill is credited once.
                bool wasDead = hitPlayer.Dead;
                // RoundHit counts only for player shooters hitting a living mob.
                if (!shooter.IsMob && !hitPlayer.Dead)
                    ArenaEvents.IncrementEvent(shooter.UniqueId, ExoDroneEventType.RoundHit);

                
                hitPlayer.DoDamage(damage);


                if (!wasDead)
                {

                    // The bullet path tests HitPoints <= 0, while the explosion path tests Dead.
                    if (hitPlayer.HitPoints <= 0)
                    {

                        // xsp is set only for player shooters, so a mob killing a mob gets no XP
                        // or callout but its id still gets a Kills event.
                        if (xsp != null)
                        {
                            // Give XP

                            xsp.GrantXP(XPType.KILL, ExperienceHelper.KillXP());
                            xsp.RegisterKill(ref maimed);

                            #region Play/Check for voice trigger
                            if (!maimed)
                            {
                                MaybePlayVoiceOver(hitPlayer, shooter, bullet, hitLocation);
                            }
                            #endregion
                            
                        }
                        ArenaEvents.IncrementEvent(shooter.UniqueId, ExoDroneEventType.Kills);

                        ArenaController wac = GameManager.Game.GameController as ArenaController;

                        if (wac != null && !shooter.IsMob)
                        {
                            // PointsPerKill is indexed by the shooter's team in the active victory
                            // condition: a value of 25 shows "Kill! +25", and 0 shows a plain
                            // "Kill!". Only the floating text is added here.
                            int val = wac.Map.VictoryConditions[wac.Map.ActiveVictoryIndex].PointsPerKill[shooter.TeamId];

                            if (val != 0)
                                wac.AddFloatingMessage(string.Format("Kill! +{0}", val), hitPlayer.Position, Color.Red);
                            else
                                wac.AddFloatingMessage("Kill!", hitPlayer.Position, Color.Red);
                            
                        }
                    }
                }
            }
            else
            {
                // Sent only to the hit player's gamer, with the computed damage; that machine's
                // Net_FireHitPlayer applies it, so the victim's own machine decides the kill.
                NetworkMessage network = Message_FireHit_Player.PackMessage(hitPlayer.UniqueId, damage, bullet.ItemId, weapon.ItemId, hitLocation);
                network.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                network.Gamer_To = hitPlayer.Gamer;
                network.Broadcast = false;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(network);
            }
        }

        /// <summary>
        /// Works like FireHitPlayer but adds a knockback velocity and a damageAtPosition value,
        /// which mob targets and the outgoing message use in place of the computed damage.
        /// </summary>
        public static void ExplosionHitPlayer(WorldAvatar hitPlayer, WorldAvatar shooter, Bullet bullet, Weapon weapon, short damageAtPosition, Vector3 throwVel)
        {
            XenoSquadPlayer xsp = null;
            float damage = 0f;
            bool maimed = false;
            if (shooter.IsMob)
            {
                MarineMob mob = shooter as MarineMob;
                float dmg = mob.CalculateDamage(bullet, weapon, BoneIntersectSphere.HitLocation.Explosion, damageAtPosition);
            }
            else
            {
                xsp = shooter as XenoSquadPlayer;
                damage = xsp.CalculateDamage(shooter, bullet, weapon, BoneIntersectSphere.HitLocation.Explosion, damageAtPosition, ref maimed);
                DoHitAnotherPlayerFeedback(xsp, hitPlayer);
            }

            // Check for hit on self for explosions
            
            if (hitPlayer.IsMob)
            {
                // Mob targets are knocked back before the damage is applied.
                hitPlayer.ThrowPlayer(throwVel);
                bool wasDead = hitPlayer.Dead;
                if (!shooter.IsMob && !hitPlayer.Dead)
                    ArenaEvents.IncrementEvent(shooter.UniqueId, ExoDroneEventType.RoundHit);


                // Mobs take half of damageAtPosition in integer division, so 75 gives 37.
                hitPlayer.DoDamage(damageAtPosition / 2);

                if (!wasDead)
                {

                    // Kills here are tested with Dead, and only player shooters are credited, so a
                    // mob killing a mob with an explosion records no Kills event.
                    if (hitPlayer.Dead)
                    {
                        if (!shooter.IsMob)
                        {
                            if (xsp != null)
                            {
                                // Give XP

                                xsp.GrantXP(XPType.KILL, ExperienceHelper.KillXP());

                                xsp.RegisterKill(ref maimed);
                                if (!maimed)
                                {
                                    MaybePlayVoiceOver(hitPlayer, shooter, bullet, BoneIntersectSphere.HitLocation.Explosion);
                                }
                            }
                            ArenaEvents.IncrementEvent(shooter.UniqueId, ExoDroneEventType.Kills);


                            ArenaController wac = GameManager.Game.GameController as ArenaController;

                            if (wac != null && !shooter.IsMob)
                            {
                                int val = wac.Map.VictoryConditions[wac.Map.ActiveVictoryIndex].PointsPerKill[shooter.TeamId];

                                if (val != 0)
                                    wac.AddFloatingMessage(string.Format("Kill! +{0}", val), hitPlayer.Position, Color.Red);
                                else
                                    wac.AddFloatingMessage("Kill!", hitPlayer.Position, Color.Red);
                            }
                        }
                    }
                }
            }
            else
            {
                // The local player takes the knockback and damage at once; any other player gets a
                // direct message so that its own machine applies both.
                if (hitPlayer.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
                {
                    hitPlayer.ThrowPlayer(throwVel);
                    // A dead local player is still thrown but takes no further damage.
                    if (!hitPlayer.Dead)
                        DamagePlayer(hitPlayer.UniqueId, hitPlayer, damage, BoneIntersectSphere.HitLocation.Explosion, bullet.ItemId, damageAtPosition);
                }
                else
                {
                    // Carries damageAtPosition rather than the computed damage; the receiver
                    // passes it to DamagePlayer as explosion damage with zero direct damage.
                    NetworkMessage network = Message_ExplosionHit_Player.PackMessage(hitPlayer.UniqueId, damageAtPosition, bullet.ItemId, weapon.ItemId, BoneIntersectSphere.HitLocation.Explosion, throwVel);
                    network.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    network.Gamer_To = hitPlayer.Gamer;
                    network.Broadcast = false;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(network);
                }
            }
        }

        /// <summary>
        /// Only the local shooter gets feedback: a hit on a teammate plays the team-hit sound five
        /// times, any other hit plays the armor-hit sound, and either way the player is flagged as
        /// having hit a target.
        /// </summary>
        protected static void DoHitAnotherPlayerFeedback(XenoSquadPlayer shooter, WorldAvatar hitPlayer)
        {
            XenoSquadPlayer localPlayer = GetPlayer(PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID) as XenoSquadPlayer;
            if (localPlayer != null && localPlayer.UniqueId == shooter.UniqueId)
            {
                if (shooter.TeamId == hitPlayer.TeamId)
                {
                    AudioManager.PlaySound("NoPlace");
                    AudioManager.PlaySound("NoPlace");
                    AudioManager.PlaySound("NoPlace");
                    AudioManager.PlaySound("NoPlace");
                    AudioManager.PlaySound("NoPlace");
                }
                else
                {
                    AudioManager.PlaySound("ArmorHit");
                }

                localPlayer.FlagHitTarget();
            }
        }

        /// <summary>
        /// Applies a bullet hit sent for a player on this machine, crediting the sender; hits on
        /// unknown or already dead avatars are dropped.
        /// </summary>
        public static void Net_FireHitPlayer(Message_FireHit_Player fhp, PrilerelNetworkGamer from)
        {
            WorldAvatar vp = GetPlayer(fhp.HitPlayerID);
            if (vp != null && !vp.Dead)
                DamagePlayer(from.UniqueID, vp, fhp.Damage, fhp.HitLocation, fhp.BulletID, 0);
        }

        public static void Net_ExplosionHitPlayer(Message_ExplosionHit_Player ehp, PrilerelNetworkGamer from)
        {
            WorldAvatar vp = GetPlayer(ehp.HitPlayerID);
            if (vp != null)
            {
                // Prefers the avatar in this frame's snapshot and falls back to the one GetPlayer
                // found.
                vp = (_internallyManagedSnap != null ? _internallyManagedSnap.FindAvatar(ehp.HitPlayerID) : null) ?? vp;

                if (!vp.Dead)
                {
                    // Direct damage is zero and the message's damage goes in as explosion damage;
                    // a XenoSquadPlayer handles it through its own DoDamage, and other avatars
                    // take it as given.
                    DamagePlayer(from.UniqueID, vp, 0f, ehp.HitLocation, ehp.BulletID, ehp.Damage);
                    if (vp.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
                    {
                        // Knockback is applied only when the hit avatar is this machine's player.
                        vp.ThrowPlayer(ehp.ExplodePush);
                    }
                }
            }
        }

        /// <summary>
        /// Applies damage and settles the outcome. HitPoints is sampled first, so a kill counts
        /// when health drops to zero or below from above it, or sits there while the avatar isn't
        /// yet flagged Dead. Every call that isn't cut short by a revive broadcasts the result, and
        /// other machines handle it in DamagePlayerFromClient.
        /// </summary>
        public static void DamagePlayer(int shooterID, WorldAvatar hitPlayer, float damage, BoneIntersectSphere.HitLocation hitLocation, int bulletId, short explosionDamage)
        {
            float oldHp = hitPlayer.HitPoints;
            
            XenoSquadPlayer xsp = hitPlayer as XenoSquadPlayer;
            if (xsp != null)
            {
                xsp.DoDamage(damage, hitLocation, Prilerel.Items.ItemFactory.Factory.GetItem_ReadOnly(bulletId) as Bullet, explosionDamage);
            }
            else
            {
                // Direct damage wins when nonzero, else the explosion damage is used: (0, 40)
                // deals 40 and (12, 40) deals 12.
                float localDmg = damage != 0 ? damage : explosionDamage;
                hitPlayer.DoDamage(localDmg);
            }
            bool wasKill = false;
            if (hitPlayer.HitPoints <= 0f)
            {
                if (oldHp > 0f || !hitPlayer.Dead)
                {
                    wasKill = true;
                    
                    // The ReviveOnDeath rank acts as a percent chance: Next(100) gives 0 to 99, so
                    // rank 10 revives on rolls 0 through 10, 11 in 100. The heal covers the
                    // deficit plus 10% of max, so at -15 HP with 200 max it heals 15 + 20 = 35.
                    // Returning skips the death, the stats and the broadcast.
                    if (xsp != null && xsp.GetSkillRank((int)XSStaticSkillTable.ReviveOnDeath) > 0)
                    {
                        // Apply to shooter
                        if (GlobalRandom.Next(100) <= xsp.GetSkillRank((int)XSStaticSkillTable.ReviveOnDeath))
                        {
                            hitPlayer.Heal(Math.Max(0, 0f - hitPlayer.HitPoints) + (float)hitPlayer.MaxHitPoints * 0.1f);
                            wasKill = false;
                            return;
                        }
                    }
                    if (xsp != null)
                    {
                        if (wasKill)
                        {
                            // Next(3) offsets Death_Dth1a_Dual by 0 to 2, choosing among three
                            // death animations whose enum values must run consecutively.
                            int rand = GlobalRandom.Next(3);
                            xsp.Die(AnimationStateInterpreter.AnimationState.Death_Dth1a_Dual + rand);
                        }
                    }
                    // Kill stats are recorded only on the victim's own machine. The shooter gets
                    // Kills when it is on another team or when no player is found for its id; a
                    // teammate kill records only Killed.
                    if (wasKill && hitPlayer.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
                    {
                        ArenaEvents.IncrementEvent(hitPlayer.UniqueId, ExoDroneEventType.Killed);
                        PrilerelPlayer shooter = GetPlayer(shooterID);
                        if (shooter != null && hitPlayer.TeamId != shooter.TeamId)
                        {
                            ArenaEvents.IncrementEvent(shooterID, ExoDroneEventType.Kills);
                        }
                        else if (shooter == null)
                        {

                                ArenaEvents.IncrementEvent(shooterID, ExoDroneEventType.Kills);
                        }
                    }
                }
            }

            // Broadcast to all machines with the kill flag, hit location and bullet id, from which
            // receivers rebuild HUD damage and stats.
            NetworkMessage mess = Message_DamagePlayer.PackMessage(xsp, shooterID, wasKill, hitLocation, bulletId);
            mess.Broadcast = true;
            mess.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;

            PrilerelNetworkHandler.NetworkHandler.SendMessageR(mess);

            // Hit stats are recorded only for this machine's player, and only when the hit killed
            // it or it is still alive. Self-damage records HitByRound but no RoundHit.
            if (hitPlayer.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
            {
                if (wasKill || !hitPlayer.Dead)
                {
                    ArenaEvents.IncrementEvent(hitPlayer.UniqueId, ExoDroneEventType.HitByRound);
                    if (shooterID != hitPlayer.UniqueId)
                    {
                        ArenaEvents.IncrementEvent(shooterID, ExoDroneEventType.RoundHit);
                    }
                }
            }
        }

        /// <summary>
        /// Grants build or dig XP only when the player or the voxel is inside a control point, or
        /// when the dig removes a voxel type given bonus points by the active victory condition. XP
        /// comes from the type's density; if positive, the same amount is added as points at the
        /// voxel's center.
        /// </summary>
        public static void MaybeGrantBuildDigXP(XenoSquadPlayer player, Vector3i pos, int vType, bool dig)
        {
            ArenaController wac = GameManager.Game.GameController as ArenaController;
            if (wac == null)
                return;

            bool inControlPoint = (wac.CheckPositionInControlPoint(player.Position) || wac.CheckPositionInControlPoint(pos.asVector3()));

            int bonus = 0;

            if (dig)
            {
                // Only the first entry whose type matches sets the bonus; later entries for the
                // same type are ignored.
                foreach (VoxelPoints vp in XenoSquadWorld.XenoSquadGameWorld.Setup.VictoryConditions[XenoSquadWorld.XenoSquadGameWorld.Setup.ActiveVictoryIndex].VoxelVictoryPoints)
                {
                    if ((int)vp.voxelType == vType)
                    {
                        bonus = vp.PointValue;
                        break;
                    }
                }
            }

            if (inControlPoint || (bonus != 0))
            {
                int density = VET_TerrainSystem._voxelCodex.Density[vType];

                int xp = dig ? ExperienceHelper.DigXP(density) : ExperienceHelper.BuildXP(density);

                // With XP of zero or less nothing is granted and no XP points are added, but a dig
                // bonus is still added below. Digging a type worth 50 outside any control point,
                // with DigXP giving 3, grants 3 XP and adds 3 and then 50 points.
                if (xp > 0)
                {
                    player.GrantXP(dig ? XPType.DIG : XPType.BUILD, xp);
                    wac.AddPoints(xp, pos.Center());
                }

                if (dig && bonus != 0)
                {
                    wac.AddPoints(bonus, pos.Center());
                }
            }
        }
        #region Network update

        /// <summary>
        /// Runs for every broadcast damage message, including those this machine's hits caused on
        /// other machines.
        /// </summary>
        public static void DamagePlayerFromClient(Message_DamagePlayer msg)
        {
            XenoSquadPlayer player = GetPlayer(msg.HitPlayerID) as XenoSquadPlayer;
            if (player == null)
                return;

            // Copies HUD damage for the locations numbered below Explosion; Explosion and anything
            // after it are not copied.
            for (int t = 0; t < (int)BoneIntersectSphere.HitLocation.Explosion; t++)
            {
                player.LocationDamage_HUD[t] = msg.LocationDamages[t];
            }

            // Hit stats are counted only while the player is alive on this machine.
            if (!player.Dead)
            {
                ArenaEvents.IncrementEvent(player.UniqueId, ExoDroneEventType.HitByRound);
                if (msg.ShooterID != player.UniqueId)
                {
                    ArenaEvents.IncrementEvent(msg.ShooterID, ExoDroneEventType.RoundHit);
                }
            }

            if (msg.KillShot)
            {
                ArenaEvents.IncrementEvent(msg.HitPlayerID, ExoDroneEventType.Killed);
                PrilerelPlayer shooter = GetPlayer(msg.ShooterID);
                // Kills are credited unless the shooter is found and on the victim's team.
                bool sameTeamKill = shooter != null && player.TeamId == shooter.TeamId;
                if (!sameTeamKill)
                {
                    ArenaEvents.IncrementEvent(msg.ShooterID, ExoDroneEventType.Kills);
                }
                else
                {

                    if (shooter == null)
                    {
                        ArenaEvents.IncrementEvent(msg.ShooterID, ExoDroneEventType.Kills);
                    }
                }

                ArenaController wac = GameManager.Game.GameController as ArenaController;

                if (wac != null && shooter != null)
                {
                    // Floating text appears only for a nonzero PointsPerKill on an enemy kill;
                    // unlike the local paths, a value of 0 shows nothing.
                    int val = wac.Map.VictoryConditions[wac.Map.ActiveVictoryIndex].PointsPerKill[shooter.TeamId];

                    if (val != 0)
                    {
                        if (!sameTeamKill)
                        {
                            wac.AddFloatingMessage(string.Format("Kill! +{0}", val), player.Position, Color.Red);
                        }
                    }
                }

                int rand = GlobalRandom.Next(3);
                player.Die(AnimationStateInterpreter.AnimationState.Death_Dth1a_Dual + rand);

                // Shooter rewards run only on the shooter's own machine, and a teammate kill stops
                // before any of them.
                if (msg.ShooterID == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
                {
                    if (shooter == null)
                        shooter = GetPlayer(PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID);
                    
                    if (shooter == null)
                        return;
                    if (shooter.TeamId == player.TeamId)
                        return;
                    
                    // Any KillDamageBonus rank adds a temporary Berserk boost carrying DamageBonus
                    // at that rank, with a duration argument of 3; its label text stays the same
                    // whatever the rank.
                    int berserkRank = shooter.GetSkillRank((int)XSStaticSkillTable.KillDamageBonus);
                    if (berserkRank > 0)
                    {
                        Boost damageBoost = XSBoost.TempBoost(BoostType.Berserk, "Berserk", new List<Skill>() { new Skill(XSStaticSkillTable.DamageBonus, berserkRank, 0) }, 3, "5% Damage Bonus", "");
                        shooter.BoostManager.AddTempBoost(damageBoost);
                    }
                    



                    // Grant shooter XP

                    shooter.GrantXP(XPType.KILL, ExperienceHelper.KillXP());


                    // Starts false and may be set by RegisterKill; when set, the callout is
                    // skipped.
                    bool r = false;
                    shooter.RegisterKill(ref r);
                    if (!r)
                    {
                        MaybePlayVoiceOver(player, shooter, Prilerel.Items.ItemFactory.Factory.GetItem_ReadOnly(msg.BulletID) as Bullet, msg.HitLocation);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// When the snapshot lacks the id, or belongs to another thread, the live list is searched,
        /// so a player added after this frame's snapshot is still found. Returns null if neither
        /// holds a PrilerelPlayer with that id.
        /// </summary>
        public static PrilerelPlayer GetPlayer(int playerId)
        {
            PrilerelPlayer vp = null;

            // Use the local variable if either
            // -we are using it
            // -it won't be reassigned before we are done using it (ie, call update)
            if (_internallyManagedSnap != null && _internallyManagedSnap.ThreadID == Thread.CurrentThread.ManagedThreadId)
            {
                vp = _internallyManagedSnap.FindAvatar(playerId) as PrilerelPlayer;
            }

            // Otherwise, get whatever's currently in there.
            if (vp == null)
            {
                vp = WorldAvatarListSingleton.Instance.FindAvatar(playerId) as PrilerelPlayer;
            }

            return vp;
        }

        /// <summary>
        /// Picks the nearest living other player whose 2-unit sphere around Position is crossed by
        /// the eye ray along LookVector; hits at 12 and 30 units pick the one at 12. Mobs that are
        /// PrilerelPlayer count too. Works from a fresh snapshot, not the cached field.
        /// </summary>
        public static PrilerelPlayer FindTargetedPlayer(PrilerelPlayer xsp)
        {
            WorldAvatarListSnapShot snap = WorldAvatarListSingleton.Instance.GetSnapShot();
            PrilerelPlayer lockedOnTarget = null;
            float minDistance = float.MaxValue;
            Ray ray = new Ray(xsp.EyePosition, xsp.LookVector);

            // Get position in search distance for each player
            // For any position outside of distance, skip intersect test
            // For other players intersecting, test for closest, no cheat wise
            for (int i = 0; i < snap.Length; i++)
            {
                PrilerelPlayer vp = snap.UnsafeAccess(i) as PrilerelPlayer;

                if (vp != null && vp.UniqueId != xsp.UniqueId)
                {

                    BoundingSphere bs = new BoundingSphere(vp.Position, 2f);
                    float? dist = bs.Intersects(ray);

                    if (dist != null && dist.Value < minDistance && !vp.Dead)
                    {
                        lockedOnTarget = vp;
                        minDistance = dist.Value;
                        
                        
                    }
                }
            }

            // If the nearest candidate has no line of sight within 1000 units, nothing is
            // returned; a farther, visible player does not take its place.
            if (lockedOnTarget != null)
            {
                if (!xsp.LineOfSite(lockedOnTarget.Position, 1000f))
                    lockedOnTarget = null;
            }

            return lockedOnTarget;
        }

        // used for camera updates
        public static bool IntersectsWithAvatar(Vector3 source, Vector3 direction, float _maxDistance, WorldAvatar caller, bool tightCheck)
        {
            // Tests every other avatar's bounds, mobs included, tight or loose per tightCheck.
            // Each hit narrows _maxDistance to its distance, but the caller gets only the bool,
            // never the distance.
            bool hitPlayer = false;
            WorldAvatarListSnapShot snap = WorldAvatarListSingleton.Instance.GetSnapShot();
            for (int i = 0; i < snap.Length; i++)
            {
                WorldAvatar target = snap.UnsafeAccess(i);
                if (target.UniqueId != caller.UniqueId)
                {

                    BoundingBox xsbox = target.AvatarBounds(tightCheck);


                    Ray ray = new Ray(source, direction);
                    float? dist = ray.Intersects(xsbox);
                    if (dist != null && dist.Value < _maxDistance)
                    {
                        _maxDistance = dist.Value;
                        hitPlayer = true;
                    }
                }
            }
            
            return hitPlayer;
        }

    }
}
