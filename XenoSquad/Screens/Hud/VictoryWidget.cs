/*
 * Shows the match clock and team scores as a small HUD panel. Update reads the arena controller
 * each frame. It rebuilds the clock text only when the whole-second clock changes and a score text
 * only when its integer score changes, and either change marks the panel dirty.
 * DrawToRenderTargets redraws the 210x40 render target only while the panel is dirty, drawing the
 * texts with a SpriteBatch and one fill bar per shown team through HudEffects. Draw then puts that
 * cached target on screen every frame as a textured quad, and Dispose frees it.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Screens.Hud;
using Prilerel.Screens;

namespace XenoSquad.Screens.Hud
{
    public class VictoryWidget : DefaultHudItem
    {
        RenderTarget2D _victoryTallyRenderTarget;
        /// <summary>
        /// Starts true so the first DrawToRenderTargets call fills the target; any clock or score
        /// change sets it again.
        /// </summary>
        bool updateRenderTarget = true;
        float _width = 0, _height = 0;
        CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();
        int _valueBarTextureWidth = 0, _valueBarTextureHeight = 0;
      
        StringBuilder _sbTimecountDown = new StringBuilder();
        /// <summary>
        /// _currentTeamScore holds the last scores turned into text, where -1 means not yet done;
        /// _teamPoints holds that text, one entry per team.
        /// </summary>
        int[] _currentTeamScore;
        StringBuilder[] _teamPoints;
        /// <summary>
        /// Overwritten with the controller's point threshold on every update; 100 applies only
        /// until the first one.
        /// </summary>
        int _victoryPointsRequired = 100;

        public VictoryWidget()
        {
            DisplayFlag = HudDisplayFlag.NORMAL | HudDisplayFlag.SPECIAL;
        }

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
        }

        public override void InitializeResources()
        {
            _width = 210;
            _height = 40;
            // Pixel size of the cached panel; its depth-stencil buffer is reset by the clear in
            // DrawToRenderTargets.
            _victoryTallyRenderTarget = new RenderTarget2D(GameManager.Game.GraphicsDevice, (int)_width, (int)_height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            // Cached once for the bar placement math in DrawToRenderTargets.
            _valueBarTextureWidth = PrilerelResources.ValueBarResource._valueBar.Width;
            _valueBarTextureHeight = PrilerelResources.ValueBarResource._valueBar.Height;
        }

        /// <summary>
        /// -1 is never a valid clock reading, so the first update always formats the text.
        /// </summary>
        int timeRemainingMinutes = -1;
        int timeRemaningSeconds = -1;

        public override void Update(Prilerel.Screens.Hud.HudScreen<GameWorld.XenoSquadWorld, GameObjects.XenoSquadPlayer> screen, GameTime gameTime)
        {
            var player = screen.Player;

            // Requires the game controller to be an ArenaController; the as cast yields null for
            // any other type.
            var ac = GameManager.Game.GameController as ArenaController;

            UpdateTeamScore(ac);

            int timerSeconds = 0;

            if (ac.VictoryConditions.IsTimeCountUpMatch == true)
            {
                timerSeconds= (int) ac.EllapsedSeconds;
            }
            else
            {
                 // Countdown: whole seconds left, with each value truncated first. Max 300 and
                 // elapsed 125.7 give 300 - 125 = 175, shown as 2:55.
                 timerSeconds = (int) ac.MatchMaxTime - (int) ac.EllapsedSeconds;
            }

            int tmpTimeRemainingMinutes = timerSeconds / 60;
            int tmpTimeRemainingSeconds = timerSeconds % 60;
            // Reformatting only on change limits the string building and the panel redraw to once
            // per second instead of once per frame.
            if ((tmpTimeRemainingMinutes != timeRemainingMinutes) || (tmpTimeRemainingSeconds != timeRemaningSeconds))
            {
                timeRemainingMinutes = tmpTimeRemainingMinutes;
                timeRemaningSeconds = tmpTimeRemainingSeconds;
                updateRenderTarget = true;
                _sbTimecountDown.Set(string.Format("{0}:{1:00}", timeRemainingMinutes, timeRemaningSeconds));
            }
        }

        private void UpdateTeamScore(ArenaController ac)
        {
            // The arrays are sized from the controller's team count on the first call; later loops
            // index by the current TeamScore length, so that count must not grow.
            if (_currentTeamScore == null)
            {
                _currentTeamScore = new int[ac.TeamScore.Length];
                _teamPoints = new StringBuilder[ac.TeamScore.Length];
                for (int i = 0; i < ac.TeamScore.Length; ++i)
                {
                    _currentTeamScore[i] = -1;
                    _teamPoints[i] = new StringBuilder("0");
                }
            }

            for (int i = 0; i < ac.TeamScore.Length; ++i)
            {
                // Update the team score
                if (_currentTeamScore[i] != (int)ac.TeamScore[i])
                {
                    // The score is truncated to int for both the comparison and the stored value,
                    // so a gain of less than a whole point causes no redraw.
                    _currentTeamScore[i] = (int)ac.TeamScore[i];
                    _teamPoints[i].Set(String.Empty);
                    _teamPoints[i].AppendNumber(_currentTeamScore[i]);
                    updateRenderTarget = true;
                }
            }

            _victoryPointsRequired = ac.VictoryConditions.MatchPointVictoryThreshold;
        }


        public override void DrawToRenderTargets(Prilerel.Screens.Hud.HudScreen<GameWorld.XenoSquadWorld, GameObjects.XenoSquadPlayer> screen, SpriteBatch spriteBatch, GameTime gameTime)
        {
           // Drawing into the target only happens on frames with a change; on other frames the
           // image from the last redraw is reused.
           if (updateRenderTarget)
            {
                var ac = GameManager.Game.GameController as ArenaController;

                GameManager.Game.GraphicsDevice.SetRenderTarget(_victoryTallyRenderTarget);
                // Clears to transparent so areas without text show whatever lies behind the panel
                // once it is composited.
                GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);

                // Draw Timer
                spriteBatch.Begin();
                spriteBatch.DrawShadowString(GameFonts.TinyFont, _sbTimecountDown, new Vector2(166f, 10f),
                PrilerelResources.WeaponColor);

                // A bar stays full (1) for a team whose score is not drawn.
                float valueBar1 = 1f;
                float valueBar2 = 1f;

              
                // Team 0 goes on the top row at y 4 and is always shown. Every later team writes
                // to the same second row at y 23, and into valueBar2, when team 2 stats are
                // visible.
                for (int i = 0; i < _teamPoints.Length; ++i)
                {
                    // Only display team 1 and team 2
                    if (i == 0)
                    {
                        spriteBatch.DrawShadowString(GameFonts.TinyFont, _teamPoints[i], new Vector2(0f, 4f),
                            PrilerelResources.WeaponColor);
                        // The fill fraction is score over threshold: 45 points of 100 gives 0.45.
                        // It is not clamped here, so a score past the threshold gives a value
                        // above 1.
                        valueBar1 = (float) _currentTeamScore[i] / _victoryPointsRequired;
                    }
                    else if (ac.VictoryConditions.IsTeam2StatsVisible)
                    {
                        spriteBatch.DrawShadowString(GameFonts.TinyFont, _teamPoints[i], new Vector2(0f, 23f),
                            PrilerelResources.WeaponColor);
                        valueBar2= (float) _currentTeamScore[i] / _victoryPointsRequired;
                    }
                }

                Rectangle sourceRectangle = new Rectangle(0, 0, 1, 1);
                // One-pixel divider at y 20 between the two rows, 158 pixels wide (210 - 52),
                // stretched from a 1x1 source.
                Rectangle destinationRectangleTL = new Rectangle(0, 20, (int)_width - 52, 1);
                spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, destinationRectangleTL, sourceRectangle, PrilerelResources.PassiveColor);

                spriteBatch.End();

                // Setting NonPremultiplied before the bar draws means RenderHudValueBarImage finds
                // it already set and skips its own switch and restore.
                GameManager.Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

                // Display Victory Points
                orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, (int)_width, (int)_height);
                // The bar quad is scaled by half the texture size. The negative y scale on this
                // first bar mirrors it vertically, unlike the second bar.
                var scaleVector = Matrix.CreateScale(_valueBarTextureWidth / 2f, -_valueBarTextureHeight / 2f, 1);
                // Both bars share the same x; their y offsets differ by 20 (-4 vs -24), one row
                // apart like the score texts.
                var offsetVector = Matrix.CreateTranslation(-(_width - _valueBarTextureWidth) * 0.5f + 38, _height / 2 - _valueBarTextureHeight / 2f - 4, 0);
                Matrix mWorldViewProjectionAlt = scaleVector * offsetVector * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

                HudEffects.EffectsHelper.RenderHudValueBarImage(PrilerelResources.ValueBarResource._valueBar, Color.Blue, valueBar1, mWorldViewProjectionAlt);

                if (ac.VictoryConditions.IsTeam2StatsVisible)
                {
                orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, (int)_width, (int)_height);
                 scaleVector = Matrix.CreateScale(_valueBarTextureWidth / 2f, _valueBarTextureHeight / 2f, 1);
                 offsetVector = Matrix.CreateTranslation(-(_width - _valueBarTextureWidth) * 0.5f + 38, _height / 2 - _valueBarTextureHeight / 2f - 24, 0);
                    mWorldViewProjectionAlt = scaleVector * offsetVector * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

                    HudEffects.EffectsHelper.RenderHudValueBarImage(PrilerelResources.ValueBarResource._valueBar, Color.Red, valueBar2, mWorldViewProjectionAlt);               
                }

                // Sends drawing back to the back buffer and restores default depth testing, which
                // RenderHudValueBarImage turned off.
                GameManager.Game.GraphicsDevice.SetRenderTarget(null);
                GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
               
                updateRenderTarget = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            
            float _width1 = _width * 1f;
            float _height1 = _height * 1f;

            // The center is the corner (-600, 330) moved in by half the panel: (-600 + 105, 330 -
            // 20) = (-495, 310).
            Vector3 imagePosition = new Vector3(-600 + _width1 / 2, 330 - _height1 / 2, -250);

            // Scaled by half the panel's pixel size, the same factor used to offset the center, in
            // a camera sized 1280x720.
            var worldMatrixAlt = Matrix.CreateScale(_width1 / 2, _height1 / 2, 1) * Matrix.CreateTranslation(imagePosition);

            // For original 1280 resolution
            orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);
            var mWorldViewProjectionAlt = orthoCamera.viewMatrix * orthoCamera.projectionMatrix;
            PrilerelResources.ClipResource.Clip_Effect.WorldViewProjection = worldMatrixAlt * mWorldViewProjectionAlt;
            // The offset is half a texel on each axis (0.5/210 ≈ 0.0024 and 0.5/40 = 0.0125), with
            // a scale of one.
            PrilerelResources.ClipResource.Clip_Effect.SetOffsetScale(new Vector2(0.5f / _width, 0.5f / _height), Vector2.One);

            PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique = PrilerelResources.ClipResource.Clip_Effect.Techniques["TechniqueTextured"];
            // Samples the cached target, so Draw shows the last redrawn panel even on frames where
            // DrawToRenderTargets did nothing.
            PrilerelResources.ClipResource.Clip_Effect.TextureLinear = _victoryTallyRenderTarget;
            foreach (EffectPass pass in PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // draw quad
                Prilerel.Primitive.RenderRect.Draw(GameManager.Game.GraphicsDevice);
            }
        }

        public override void Dispose()
        {
            // The target exists only after InitializeResources, hence the null check.
            if (_victoryTallyRenderTarget != null)
                _victoryTallyRenderTarget.Dispose();
        }
    }
}
