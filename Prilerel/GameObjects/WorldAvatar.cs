/*
 * Defines the shared base for player-like avatars in the world: identity, team, transform, health,
 * death state, network read/write and ray hit tests, most of them left for subclasses to supply.
 * Each instance builds its own Camera and AudioEmitter in the constructor, and EyePosition and
 * LookVector read and write that camera's fields. Working logic here covers a voxel line-of-sight
 * test, a fading hit indicator and cycling observer modes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Prilerel;
using Prilerel.Helpers;
using Prilerel.Network;
using Prilerel.IO;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.Primitive.Models;

namespace Prilerel.GameObjects
{
    public abstract class WorldAvatar
    {

        public abstract Vector3 Velocity { get; }

        /// <summary>
        /// The constructor fills this with a default Camera (aspect ratio 1, not an arena camera).
        /// EyePosition and LookVector go through it, so replacing the camera also replaces those
        /// values.
        /// </summary>
        public Camera Camera { get; set; }

        public abstract string StringTag { get; }
        public abstract int UniqueId { get; set; }
        public abstract byte TeamId { get; set; }

        public virtual Vector3 PrevPosition { get; set; }
        public virtual Vector3 Position { get; set; }
        public virtual Vector3 Forward { get; set; }
        public virtual Vector3 Down { get; set; }
        public virtual Vector3 Right { get; set; }
        public AnimationStateTransition _modelState;
        
        public abstract BoundingBox AvatarBounds(bool tight);

        /// <summary>
        /// the vector position of the camera (from the avatar)...
        /// </summary>
        public virtual Vector3 EyePosition
        {
            get { return Camera.position; }
            set { Camera.position = value; }
        }
        public virtual Vector3 LookVector
        {
            get { return Camera.LookVector; }
            set { Camera.LookVector = value; }
        }

        public virtual bool IsOnGround()
        {
            return true;
        }

        public virtual void ThrowPlayer(Vector3 throwVelocity)
        {
        }

        public abstract void DoDamage(float amount);
        public abstract bool Heal(float amount);
        public abstract void Die();

        public abstract bool Intersect(Ray ray, float rayLength, ref Vector3 hitPoint, ref Vector3 hitNormal, bool exact, ref BoneIntersectSphere.HitLocation hitLocation);

        public virtual float MiniMapActiveDT { get; set; }

        public virtual PrilerelNetworkGamer Gamer { get; set; }

        public abstract void Write(DynamicCustomBinaryBuffer buffer);
        public abstract void Read(DynamicCustomBinaryBuffer buffer);

        public virtual bool CacheLocationInWorld
        {
            get { return false; }
        }

        /// <summary>
        /// A TeamId of 255 is the value treated as having no team.
        /// </summary>
        public bool IsTeamSet()
        {
            return (TeamId != 255);
        }

        public virtual bool IsMob
        {
            get { return false; }
        }
        public float MaxHitPoints { get; protected set; }
        public float HitPoints { get; protected set; }

        public bool TriggerAnimDie { get; set; }
        public AnimationStateInterpreter.AnimationState DeathAnimation { get; protected set; }
        public bool Dead { get; set; }
        public float DeadDT { get; set; }

        public AnimatedModel PlayerModel { get; protected set; }

        public abstract void Update(GameTime gameTime);

        public abstract void StopAnimationsAndSounds();

        /// <summary>
        /// The ray starts at EyePosition, but its direction is measured from Position to the
        /// target, and its length is the full target distance.
        /// </summary>
        public virtual bool LineOfSite(Vector3 targetPosition, float maxRange)
        {

            Vector3 eyeTargetPos;
            Vector3 dir = (targetPosition - Position);

            float targetDistance = dir.Length();
            // A target at the avatar's own Position leaves dir at zero instead of dividing by
            // zero.
            if (targetDistance != 0)
                dir /= targetDistance;

            Vector3i? hitPosition;
            Vector3i? hitNormal;

            // fire a ray to find out distance upto the point the gun is pointing towards
            if (!Helpers.RayTarget.FindVoxelTarget(out hitPosition, out hitNormal, out eyeTargetPos, EyePosition, dir, targetDistance))
            {
                // Reached only when FindVoxelTarget reports false; a true result always returns
                // false. Comparing squared distances avoids a square root: with maxRange 10,
                // eyeTargetPos must lie within sqrt(99.99), just under 10 units, of Position.
                float dis = Vector3.DistanceSquared(eyeTargetPos, Position);
                if (dis < maxRange * maxRange - 0.01f)
                    return true;
                return false;
            } else 
                return false;
            
        }

        #region Hit Indicators
        DateTime _hitTime;
        public void SetHitTime()
        {
            _hitTime = DateTime.Now;
        }

        public float GetHitIndicator(float fadeTimeSeconds)
        {
            // If SetHitTime was never called, _hitTime is DateTime.MinValue, the elapsed time is
            // huge and the result is 0.
            float hitTimeSeconds = (float)(DateTime.Now - _hitTime).TotalSeconds;
            if (hitTimeSeconds >= fadeTimeSeconds)
                return 0.0f;

            // Fades linearly from 1 at the hit to 0 at fadeTimeSeconds: with a 2 second fade, 0.5
            // seconds after the hit gives 1 - 0.25 = 0.75.
            return 1.0f - (hitTimeSeconds / fadeTimeSeconds);
        }

        #endregion


        #region Audio Controls

        public AudioListener AudioListener { get; protected set; }
        public AudioEmitter AudioEmmitter { get; private set; }
        
        #endregion


        #region Observer Mode Controls

        /// <summary>
        /// Only the On value counts as observing, whatever other modes ToggleObserver passes
        /// through.
        /// </summary>
        public bool IsObserver { get { return ObservationMode == ObserverMode.On; } }

        ObserverMode _observerMode = ObserverMode.Off;

        public ObserverMode ObservationMode { 
            get 
            { 
                return _observerMode; 
            }
            set { _observerMode = value; } 
        }

        public ObserverMode ToggleObserver()
        {
            // Works on the integer value, adding 1 and wrapping anything above 3 back to 0, so it
            // cycles 0, 1, 2, 3.
            int state = (int)ObservationMode;
            state++;
            if (state > 3)
                state = 0;
            ObservationMode = (ObserverMode)state;
            return ObservationMode;
        }

        public WorldAvatar()
        {
            Camera = new Camera();
            AudioEmmitter = new AudioEmitter();
        }

        #endregion

    }
}
