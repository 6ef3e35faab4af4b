/*
 * Draws HUD graphics as textured quads through one shader effect, in a pixel-space orthographic
 * view. A static LoadContent call builds the shared instance, which loads the effect, caches its
 * parameter handles and builds a unit quad; callers then reach it through EffectsHelper. Each
 * Render method picks a shader technique, sets blend and depth state, writes its parameters and
 * draws. The device state it sets stays in place after it returns, apart from the few restores
 * noted on the methods. The world matrix a caller passes scales and moves the unit quad into
 * screen pixels.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Prilerel;

namespace XenoSquad.Screens.Hud
{
    public class HudEffects
    {
        /// <summary>
        /// View Transformation
        /// </summary>
        Matrix _viewMatrix;

        /// <summary>
        /// Projection Transformation
        /// </summary>
        Matrix _projectionMatrix;

        Matrix _SphereViewMatrix;

        Matrix _SphereProjectionMatrix;


        private Effect _effect;
        private static Model _hudSphere;
        /// <summary>
        /// One absolute matrix per bone of the hemisphere model, filled once in the constructor;
        /// being static, the field is shared by every instance.
        /// </summary>
        private static Matrix[] _hudTransforms;

        /// <summary>
        /// Shared instance; it is null until LoadContent runs, so a Render call made before that
        /// throws a null reference.
        /// </summary>
        public static HudEffects EffectsHelper = null;
        private GraphicsDevice _graphicsDevice;

        /// <summary>
        /// _rs turns culling off for RenderHudImage, and _rs_Def is a default state put back once
        /// that draw is done.
        /// </summary>
        static RasterizerState _rs = new RasterizerState() { CullMode = CullMode.None };
        static RasterizerState _rs_Def = new RasterizerState();

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            EffectsHelper = new HudEffects(graphicsDevice, content);
        }
        /// <summary>
        /// Per-instance cull-none state used by the other Render methods, which leave it set on the
        /// device.
        /// </summary>
        RasterizerState rs_cullNone = new RasterizerState() { CullMode = CullMode.None };

        protected HudEffects(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // The constructor registers itself, so EffectsHelper points at the newest instance
            // however it was created.
            EffectsHelper = this;

            _graphicsDevice = graphicsDevice;
            _effect = content.Load<Effect>("hudEffects");
            _hudSphere = content.Load<Model>("SkySphere\\HelmetHemisphere");

            // Count() is the LINQ count over the bone collection; the array must be at least that
            // long for CopyAbsoluteBoneTransformsTo to fill it.
            _hudTransforms = new Matrix[_hudSphere.Bones.Count()];
            _hudSphere.CopyAbsoluteBoneTransformsTo(_hudTransforms);


            EffectParameterCollection parameters = _effect.Parameters;

            xView_Parameter = parameters["xView"];


            // Maps x 0..1280 and y 0..720 onto the screen with y growing up from the bottom, so
            // world units are pixels at a 1280x720 reference. The camera below sits at z = 50, so
            // quads at z = 0 lie 50 units deep, inside the 0.1..100 range.
            _projectionMatrix = Matrix.CreateOrthographicOffCenter(0, 1280, 0, 720, 0.1f, 100);
            _viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 50), new Vector3(0, 0, 0), new Vector3(0, 1, 0));

            _SphereProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, _graphicsDevice.Viewport.AspectRatio, 0.01f, 300.0f);
            _SphereViewMatrix = Matrix.CreateLookAt(Vector3.Zero, Vector3.Up, Vector3.Backward);

            xProjection_Parameter = parameters["xProjection"];
            xWorld_Parameter = parameters["xWorld"];
            xWorldViewProjectionParameter = parameters["xWorldViewProjection"];
            xTextureColor_Parameter = parameters["xTexture"];
            xTextureNorm_Parameter = parameters["xTextureNorm"];
            xTexturePoint_Parameter = parameters["xTexturePoint"];
            xGlowThreshold_Parameter = parameters["xGlowThreshold"];
            xGlowColor_Parameter = parameters["xGlowColor"];
            xLightDir = parameters["LightDirection"];

            xSineOffset = parameters["sineOffset"];
            xSineFreq = parameters["sineFreq"];


            // Two triangles cover the unit square: (0,0),(0,1),(1,1) and (0,0),(1,1),(1,0), with z
            // left at its default 0. A world matrix of Scale(w,h,1) * Translation(x,y,0) turns the
            // square into a w by h pixel rectangle with its lower-left corner at (x,y).
            _verts = new VertexPositionTexture[6];

            _verts[0].Position.X = 0f;
            _verts[0].Position.Y = 0f;

            _verts[2].Position.X = 1f;
            _verts[2].Position.Y = 1f;

            _verts[1].Position.X = 0f;
            _verts[1].Position.Y = 1f;

            _verts[3].Position.X = 0f;
            _verts[3].Position.Y = 0f;

            _verts[5].Position.X = 1f;
            _verts[5].Position.Y = 0f;

            _verts[4].Position.X = 1f;
            _verts[4].Position.Y = 1f;

            // Normalized, no need to use viewport
            _verts[0].TextureCoordinate.X = 0f;
            // V is the flip of Y: world y grows upward but texture v grows downward, so y = 0 maps
            // to v = 1 and the image is drawn upright.
            _verts[0].TextureCoordinate.Y = 1f;

            _verts[2].TextureCoordinate.X = 1f;
            _verts[2].TextureCoordinate.Y = 0f;

            _verts[1].TextureCoordinate.X = 0f;
            _verts[1].TextureCoordinate.Y = 0f;

            _verts[3].TextureCoordinate.X = 0f;
            _verts[3].TextureCoordinate.Y = 1f;

            _verts[5].TextureCoordinate.X = 1f;
            _verts[5].TextureCoordinate.Y = 1f;

            _verts[4].TextureCoordinate.X = 1f;
            _verts[4].TextureCoordinate.Y = 0f;
        }

        /// <summary>
        /// Handles are looked up by name once in the constructor, so the Render methods avoid a
        /// name lookup on every draw.
        /// </summary>
        EffectParameter xView_Parameter;
        EffectParameter xProjection_Parameter;
        EffectParameter xWorld_Parameter;
        EffectParameter xWorldViewProjectionParameter;
        EffectParameter xTextureColor_Parameter;
        EffectParameter xTextureNorm_Parameter;
        EffectParameter xTexturePoint_Parameter;
        EffectParameter xGlowThreshold_Parameter;
        EffectParameter xGlowColor_Parameter;
        EffectParameter xLightDir;
        EffectParameter xSineOffset;
        EffectParameter xSineFreq;

        VertexPositionTexture[] _verts;


        /// <summary>
        /// Draws the texture over the quad placed by mWorld, with straight (non-premultiplied)
        /// alpha blending and no depth test, so HUD images layer in call order. It is the only
        /// method here that puts a default rasterizer state back afterward.
        /// </summary>
        public void RenderHudImage(Texture2D texture, Matrix mWorld)
        {
            _effect.CurrentTechnique = _effect.Techniques["Textured"];

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            xWorld_Parameter.SetValue(mWorld);
            xTextureColor_Parameter.SetValue(texture);

            _graphicsDevice.RasterizerState = _rs;

            // Draws the six-vertex list once for each pass of the technique; 2 is the primitive
            // count, not the vertex count.
            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
            _graphicsDevice.RasterizerState = _rs_Def;
        }

        /// <summary>
        /// Draws the StatusBar technique over a rectangle given in top-left-origin screen pixels,
        /// with value passed as the glow threshold. No texture is set here, so any texture the
        /// technique reads keeps the value it last had.
        /// </summary>
        public void RenderInventoryStatusBar(Rectangle screenPos, float value, float transitionAlpha)
        {
            _effect.CurrentTechnique = _effect.Techniques["StatusBar"];

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            // Converts the rectangle to y-up pixel space. With screenHeight 720, Rectangle(100,
            // 600, 200, 20) gives scale (200, 20) and translation (100, 720 - 620 = 100), so the
            // quad covers y 100..120, the same band as screen rows 600..620.
            var mWorld = Matrix.CreateScale(screenPos.Width, screenPos.Height, 1) * Matrix.CreateTranslation(new Vector3(screenPos.Left, GlobalHelpers.screenHeight - screenPos.Bottom, 0));
            xWorld_Parameter.SetValue(mWorld);

            xGlowThreshold_Parameter.SetValue(value);

            _graphicsDevice.RasterizerState = rs_cullNone;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
        }

        /// <summary>
        /// offset feeds sineOffset and value feeds sineFreq; the color reaches the shader as an
        /// RGBA Vector4 with components in 0..1.
        /// </summary>
        public void RenderSineWave(Texture2D texture, Matrix mWorld, float offset, float value, Color color)
        {
            _effect.CurrentTechnique = _effect.Techniques["SineWave"];

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            xWorld_Parameter.SetValue(mWorld);

            xTextureColor_Parameter.SetValue(texture);
            xSineOffset.SetValue(offset);
            xSineFreq.SetValue(value);

            xGlowColor_Parameter.SetValue(color.ToVector4());

            _graphicsDevice.RasterizerState = rs_cullNone;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
        }

        /// <summary>
        /// Same setup as the sine wave draw, but with the Trace technique and value sent as the
        /// glow threshold.
        /// </summary>
        public void RenderTrace(Texture2D texture, Matrix mWorld, float value, Color color, GameTime gameTime)
        {
            _effect.CurrentTechnique = _effect.Techniques["Trace"];

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            xWorld_Parameter.SetValue(mWorld);

            xTextureColor_Parameter.SetValue(texture);
            xGlowThreshold_Parameter.SetValue(value);

            xGlowColor_Parameter.SetValue(color.ToVector4());

            _graphicsDevice.RasterizerState = rs_cullNone;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
        }

        /// <summary>
        /// Uses AlphaBlend, which treats colors as already multiplied by alpha, unlike the
        /// NonPremultiplied state of the other image draws. The glow texture goes into the
        /// xTextureNorm slot, which the normal-map draw also uses.
        /// </summary>
        public void RenderHudGlowImage(Texture2D texture, Texture2D textureGlow, float glowAmount, Color glowColor, Matrix mWorld)
        {
            _effect.CurrentTechnique = _effect.Techniques["TexturedGlow"];

            _graphicsDevice.BlendState = BlendState.AlphaBlend;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            xWorld_Parameter.SetValue(mWorld);

            xTextureColor_Parameter.SetValue(texture);
            xTextureNorm_Parameter.SetValue(textureGlow);
            xGlowThreshold_Parameter.SetValue(glowAmount);

            xGlowColor_Parameter.SetValue(glowColor.ToVector4());

            _graphicsDevice.RasterizerState = rs_cullNone;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
        }

        /// <summary>
        /// LightDir goes to LightDirection. The light and ambient colors are fixed, and they are
        /// looked up by name on every call rather than through cached handles.
        /// </summary>
        public void RenderNormalImage(Texture2D texture, Texture2D textureNormal, Vector3 LightDir, Matrix mWorld)
        {
            _effect.CurrentTechnique = _effect.Techniques["NormalMap"];

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            xView_Parameter.SetValue(_viewMatrix);
            xProjection_Parameter.SetValue(_projectionMatrix);
            xWorld_Parameter.SetValue(mWorld);

            xTextureColor_Parameter.SetValue(texture);
            xTextureNorm_Parameter.SetValue(textureNormal);
            xLightDir.SetValue(LightDir);
            _effect.Parameters["LightColor"].SetValue(new Vector4(0.7f, 0.7f, 0.8f, 1f));
            _effect.Parameters["AmbientColor"].SetValue(new Vector4(1f, 1f, 1f, 1f));

            _graphicsDevice.RasterizerState = rs_cullNone;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _verts, 0, 2);
            }
        }

        /// <summary>
        /// Takes a full world-view-projection matrix instead of the pixel-space view and
        /// projection, so a caller can draw with its own camera, for example into a render target.
        /// It saves the device blend state and puts it back after drawing, but leaves depth testing
        /// off. Only the first pass is applied, and the geometry comes from RenderRect rather than
        /// this class's quad.
        /// </summary>
        public void RenderHudValueBarImage(Texture2D texture, Color glowColor, float value, Matrix mWorldViewProjection)
        {
            BlendState _currentBlendState = _graphicsDevice.BlendState;

            _effect.CurrentTechnique = _effect.Techniques["TexturedValueBar"];

            _graphicsDevice.DepthStencilState = DepthStencilState.None;

            // Compares references with the built-in static state object, so a different object
            // with the same settings still counts as different: it is swapped out and then
            // restored.
            if (_currentBlendState != BlendState.NonPremultiplied)
            {
                _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            }

            xWorldViewProjectionParameter.SetValue(mWorldViewProjection);
            // The texture goes into the xTexturePoint slot, not xTexture.
            xTexturePoint_Parameter.SetValue(texture);
            xGlowThreshold_Parameter.SetValue(value);
            xGlowColor_Parameter.SetValue(glowColor.ToVector4());

            _effect.CurrentTechnique.Passes[0].Apply();

            // draw quad
            Prilerel.Primitive.RenderRect.Draw(GameManager.Game.GraphicsDevice);

            if (_currentBlendState != BlendState.NonPremultiplied)
            {
                _graphicsDevice.BlendState = _currentBlendState;
            }
        }      

    }
}
