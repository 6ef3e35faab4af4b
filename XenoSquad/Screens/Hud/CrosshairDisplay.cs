/*
 * Draws the crosshair part of the HUD. Each Update takes the crosshairs from the player's current
 * tool, updates them, and stores whether the hit marker and the button indicator should show. Draw
 * then renders from that stored state. If the player has no tool, the previous crosshairs and
 * flags are kept and drawn again.
 */
using System;
using Prilerel;
using Prilerel.Items;
using Prilerel.Items.Tools;
using Prilerel.Screens.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
    public class CrosshairDisplay : DefaultHudItem
    {
        #region Members 
        private Crosshairs _crosshairs;
        private Texture2D _xButton;
        private Texture2D _hitX;

        private Boolean _showIndicator;
        private Boolean _showHitX;
        #endregion


        public CrosshairDisplay()
        {
            DisplayFlag = HudDisplayFlag.NORMAL | HudDisplayFlag.SPECIAL;
        }

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            _xButton = contentManager.Load("X_Button");
            _hitX = contentManager.Load<Texture2D>("Crosshairs\\\\HitX");
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            XenoSquadPlayer player = screen.Player;
            IToolBase tool = player.GetTool();
            if (tool != null)
            {
                // The tool may have no crosshairs; a null here makes Draw skip both the crosshairs
                // and the hit marker.
                _crosshairs = tool.Crosshairs;
                if (_crosshairs != null)
                {
                    _crosshairs.Update(screen.World, player, gameTime);
                }
                // The same indicator is shown for either a weapon switch or a voxel interaction.
                _showIndicator = player.ShowWeaponSwitch || player.ShowVoxelInteract;
                _showHitX = player.ShowHitX;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (_crosshairs != null)
            {
                _crosshairs.Draw(spriteBatch);

                // Hit indicator on crosshair.
                if (_showHitX)
                {
                    // Half the texture size is used as the origin so the marker is centred on the
                    // crosshairs, and it is scaled by the crosshairs' current adjustment so it
                    // grows and shrinks with them.
                    spriteBatch.Draw(_hitX, _crosshairs.Center, null, Color.Red, 0, new Vector2(_hitX.Width, _hitX.Height) / 2, _crosshairs._currentAdjust, SpriteEffects.None, 0);
                }
            }

            //Show the heal/change weapon indicator if necessary.
            if (_showIndicator)
            {
                // Centred horizontally on x = 640 at y = 160. The alpha follows |sin(3t)|, so the
                // button fades in and out with a period of π/3, about 1.05 seconds.
                spriteBatch.Draw(_xButton, new Vector2(640 - _xButton.Width / 2, 160), Color.Blue * (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 3)));
            }
        }
    }
}
