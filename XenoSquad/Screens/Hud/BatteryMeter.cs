/*
 * Draws a HUD gauge that shows the player's battery level as a filled bar. Update turns the level
 * into a 0–100 Value. Draw adds a divider line and an icon with SpriteBatch, then renders the bar
 * through an effect, using an orthographic camera sized to Width and Height and passing Value/100
 * as the fill. LoadContent sets Width and Height to the viewport size, and InitializeResources
 * reads the bar texture size and sets the colour, so both must run before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using static XenoSquad.Screens.Hud.HudEffects;

namespace XenoSquad.Screens.Hud
{
    public class BatteryMeter : DefaultHudItem
    {
        private Texture2D _icon;

        private int _valueBarTextureWidth;
        private int _valueBarTextureHeight;


        private Color barColor;

        readonly CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            _icon = contentManager.Load("vitals-batteryicon");

            Width = GameManager.ScreenManager.GraphicsDevice.Viewport.Width;
            Height = GameManager.ScreenManager.GraphicsDevice.Viewport.Height;
        }
        public override void InitializeResources()
        {

            _valueBarTextureWidth =
                PrilerelResources.ValueBarResource._valueBar.Width;
            _valueBarTextureHeight =
                PrilerelResources.ValueBarResource._valueBar.Height;

            barColor = Color.Blue;
            barColor.A = (byte)255;
        }
        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            // Multiplies the level by 100, so 0.35 becomes 35; Draw divides it back to 0.35 for
            // the effect.
            Value = screen.Player.BatteryLevel * 100;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {

            Rectangle sourceRect = new Rectangle(0, 0, 1, 1);

            // A line one pixel wide and 75 tall, just right of screen centre, drawn by stretching
            // a single source pixel.
            Rectangle line = new Rectangle((int)Width / 2 + 14, 0, 1, 75);
            spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, line,
                new Rectangle?(sourceRect), PrilerelResources.PassiveColor);

            spriteBatch.Draw(_icon, new Vector2((int)Width / 2 + 14 + _valueBarTextureWidth, 30), Color.White);

            // The camera is set up again every frame from the current Width and Height.
            orthoCamera.InitializeOrthographic(
                Vector3.Zero,
                Vector3.Up,
                Vector3.Forward,
                Vector3.Right,
                (int)Width,
                (int)Height);


            // The bar quad is scaled to half the texture size and translated by (texture width / 2
            // + 15, Height / 2 - 40). The width halving is integer division before the cast, so a
            // 33-pixel texture gives 16 + 15 = 31.
            Matrix mWorld = Matrix.CreateScale((float)_valueBarTextureWidth / 2, (float)_valueBarTextureHeight / 2, 1) * Matrix.CreateTranslation((float)(_valueBarTextureWidth / 2 + 15), (Height / 2) - 40, 0);


            Matrix transMat = mWorld * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

            EffectsHelper.RenderHudValueBarImage(PrilerelResources.ValueBarResource._valueBar, barColor, Value / 100,
                transMat);
        }
    }
}
