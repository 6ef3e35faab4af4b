/*
 * Builds a menu text row for a network gamer that shows the gamertag, plus a developer tag where
 * XnaExtensions.IsDeveloper matches. The class name and level columns appear only when class data
 * was supplied and its class type exists in GameSettings.PlayerTypes. Otherwise both strings stay
 * null and Draw renders the name alone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Helpers;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

namespace XenoSquad.Screens
{
	public class PlayerEntry : Text
	{
		private readonly string _className;
		private readonly string _experience;
		
		public PrilerelNetworkGamer Gamer
		{
			get;
			private set;
		}
		
		public PlayerEntry(SpriteFont font, PrilerelNetworkGamer gamer, float width, ClassData? classData)
			: base(font, null)
		{
			Gamer = gamer;
			var displayName = gamer.Gamertag;
			
			if(XnaExtensions.IsDeveloper(displayName))
				displayName += " [Devteam]";
			
			this.Text = displayName;
			
			// Width is stored already scaled, so the column offsets in Draw are fractions of the
			// scaled width. At a scaled width of 400, the class name is drawn 200 px right of the
			// row's position and the level 280 px right.
			this.Width = width * MenuEntry.Scale;
			
			if(classData != null)
			{
				PlayerTypeInfo info;
				if(GameSettings.PlayerTypes.TryGetValue(classData.Value.ClassType, out info))
				{
					_className = info.Text;
					_experience = string.Format("Lvl: {0}", ExperienceHelper.GetPlayerLevel(classData.Value.Experience));
				}
			}
		}
		
		/// <summary>
		/// Draws this menu entry.
		/// </summary>
		public override void Draw(MenuScreen screen, GameTime gameTime)
		{
			base.Draw(screen, gameTime);
			
			// The level string is set together with the class name, so checking only the class
			// name is enough.
			if(!string.IsNullOrEmpty(_className))
			{
				// Draws the selected entry 
				Color color = HasFocus ? LookAndFeel.Highlight : LookAndFeel.Normal;
				var spriteBatch = screen.SpriteBatch;
				
				spriteBatch.DrawShadowString(Font, _className, this.Position + new Vector2(Width / 2, 0), MenuEntry.Scale, color, screen.TransitionAlpha);
				spriteBatch.DrawShadowString(Font, _experience, this.Position + new Vector2(Width * 0.7f, 0f), MenuEntry.Scale, color, screen.TransitionAlpha);
			}
		}
	}
}
