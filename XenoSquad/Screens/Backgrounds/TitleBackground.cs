/*
 * Provides two menu backgrounds: TitleBackground draws a title banner and shadowed title text, and
 * ProfileBackground first draws a full-screen image under that banner. Bounds are fixed in the
 * constructor, and SetBounds does nothing, so the layout does not follow screen resolution. Clone
 * rebuilds each one with the same inner height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Audio;
using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Player;
using XenoSquad.GameWorld;
using XenoSquad.Screens;
using XenoSquad.Screens.Profile_LoadOut;

namespace XenoSquad.Screens.Backgrounds
{
    public class TitleBackground : BlankBackground
    {
        private int _height;

        public TitleBackground(int innerHeight)
        {
            _height = innerHeight;
            Bounds = new Rectangle(0, 0, 1100, 590);
            InnerBounds = new Rectangle(0, 50, 1100, innerHeight);
            // The close-button offset is scaled by the shared background scale.
            CloseOffset = new Vector2(-575, -3) * BaseBackground.Scale;
            ShowTitle = true;
        }

        public override void SetBounds(int width, int height)
        {
            // We ignore programmatic changes of our height, in favour of hard-coding the background size
            // independently of resolution. This avoids making the main menu entries changing position too much.
        }

        public override BaseBackground Clone()
        {
            return new TitleBackground(_height);
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime, Color color, float transitionAlpha)
        {
            // Premultiplies the tint by the transition alpha for both the banner and the text.
            color *= transitionAlpha;

            // With the default inner Y of 50 this places the banner at (-10, -18), since 600 - 532
            // = 68.
            var pos = new Vector2(InnerBounds.X - 10, InnerBounds.Y - (600 - 532));

            spriteBatch.Draw(StaticResources.ProfileTitle, pos, Scale, color);

            // Left string
            spriteBatch.DrawShadowString(TitleFont, Title,
                (pos + new Vector2(35, 8)), Scale, color);
        }
    }

    public class ProfileBackground : TitleBackground
    {
        public ProfileBackground()
            : base(520)
        {
        }

        public override BaseBackground Clone()
        {
            // The parameterless constructor restores the fixed inner height of 520.
            return new ProfileBackground();
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime, Color color, float transitionAlpha)
        {
            color *= transitionAlpha;

            // Drawn first so the banner drawn by the base ends up on top.
            spriteBatch.Draw(StaticResources.ProfileBackground, Vector2.Zero, Scale, color);

            // Color was already scaled by transitionAlpha above and the base scales it again, so
            // the banner gets alpha squared, e.g. 0.5 becomes 0.25.
            base.Draw(spriteBatch, gameTime, color, transitionAlpha);
        }
    }
}
