/*
 * Draws the damage display for the local player and, while one is targeted, a half-size copy for
 * the targeted player. Update passes each player's per-location damage to one of two shader
 * effects and marks that effect's render target dirty when SetDamage returns true.
 * DrawToRenderTargets sets up both effects once, then redraws only the dirty targets. Draw places
 * the cached targets on screen through the clip effect, with the target's name and a
 * Hostile/Friendly label below. InitializeResources must run before either draw method, and Update
 * before each frame's draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using Prilerel.Primitive;
using Microsoft.Xna.Framework.Media;
using XenoSquad.GameWorld;
using Prilerel.MiniMapBase;
using Prilerel.Helpers;
using XenoSquad.GameObjects;

namespace XenoSquad.Screens.Hud
{
    public class PlayerDamageWidget : DefaultHudItem
    {
        /// <summary>
        /// Set once the first DrawToRenderTargets has given both effects their technique, texture
        /// and matrix.
        /// </summary>
        private bool parametersSet = false;

        public PlayerDamageWidget()
        {
            // The widget carries both display flags at once, combined with a bitwise OR.
            DisplayFlag = (HudDisplayFlag.NORMAL | HudDisplayFlag.SPECIAL);
        }

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
        }

        #region Render Target

        /// <summary>
        /// Each target caches one rendered damage image, so the shader runs only when the damage
        /// values change.
        /// </summary>
        RenderTarget2D _pdamRenderTarget_Primary;
        RenderTarget2D _pdamRenderTarget_Targeted;

        /// <summary>
        /// Primary starts dirty so the first DrawToRenderTargets fills it. Targeted starts clean
        /// and only becomes dirty once Update sees a target.
        /// </summary>
        private bool updateRenderTarget_Primary = true;
        private bool updateRenderTarget_Targeted = false;

        /// <summary>
        /// Copied from the widget texture's size; the render targets and both camera setups depend
        /// on these.
        /// </summary>
        private int tWidth, tHeight;

        /// <summary>
        /// Both targets get a Depth24Stencil8 buffer, which the Clear calls in DrawToRenderTargets
        /// reset along with the colour.
        /// </summary>
        public override void InitializeResources()
        {
            tWidth = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidgetTexture.Width;
            tHeight = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidgetTexture.Height;

            _pdamRenderTarget_Primary = new RenderTarget2D(GameManager.Game.GraphicsDevice, tWidth, tHeight,
                                                    false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            _pdamRenderTarget_Targeted = new RenderTarget2D(GameManager.Game.GraphicsDevice, tWidth, tHeight,
                                                    false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
        }

        #endregion

        /// <summary>
        /// Recomputed on every Update, so the target panel disappears on the first frame with no
        /// target.
        /// </summary>
        private bool targetVisible;

        protected XenoSquadPlayer target;
        protected bool _targetHostile = false;

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {
            // The OR-assignment keeps a pending redraw set even if a later Update's SetDamage
            // returns false before DrawToRenderTargets has run.
            updateRenderTarget_Primary |= PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.SetDamage(screen.Player.LocationDamage_HUD);

            // Only the flag is reset. The targeted render target keeps its last image until a new
            // target's damage is drawn into it.
            targetVisible = false;
            if (screen.Player.TargetedPlayer != null)
            {
                targetVisible = true;
                target = screen.Player.TargetedPlayer;
                // A target counts as hostile whenever its team id differs from the local player's
                // team id.
                _targetHostile = screen.Player.TeamId != screen.Player.TargetedPlayer.TeamId;
                updateRenderTarget_Targeted |= PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.SetDamage(screen.Player.TargetedPlayer.LocationDamage_HUD);
            }            
        }

        /// <summary>
        /// Shared camera: DrawToRenderTargets sizes it to the texture once, and Draw resets it to a
        /// 1280x720 space on every call.
        /// </summary>
        CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();

        public override void DrawToRenderTargets(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, 
                                                    SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!parametersSet)
            {
                orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, tWidth, tHeight);


                // The scale is half the texture size in each axis, e.g. a 256x256 texture gives a
                // scale of 128 in x and y.
                Matrix world = Matrix.CreateScale((float)tWidth / 2, (float)tHeight / 2, 1);
                Matrix worldViewProjection = world * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

                // Both effects get the same technique, texture and matrix. They differ only in the
                // damage values Update gives them.
                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.CurrentTechnique = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.Techniques["TechniqueDamageWidget"];
                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.Texture = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidgetTexture;
                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.WorldViewProjection = worldViewProjection;

                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.CurrentTechnique = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.Techniques["TechniqueDamageWidget"];
                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.Texture = PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidgetTexture;
                PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.WorldViewProjection = worldViewProjection;


                parametersSet = true;
            }

            // When neither target is dirty, no render target is bound, and Draw reuses the cached
            // images.
            if (updateRenderTarget_Primary || updateRenderTarget_Targeted)
            {
                if (updateRenderTarget_Primary)
                {
                    GameManager.Game.GraphicsDevice.SetRenderTarget(_pdamRenderTarget_Primary);
                    // Clearing to transparent lets Draw blend the image over the scene.
                    GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);
                                        
                    spriteBatch.Begin();
                    // Only the primary image gets the base plate, drawn at (0,130) in PassiveColor
                    // before the effect quad is drawn over it.
                    spriteBatch.Draw(PrilerelResources.PlayerDamageWidgetResource.BasePlateTexture, new Vector2(0, 130), PrilerelResources.PassiveColor);
                    spriteBatch.End();

                    // Set after spriteBatch.End, because SpriteBatch applies its own blend state
                    // during Begin.
                    GameManager.Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

                    foreach (EffectPass pass in PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Primary.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        RenderRect.Draw(GameManager.Game.GraphicsDevice);
                    }

                    // Cleared only after the pass, so a dirty flag always leads to exactly one
                    // redraw.
                    updateRenderTarget_Primary = false;
                }

                if (updateRenderTarget_Targeted)
                {
                    GameManager.Game.GraphicsDevice.SetRenderTarget(_pdamRenderTarget_Targeted);
                    GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);

                    GameManager.Game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

                    foreach (EffectPass pass in PrilerelResources.PlayerDamageWidgetResource.PlayerDamageWidget_Effect_Targeted.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        RenderRect.Draw(GameManager.Game.GraphicsDevice);
                    }

                    updateRenderTarget_Targeted = false;                
                }
                           
                // Restores the back buffer. DepthStencilState is reset because SpriteBatch leaves
                // depth testing disabled.
                GameManager.Game.GraphicsDevice.SetRenderTarget(null);
                GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            float scale = 1.0f;
            // Quad positions below are in this 1280x720 space centred on the origin, not in screen
            // pixels.
            orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);


            float width = tWidth * scale;
            float height = tHeight * scale;

            // The x offset starts from the left edge at -640. For a 256-wide texture, x = -640 +
            // 128 + 250 = -262 and y = -128 - 160 = -288.
            Matrix world = Matrix.CreateScale(width / 2, height / 2, 1) *
                                Matrix.CreateTranslation(-640f + width / 2 + 250, -height / 2 - 160, -250);
            Matrix worldViewProjection = world * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

            PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique = PrilerelResources.ClipResource.Clip_Effect.Techniques["TechniqueTextured"];

            PrilerelResources.ClipResource.Clip_Effect.TextureLinear = _pdamRenderTarget_Primary;
            PrilerelResources.ClipResource.Clip_Effect.WorldViewProjection = worldViewProjection;
            // The offset is half a texel per axis, e.g. 0.5/256 for a 256-pixel texture.
            PrilerelResources.ClipResource.Clip_Effect.SetOffsetScale(new Vector2(0.5f / width, 0.5f / height), Vector2.One);
            PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique.Passes[0].Apply();
            RenderRect.Draw(GameManager.Game.GraphicsDevice);

            if (targetVisible)
            {
                // The target panel is half size, so a 256x256 texture is shown at 128x128.
                scale = 0.5f;
                orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);


                width = tWidth * scale;
                height = tHeight * scale;

                // For a 128x128 panel, x = 120 - 64 - 20 = 36 and y = 20 + 64 + 20 = 104.
                world = Matrix.CreateScale(width / 2, height / 2, 1) *
                                    Matrix.CreateTranslation(120 - width / 2 - 20, 20 + height / 2 + 20, -250);
                worldViewProjection = world * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

                PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique = PrilerelResources.ClipResource.Clip_Effect.Techniques["TechniqueTextured"];

                PrilerelResources.ClipResource.Clip_Effect.TextureLinear = _pdamRenderTarget_Targeted;
                PrilerelResources.ClipResource.Clip_Effect.WorldViewProjection = worldViewProjection;
                PrilerelResources.ClipResource.Clip_Effect.SetOffsetScale(new Vector2(0.5f / width, 0.5f / height), Vector2.One);
                PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique.Passes[0].Apply();
                RenderRect.Draw(GameManager.Game.GraphicsDevice);

                SpriteFont smallFont = GameFonts.SmallFont;
                // The team id range check keeps the ControlPointTeamColors_color lookup within
                // team ids 0 and 1. Any other team id clears the name cache instead.
                if (target != null && target.TeamId < 2 && target.TeamId >= 0)
                {
                    if (target.GamerTag != null)
                    {
                        // The tag is cleaned only when the target changes or the cache is empty,
                        // not on every frame.
                        if (_lastTarget != target || _targetName == "")
                        {
                            _targetName = StringCleaner.GetCleanString(target.GamerTag, smallFont);
                        }

                        // Text positions are multiplied by GameScreen.Scale, unlike the quads,
                        // which are placed in camera space.
                        Vector2 loc = new Vector2(695 * GameScreen.Scale, 210 * GameScreen.Scale);
                        Color tcolor = ControlPoint.ControlPointTeamColors_color[target.TeamId];

                        Vector2 size = smallFont.MeasureString(_targetName);
                        // Subtracting half the measured width centres the text on loc.X.
                        Vector2 offset = new Vector2(-size.X / 2, 0);
                        spriteBatch.DrawShadowString(smallFont, _targetName, loc + offset, tcolor);

                        // The Hostile/Friendly label goes 105 scaled units below the name.
                        loc.Y += 105 * GameScreen.Scale;

                        string hostile = _targetHostile ? "Hostile" : "Friendly";
                        size = smallFont.MeasureString(hostile);
                        offset = new Vector2(-size.X / 2, 0);
                        spriteBatch.DrawShadowString(smallFont, hostile, loc + offset, tcolor);
                    }
                    _lastTarget = target;
                    // Clearing the target means the text is drawn only after an Update has set it
                    // again. Without one, the next Draw takes the else branch and resets the
                    // cache.
                    target = null;
                }
                else
                {
                    _lastTarget = null;
                    _targetName = "";
                }
            }
        }

        /// <summary>
        /// The last target whose name was cached, compared by reference to decide when to clean the
        /// tag again.
        /// </summary>
        XenoSquadPlayer _lastTarget = null;

        /// <summary>
        /// Holds the cleaned gamer tag. An empty string forces the tag to be cleaned again on the
        /// next draw.
        /// </summary>
        string _targetName = "";

        /// <summary>
        /// Each target is null-checked, so Dispose also works if InitializeResources never ran.
        /// </summary>
        public override void Dispose()
        {
            if (_pdamRenderTarget_Primary != null)
                _pdamRenderTarget_Primary.Dispose();
            if (_pdamRenderTarget_Targeted != null)
                _pdamRenderTarget_Targeted.Dispose();
        }
    }
}
