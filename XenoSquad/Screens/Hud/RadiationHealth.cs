/*
 * Adds a scrolling EKG trace to the inherited radiation wave display. Update copies the player's
 * hit points into Health. Draw advances the trace position by an amount that depends on the
 * inherited Value, then renders the trace.
 */
using static XenoSquad.Screens.Hud.HudEffects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using Prilerel;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
    public class RadiationHealth : RadiationWave
    {
        private Texture2D _ekg;

        float _tracePos;

        public float Health { get; set; }

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            base.LoadContent(contentManager, font);
            _ekg = contentManager.Load("ekg");
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            base.Update(screen, gameTime);
            Health = screen.Player.HitPoints;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The base display is drawn before the trace. The trace then advances by 0.5 × (3 −
            // 2(Value/100)³) per second, which is 1.5 at Value 0 and 0.5 at Value 100.
            base.Draw(spriteBatch, gameTime);
            // 3 down to 1
            _tracePos += (float)(gameTime.ElapsedGameTime.TotalSeconds * 0.5 * (3.0 - 2 * Math.Pow(Value / 100, 3)));
            var traceVector = Get3Position(Position) + new Vector3(1f, -1f*(_ekg.Height+1), 0f);
            var m = Matrix.CreateScale(Width - 4, Height - 4, 1) * Matrix.CreateTranslation(traceVector);
            EffectsHelper.RenderTrace(_ekg, m, _tracePos, Color, gameTime);
        }
    }
}
