using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Prilerel.GameObjects;

namespace Prilerel.Items {
    public abstract class Gear : BaseItem {
        private float _radResistance;
        public GearType Type { get; private set; }
        private readonly List<InteractiveInfo> _interactionList = new List<InteractiveInfo>();

        //Necessary for serialization.
        public Gear() {}

        /// <summary>
        /// Gear made this way has zero radiation resistance at any damage.
        /// </summary>
        protected Gear(string name, GearType gearType) : this(name, gearType, 0) {}
        protected Gear(string name, GearType gearType, float radResistance) {
            Name = name;
            Type = gearType;
            _radResistance = radResistance;
            HotbarItem = false;
        }


		#region Unique Gear Methods that are not inherited.

		public override void Repair()
		{
			base.Repair();
			// The owner's radiation resistance is refreshed because repairing lowers Damage, which
			// raises RadResistance.
			if ( this.Owner != null ) {
				(this.Owner as PrilerelPlayer).UpdateRadResistance();
			}
		}



		/// <summary>
		/// Whether the gear is equipped on the player.
		/// </summary>
		/// <returns>True if the gear is equipped, else false.</returns>
		public bool IsEquipped()
		{
			// Assumes any owner is a PrilerelPlayer; another owner type makes the cast null and
			// the call throws.
			return this.Owner != null && (this.Owner as PrilerelPlayer).GetEquippedItem(this.Type) == this;
		}

		/// <summary>
		/// Equips this Gear on a player or unequips it, depending on the bool.
		/// </summary>
		/// <param name="equip">True: Equip, False: Unequip.</param>
		public virtual void Equip(bool equip)
		{
		}

		/// <summary>
		/// Gets the radiation resistance of this gear, reduced according to its damage.
		/// </summary>
		/// <value>The float value of radiation resistance.</value>
		public float RadResistance {
			get {
				// Damage is read as a percentage, so resistance scales linearly to zero at 100.
				// For example, 40 resistance at 25 damage gives 40 - 0.25*40 = 30. Damage above
				// 100 would make it negative.
				return _radResistance - ((Damage / 100f) * _radResistance);
			}
		}

		#endregion

		#region Interaction Methods



		public virtual void Targeted(float delta) { }

		protected void AddInteraction(Buttons button, GameActions keyAction, Action<PlayerIndex, GameTime> action)
		{
			AddInteraction(button, keyAction, action, false);
		}

		protected void AddInteraction(  Buttons button, GameActions keyAction, Action<PlayerIndex, GameTime> action, bool pressInteraction)
		{
			_interactionList.Add( new InteractiveInfo{Button = button, KeyAction = keyAction, InteractiveAction = action, IsPressInteraction = pressInteraction} );
		}

		public bool HasInteraction
		{
			get
			{
				return _interactionList.Count > 0;
			}
		}
		



		public virtual bool HandleInteraction(GameTime gameTime, InputState input, PlayerIndex playerIndex)
		{
			Boolean success = false;
			Keys key;
			foreach(InteractiveInfo info in _interactionList)
			{
				// Every KeyAction used in an interaction needs an entry in ActionMap.Map, or the
				// dictionary lookup throws.
				key = ActionMap.Map[info.KeyAction];
				if( info.IsPressInteraction ) {
					// Press interactions fire on every frame the button or key is held; the others
					// fire only on the frame it is first pressed.
					if ( !( input.IsButtonDown( info.Button, playerIndex ) || input.IsKeyDown( key, playerIndex )) )
					{
						continue;
					}
				}
				else if ( !(input.IsNewButtonPress( info.Button, playerIndex ) || input.IsNewKeyPress( ActionMap.Map[info.KeyAction], playerIndex)))
				{
					continue;
				}
				// Only the first matching interaction runs each call, so the order in which
				// interactions are added sets their priority.
				info.InteractiveAction(playerIndex, gameTime);
				success = true;
				break;
			}

			return success;
		}

		/// <summary>
		/// Called when this Gear is selected as the current Gear.
		/// </summary>
		public virtual void SelectInteraction()
		{
			
		}

		/// <summary>
		/// Called when this Gear is deselected as the current Gear and another Gear is equipped.
		/// </summary>
		public virtual void ResetInteraction()
		{
			
		}
		
		#endregion

		protected string GetRadiation()
		{
			// Truncates toward zero to one decimal place rather than rounding, so 12.39 shows as
			// 12.3.
			return string.Format("Radiation Resistance: {0}", ((int)(RadResistance * 10) / 10f));
		}
    }
}
