using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Primitive;
using XenoSquad.GameObjects.Player;
using XenoSquad.GameObjects.Items;
using Prilerel.Helpers;
using Prilerel.Network;
using Prilerel.Network.NetworkMessages;
using Prilerel.Primitive.Animated;
using Prilerel.World;
using Prilerel.ParticleSystems;
using static Prilerel.TerrainSystem.VET_TerrainSystem;

namespace Prilerel.Bullets
{
  /// <summary>
  /// All active bullets are stored here, whether in free flight or emitting smoke, before being recycled.
  /// </summary>
  class BulletSystem
  {
    //Bullet system active list
    static List<Bullet> _active_bullets = new List<Bullet>();
    //Any self-propelled bullets that were created this frame.
    static List<Bullet> _just_fired_bullets = new List<Bullet>();
    //Bullets that are no longer active, free to be reused instead of cloned.
    static List<Bullet> _free_bullets = new List<Bullet>();    
    struct IDPair
    {
      public int playerID;
      public int entityID;
    };


    //List of other players and their bullets that have been terminated
    static List<IDPair> _terminationList = new List<IDPair>();

    static ExplosionHelper _explosionHelper = new ExplosionHelper(10);
    
    public static void Update(GameTime gameTime, PrilerelGameWorld gameWorld)
    {
      UpdateBullets(gameTime, gameWorld);
    }
    
    static int BulletNetworkID = 0;
    /// <summary>
    /// Retreives an active bullet from the pool or instansiates a new bullet
    /// </summary>
    /// <param name="template">The bullet to use as the template</param>
    /// <returns>An active bullet</returns>
    static Bullet GetBullet(Bullet template)
    {
      Bullet blt = null;
      lock (_free_bullets)
      {
        // Taking from the front of the list means each reuse shifts the whole free list down.
        if (_free_bullets.Count != 0)
        {
          blt = _free_bullets[0];
          _free_bullets.RemoveAt(0);
        }
      }

      if (blt == null)
      {
        // An empty pool falls back to a fresh clone. The pool grows only when expired bullets are
        // handed back in UpdateBullets.
        return template.CloneItem() as Bullet;
      }

      // A reused instance is reset from the template's Template, not from the template itself.
      blt.CloneInto(template.Template);
      return blt;
    }

    /// <summary>
    /// Get a new bullet instance for the network
    /// </summary>
    /// <returns>Network ID (unique for this local instance)</returns>
    static int GetBulletNetworkID()
    {
      // This counter is not locked, and IDs are unique only per shooter, which is why
      // TerminateSelfPropelled matches on the shooter ID as well.
      BulletNetworkID++;
      return BulletNetworkID;
    }

    public static void Net_Fire(FireBulletMessage fireOnceMsg, PrilerelNetworkGamer from, PrilerelGameWorld gameWorld)
    {
      // A message with no sender is ignored. Unknown weapon or bullet IDs are dropped too.
      if (from == null)
        return;
      var weapon = ItemFactory.Factory.GetItem_ReadOnly(fireOnceMsg.weaponID) as XenoSquad.GameObjects.Items.RangeWeapon;
      var bullet = ItemFactory.Factory.GetItem_ReadOnly(fireOnceMsg.bulletID) as Bullet;
      if (weapon == null || bullet == null)
        return;
      var player = from.Tag as WorldAvatar;

      if (player != null)
      {
        // This keeps the shooter visible on the minimap for 3 seconds after a remote shot.
        player.MiniMapActiveDT = 3.0f;
        ImpNetworkFire(bullet, weapon, player, fireOnceMsg.FirePosition, fireOnceMsg.EyePosition, fireOnceMsg.Direction, fireOnceMsg.BulletNetworkID, gameWorld);
      }
    }
    /// <summary>
    /// Clientside code to fire a network bullet
    /// </summary>
    public static void ImpNetworkFire(Bullet bullet, XenoSquad.GameObjects.Items.RangeWeapon weapon, WorldAvatar shooter, Vector3 toolTip, Vector3 eyePosition, Vector3 direction, int bulletNetworkId, PrilerelGameWorld gameWorld)
    {
      // The network-supplied fire position is not passed on. The weapon's tooltip is recomputed
      // from the shooter and used in its place.
      weapon.SetNetworkToolTip(shooter);
      weapon.ImpFire( bullet, weapon, shooter, weapon.ToolTip, eyePosition, direction, bulletNetworkId, gameWorld);
    }

    /// <summary>
    /// Main weapon firing code that will perform the necessary logic and produce the correct bullets/effects per the weapons configuration
    /// - Should never be called client side.  But all clients run simulations client side so this is the implementation that doesn't assume 
    /// its part of a server-side-only topology.
    /// </summary>
    /// <param name="bullet">The ammo/bullet to be fired from the weapon</param>
    /// <param name="weapon">The weapon in firing</param>
    /// <param name="shooter">The avatar that has/is using the weapon</param>
    /// <param name="toolTip">This is the weapon's point in 3D space to where bullets should originate from.</param>
    /// <param name="eyePosition">WHERE the weapon IS pointing.  This is the start of the ray that will be cast</param>
    /// <param name="direction">Which direction the weapon is pointing</param>
    /// <param name="gameWorld">The game world</param>
    public static void ImpFire(Bullet bullet, XenoSquad.GameObjects.Items.RangeWeapon weapon, WorldAvatar shooter, Vector3 toolTip, Vector3 eyePosition, Vector3 direction, int bulletNetworkId, PrilerelGameWorld gameWorld)
    {
      var isMyBullet = shooter.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID;
      XenoSquad.ArenaStatEvents.ArenaEvents.IncrementEvent(shooter.UniqueId, XenoSquad.ExoDroneEventType.RoundFired);

      // Only the local shooter broadcasts, and only for non-continuous weapons. The fresh ID
      // replaces the incoming one so the receivers' TerminateSelfPropelled can match this shot.
      if (isMyBullet && !weapon.ContinuousFiring)
      {
        bulletNetworkId = GetBulletNetworkID();
        var msg = Prilerel.Network.NetworkMessages.FireBulletMessage.PackMessage(weapon.ItemId, bullet.ItemId, toolTip, eyePosition, direction, bulletNetworkId);
        msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
        msg.Broadcast = true;
        PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
      }

      for (int i = 0; i < bullet.Pellets; i++)
      {
        // The first pellet passes false and every later pellet passes true, so a spread is built
        // around the first shot.
        var tmpDir = weapon.WeaponJitter(direction, i != 0);
        BoneIntersectSphere.HitLocation hitLocation = BoneIntersectSphere.HitLocation.Miss;
        var avatar = Fire(bullet, weapon, shooter, toolTip, eyePosition, tmpDir, weapon.WeaponRange, ref hitLocation, bulletNetworkId, gameWorld);
        if (avatar != null) //a hit
        {
          // Pellets are simulated on every machine, but direct-hit damage is only applied by the
          // owner. Mobs have no remote owner, so their damage is applied locally.
          if (isMyBullet || shooter.IsMob)
          {
            XenoSquadPlayerSystem.FireHitPlayer(avatar, shooter, bullet, weapon, hitLocation);
          }
        }
      }
    }

    /// <summary>
    /// Explode the entities at the exact "explosion" point.
    /// </summary>
    /// <param name="explodeMsg">The Explode Message</param>
    /// <param name="from">The person who exploded nearby</param>
    public static void Net_Explode(ExplodeMessage explodeMsg, PrilerelNetworkGamer from)
    {
      var bullet = ItemFactory.Factory.GetItem_ReadOnly(explodeMsg.bulletID) as Bullet;
      if (bullet == null)
        return;
      bullet.ExplodeParticles(explodeMsg.ExplodePosition);
      if (from != null)
      {
        // Every explosion received from a sender queues termination of that sender's matching
        // self-propelled copy here.
        TerminateSelfPropelled(from.UniqueID, explodeMsg.bulletNetworkId);
        // Create a floating smoke if one was specified
        if (bullet.SmokeDuration > 0.0f)
        {
          var wa = from.Tag as WorldAvatar;
          if (wa != null)
          {
            SmokeExplosion_FromNetwork(explodeMsg.ExplodePosition, bullet, wa, explodeMsg.weaponId);
          }
        }
      }
    }



    /// <summary>
    /// Fire a bullet - Generic implementation shared across the Client and Server-side code
    /// </summary>
    /// <param name="bullet">The bullet expelled from the weapon</param>
    /// <param name="weapon">The weapon firing the bullet</param>
    /// <param name="shooter">The avatar that has the gun</param>
    /// <param name="firePosition">The 3D world position where the gun is pointing</param>
    /// <param name="eyePosition">The 3D world position of the avatar's eyes</param>
    /// <param name="direction">The direction the weapon is pointing</param>
    /// <param name="range">How far away we can measure</param>
    /// <param name="hitLocation">The resulting location a given hit occurred</param>
    /// <param name="bulletNetworkId">The NetworkID of the bullet that will be passed along in messages</param>
    /// <param name="gameWorld">The active game world</param>
    /// <returns>
    /// The avatar that was hit, or null if the avatar wasn't hit
    /// </returns>
    public static WorldAvatar Fire(Bullet bullet, XenoSquad.GameObjects.Items.Weapon weapon, WorldAvatar shooter, Vector3 firePosition, Vector3 eyePosition, Vector3 direction, float range, ref BoneIntersectSphere.HitLocation hitLocation, int bulletNetworkId, PrilerelGameWorld gameWorld)
    {
      Vector3 impactLocation_InWorld;
      Vector3i? impactLocation_Voxel;
      Vector3i? lastVoxelInEmptySpace;
      if (RayTarget.FindVoxelTarget(out impactLocation_Voxel, out lastVoxelInEmptySpace, out impactLocation_InWorld, eyePosition, direction, range))
      {
        // The avatar test is capped at the terrain hit distance, so players behind a wall cannot
        // be hit.
        range = (impactLocation_InWorld - eyePosition).Length();
      }

      Vector3 hitPoint = Vector3.Zero;
      Vector3 hitNormal = Vector3.Zero;

      //Test the Avatars first and only move on if there isn't an Avatar
      WorldAvatar hitAvatar = HitAvatar(shooter, eyePosition, direction, range, ref hitPoint, ref hitNormal, ref hitLocation);

      if (bullet.IsSelfPropelled)
      {
        // A self-propelled round is re-aimed from the muzzle toward whatever the eye ray found. If
        // the ray found nothing, it aims at a point 50 units along the view, which corrects
        // parallax between eye and muzzle.
        if (hitAvatar != null)
           direction = Vector3.Normalize(hitPoint - firePosition);
        else if (impactLocation_Voxel.HasValue)
           direction = Vector3.Normalize(impactLocation_InWorld - firePosition);
        else
           direction = Vector3.Normalize((eyePosition + (direction * 50.0f)) - firePosition);


        // A shot counts as network-fired when it belongs to another player. Mobs are simulated
        // locally, so their shots never count as network-fired.
        var networkFired = shooter.UniqueId != PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID && !shooter.IsMob;
        FireSelfPropelled(bullet, weapon, shooter, firePosition, direction, range, networkFired, bulletNetworkId);
        // Self-propelled rounds resolve their hits later in BulletIntersect, so nothing is
        // returned here and the caller applies no direct damage.
        return null;
      }
      else
      {
        if (impactLocation_Voxel != null && hitAvatar == null)
        {
          var impactVoxel = impactLocation_Voxel.Value;
          var startPt = impactVoxel.asVector3();
          var endPt = lastVoxelInEmptySpace.Value.asVector3();
          // The normal is taken from the solid voxel toward the preceding empty one, so effects
          // face out of the surface.
          hitPoint = endPt - startPt;
          hitPoint.Normalize();
          HitVoxel(bullet, eyePosition, impactLocation_InWorld, hitPoint, gameWorld, shooter, weapon);
        }
        else if (hitAvatar != null)
        {
          HitPlayer(bullet, eyePosition, hitPoint, hitNormal, hitAvatar, gameWorld, shooter, weapon);
        }
      }

      return hitAvatar;
    }

    /// <summary>
    /// Test if we've hit another avatar
    /// </summary>
    /// <param name="caller">The Avatar that is writing this code</param>
    /// <param name="eyePosition">Where the avatar is "looking" from</param>
    /// <param name="direction">Which direction the avatar is looking or shooting</param>
    /// <param name="range">How far out to calculcate</param>
    /// <param name="hitPoint">WHERE in the world we actually hit the avatar</param>
    /// <param name="hitNormal">The surface normal at the hit point</param>
    /// <param name="hitLocation">WHERE the other avatar was hit</param>
    /// <returns>The closest avatar that was hit, or null if none was</returns>
    protected static WorldAvatar HitAvatar(WorldAvatar caller, Vector3 eyePosition, Vector3 direction, float range, ref Vector3 hitPoint, ref Vector3 hitNormal, ref BoneIntersectSphere.HitLocation hitLocation)
    {
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      // tmpHL is reused for every intersection test, and hitLocation is written only when that
      // avatar becomes the closest one.
      var tmpHL = hitLocation;
      Ray r = new Ray(eyePosition, direction);
      Vector3 tmpHitPoint = Vector3.Zero;
      Vector3 tmpHitNorm = Vector3.Zero;
      //Find the closest Avatar (or none) that had a hit
      //If there were more than one, the closest is the one we want after all
      float closestDistance = 99999f;
      WorldAvatar closestAvatar = null;
      for (int i = 0; i < avAllocation.Length; i++)
      {
        var avatar = avAllocation.UnsafeAccess(i);
        if (avatar != null)
        {
          // The shooter is never hit by its own ray.
          if (avatar.UniqueId != caller.UniqueId)
          {
            float dist;
            if (avatar.Intersect(r, range, ref tmpHitPoint, ref tmpHitNorm, true, ref tmpHL))
            {
              if (closestAvatar == null)
              {
                // Squared distances are compared so no square root is needed. Ordering by squared
                // distance gives the same result as ordering by true distance.
                dist = Vector3.DistanceSquared(tmpHitPoint, eyePosition);
                closestAvatar = avatar;
                hitNormal = tmpHitNorm;
                hitPoint = tmpHitPoint;
                hitLocation = tmpHL;
                closestDistance = dist;
              }
              else
              {
                dist = Vector3.DistanceSquared(tmpHitPoint, eyePosition);
                if (dist < closestDistance)
                {
                  closestAvatar = avatar;
                  closestDistance = dist;
                  hitNormal = tmpHitNorm;
                  hitPoint = tmpHitPoint;
                  hitLocation = tmpHL;
                }
              }
            }
          }
        }
      }

      return closestAvatar;
    }




    /// <summary>
    /// Determine what happens when Voxels are hit by a given bullet type (Area effects, damages, etc)
    /// </summary>
    protected static void HitVoxel(Bullet bullet, Vector3 eyePosition, Vector3 hitPoint, Vector3 normal, PrilerelGameWorld gameWorld,
                                WorldAvatar shooter, XenoSquad.GameObjects.Items.Weapon weapon)
    {
      float distSqr = Vector3.DistanceSquared(eyePosition, hitPoint);
      //Too close and the explosions cover huge portions of the screen, farther away shrink the particle systems
      float sizeMult = Math.Max(0.25f, Math.Min(1.0f, distSqr * 0.25f));

      if (bullet.PuffSize != 0.0f)
      {
        var hitPosition = hitPoint;
        ParticleSystems.ParticleSystemTask.Construct_HitPuff(hitPosition, normal, bullet.PuffColor, (bullet.PuffSize * sizeMult), PartcileSystemMode.ImpactPuff, 0);
      }
      if (bullet.SparkOnHitSize != 0.0f)
      {

        if (bullet.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Laser)
        {
          ParticleSystems.ParticleSystemTask.Construct_PlasmaBoltHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * sizeMult, 0);
        }
        else if (bullet.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Electric)
        {
          //We need 3 EMP explosions.  1 bright core that is temporary and expands rapidly, (play this back up to like 50-75% life and it'll look right)
          // - 1 medium size purple that'll linger that doesn't fully expand and can be "core white"
          // - 1 slightly larger blue that represents the extremeties.

          //Core
          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * 0.5f, Emp_Types.Emp_Core, 0);
          
          //Plasma Bolt makes it pop
          ParticleSystems.ParticleSystemTask.Construct_PlasmaBoltHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * 2.0f, 0);

          var empColor = bullet.SparkOnHitColor;
          //EMP Color Flash
          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 2.0f, Emp_Types.Emp_Color, 0);
          // Each further EMP ring gets half the previous alpha. For example, an alpha of 200
          // becomes 100 and then 50.
          empColor.A = (Byte)(empColor.A >> 1);

          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 1.5f, Emp_Types.Emp_Color, 0);
          empColor.A = (Byte)(empColor.A >> 1);

          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 1.0f, Emp_Types.Emp_Color, 0);
        }
        else
        {
          ParticleSystems.ParticleSystemTask.Construct_HitFlash(hitPoint, bullet.SparkOnHitColor, bullet.SparkOnHitSize * sizeMult, 0);
          ParticleSystems.ParticleSystemTask.Construct_HitFlash(hitPoint, bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * sizeMult * 0.5f, 0);
        }
      }

      // Terrain damage and area damage come only from the owning machine or from mobs. Other
      // machines replay just the particles, and only for Wrip and PhysicalExplosive.
      if (shooter.IsMob || shooter.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
      {
        switch (bullet.PrimaryDamageType)
        {
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Wrip:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            WripVoxelsProjectile(new Vector3i(hitPoint), gameWorld, bullet, null, shooter, weapon);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.PhysicalExplosive:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            AreaExplosionProjectile(new Vector3i(hitPoint), gameWorld, bullet, null, shooter);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Gas:
            SmokeExplosion(hitPoint + (normal * 0.1f), bullet, shooter, weapon.ItemId);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Incindiary:
            SmokeExplosion(hitPoint + (normal * 0.1f), bullet, shooter, weapon.ItemId);
            break;
        }
      }
      else //not our bullet
      {
        switch (bullet.PrimaryDamageType)
        {
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Wrip:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.PhysicalExplosive:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            break;
        }
      }
    }

    /// <summary>
    /// Determine What happens when a player is hit by a given bullet typer (damages, area
    /// effects, etc)
    /// </summary>
    protected static void HitPlayer(Bullet bullet, Vector3 eyePosition, Vector3 hitPoint, Vector3 normal, WorldAvatar hitAvatar, PrilerelGameWorld gameWorld, WorldAvatar shooter, XenoSquad.GameObjects.Items.Weapon weapon)
    {
      float distSqr = Vector3.DistanceSquared(eyePosition, hitPoint);
      //Too close and the explosions cover huge portions of the screen, farther away shrink the particle systems
      float sizeMult = Math.Max(0.25f, Math.Min(1.0f, distSqr * 0.25f));

      if (bullet.PuffSize != 0.0f)
      {
        //Hit an avatar.  Do common hit particles.
        ParticleSystems.ParticleSystemTask.Construct_HitPuff(hitPoint, normal, bullet.PuffColor, (bullet.PuffSize * sizeMult), PartcileSystemMode.FleshHit, 0); //white-ish sparks+puff
        ParticleSystems.ParticleSystemTask.Construct_HitPuff(hitPoint, normal, Color.Red, (1.0f * sizeMult), PartcileSystemMode.FleshHitBlood, 0); //Red Spurt of blood
      }

      if (bullet.SparkOnHitSize != 0.0f)
      {
        if (bullet.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Laser)
        {
          ParticleSystems.ParticleSystemTask.Construct_PlasmaBoltHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * sizeMult, 0);
        }
        else if (bullet.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Electric)
        {
          //We need 3 EMP explosions.  1 bright core that is temporary and expands rapidly, (play this back up to like 50-75% life and it'll look right)
          // - 1 medium size purple that'll linger that doesn't fully expand and can be "core white"
          // - 1 slightly larger blue that represents the extremeties.

          //Core
          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * 0.5f, Emp_Types.Emp_Core, 0);
          
          //Plasma Bolt makes it pop
          ParticleSystems.ParticleSystemTask.Construct_PlasmaBoltHit(hitPoint + (normal * 0.1f), bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * 2.0f, 0);

          var empColor = bullet.SparkOnHitColor;
          //EMP Color Flash
          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 2.0f, Emp_Types.Emp_Color, 0);
          empColor.A = (Byte)(empColor.A >> 1);

          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 1.5f, Emp_Types.Emp_Color, 0);
          empColor.A = (Byte)(empColor.A >> 1);

          ParticleSystems.ParticleSystemTask.Construct_EMPHit(hitPoint + (normal * 0.1f), empColor, bullet.SparkOnHitSize * 1.0f, Emp_Types.Emp_Color, 0);
        }
        else
        {
          ParticleSystems.ParticleSystemTask.Construct_HitFlash(hitPoint, bullet.SparkOnHitColor, bullet.SparkOnHitSize * sizeMult, 0);
          ParticleSystems.ParticleSystemTask.Construct_HitFlash(hitPoint, bullet.SparkOnHitCoreColor, bullet.SparkOnHitSize * sizeMult * 0.5f, 0);
        }
      }

      //Something to do with having an explosive or an area effect is inherrently bothersome.
      if (shooter.IsMob || shooter.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
      {
        switch (bullet.PrimaryDamageType)
        {
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Wrip:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            WripVoxelsProjectile(new Vector3i(hitPoint), gameWorld, bullet, hitAvatar, shooter, weapon);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.PhysicalExplosive:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            AreaExplosionProjectile(new Vector3i(hitPoint), gameWorld, bullet, hitAvatar, shooter);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Gas:
            SmokeExplosion(hitPoint + (normal * 0.1f), bullet, shooter, weapon.ItemId);
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Incindiary:
            SmokeExplosion(hitPoint + (normal * 0.1f), bullet, shooter, weapon.ItemId);
            break;
        }
      }
      else //not our bullet
      {
        switch (bullet.PrimaryDamageType)
        {
          case Prilerel.GameObjects.BulletSetup.Damage_Type.Wrip:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            break;
          case Prilerel.GameObjects.BulletSetup.Damage_Type.PhysicalExplosive:
            bullet.ExplodeParticles(hitPoint + (normal * 0.1f));
            break;
        }
      }
    }


    /// <summary>
    /// - This Instance started the firing.
    /// - Flag to emit a network message about it for remote instances to actually perform
    /// - MUST have this instance simulate as well.
    /// </summary>
    /// All arguments are Typical bullet firing steps.
    /// <param name="networkFired">True if the bullet was fired on another machine and the event is being replicated locally</param>
    public static void FireSelfPropelled(Bullet bullet, XenoSquad.GameObjects.Items.Weapon weapon, WorldAvatar shooter, Vector3 firePosition, Vector3 direction, float maxRange, bool networkFired, int bulletNetworkId)
    {
      Bullet blt = GetBullet(bullet);
      //we need to copy the original fired bullet's properties before we access the creation sites
      blt.InitSelfPropelled(firePosition, direction, networkFired, weapon, shooter, bulletNetworkId);
      lock (_just_fired_bullets)
      {
        // IGNORE the range, we always want to shoot it in a straight direction
        // We'll let the bullet die off on its own (due to balistics)
        _just_fired_bullets.Add(blt);
      }
    }

    /// <summary>
    /// Any self-propelled bullet flying around at the moment that doesn't have expired life this frame, should
    /// be terminated.  EG: When Self propelled weapon explodes.
    /// </summary>
    /// <param name="shooterId">The unique ID of the player who fired the bullet.</param>
    /// <param name="bulletNetworkId">The ID of the Bullet that needs terminated.</param>
    public static void TerminateSelfPropelled(int shooterId, int bulletNetworkId)
    {
      lock (_terminationList)
      {
        _terminationList.Add(new IDPair { playerID = shooterId, entityID = bulletNetworkId });
      }
    }

    public static void FirePICK(Bullet bullet, Vector3 src, Vector3 target)
    {
      Bullet blt = GetBullet(bullet);
      //we need to copy the original fired bullet's properties before we access the creation sites
      blt.InitPICK(target, src);
      lock (_just_fired_bullets)
      {
        _just_fired_bullets.Add(blt);
      }
    }

    public static void UpdateBullets(GameTime gameTime, PrilerelGameWorld gameWorld)
    {
      float timeDiff = (float)gameTime.ElapsedGameTime.TotalSeconds;

      // The count is read without the lock as a cheap early-out. Any bullet added after this check
      // is picked up on the next frame.
      if (_just_fired_bullets.Count != 0)
      {
        lock (_just_fired_bullets)
        {
          for (int i = 0; i < _just_fired_bullets.Count; i++)
          {
            // Bullets are promoted under the lock so other threads calling FireSelfPropelled,
            // FirePICK or SmokeExplosion never modify the list while it is being drained.
            _active_bullets.Add(_just_fired_bullets[i]);
          }
          _just_fired_bullets.Clear();
        }
      }

      //Clean up any recently exploded bullets
      if (_terminationList.Count != 0)
      {
        // Each queued (shooter, network id) pair expires every matching active bullet. A pair with
        // no match is dropped, so a termination that arrives before its fire message has no
        // effect.
        lock (_terminationList)
        {
          foreach (var idPair in _terminationList)
          {
            foreach (var bullet in _active_bullets)
            {
              if (bullet.Shooter != null)
              {
                if (bullet.Shooter.UniqueId == idPair.playerID && bullet.NetworkId == idPair.entityID)
                  bullet.LifeSec = -1;
              }
            }
          }
          _terminationList.Clear();
        }
      }

      // A zero-length frame skips movement and recycling, but intersection still runs.
      if (timeDiff > 0)
      {
        //Move all bullets
        for (int i = 0; i < _active_bullets.Count; i++)
        {
          _active_bullets[i].Update(timeDiff);
          //remove bullets whose life has expired
          if (_active_bullets[i].LifeSec <= 0.0f)
          {
            // Flush runs before the bullet goes back on the free list. GetBullet later rebuilds it
            // through CloneInto.
            _active_bullets[i].Flush();
            lock (_free_bullets)
            {
              _free_bullets.Add(_active_bullets[i]);
            }

            _active_bullets.RemoveAt(i);
            // Stepping the index back compensates for RemoveAt, so the element that shifted into
            // slot i is not skipped.
            i--;
          }
        }
      }

      BulletIntersect(gameWorld);
    }

    public static void Render(Camera camera)
    {
      if (_active_bullets.Count == 0)
        return;

      for (int i = 0; i < _active_bullets.Count; i++)
      {
        _active_bullets[i].Render(camera);
      }
    }

    protected static void BulletIntersect(PrilerelGameWorld gameWorld)
    {
      if (_active_bullets.Count == 0)
        return;

      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();

      for (int index = 0; index < _active_bullets.Count; index++)
      {
        var blt = _active_bullets[index];

        //special bullets don't intersect
        if (blt.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Disarming)
          continue;

        // Smoke emitters are bullets parked in place with zero velocity. They stay active until
        // LifeSec runs out but never collide.
        if (blt.EmittingSmoke)
            continue;

        bool hit = false;
        // This is the voxel the bullet occupied last frame, and it is tested first for the stuck
        // case below.
        var vEmptySpacePosition = new Vector3i(blt.LastPosition);
        Vector3i? impactLocation_Voxel = null;
        Vector3i? lastVoxelInEmptySpace = null;
        Vector3 direction = blt.CurrentPosition - blt.LastPosition;
        float bltTestLen = direction.Length();
        // Dividing by the unclamped length keeps direction a unit vector, and the clamp comes
        // afterwards so a bullet moving under 1.75 units per frame is still tested over 1.75
        // units. If the bullet did not move this frame, the length is zero and the division gives
        // NaN components.
        direction /= bltTestLen;
        bltTestLen = Math.Max(bltTestLen, 1.75f);

        //Sometimes the bullets get "stuck" right in the cube the player is in (just the index under the feet is occupied, so just test this first)
        if (RayTarget.CanTarget(vEmptySpacePosition))
        {
          hit = true;
          impactLocation_Voxel = vEmptySpacePosition;
        }
        else
        {
          // bltTestLen is both the input length and an out value, so afterwards it holds what
          // FindTarget writes back, and the avatar test below uses that value as its range.
          hit = RayTarget.FindTarget(bltTestLen, out impactLocation_Voxel, out lastVoxelInEmptySpace, out bltTestLen, direction, blt.LastPosition);
        }

        if (!hit)
        {
          Vector3 hitPoint = Vector3.Zero;
          Vector3 hitNormal = Vector3.Zero;
          BoneIntersectSphere.HitLocation tmpHitLoc = BoneIntersectSphere.HitLocation.Miss;
          //Test the Avatars first and only move on if there isn't an Avatar
          WorldAvatar hitAvatar = HitAvatar(blt.Shooter, blt.CurrentPosition, direction, bltTestLen, ref hitPoint, ref hitNormal, ref tmpHitLoc);

          if (hitAvatar != null)
          {
            hit = true;
            // An avatar hit is stored as the voxel containing the hit point, so the damage switch
            // below centres explosions on the avatar the same way it does for terrain.
            lastVoxelInEmptySpace = new Vector3i(hitPoint);
          }
        }

        if (hit)
        {
          // A bullet fired on another machine does no damage here. The shooter's machine applies
          // damage and then broadcasts an ExplodeMessage.
          if (!blt.NetworkFired)
          {
            Vector3 pos = Vector3.Zero;
            switch (blt.PrimaryDamageType)
            {
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Wrip:
                if (lastVoxelInEmptySpace != null)
                {
                  //Sonic Breach is an area of effect wipe breaker
                  WripVoxels(lastVoxelInEmptySpace.Value, gameWorld, blt, null, ItemFactory.GetItem(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon);
                  pos = lastVoxelInEmptySpace.Value.asVector3() + (Vector3.One * 0.5f);
                }
                else
                {
                  WripVoxels(impactLocation_Voxel.Value, gameWorld, blt, null, ItemFactory.GetItem(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon);
                  pos = impactLocation_Voxel.Value.asVector3() + (Vector3.One * 0.5f);
                }
                blt.ExplodeParticles(pos);
                blt.LifeSec = 0.0f;
                break;
              case Prilerel.GameObjects.BulletSetup.Damage_Type.PhysicalExplosive:
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Explosive:
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Laser:
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Incindiary:
                {
                  int i;
                  byte addVoxel;
                  if (lastVoxelInEmptySpace != null)
                  {
                      Vector3i voxelSpacePosition = lastVoxelInEmptySpace.Value;
                      pos = voxelSpacePosition.asVector3() + (Vector3.One * 0.5f);

                       AreaExplosion(lastVoxelInEmptySpace.Value, gameWorld, blt, null);
                       blt.ExplodeParticles(pos);
                  }
                  else if (vEmptySpacePosition.Y > 0 && vEmptySpacePosition.Y < 127)
                  {
                    // Each axis steps one voxel against the flight direction. For a direction of
                    // (0.6, -0.8, 0) the step is (-1, +1, 0), which backs out toward where the
                    // bullet came from.
                    var modD = new Vector3i();
                    if (direction.X != 0.0f) modD.X = direction.X > 0.0f ? -1 : 1;
                    if (direction.Y != 0.0f) modD.Y = direction.Y > 0.0f ? -1 : 1;
                    if (direction.Z != 0.0f) modD.Z = direction.Z > 0.0f ? -1 : 1;
                    
                    // At most two steps back, stopping at the first zero-density voxel so the
                    // blast is centred in open space next to the surface. If both steps stay
                    // solid, the blast goes at the second step.
                    for (i = 0; i < 2; i++)
                    {
                      vEmptySpacePosition += modD;
                      addVoxel = gameWorld.World.VoxelAt(vEmptySpacePosition);
                      if (_voxelCodex.Density[addVoxel] == 0)
                        break;
                    }

                    pos = vEmptySpacePosition.asVector3() + (Vector3.One * 0.5f);
                    AreaExplosion(vEmptySpacePosition, gameWorld, blt, null);
                    blt.ExplodeParticles(pos);
                  }
                  // LifeSec is zeroed for every explosive type, including the case where neither
                  // branch above ran and pos is still zero. The expired bullet is recycled on the
                  // next update.
                  blt.LifeSec = 0.0f;
                  // Incendiary rounds leave a lingering cloud only when SmokeDuration is positive.
                  // pos is the blast point chosen above.
                  if (blt.PrimaryDamageType == Prilerel.GameObjects.BulletSetup.Damage_Type.Incindiary && blt.SmokeDuration > 0.0f)
                  {
                    SmokeExplosion(pos, blt, blt.Shooter, blt.FiringWeaponId);
                  }
                }
                break;
              // The Gas case never sets LifeSec, so the bullet keeps flying unless SmokeExplosion,
              // which runs for self-propelled rounds, turns it into a stationary smoke emitter.
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Gas:
                {
                  if (lastVoxelInEmptySpace != null)
                  {
                    var posVox = lastVoxelInEmptySpace.Value;
                    pos = posVox.asVector3() + (Vector3.One * 0.5f);
                  }
                  else
                  {
                    var posVox = impactLocation_Voxel.Value;
                    pos = posVox.asVector3() + (Vector3.One * 0.5f);
                  }
                  // pos is the voxel corner plus 0.5, and new Vector3i(pos) maps it back to the
                  // same voxel that AreaExplosion is centred on.
                  AreaExplosion(new Vector3i(pos), gameWorld, blt, null);
                  blt.ExplodeParticles(pos);
                  SmokeExplosion(pos, blt, blt.Shooter, blt.FiringWeaponId);
                }
                break;
              case Prilerel.GameObjects.BulletSetup.Damage_Type.Electric:
                {
                  if (lastVoxelInEmptySpace != null)
                  {
                    var posVox = lastVoxelInEmptySpace.Value;
                    pos = posVox.asVector3() + (Vector3.One * 0.5f);
                  }
                  else
                  {
                    var posVox = impactLocation_Voxel.Value;
                    pos = posVox.asVector3() + (Vector3.One * 0.5f);
                  }
                  blt.ExplodeParticles(pos);
                  EMPExplosion(pos, gameWorld, blt);
                  blt.LifeSec = 0.0f;
                }
                break;
            }

            // Only the locally owned, non-network-fired bullet announces its explosion. Receivers
            // use the ItemId and NetworkId to replay particles and terminate their own copy.
            if (!blt.IsClientSideEffectForced && PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
              var msg = ExplodeMessage.PackMessage(blt.ItemId, blt.NetworkId, pos, blt.FiringWeaponId);
              msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
              msg.Broadcast = true;
              PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
          }
          else if (blt.IsClientSideEffectForced) //we were network fired, but we're supposed to have a server-side only effect,
                                                 //such as a weapon that we can NOT see being fired, that we might bump into
          {
            // This path shows particles and kills the bullet, but applies no damage and sends no
            // message.
            var pos = Vector3.Zero;
            if (lastVoxelInEmptySpace != null)
            {
              pos = lastVoxelInEmptySpace.Value.asVector3() + (Vector3.One * 0.5f);
              blt.ExplodeParticles(pos);
            }
            else
            {
              int i;
              byte addVoxel;
              if (vEmptySpacePosition.Y > 0 && vEmptySpacePosition.Y < 127)
              {
                var modD = new Vector3i();
                if (direction.X != 0.0f) modD.X = direction.X > 0.0f ? -1 : 1;
                if (direction.Y != 0.0f) modD.Y = direction.Y > 0.0f ? -1 : 1;
                if (direction.Z != 0.0f) modD.Z = direction.Z > 0.0f ? -1 : 1;

                for (i = 0; i < 2; i++)
                {
                  vEmptySpacePosition += modD;
                  addVoxel = gameWorld.World.VoxelAt(vEmptySpacePosition);
                  if (_voxelCodex.Density[addVoxel] == 0)
                    break;
                }

                pos = vEmptySpacePosition.asVector3() + (Vector3.One * 0.5f);
                blt.ExplodeParticles(pos);
              }
            }
            blt.LifeSec = 0.0f;

          }
        }
    }
    }

    /// <summary>
    /// Causes bullets that hit voxels to wrip those voxels from existance (minus the shooter's radius).
    /// </summary>
    /// <param name="explosionCenter">The location (in voxel space) to center the wrip damage on</param>
    /// <param name="blt">The Bullet describing the damages to be done</param>
    /// <param name="gameWorld">The game world</param>
    protected static void WripVoxelsProjectile(Vector3i explosionCenter, PrilerelGameWorld gameWorld, Bullet blt, WorldAvatar hitAvatar, WorldAvatar shooter, XenoSquad.GameObjects.Items.Weapon weapon)
    {
      //Wrip the voxels first, then test for damages afterwards.
      short shocwaveDmg = (short)(blt.PrimaryDamage);
      // Terrain is carved first, so that DamageAt can read the damage this helper just computed.
      _explosionHelper.WripVoxelSpace(explosionCenter, gameWorld, shocwaveDmg, (short)blt.ExplosionFallOff_Radius);
      // The cast assumes the shooter is a XenoSquadPlayer. For any other shooter type, CurrentTool
      // is dereferenced on null.
      XenoSquad.GameObjects.Items.Weapon heldWeap = (shooter as XenoSquad.GameObjects.XenoSquadPlayer).CurrentTool as XenoSquad.GameObjects.Items.Weapon;

      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      for (int i = 0; i < avAllocation.Length; i++ )
      {
        var avatar = avAllocation.UnsafeAccess(i);
        // The directly hit avatar is excluded because it already took damage through
        // FireHitPlayer.
        if (avatar != hitAvatar) //For the projectile firing: any direct hit avatars have already been damaged (immediately)
        {
          short avatarDamage = _explosionHelper.DamageAt(explosionCenter, new Vector3i(avatar.Position));
          if(avatarDamage != 0)
          {
            // Push strength is damage / 50, so 100 damage gives a push of 2 away from the centre
            // plus a fixed push of 1 opposite Down.
            float a = avatarDamage / 50.0f;
            Vector3 impactForce = avatar.Position - explosionCenter.asVector3();
            if(impactForce != Vector3.Zero)
            {
              impactForce = Vector3.Normalize(impactForce) * a - avatar.Down * 1.0f; //Forced out away from the blast center + forced down
            }
            else
            {
              //We're inside the blast center, we should be pushed down.
              impactForce = -avatar.Down * a;
            }

            XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, shooter, blt, heldWeap, avatarDamage, impactForce);
          }
        }
      }
    }


    /// <summary>
    /// Causes bullets that hit voxels to wrip those voxels from existance (minus the shooter's radius).
    /// </summary>
    /// <param name="explosionCenter">The location (in voxel space) to center the wrip damage on</param>
    /// <param name="blt">The Bullet describing the damages to be done</param>
    /// <param name="gameWorld">The game world</param>
    protected static void WripVoxels(Vector3i explosionCenter, PrilerelGameWorld gameWorld, Bullet blt, WorldAvatar hitAvatar, XenoSquad.GameObjects.Items.Weapon weapon)
    {
      //Wrip the voxels first, then test for damages afterwards.
      short shocwaveDmg = (short)(blt.PrimaryDamage);
      _explosionHelper.WripVoxelSpace(explosionCenter, gameWorld, shocwaveDmg, (short)blt.ExplosionFallOff_Radius);
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      for (int i = 0; i < avAllocation.Length; i++ )
      {
        var avatar = avAllocation.UnsafeAccess(i);
        if (avatar != hitAvatar) //For the projectile firing: any direct hit avatars have already been damaged (immediately)
        {
          short avatarDamage = _explosionHelper.DamageAt(explosionCenter, new Vector3i(avatar.Position));
          if (avatarDamage != 0)
          {
            XenoSquad.GameObjects.Items.Weapon heldWeap = ItemFactory.Factory.GetItem_ReadOnly(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon;

            float a = avatarDamage / 50.0f;
            Vector3 impactForce = avatar.Position - explosionCenter.asVector3();
            if (impactForce != Vector3.Zero)
            {
              impactForce = Vector3.Normalize(impactForce) * a - avatar.Down * 1.0f; //Forced out away from the blast center + forced down
            }
            else
            {
              //We're inside the blast center, we should be pushed down.
              impactForce = -avatar.Down * a;
            }

            XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, blt.Shooter, blt, heldWeap, avatarDamage, impactForce);
          }
        }
      }
    }


    protected static void AreaExplosionProjectile(Vector3i explosionCenter, PrilerelGameWorld gameWorld, Bullet blt, WorldAvatar hitAvatar, WorldAvatar shooter)
    {
      short shocwaveDmg = (short)(blt.PrimaryDamage);
      _explosionHelper.FlameVoxelSpace(explosionCenter, gameWorld, shocwaveDmg, (short)blt.ExplosionFallOff_Radius);
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      XenoSquad.GameObjects.Items.Weapon heldWeap = (shooter as XenoSquad.GameObjects.XenoSquadPlayer).CurrentTool as XenoSquad.GameObjects.Items.Weapon;

      for (int i = 0; i < avAllocation.Length; i++)
      {
        var avatar = avAllocation.UnsafeAccess(i);
        if (avatar != hitAvatar) //For the projectile firing: any direct hit avatars have already been damaged (immediately)
        {
          short avatarDamage = _explosionHelper.DamageAt(explosionCenter, new Vector3i(avatar.Position));
          if (avatarDamage != 0)
          {
            XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, shooter, blt, heldWeap, avatarDamage, Vector3.Zero);
          }
        }
      }
    }

    protected static void AreaExplosion(Vector3i explosionCenter, PrilerelGameWorld gameWorld, Bullet blt, WorldAvatar hitAvatar)
    {
      short shocwaveDmg = (short)(blt.PrimaryDamage);
      _explosionHelper.FlameVoxelSpace(explosionCenter, gameWorld, shocwaveDmg, (short)blt.ExplosionFallOff_Radius);
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      for (int i = 0; i < avAllocation.Length; i++ )
      {
        var avatar = avAllocation.UnsafeAccess(i);
        if (avatar != hitAvatar) //For the projectile firing: any direct hit avatars have already been damaged (immediately)
        {
          short avatarDamage = _explosionHelper.DamageAt(explosionCenter, new Vector3i(avatar.Position));
          if(avatarDamage != 0)
          {
            XenoSquad.GameObjects.Items.Weapon heldWeap = ItemFactory.Factory.GetItem_ReadOnly(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon;
            XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, blt.Shooter, blt, heldWeap, avatarDamage, Vector3.Zero);
          }
        }
      }
    }

    protected static void EMPExplosion(Vector3 empCenter, PrilerelGameWorld gameWorld, Bullet blt)
    {
      // SparkOnHitSize doubles as the EMP radius. The EMP applies zero damage but reaches every
      // avatar in range, including the shooter.
      float fullImpactSqrd = blt.SparkOnHitSize * blt.SparkOnHitSize;
      //Simple test for everything in range
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      for (int i = 0; i < avAllocation.Length; i++ )
      {
        var avatar = avAllocation.UnsafeAccess(i);
        float dSqrd = Vector3.DistanceSquared(empCenter, avatar.Position);
        if (dSqrd <= fullImpactSqrd)
        {
          XenoSquad.GameObjects.Items.Weapon heldWeap = ItemFactory.Factory.GetItem_ReadOnly(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon;
          XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, blt.Shooter, blt, heldWeap, 0, Vector3.Zero);
        }
      }
    }

    
    public static void ChemicalCloud(Vector3 cloudCenter, Bullet blt)
    {

      // The damage radius is a quarter of the smoke size, compared in squared form.
      float fullImpactSqrd = blt.ExplosionSmokeSize * 0.25f * blt.ExplosionSmokeSize * 0.25f;
      var avAllocation = WorldAvatarListSingleton.Instance.GetSnapShot();
      //Simple test for everything in range
      for (int i = 0; i < avAllocation.Length; i++ )
      {
        var avatar = avAllocation.UnsafeAccess(i);
        float dSqrd = Vector3.DistanceSquared(cloudCenter, avatar.Position);
        if (dSqrd <= fullImpactSqrd)
        {
          XenoSquad.GameObjects.Items.Weapon heldWeap = ItemFactory.Factory.GetItem_ReadOnly(blt.FiringWeaponId) as XenoSquad.GameObjects.Items.Weapon;

          //Chemical clouds cause less damage, and so affect moving vehicles much more than avatars
          short totalDmg = (short)(blt.PrimaryDamage * (0.5f + 0.5f * (1.0f - dSqrd / fullImpactSqrd)));
          
          //damage falloff
          XenoSquadPlayerSystem.ExplosionHitPlayer(avatar, blt.Shooter, blt, heldWeap, totalDmg, Vector3.Zero);
        }
      }
    }


    protected static void SmokeExplosion_FromNetwork(Vector3 smokeCenter, Bullet blt, WorldAvatar shooter, int weaponID)
    {
      // The local smoke copy is a pooled bullet anchored at the blast point and emits smoke for
      // SmokeDuration seconds.
      var spawnBullet = GetBullet(blt);

      spawnBullet.CurrentPosition = smokeCenter;
      lock (_just_fired_bullets)
      {
        _just_fired_bullets.Add(spawnBullet);
      }
      spawnBullet.Shooter = shooter;

      spawnBullet.ExplodeParticles(smokeCenter);
      spawnBullet.Velocity = Vector3.Zero;
      spawnBullet.LifeSec = blt.SmokeDuration;
      spawnBullet.RunningTime = 0.0f;
      spawnBullet.EmittingSmoke = true;
      spawnBullet.FiringWeaponId = weaponID;
    }
    /// <summary>
    /// Causes the explosion characteristics of a smoke bullet to be summoned.  The bullet still flies on its own trajectory
    /// </summary>
    /// <param name="smokeCenter">The location to create the smoke explosion.</param>
    /// <param name="blt">The instance of the smoke bullet - This bullet gets a copy descended from it</param>
    protected static void SmokeExplosion(Vector3 smokeCenter, Bullet blt, WorldAvatar shooter, int weaponID)
    {
      //Can't clone a bullet if we don't have an instance of the smoke bullet
      Bullet spawnBullet = blt;
      // A self-propelled round becomes the smoke emitter itself. Any other round spawns a pooled
      // copy, because the original stays a shared template or is still in flight.
      if (!blt.IsSelfPropelled)
      {
        spawnBullet = GetBullet(blt);

        spawnBullet.CurrentPosition = smokeCenter;
        lock (_just_fired_bullets)
        {
          _just_fired_bullets.Add(spawnBullet);
        }
        spawnBullet.Shooter = shooter;
      }

      spawnBullet.ExplodeParticles(smokeCenter);
          spawnBullet.Velocity = Vector3.Zero;
          // LifeSec counts down the smoke duration, and the emitter is recycled once it reaches
          // zero.
          spawnBullet.LifeSec = blt.SmokeDuration;
          spawnBullet.RunningTime = 0.0f;
          spawnBullet.EmittingSmoke = true;
          spawnBullet.FiringWeaponId = weaponID;
        }

  }
}
