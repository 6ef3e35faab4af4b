/*
 * Gives a non-player avatar its stats from a template and routes position, facing and velocity
 * through the controller in _playerController. Death happens in two steps: Die only sets flags,
 * and the next Update runs ImplementDeath, which subclasses can override. Most behavior hooks
 * here, such as activation, aggro and drawing, are empty or return false. Read and Write put
 * nothing on the network buffer.
 */
using System.Linq;
using Prilerel.GameObjects;
using Prilerel.Network;
using Prilerel.Maps;
using Microsoft.Xna.Framework;
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Primitive.Animated;
using Prilerel.Primitive.Models;
using Prilerel.Primitive;
using Prilerel.Audio;

namespace Prilerel.Mobs
{
    public class Mob : WorldAvatar
    {
        /// <summary>
        /// Source of the read-only stats below; each property reads it on every access.
        /// </summary>
        protected MobDefinitionTemplate _mobTemplate;
        /// <summary>
        /// Position, Down, Forward, Velocity and ThrowPlayer all go through this field, so it must
        /// be assigned before any of them is used.
        /// </summary>
        protected MobPlayerController _playerController;
        protected bool TriggerImpDeath;


        public int SpawnPointId { get; set; }

        public Vector3i StationPoint { get { return _mobTemplate.StationPoint; } }
        public float WalkSpeed { get { return _mobTemplate.WalkSpeed; } }
        public float RunSpeed { get { return _mobTemplate.RunSpeed; } }
        public float AttackRange { get { return _mobTemplate.AttackRange; } }
        public float AttackSpeed { get { return _mobTemplate.AttackSpeed; } }
        public bool IsMobile { get { return _mobTemplate.IsMobile; } }
        public bool IsPassive { get { return _mobTemplate.IsPassive; } }
        public bool IsSpawned { get { return _mobTemplate.IsSpawned; } }
        public bool IsActive { get; set; }
        public float CurrentSpeed { get; set; }

        public override Vector3 Down
        {
            get
            {
                return _playerController.Down;
            }
            set
            {
                _playerController.Down = value;
            }
        }

        public override Vector3 Forward
        {
            get
            {
                return _playerController.PersonalForward;
            }
            set
            {
                _playerController.PersonalForward = value;
            }
        }

        public override Vector3 Velocity
        {
            get { return _playerController.Velocity; }
        }

        public override Vector3 Position
        {
            get
            {
                return _playerController.Position;
            }
            set
            {
                // Writes go through SetPosition, and the getter reads the controller's value back.
                _playerController.SetPosition(value);
            }
        }

        public override void ThrowPlayer(Vector3 throwVelocity)
        {
            _playerController.ThrowPlayer(throwVelocity);
        }

        public Mob(MobDefinitionTemplate template, int uniqueId)
        {
            // Identity lives in this gamer object, named from the ID (uniqueId 7 gives "Mob7").
            // StringTag returns its Gamertag and UniqueId returns its UniqueID.
            Gamer = new PrilerelNetworkGamer("Mob", string.Format("Mob{0}", uniqueId), uniqueId, false, true, true);
            _mobTemplate = template;
            // Cast to byte; a value of 255 counts as no team in IsTeamSet.
            TeamId = (byte)(template.TeamId);
            IsActive = false;
            CurrentSpeed = 0.0f;
        }

        public override string StringTag
        {
            get { return Gamer.Gamertag; }
        }

        public override int UniqueId
        {
            get
            {
                return Gamer.UniqueID;
            }
            // The setter discards its value; the ID is fixed through Gamer in the constructor.
            set
            {
                   
            }
        }
        public override byte TeamId { get; set; }

        public override bool IsMob
        {
            get { return true; }
        }

        public bool IsAgroed { get; protected set; }

        public virtual bool UpdateActivationState(WorldAvatarListSnapShot avatars)
        {
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            // Deferred death work runs here, on the first Update after Die.
            if (TriggerImpDeath)
                ImplementDeath();
        }

        #region Mob Status Functions

        public override void Die()
        {
            // Only flags are set here; ImplementDeath does the rest from Update.
            Dead = true;
            TriggerImpDeath = true;
        }

        /// <summary>
        /// This function is called after dead has been set. Mobs can return into pool and perform other state collection stuff
        /// </summary>
        protected virtual void ImplementDeath()
        {
            TriggerImpDeath = false;
        }

        /// <summary>
        /// HitPoints is left unchanged and true is returned.
        /// </summary>
        public override bool Heal(float amount)
        {
            // mobs cant heal
            return true;
        }

        public override void DoDamage(float amount)
        {
            HitPoints -= amount;
            IsAgroed = true;
            // The test is strictly below zero. With 10 hit points, 10 damage leaves 0 and the mob
            // alive, and one more point brings it to -1 and calls Die. Every later hit while below
            // zero calls Die again.
            if (HitPoints < 0)
            {
                Die();
            }
        }

        public override BoundingBox AvatarBounds(bool tight)
        {
            // Delegates to the static AvatarBounds on PlayerController, passing this mob as the
            // avatar.
            return PlayerController.AvatarBounds(tight, this);
        }

        public override bool Intersect(Ray ray, float rayLength, ref Vector3 hitPoint, ref Vector3 hitNormal, bool exact, ref BoneIntersectSphere.HitLocation hitLocation)
        {
     
            // Places the model's origin 1.5 units along Down from Position.
            Vector3 offset = Down * 1.5f;

            Matrix avatarRotMatrix = DirectionCodeDecoder.GetRenderRotMatrix(Camera.LookVector, Down);
            // Scales the model first, then applies the rotation built from the camera's LookVector
            // and Down, then moves it to the offset point. The ray is tested against the model in
            // that world space.
            Matrix world = Matrix.CreateScale(PlayerModel.ScaleNorm) * avatarRotMatrix * Matrix.CreateTranslation(Position + offset);
                       
            return PlayerModel.Intersect(ray, world, rayLength, ref hitPoint, ref hitNormal, exact, ref hitLocation);
        }
        #endregion
        public virtual void Draw(Camera camera, GameTime gameTime)
        {
        
        }

        #region Packet Read and Write
        /// <summary>
        /// Mobs read nothing from the network buffer and write nothing to it.
        /// </summary>
        public override void Read(DynamicCustomBinaryBuffer reader)
        {
        }

        public override void Write(DynamicCustomBinaryBuffer writer)
        {
        }
        #endregion


        #region Virtual Player Movement Behavior

        public virtual bool InActivationRange(Vector3 testPosition)
        {
            return false;
        }

        public virtual void AgroeOnTarget(WorldAvatar target)
        {
        }

        public virtual void AgroeOnTargetPosition(Vector3 targetPosition)
        {
          
        }

        public virtual void ResetAgro()
        {
        }
        #endregion


        public override void StopAnimationsAndSounds()
        {
            // nothing to anim
        }
    }
}
