/*
 * Wraps a cloned shader effect that draws a clip bar: bullet count, clip size, colours, textures
 * and a texture window are set through properties and methods, then pushed to the shader in
 * OnApply. The colour, texture-window and count setters only store values and raise dirty flags.
 * OnApply uploads each flagged group once and clears its flag, while the world-view-projection
 * matrix is uploaded on every apply. The two textures are the exception and go straight to their
 * parameters when set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
    public class ClipEffect : Effect
    {
        private Vector4 barBorderColor;
        private Vector4 clipBulletColor;
        /// <summary>
        /// Set by either colour setter, cleared once OnApply uploads both colours.
        /// </summary>
        private bool colorDirty;

        private int _clipCount;
        private int _clipMax;
        private bool countsChanged;
        /// <summary>
        /// Set whenever textureOffset or textureScale may differ from what the shader holds.
        /// </summary>
        private bool offsetChanged;

        public Matrix WorldViewProjection
        {
            get { return worldViewProjection; }
            // No dirty flag is needed since OnApply uploads the matrix every time.
            set
            {
                worldViewProjection = value;
            }
        }

        public Vector4 BarBorderColor
        {
            get { return barBorderColor; }
            set
            {
                colorDirty = true;
                barBorderColor = value;
            }
        }

        public Vector4 ClipBulletColor
        {
            get { return clipBulletColor; }
            set
            {
                colorDirty = true;
                clipBulletColor = value;
            }
        }

        /// <summary>
        /// Resets the texture window to full width and a quarter of the height, then picks the row
        /// by clip size. The four Y offsets step by 0.25, so clipMax 10 fails the first test,
        /// passes clipMax &lt;= 12, and gets 0.50357145.
        /// </summary>
        public void SetClipValues(int clipCount, int clipMax)
        {
            textureOffset.X = 0.003125f;
            textureScale.X = 1.0f;
            textureScale.Y = 0.25f;
            _clipMax = clipMax;
            if (clipMax <= 6)
            {
                textureOffset.Y = 0.75357145f;
            }
            else if (clipMax <= 12)
            {
                textureOffset.Y = 0.50357145f;
            }                
            else if (clipMax <= 24)
            {
                textureOffset.Y = 0.25357142f;
            }
            else
            {
                textureOffset.Y = 0.0035714286f;
            }
            // Offset and counts are flagged on every call, so each call re-uploads them on the
            // next apply even when nothing changed.
            offsetChanged = true;

            countsChanged = true;
            if (clipCount != _clipCount)
            {
                countsChanged = true;
                _clipCount = clipCount;
            }
        }

        public void SetOffsetScale(Vector2 offset, Vector2 scale)
        {
            // Flags only a real change; it replaces whatever window SetClipValues chose.
            if (offset != textureOffset || scale != textureScale)
            {
                offsetChanged = true;
                textureOffset = offset;
                textureScale = scale;
            }
        }

        public Texture2D TextureLinear
        {
            get { return textureLinearParam.GetValueTexture2D(); }
            // Set immediately on the parameter, not deferred to OnApply.
            set { textureLinearParam.SetValue(value); }
        }

        public Texture2D TexturePoint
        {
            get { return texturePointParam.GetValueTexture2D(); }
            set { texturePointParam.SetValue(value); }
        }

        // Matrix Effect Parameters
        private EffectParameter textureLinearParam;
        private EffectParameter texturePointParam;
        private EffectParameter worldViewProjectionParam;
        private EffectParameter Color_BarBorderColorParam;
        private EffectParameter Color_ClipBulletColorParam;
        private EffectParameter ClipMaxParam;
        private EffectParameter ClipBulletCountParam;
        private EffectParameter TextureOffsetParam;
        private EffectParameter TextureScaleParam;

        private Matrix worldViewProjection = Matrix.Identity;
        private Vector2 textureOffset = Vector2.Zero;
        private Vector2 textureScale = Vector2.One;

        /// <summary>
        /// Creates a new ClipEffect by cloning
        /// parameter settings from an existing instance.
        /// </summary>
        public ClipEffect(Effect effect)
            : base(effect)
        {
            CacheEffectParameters();
        }

        /// <summary>
        /// Looks up shortcut references to our effect parameters.
        /// </summary>
        private void CacheEffectParameters()
        {
            // The names must match the shader's parameter names exactly, because each lookup is
            // done once here and the fields are used unchecked in OnApply.
            worldViewProjectionParam = Parameters["xWorldViewProjection"];
            textureLinearParam = Parameters["xTextureLinear"];
            texturePointParam = Parameters["xTexturePoint"];
            Color_BarBorderColorParam = Parameters["xColor_BarBorderColor"];
            Color_ClipBulletColorParam = Parameters["xColor_ClipBulletColor"];
            ClipMaxParam = Parameters["xClipMax"];
            ClipBulletCountParam = Parameters["xClipBulletCount"];
            TextureOffsetParam = Parameters["xTextureOffset"];
            TextureScaleParam = Parameters["xTextureScale"];
        }

        /// <summary>
        /// Lazily computes derived parameter values immediately before applying the effect.
        /// </summary>
        protected override void OnApply()
        {
            worldViewProjectionParam.SetValue(worldViewProjection);
            if (colorDirty)
            {
                // only set the values if they have changed.
                Color_BarBorderColorParam.SetValue(barBorderColor);
                Color_ClipBulletColorParam.SetValue(clipBulletColor);
                colorDirty = false;
            }
            if (offsetChanged)
            {
                TextureOffsetParam.SetValue(textureOffset);
                TextureScaleParam.SetValue(textureScale);
                offsetChanged = false;
            }
            if (countsChanged)
            {
                // Each count is packed as (n * 5 + 1) / 255, so a clipMax of 6 becomes 31/255,
                // about 0.1216; values up to 50 stay within 1.0.
                ClipMaxParam.SetValue(((_clipMax * 5) + 1) / 255f);
                ClipBulletCountParam.SetValue(((_clipCount * 5) + 1) / 255f);
                countsChanged = false;
            }
        }
    }
}
