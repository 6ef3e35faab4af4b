/*
 * Draws a translucent panel listing a gear item's stats as labelled horizontal bars. It can
 * optionally add a second bar per stat from another item of the same type for comparison. Every
 * colour is multiplied by the screen's transition alpha so the panel fades along with the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

namespace XenoSquad.GameObjects.Items
{
    public class GearStatsDisplay
    {
        public SpriteFont Font { get; set; }
        public Vector2 Position { get; set; }
        public int BarWidth { get; set; }
        public int BarHeight { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BarColor { get; set; }
        public Color ComparisonColor { get; set; }

        public GearStatsDisplay()
        {
            Font = GameFonts.TinyFont;
            BarWidth = 200;
            BarHeight = 10;
            BackgroundColor = Color.Black * 0.7f;
            BarColor = Color.White;
            ComparisonColor = Color.Blue;
        }

        public void DrawStats(MenuScreen screen, ModelGear gear)
        {
            DrawStats(screen, gear, null);
        }

        public void DrawStats(MenuScreen screen, ModelGear gear, ModelGear comparison)
        {
            if (gear == null) return;
            // Line height is taken from measuring a capital M in the current font.
            int lineHeight = (int)Font.MeasureString("M").Y;
            List<GearStats> stats = gear.Stats;
            // Each stat takes a text line, a bar slot and 5 pixels of spacing, plus 5 pixels of
            // top padding. Three stats with a 12-pixel line and 10-pixel bars give 3*27+5 = 86.
            // With no stats the height is 5, below the cutoff, so nothing is drawn.
            int height = (lineHeight + BarHeight + 5) * stats.Count + 5;
            if (height < 10) return;
            int x = (int)Position.X;
            int y = (int)Position.Y;
            Rectangle backdrop = new Rectangle(x, y, BarWidth + 10, height);
            float alpha = screen.TransitionAlpha;
            SpriteBatch batch = screen.SpriteBatch;
            float gs = GameScreen.Scale;
            batch.FillRect(backdrop, gs, BackgroundColor * alpha);
            // A comparison item of a different type is ignored. When it is used, its stats are
            // read with the same index as the gear's, so it needs at least as many entries.
            List<GearStats> comparisonStats = (comparison != null && comparison.Type == gear.Type) ? comparison.Stats : null;
            int h = BarHeight;
            if (comparisonStats != null)
            {
                // Both bars share one slot at half height each, so the panel height stays the
                // same.
                h /= 2;
            }
            x += 5;
            y += 5;
            Color barColour = BarColor * alpha;
            Color comparisonColour = ComparisonColor * alpha;
            for (int i = 0; i < stats.Count; i++)
            {
                batch.DrawString(Font, stats[i].Name, new Vector2(x, y), barColour);
                y += lineHeight;
                // Stat values scale the bar width. A value of 0.5 on a 200-pixel bar draws 100
                // pixels, and a value of 1 fills the area inside the 210-pixel backdrop.
                batch.FillRect(new Rectangle(x, y, (int)((float)BarWidth * stats[i].Value), h), gs, barColour);
                y += h;
                if (comparisonStats != null)
                {
                    batch.FillRect(new Rectangle(x, y, (int)((float)BarWidth * comparisonStats[i].Value), h), gs, comparisonColour);
                    y += h;
                }
                y += 5;
            }
        }
    }
}
