using Prilerel.Audio;
using Prilerel.Items;

namespace Prilerel.Bullets
{
    /// <summary>
    /// Represents the ammunition system for Weapons
    /// </summary>
    public class AmmoClip
    {
        #region Properties
        /// <summary>
        /// Currently selected bullet for this weapon.
        /// </summary>
        public Bullet Bullet { get { return Bullets[AmmoSelector]; } }
        /// <summary>
        /// Internal counts are in usage units; the public counts divide by the selected bullet's
        /// UsageDivisor.
        /// </summary>
        private int MaxReserve { get; set; }
        private int TotalReserve { get; set; }
        
        /// <summary>
        /// Integer value of ammo remaining in reserve.
        /// </summary>
        public int RoundsInReserve { get { return TotalReserve / _ammoDivisor; } }
        /// <summary>
        /// Total number of rounds per clip.
        /// </summary>
        public int ClipSize { get { return _clipSize / _ammoDivisor; } }
        private int _clipSize;
        /// <summary>
        /// Number of rounds currently in the clip. On zero, a reload should
        /// be instigated.
        /// </summary>
        public int ClipAmmo { get { return _clipAmmo / _ammoDivisor; } }
        private int _clipAmmo;
         /// <summary>
        /// Ammo Selector Index. Offset for weapons with multiple ammunition options. Defaults to zero.
        /// </summary>
        public int AmmoSelector { get; private set; }
        private int _ammoDivisor = 1;
        public Bullet[] Bullets { get; private set; }
        /// <summary>
        /// Sound played when the Clip is reloaded
        /// </summary>
        public string ReloadSound { get; set; }
        #endregion //Properties

        public AmmoClip()
        { }

        /// <summary>
        /// Ammo clip only constructor
        /// </summary>
        /// <param name="max"></param>
        /// <param name="total"></param>
        /// <param name="clipSize"></param>
        public AmmoClip( int max, int total, int clipSize, int[] bulletIds )
        {
            _clipSize = clipSize;
            _clipAmmo = clipSize;
            MaxReserve = max;
            TotalReserve = total;

            Bullets = new Bullet[bulletIds.Length];
            for (int i = 0; i < bulletIds.Length; i++)
            {
                Bullets[i] = ItemFactory.Factory.GetItem_ReadOnly( bulletIds[i] ) as Bullet;
            }
            // Selecting a bullet also tops up the clip from reserve, without sound.
            SetAmmoSelector( 0 );

            ReloadSound = "Reload";
        }

        /// <summary>
        /// The clone shares the same Bullets array and resets the selector to 0.
        /// </summary>
        public AmmoClip Clone()
        {
            return new AmmoClip
            {
                AmmoSelector = 0,
                Bullets = Bullets,
                _clipSize = _clipSize,
                MaxReserve = MaxReserve,
                TotalReserve = TotalReserve,
                _clipAmmo = _clipAmmo,
                _ammoDivisor = Bullets != null ? Bullets[0].UsageDivisor : _ammoDivisor,
                ReloadSound = ReloadSound
            };

        }

        public bool SetBullet( int bulletID )
        {
            for (int i = 0; i < Bullets.Length; i++)
            {
                if (bulletID == Bullets[i].ItemId)
                {
                    return SetAmmoSelector( i );
                }
            }
            return false;
        }

        public bool IncrementAmmoSelector()
        {
            // Wraps back to the first bullet after the last.
            return SetAmmoSelector((AmmoSelector + 1) % Bullets.Length);
        }

        private bool SetAmmoSelector( int selectIndex )
        {
            AmmoSelector = selectIndex;
            _ammoDivisor = Bullets[selectIndex].UsageDivisor;
            Reload( false );
            return true;
        }

        /// <summary>
        /// Moves ammo from another clip into reserve up to MaxReserve, taking the other clip's
        /// reserve first and then its clip ammo.
        /// </summary>
        public void Add( AmmoClip clip )
        {
            var room = MaxReserve - TotalReserve;
            var adding = clip.TotalReserve + clip._clipAmmo;

            if (adding <= room)
            {
                TotalReserve += adding;
                clip.TotalReserve = clip._clipAmmo = 0;
            }
            else
            {
                TotalReserve = MaxReserve;
                // Example: room 10, other reserve 4 and clip 8 leaves -6, so 6 is taken from its clip.
                clip.TotalReserve -= room;
                if (clip.TotalReserve < 0)
                {
                    clip._clipAmmo += clip.TotalReserve;
                    clip.TotalReserve = 0;
                }
            }           
        }

        /// <summary>
        /// Reloads the clip from existing reserves
        /// </summary>
        public void Reload( bool play )
        {
            if (TotalReserve > 0)
            {
                // Fills the clip up to capacity, limited by what the reserve holds.
                int amountNeeded = _clipSize - _clipAmmo;
                if (TotalReserve < amountNeeded)
                {
                    amountNeeded = TotalReserve;
                }
                var amountAdding = amountNeeded;
                _clipAmmo += amountAdding;
                TotalReserve -= amountAdding;
                if (play)
                {
                    AudioManager.PlaySound( ReloadSound );
                }
            }
        }

        /// <summary>
        /// To be called when a round is fired
        /// </summary>
        public void ExpendRound()
        {
            // Spends one round, in units of the current divisor.
            _clipAmmo -= _ammoDivisor;
        }

        public void AddExtraClips( int numClips )
        {
            TotalReserve += _clipSize * numClips;
            // Added clips never raise the reserve above MaxReserve.
            TotalReserve = System.Math.Min( MaxReserve, TotalReserve );
        }

        /// <summary>
        /// With an empty reserve this adds one clip to it; otherwise it refills the clip without
        /// using the reserve.
        /// </summary>
        public void GatherAmmo()
        {
            if (TotalReserve == 0)
            {
                TotalReserve = _clipSize;
            }
            else
            {
				_clipAmmo = _clipSize;
			}
        }
    }
}
