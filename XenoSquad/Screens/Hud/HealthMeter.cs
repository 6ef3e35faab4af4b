/*
 * Shows the player's hit points as a HUD bar. Each update copies the current and maximum hit
 * points from the screen's player. Each draw places a divider line and a life icon left of screen
 * centre, then renders the value-bar texture through an effect, filled by the ratio of current to
 * maximum hit points. LoadContent must run before drawing to size the meter to the viewport, and
 * InitializeResources must run to read the bar texture's size.
 */
using static XenoSquad.Screens.Hud.HudEffects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using Prilerel;
using static Prilerel.PrilerelResources;

namespace XenoSquad.Screens.Hud
{
    public class HealthMeter : DefaultHudItem
    {
        /// <summary>
        /// Default maximum until the first Update; it is the divisor of the fill ratio.
        /// </summary>
        private int _maxHP = 150;

        private Texture2D _icon;
        private int _valueBarTextureWidth;
        private int _valueBarTextureHeight;
        private Color barColor;
        private CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();


        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            _icon = contentManager.Load("vitals-lifeicon");
            Width = GameManager.ScreenManager.GraphicsDevice.Viewport.Width;
            Height = GameManager.ScreenManager.GraphicsDevice.Viewport.Height;
        }

        public override void InitializeResources()
        {
            _valueBarTextureWidth = ValueBarResource._valueBar.Width;
            _valueBarTextureHeight = ValueBarResource._valueBar.Height;

            barColor = Color.LimeGreen;
            barColor.A = 255;
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            if (screen.Player.MaxHitPoints != _maxHP)
            {
                // The maximum is truncated to int when copied.
                _maxHP = (int)screen.Player.MaxHitPoints;
            }
        
            Value = screen.Player.HitPoints;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            //Draw Bar
            Rectangle source = new Rectangle(0, 0, 1, 1);
            // A vertical line one pixel wide and 75 tall, 14 pixels left of centre, stretched from
            // a 1x1 source.
            Rectangle line = new Rectangle(((int)Width / 2) - 14, 0, 1, 75);
            spriteBatch.Draw(ClipResource.LinePixel, line, source, PrilerelResources.PassiveColor);
            // The icon's right edge sits at centre minus 13 minus the bar width, leaving the bar's
            // space between it and the line.
            spriteBatch.Draw(_icon, new Vector2(((int)Width / 2) - 13 - _valueBarTextureWidth - _icon.Width, 30), Color.White);
            
            this.orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, (int)Width, (int)Height);
            // The negative X scale mirrors the quad and sizes it to half the texture on each axis.
            // The translation shifts it left by half the bar width (integer division) plus 14, and
            // along Y by Height/2 - 40, before the camera's view and projection are applied.
            Matrix projectionMatrix = Matrix.CreateScale(-_valueBarTextureWidth / 2f, _valueBarTextureHeight / 2f, 1) * Matrix.CreateTranslation(-_valueBarTextureWidth / 2 - 14, Height / 2f - 40, 0) * this.orthoCamera.viewMatrix * this.orthoCamera.projectionMatrix;

            // The ratio of current to maximum hit points decides how much of the bar is filled.
            EffectsHelper.RenderHudValueBarImage(ValueBarResource._valueBar, barColor, Value / _maxHP, projectionMatrix);

        }
    }
}
