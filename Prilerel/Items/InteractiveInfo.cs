/*
 * Plain data holder that pairs a game action and a gamepad button with a callback taking a player
 * index and game time, plus a press flag.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.Items
{
	public class InteractiveInfo
	{
		public GameActions KeyAction
		{
			get;
			set;
		}

		public Buttons Button
		{
			get;
			set;
		}

		public Action<PlayerIndex, GameTime> InteractiveAction
		{
			get;
			set;
		}

		public bool IsPressInteraction
		{
			get;
			set;
		}
	}
}
