/*
 * Sizes and places a menu background frame around a content rectangle and records the inner area.
 * The frame extends 15 px left and right, 30 px up and 15 px down. For bounds (100, 100, 200,
 * 300), it sits at (85, 70) and is 230 by 345.
 */
using Microsoft.Xna.Framework;
using Prilerel.Screens;

namespace XenoSquad.Screens
{
	public class MenuBackground : ScaleImage
	{
		public Rectangle InnerBounds
		{
			get;
			private set;
		}
		
		public Vector2 InnerLocation
		{
			get;
			private set;
		}
		
		public MenuBackground(Rectangle bounds)
			: base(StaticResources.MenuBackground)
		{
			SetSourceBounds(new Rectangle(40, 45, 175, 385));
			
			Width = bounds.Width + 30;
			Height = bounds.Height + 45;
			Location = new Vector2(bounds.X - 15, bounds.Y - 30);
			InnerBounds = bounds;
			// The inner drawing origin is indented 10 px from the content's left edge.
			InnerLocation = new Vector2(InnerBounds.X + 10, InnerBounds.Y);
		}
	}
}
