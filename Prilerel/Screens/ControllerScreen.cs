/*
 * A dialog that shows a picture of the controller layout with one "back" hint on B. The
 * constructor sizes it at 835 by 500 and dims the background. LoadContent loads the texture and
 * places it at the top-left of the inner bounds, and DrawScreen draws the dialog first and then
 * the picture over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
    public class ControllerScreen : BaseDialog
    {
        private Texture2D _controller;
        private Vector2 _controllerPosition;
        
        public ControllerScreen()
            : base("CONTROLLER SET UP")
        {
            YPosition = -1;
            SetWidth(835);
            SetHeight(500);

            FadeBackground = 0.9f;
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.B, "back");
        }

        protected override void LoadContent(ContentManager content)
        {
            _controller = content.Load<Texture2D>("MenuTextures\\XboxController");
            // Moves the picture 25 scaled units up, above the top of the inner area.
            _controllerPosition = new Vector2(InnerBounds.X, InnerBounds.Y - 25 * Scale);
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            // Multiplying by TransitionAlpha fades the picture in and out together with the
            // dialog.
            SpriteBatch.Draw(_controller, _controllerPosition, null, Color.White * TransitionAlpha, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }
    }
}
