/*
 * Draws the player's radiation on the HUD as a scrolling sine wave over a background plate. Update
 * copies the radiation into Value. Draw moves the wave's phase faster as radiation rises, and
 * passes Value to the wave effect, which also raises its second numeric argument as radiation
 * rises.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using static XenoSquad.Screens.Hud.HudEffects;
using Prilerel.Screens.Hud;

namespace XenoSquad.Screens.Hud
{
    public class RadiationWave : DefaultHudItem
    {
        private Texture2D _texture;
        private float _offset;

        public Color Color { get; set; }

        public RadiationWave()
        {
            Color = GlobalHelpers.HudGreenColor;
        }

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            _texture = contentManager.Load("Radiation_Wave");
            SetBackground(contentManager.Load("Sine_Wave_Bkd"));
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            Value = screen.Player.Radiation;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Phase advances by (Value + 1) / 3 per second; for example, radiation 5 moves it by 2
            // per second, and radiation 0 still moves it by a third.
            _offset += (float)gameTime.ElapsedGameTime.TotalSeconds * (Value + 1.0f) / 3.0f;

            spriteBatch.Draw(Backplate, Position, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            // Ending the batch flushes the plate to the screen before the effect draws the wave on
            // top of it.
            spriteBatch.End();
            spriteBatch.Begin();

            Vector3 pos = Get3Position(Position) + new Vector3(1, -_texture.Height - 1, 0);
            Matrix transMat = Matrix.CreateScale(Width - 4, Height - 4, 1) * Matrix.CreateTranslation(pos);

            // The argument after the offset is Value/30 + 5; for example, radiation 60 gives 7.
            EffectsHelper.RenderSineWave(_texture, transMat, _offset, Value / 30 + 5, Color);
        }
    }
}
