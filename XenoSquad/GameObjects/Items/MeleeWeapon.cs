/*
 * Melee variant of Weapon in which Fire and ImpFire have empty bodies, so the trigger path in
 * Weapon.Activate starts no firing here. Net_Update only drives the activation timer. With
 * ContinuousFiring it advances the timer and clears the idle time once the weapon can activate;
 * otherwise it clears the idle time on every update.
 */
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Networking;
using Prilerel.World;

namespace XenoSquad.GameObjects.Items
{
    public class MeleeWeapon : Weapon
    {
        private readonly MeleeWeaponSetup _weaponSetup;

        public MeleeWeapon(MeleeWeaponSetup setup) : base(setup)
        {
            _weaponSetup = setup;
        }

        protected override BaseItem Clone()
        {
            // The copy is built from the same setup passed to this instance.
            return new MeleeWeapon( _weaponSetup );
        }

        public override void Setup()
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        protected override void Fire(bool primary, PressState pressState, PrilerelGameWorld world)
        {
        }

        public virtual void ImpFire(Bullet bullet, WorldAvatar owner, Vector3 toolTip, Vector3 eyePosition, Vector3 direction)
        {
            
        }

        public override void Net_Update(GameTime gameTime, PrilerelGameWorld gameWorld)
        {
            // While firing continuously, the idle time is zeroed on each update where the weapon
            // is activatable, which restarts the reset interval.
            if (ContinuousFiring)
            {
                CheckActivationResetTime(gameTime);

                if (CanActivate)
                {
                    ResetIdleTime();
                }
            }
            else
            {
                ResetIdleTime();
            }
        }
    }
}
