/*
 * Shows an oxygen meter: an icon at the right edge beside a glowing bar drawn through
 * EffectsHelper. Update sets Value to 100 every frame, so the bar always reads full.
 */
using static XenoSquad.Screens.Hud.HudEffects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Screens.Hud;
using System.Linq;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
    public class OxygenMeter : VitalsMeter
    {
        private Texture2D _icon;

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            base.LoadContent(contentManager, font);
            _icon = contentManager.Load("vitals-o2icon");
            // The meter grows to fit the icon: its height becomes at least the icon's height, and
            // its width gains the icon's width.
            Height = MathHelper.Max(Height, _icon.Height);
            Width += _icon.Width;
            Color = new Color(90,255,40);
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            Value = 100;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            spriteBatch.Draw(_icon, Position + new Vector2(Width - _icon.Width, 0), Color);
            // Moves the bar down by the backplate height plus half of any extra height the icon
            // added.
            var meterPosition = Get3Position(Position  + new Vector2(0, Backplate.Height + (Height- Backplate.Height)/2f));
            var m = Matrix.CreateScale(Backplate.Width, Backplate.Height, 1) * Matrix.CreateTranslation(meterPosition);
            EffectsHelper.RenderHudGlowImage(Backplate, MeterGlow, Value, GetColor(gameTime), m);
        }
    }
}
