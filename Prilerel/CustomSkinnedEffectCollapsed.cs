using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaVector4 = Microsoft.Xna.Framework.Vector4;

namespace Prilerel
{
    /// <summary>
    /// Custom skinning effect to render Prilerel mobs.
    /// </summary>
    public class CustomSkinnedEffectCollapsed : Effect, IEffectMatrices
    {
        /// <summary>
        /// Upper bound enforced by SetBoneTransforms and GetBoneTransforms; the Bones array in the
        /// shader must hold at least this many matrices or SetValue on bonesParam fails.
        /// </summary>
        public const int MaxBones = 72;

        EffectParameter textureParam;
        EffectParameter textureNormParam;
        EffectParameter worldParam;
        EffectParameter worldViewProjParam;
        EffectParameter eyePositionParam;
        EffectParameter bonesParam;

        EffectParameter sunDirectionParam;
        EffectParameter sunPowerParam;
        EffectParameter brightnessParameter;
        EffectParameter lightDirectionParameter;
        EffectParameter lightPositionParameter;
        EffectParameter lightColorParameter;
        EffectParameter lightRadiusParameter;
        EffectParameter ambientColorParameter;

        Matrix world = Matrix.Identity;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;
        Matrix worldView;
        int weightsPerVertex = 4;
        Vector3 eyePosition;

        Vector3 sunDirection;
        float sunPower;
        float brightness;
        Vector3 lightDirection;
        Vector3 lightPosition;
        Vector4 lightColor;
        float lightRadius;
        Vector4 ambientColor;

        /// <summary>
        /// Starts as All so the first OnApply pushes every derived parameter, even if no property
        /// was ever assigned.
        /// </summary>
        EffectDirtyFlags dirtyFlags = EffectDirtyFlags.All;


        #region Properties


        /// <summary>
        /// Gets or sets the world matrix.
        /// </summary>
        public Matrix World
        {
            get { return world; }
            set
            {
                world = value;
                // Changing world invalidates both the raw World parameter used for lighting and
                // the combined world-view-projection matrix.
                dirtyFlags |= EffectDirtyFlags.World | EffectDirtyFlags.WorldViewProj;
            }
        }

        /// <summary>
        /// Gets or sets the view matrix.
        /// </summary>
        public Matrix View
        {
            get { return view; }
            set
            {
                view = value;
                // View only feeds the combined matrix and the eye position flag; the World
                // parameter itself is left alone.
                dirtyFlags |= EffectDirtyFlags.WorldViewProj | EffectDirtyFlags.EyePosition;
            }
        }

        /// <summary>
        /// Gets or sets the projection matrix.
        /// </summary>
        public Matrix Projection
        {
            get { return projection; }
            set
            {
                projection = value;
                dirtyFlags |= EffectDirtyFlags.WorldViewProj;
            }
        }
        public Vector3 EyePosition
        {
            get { return eyePosition; }
            set
            {
                // Only setters guarded by an inequality check skip redundant uploads; World, View
                // and Projection always mark dirty even when the value is unchanged.
                if (eyePosition != value)
                {
                    eyePosition = value;
                    // Setting the eye position marks World and WorldViewProj, not EyePosition, so
                    // a new eye position reaches the shader only after a View assignment also sets
                    // the EyePosition flag.
                    dirtyFlags |= EffectDirtyFlags.World | EffectDirtyFlags.WorldViewProj;
                }
            }
        }

        /// <summary>
        /// Gets or sets the directional sun light direction.
        /// </summary>
        public Vector3 SunDirection
        {
            get { return sunDirection; }
            set
            {
                // Sun direction, sun power, brightness and ambient color share the Sun flag, so
                // changing any one re-uploads all four together in OnApply.
                if (sunDirection != value) { sunDirection = value; dirtyFlags |= EffectDirtyFlags.Sun; }
            }
        }

        /// <summary>
        /// Gets or sets the directional sun light power.
        /// </summary>
        public float SunPower
        {
            get { return sunPower; }
            set
            {
                if (sunPower != value) { sunPower = value; dirtyFlags |= EffectDirtyFlags.Sun; }
            }
        }

        /// <summary>
        /// Gets or sets the directional sun light brightness.
        /// </summary>
        public float Brightness
        {
            get { return brightness; }
            set
            {
                if (brightness != value) { brightness = value; dirtyFlags |= EffectDirtyFlags.Sun; }
            }
        }

        /// <summary>
        /// Gets or sets the directional ambient color.
        /// </summary>
        public Vector4 AmbientColor
        {
            get { return ambientColor; }
            set
            {
                if (ambientColor != value) { ambientColor = value; dirtyFlags |= EffectDirtyFlags.Sun; }
            }
        }

        /// <summary>
        /// Gets current head light direction parameter.
        /// </summary>
        public Vector3 LightDirection
        {
            get { return lightDirection; }
            set
            {
                // The four head light values share one flag and are uploaded as a group in
                // OnApply.
                if (lightDirection != value) { lightDirection = value; dirtyFlags |= EffectDirtyFlags.HeadLight; }
            }
        }

        /// <summary>
        /// Gets current head light position parameter.
        /// </summary>
        public Vector3 LightPosition
        {
            get { return lightPosition; }
            set
            {
                if (lightPosition != value) { lightPosition = value; dirtyFlags |= EffectDirtyFlags.HeadLight; }
            }
        }

        /// <summary>
        /// Gets current head light color parameter.
        /// </summary>
        public Vector4 LightColor
        {
            get { return lightColor; }
            set
            {
                if (lightColor != value) { lightColor = value; dirtyFlags |= EffectDirtyFlags.HeadLight; }
            }
        }

        /// <summary>
        /// Gets current head light radius parameter.
        /// </summary>
        public float LightRadius
        {
            get { return lightRadius; }
            set
            {
                if (lightRadius != value) { lightRadius = value; dirtyFlags |= EffectDirtyFlags.HeadLight; }
            }
        }

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture2D Texture
        {
            // Texture values live only in the effect parameter, not in a field, so they are copied
            // by the base Effect clone rather than by the clone constructor.
            get { return textureParam.GetValueTexture2D(); }
            set { textureParam.SetValue(value); }
        }

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture2D TextureNorm
        {
            get { return textureNormParam.GetValueTexture2D(); }
            set { textureNormParam.SetValue(value); }
        }


        /// <summary>
        /// Gets or sets the number of skinning weights included with each vertex.
        /// Only four weights per vertex are supported.
        /// </summary>
        public int WeightsPerVertex
        {
            get { return weightsPerVertex; }

            set
            {
                // Only 4 is accepted; any other count throws and leaves the stored value
                // unchanged.
                if (value != 4)
                    throw new ArgumentOutOfRangeException("value");

                weightsPerVertex = value;
            }
        }


        #endregion


        /// <summary>
        /// Sets an array of skinning bone transform matrices.
        /// </summary>
        public void SetBoneTransforms(Matrix[] boneTransforms)
        {
            // An empty array is rejected with the same exception type as null.
            if (boneTransforms == null || boneTransforms.Length == 0)
                throw new ArgumentNullException("boneTransforms");

            // More than MaxBones matrices would overrun the shader array, so the call throws
            // before anything is uploaded.
            if (boneTransforms.Length > MaxBones)
                throw new ArgumentException();

            bonesParam.SetValue(boneTransforms);
        }


        /// <summary>
        /// Gets a copy of the current skinning bone transform matrices.
        /// </summary>
        public Matrix[] GetBoneTransforms(int count)
        {
            if (count <= 0 || count > MaxBones)
                throw new ArgumentOutOfRangeException("count");

            // Reads back only the first count matrices, which may include identity defaults if
            // fewer bones were set.
            Matrix[] bones = bonesParam.GetValueMatrixArray(count);

            // M44 is forced to 1 on each returned matrix, so the fourth column coming back from
            // the parameter is not trusted as stored.
            for(int i = 0; i < bones.Length; i++)
                bones[i].M44 = 1.0f;

            return bones;
        }


        /// <summary>
        /// Creates a new SkinnedEffect with default parameter settings.
        /// </summary>
        public CustomSkinnedEffectCollapsed(Effect effect)
            : base(effect)
        {
            // Parameters must be cached before SetBoneTransforms, which writes through bonesParam.
            CacheEffectParameters();

            // Every bone slot is filled with identity so a mesh drawn before real transforms are
            // set renders undeformed.
            Matrix[] bones = new Matrix[MaxBones];
            for(int i = 0; i < MaxBones; i++)
                bones[i] = Matrix.Identity;
            SetBoneTransforms(bones);
        }


        /// <summary>
        /// Creates a new SkinnedEffect by cloning parameter settings from an existing instance.
        /// </summary>
        protected CustomSkinnedEffectCollapsed(CustomSkinnedEffectCollapsed cloneSource)
            : base(cloneSource)
        {
            // The clone caches handles into its own parameter collection; sharing the source's
            // handles would write into the source effect.
            CacheEffectParameters();

            world = cloneSource.world;
            view = cloneSource.view;
            projection = cloneSource.projection;
            weightsPerVertex = cloneSource.weightsPerVertex;
            // dirtyFlags is not copied, so the clone keeps its All default and re-uploads every
            // derived value on its first apply.
            eyePosition = cloneSource.EyePosition;

            sunDirection = cloneSource.sunDirection;
            sunPower = cloneSource.sunPower;
            brightness = cloneSource.brightness;
            lightDirection = cloneSource.lightDirection;
            lightPosition = cloneSource.lightPosition;
            lightColor = cloneSource.lightColor;
            lightRadius = cloneSource.lightRadius;
            ambientColor = cloneSource.ambientColor;
        }

        /// <summary>
        /// Creates a clone of the current Effect instance.
        /// </summary>
        public override Effect Clone() {
            return new CustomSkinnedEffectCollapsed(this);
        }


        /// <summary>
        /// Looks up shortcut references to our effect parameters.
        /// </summary>
        private void CacheEffectParameters()
        {
            // Each lookup yields null if the compiled effect lacks that name, and the setters that
            // use it then fail on first use.
            textureParam = Parameters["Texture"];
            textureNormParam = Parameters["TextureNorm"];

            worldParam = Parameters["World"];
            worldViewProjParam = Parameters["WorldViewProj"];
            eyePositionParam = Parameters["xEyePosition"];

            bonesParam = Parameters["Bones"];

            sunDirectionParam = Parameters["xSunDir"];
            sunPowerParam = Parameters["xSunPower"];
            brightnessParameter = Parameters["xBrightness"];
            lightDirectionParameter = Parameters["xLightDir"];
            lightPositionParameter = Parameters["xLightPos"];
            lightColorParameter = Parameters["xLightColor"];
            lightRadiusParameter = Parameters["xLightRadius"];
            ambientColorParameter = Parameters["xAmbientColor"];
        }


        /// <summary>
        /// Lazily computes derived parameter values immediately before applying the effect.
        /// </summary>
        protected override void OnApply()
        {
            // Recompute the world+view+projection matrix?
            dirtyFlags = SetWorldViewProj(dirtyFlags, ref world, ref view, ref projection, ref worldView, worldViewProjParam);

            // Recompute the world or eye parameters?
            dirtyFlags = SetLightingMatrices(dirtyFlags, ref world, ref view, worldParam, eyePositionParam);

            // sun
            if ((dirtyFlags & EffectDirtyFlags.Sun) != 0)
            {
                // The SunDirection, SunPower, Brightness and AmbientColor properties return the
                // same values as their backing fields.
                sunDirectionParam.SetValue(SunDirection);
                sunPowerParam.SetValue(SunPower);
                brightnessParameter.SetValue(Brightness);
                ambientColorParameter.SetValue(AmbientColor);
                dirtyFlags &= ~EffectDirtyFlags.Sun;
            }

            // headlight
            if ((dirtyFlags & EffectDirtyFlags.HeadLight) != 0)
            {
                lightDirectionParameter.SetValue(LightDirection);
                lightPositionParameter.SetValue(LightPosition);
                lightColorParameter.SetValue(LightColor);
                lightRadiusParameter.SetValue(LightRadius);
                dirtyFlags &= ~EffectDirtyFlags.HeadLight;
            }
        }


        /// <summary>
        /// Helper for computing the world+view+projection matrix.
        /// </summary>
        public virtual EffectDirtyFlags SetWorldViewProj(EffectDirtyFlags dirtyFlags,
                                                         ref Matrix world, ref Matrix view, ref Matrix projection,
                                                         ref Matrix worldView,
                                                         EffectParameter worldViewProjParam)
        {
            // worldView is written back through ref as a side effect, so the cached world-view
            // matrix is refreshed only when this flag is set.
            if ((dirtyFlags & EffectDirtyFlags.WorldViewProj) != 0)
            {
                // Row-vector order for XNA: world, then view, then projection. For example, an
                // object translated by world is then moved into camera space by view.
                Matrix.Multiply(ref world, ref view, out worldView);

                Matrix worldViewProj;
                Matrix.Multiply(ref worldView, ref projection, out worldViewProj);
                worldViewProjParam.SetValue(worldViewProj);

                dirtyFlags &= ~EffectDirtyFlags.WorldViewProj;
            }

            return dirtyFlags;
        }


        /// <summary>
        /// Helper for recomputing the world and eye position parameters.
        /// </summary>
        public virtual EffectDirtyFlags SetLightingMatrices(EffectDirtyFlags dirtyFlags,
                                                            ref Matrix world, ref Matrix view,
                                                            EffectParameter worldParam, EffectParameter eyePositionParam)
        {
            // World
            if ((dirtyFlags & EffectDirtyFlags.World) != 0)
            {
                worldParam.SetValue(world);
                dirtyFlags &= ~EffectDirtyFlags.World;
            }

            if ((dirtyFlags & EffectDirtyFlags.EyePosition) != 0)
            {
                // Uploads the stored EyePosition property as given; it is not derived from the
                // view matrix here.
                eyePositionParam.SetValue(EyePosition);
                dirtyFlags &= ~EffectDirtyFlags.EyePosition;
            }

            return dirtyFlags;
        }
    }
}
