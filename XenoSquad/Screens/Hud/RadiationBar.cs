/*
 * A HUD meter that shows the player's radiation level. It draws its background texture through a
 * shader that receives the level as a parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
    public class RadiationBar : DefaultHudItem
    {
        private Effect _effect;

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            SetBackground(contentManager.Load("Radiation_Horizontal_Meter"));
            _effect = contentManager.Load<Effect>("RadiationBar");
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            // Copies the level each frame; Draw passes it to the shader.
            Value = screen.Player.RadLevel;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Ends the caller's batch so it can restart with the custom effect applied to every
            // sprite drawn in it.
            spriteBatch.End();
            _effect.Parameters["value"].SetValue(Value);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, _effect);
            spriteBatch.Draw(Backplate, Position, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            spriteBatch.End();
            // Reopens a batch with default settings, so the caller's later drawing and End call
            // find one open, though without its original settings.
            spriteBatch.Begin();
        }
    }
}
