/*
 * Drives a mob with the player movement code. Every sound call is overridden to do nothing, and
 * the move vector is set directly through SetMoveVector_Mob. Each update applies jet-pack velocity
 * before the base update.
 */
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;
using Prilerel.Primitive;

namespace Prilerel.Mobs
{
    public class MobPlayerController : PlayerController
    {
        private Mob _mob;

        public MobPlayerController( Vector3i spawnPoint, Mob mob ) :
            base( spawnPoint )
        {
            _mob = mob;
        }

        protected override void PlaySound( string soundType )
        {
            //no sound
        }

        protected override void PlaySound( string soundType, bool cacheCue )
        {
            //no sound
        }

        protected override void StopSound( string soundType )
        {
            //no sound
        }

        public override void Update( GameTime gameTime )
        {
            // The look vector is saved here and written back after the base update, so that update
            // cannot change where the mob looks.
            var look = _mob.LookVector;


            ApplyJetPackVelocity();
            base.Update( gameTime );

            _mob.LookVector = look;
        }

        public void SetMoveVector_Mob( Vector3 move )
        {
            _moveVector = move;
        }
    }
}
