/*
 * Wraps an XNA Model together with its bone transforms, render states and texture, and keeps a
 * static string-keyed registry of models. LoadEffects fills the two shared static effects,
 * LoadContent loads the model and caches the absolute bone transforms, and the remap methods then
 * swap each mesh part's effect for one of those shared effects. Every Render overload sets the
 * blend and depth state and draws each mesh. Two of them drive BasicEffect lighting, and the
 * others feed named shader parameters and pick a technique by UseNorms. Call order matters:
 * LoadContent first, LoadEffects before any remap, and a remap before the parameter-driven Render.
 */
using System;
using System.Collections.Generic;
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive.Animated;
#endregion

namespace Prilerel.Primitive
{
    public class BaseModel
    {
        /// <summary>
        /// Static registry shared by every instance, written by AddModel and read by GetModel.
        /// </summary>
        public static Dictionary<string, BaseModel> m_models = new Dictionary<string, BaseModel>();
        public Model ms_model;
        /// <summary>
        /// Absolute transform per bone, indexed by bone index; it is captured once in LoadContent,
        /// so later bone changes are not picked up.
        /// </summary>
        public Matrix[] ms_transforms;
        public GraphicsDevice m_graphicsDevice;
        public BlendState m_blendState;
        public DepthStencilState m_stencilState;

        public bool UseColor;
        /// <summary>
        /// Material colour per mesh part, in the order remapBot visits the parts.
        /// </summary>
        public Vector4[] ms_colors;
        /// <summary>
        /// Reciprocal of the first mesh's bounding radius, set in LoadContent.
        /// </summary>
        public float ScaleNorm = 1.0f;
        /// <summary>
        /// Shared by every model, so a remap points parts of many models at the same effect
        /// instance.
        /// </summary>
        public static Effect g_colorEffect;
        public static Effect g_skinnedEffect;
        public bool UseNorms = false;
        public Texture2D m_texture;
        public Texture2D m_normTexture;

        public static void LoadEffects(ContentManager content)
        {
            // Reloads only when missing or disposed, so repeated calls reuse the effects already
            // loaded.
            if (BaseModel.g_colorEffect == null || BaseModel.g_colorEffect.IsDisposed)
            {
                g_colorEffect = content.Load<Effect>("Modeleffects");
            }
            if (BaseModel.g_skinnedEffect == null || BaseModel.g_skinnedEffect.IsDisposed)
            {
                var test = content.Load<Effect>(@"ModelShaders\CustomSkinnedCollapsed");
                // Wraps the loaded shader in the custom skinned effect type that remapSkinnedModel
                // casts back to.
                g_skinnedEffect = new CustomSkinnedEffectCollapsed(test);
            }
        }

        public virtual void LoadContent(GraphicsDevice graphicsDevice, ContentManager content, string contentPath, BlendState blendState, DepthStencilState depthStencilState)
        {
            this.ms_model = content.Load<Model>(contentPath);
            // Sized to the bone count so each mesh can index it by ParentBone.Index.
            this.ms_transforms = new Matrix[this.ms_model.Bones.Count];
            // Sized from the first mesh only; remapBot grows the array when other meshes add
            // parts.
            this.ms_colors = new Vector4[this.ms_model.Meshes[0].MeshParts.Count];
            this.ms_model.CopyAbsoluteBoneTransformsTo(this.ms_transforms);
            this.m_graphicsDevice = graphicsDevice;
            this.m_blendState = blendState;
            this.m_stencilState = depthStencilState;
            // Example: a bounding radius of 4 gives 0.25, which scales the model to unit radius.
            this.ScaleNorm = 1.0f / this.ms_model.Meshes[0].BoundingSphere.Radius;
            // The texture comes from the first effect of the first mesh; the two skinned types are
            // tried in order and anything else is read as a BasicEffect.
            if (this.ms_model.Meshes[0].Effects[0] is SkinnedEffect)
            {
                this.m_texture = (this.ms_model.Meshes[0].Effects[0] as SkinnedEffect).Texture;
            }
            else if (this.ms_model.Meshes[0].Effects[0] is CustomSkinnedEffectCollapsed)
            {
                this.m_texture = (this.ms_model.Meshes[0].Effects[0] as CustomSkinnedEffectCollapsed).Texture;
            }else
            {
                this.m_texture = (this.ms_model.Meshes[0].Effects[0] as BasicEffect).Texture;
            }
        }
        public static void AddModel(String key, BaseModel model)
        {
            // Indexer assignment replaces any model already stored under the same key instead of
            // throwing.
            m_models[key] = model;
        }

        public static BaseModel GetModel(String key)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown key.
            return m_models[key];
        }

        public virtual void remapBot()
        {
            // Running index across all meshes, so the colours line up with parts in visit order.
            int count = 0;
            foreach (var m in this.ms_model.Meshes)
            {
                foreach (var p in m.MeshParts)
                {
                    // Keeps each part's material colour before the effect is swapped out, since
                    // the colour would be lost afterwards; ms_colors grows to hold every part.
                    if (count >= this.ms_colors.Length)
                        Array.Resize(ref this.ms_colors, count + 1);
                    // Every part must still hold a BasicEffect here, so remapBot has to run before
                    // any other remap has replaced the effects.
                    this.ms_colors[count++] = new Vector4((p.Effect as BasicEffect).DiffuseColor, (p.Effect as BasicEffect).Alpha);
                    // LoadEffects must already have run so that g_colorEffect is set.
                    p.Effect = g_colorEffect;
                }
            }
            this.UseColor = true;
        }

        public virtual void remapSkinnedModel(Texture2D normalTexture)
        {
            // The normal texture is set on the shared static effect, so it changes every model
            // that uses that effect.
            CustomSkinnedEffectCollapsed skinnedEffect = g_skinnedEffect as CustomSkinnedEffectCollapsed;
            if (normalTexture != null)
                skinnedEffect.TextureNorm = normalTexture;
            foreach (var m in ms_model.Meshes)
            {
                foreach (var p in m.MeshParts)
                {
                    // Parts that held a BasicEffect get the colour effect; every other part gets
                    // the shared skinned effect.
                    if (p.Effect is BasicEffect)
                        p.Effect = BaseModel.g_colorEffect;
                    else
                        p.Effect = skinnedEffect;
                }
            }
        }

        public virtual void remapModel()
        {
            foreach (var m in this.ms_model.Meshes)
            {
                foreach (var p in m.MeshParts)
                {
                    // Each part gets the colour effect whatever it held before; unlike remapBot,
                    // the material colours are not kept.
                    p.Effect = g_colorEffect;
                }
            }
            this.UseColor = true;
        }

        public virtual void remapModelNorms(Texture2D normMap)
        {
            foreach (var m in this.ms_model.Meshes)
            {
                foreach (var p in m.MeshParts)
                {
                    p.Effect = g_colorEffect;
                }
            }
            // Normal map bound by the UseNorms branch of the parameter-driven Render.
            m_normTexture = normMap;
            // Switches that Render to technique 1 and adds the normal-map parameters.
            this.UseNorms = true;
        }

        /// <summary>
        /// Works only while every mesh effect is still a BasicEffect; after a remap to the shader
        /// effects, the foreach cast fails.
        /// </summary>
        public virtual void Render(Matrix mView, Matrix mProjection, Matrix worldMatrix)
        {
            m_graphicsDevice.BlendState = m_blendState;
            m_graphicsDevice.DepthStencilState = m_stencilState;
            foreach (var mesh in this.ms_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.SpecularColor = Microsoft.Xna.Framework.Vector3.Zero;
                    // Applies the bone's absolute transform first, then the caller's world matrix.
                    effect.World = this.ms_transforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = mView;
                    effect.Projection = mProjection;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Has the same BasicEffect requirement and lights the model with one directional light of
        /// the given colour plus a fixed 0.4 grey ambient.
        /// </summary>
        public virtual void Render(Camera camera, Matrix viMatrix, Vector3 lightDir, Color LightColor)
        {
            m_graphicsDevice.BlendState = m_blendState;
            m_graphicsDevice.DepthStencilState = m_stencilState;
            foreach (var mesh in this.ms_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.SpecularColor = Vector3.Zero;
                    effect.DirectionalLight0.Direction = lightDir;
                    effect.DirectionalLight0.DiffuseColor = LightColor.ToVector3();
                    effect.AmbientLightColor = Vector3.One * .4f;
                    effect.World = this.ms_transforms[mesh.ParentBone.Index] * viMatrix;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projectionMatrix;
                }
                mesh.Draw();
            }
        }

        public void Render(Camera camera, Matrix viMatrix, Vector3 sunDir, float sunPower, int level, GameTime gameTime,
            Vector3 headLightDir, Vector3 headLightPos, Vector4 headLightColor, float headLightRadius,
            float bandIntensity, bool fullon, float brightness, Vector4 colorLights)
        {

            // Turns the level into a band colour through GetModelColor, then forwards everything
            // to the Color overload.
            Render(camera, viMatrix, sunDir, sunPower, GetModelColor(level), gameTime,
                headLightDir, headLightPos, headLightColor, headLightRadius,
            bandIntensity, fullon, brightness, colorLights);

        }

        public virtual void Render(Camera camera, Matrix viMatrix, Vector3 sunDir, float sunPower,
            Color bandColor, GameTime gameTime,
            Vector3 headLightDir, Vector3 headLightPos, Vector4 headLightColor, float headLightRadius,
            float bandIntensity, bool fullon, float brightness, Vector4 colorLights)
        {

            m_graphicsDevice.BlendState = m_blendState;
            m_graphicsDevice.DepthStencilState = m_stencilState;


            // Band pulse: when fullon is set the scale is intensity × 1.2. Otherwise it is
            // |sin(t)| × intensity with a floor of 0.2, repeating every π seconds. Example: with
            // intensity 1, t = 0.52 s gives about 0.5 and t = 0 gives 0.2. With intensity 0.1 the
            // floor always wins, so the band stays at a steady 0.2.
            bandColor *= (fullon ? (bandIntensity * 1.2f) : (float)Math.Max(Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 1.0)) * bandIntensity, 0.2));


            // Both branches need every mesh effect to declare these named parameters, so a remap
            // must have replaced the original effects first.
            if (UseNorms == true)
            {

                foreach (var mesh in this.ms_model.Meshes)
                {
                    foreach (var effect in mesh.Effects)
                    {

                        effect.Parameters["xWorld"].SetValue(this.ms_transforms[mesh.ParentBone.Index] * viMatrix);
                        effect.Parameters["xView"].SetValue(camera.viewMatrix);
                        effect.Parameters["xProjection"].SetValue(camera.projectionMatrix);
                        effect.Parameters["xColor"].SetValue(bandColor.ToVector4());
                        effect.Parameters["xTexture"].SetValue(this.m_texture);

                        // Only this branch binds the normal map and the eye position.
                        effect.Parameters["xTextureNormal"].SetValue(this.m_normTexture);
                        effect.Parameters["xSunDir"].SetValue(sunDir);
                        effect.Parameters["xSunPower"].SetValue(sunPower);
                        effect.Parameters["xLightPos"].SetValue(headLightPos);
                        effect.Parameters["xLightDir"].SetValue(headLightDir);
                        effect.Parameters["xLightColor"].SetValue(headLightColor);
                        effect.Parameters["xLightRadius"].SetValue(headLightRadius);
                        effect.Parameters["xBrightness"].SetValue(brightness);
                        effect.Parameters["xAmbientColor"].SetValue(colorLights);
                        effect.Parameters["xEyePosition"].SetValue(Vector3.Zero);

                        // Technique 1 serves the normal-mapped path and technique 0 the plain one,
                        // so the order of techniques in the effect must match.
                        effect.CurrentTechnique = effect.Techniques[1];
                    }
                    mesh.Draw();
                }

            }
            else
            {
                foreach (var mesh in this.ms_model.Meshes)
                {
                    foreach (var effect in mesh.Effects)
                    {
                        effect.Parameters["xWorld"].SetValue(this.ms_transforms[mesh.ParentBone.Index] * viMatrix);
                        effect.Parameters["xView"].SetValue(camera.viewMatrix);
                        effect.Parameters["xProjection"].SetValue(camera.projectionMatrix);
                        effect.Parameters["xColor"].SetValue(bandColor.ToVector4());
                        effect.Parameters["xTexture"].SetValue(this.m_texture);
                        effect.Parameters["xSunDir"].SetValue(sunDir);
                        effect.Parameters["xSunPower"].SetValue(sunPower);
                        effect.Parameters["xLightPos"].SetValue(headLightPos);
                        effect.Parameters["xLightDir"].SetValue(headLightDir);
                        effect.Parameters["xLightColor"].SetValue(headLightColor);
                        effect.Parameters["xLightRadius"].SetValue(headLightRadius);
                        effect.Parameters["xBrightness"].SetValue(brightness);
                        effect.Parameters["xAmbientColor"].SetValue(colorLights);

                        effect.CurrentTechnique = effect.Techniques[0];

                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Blue maps to green and Mid to dark red; any other level, Red included, keeps the dark
        /// blue default.
        /// </summary>
        public virtual Color GetModelColor(int level)
        {
            var result = Color.DarkBlue; //blue bots default
            switch (level)
            {
                case (int)GridPosition.Blue:
                    result = Color.Green;
                    break;
                case (int)GridPosition.Mid:
                    result = Color.DarkRed;
                    break;
                case (int)GridPosition.Red:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Empty in the base class.
        /// </summary>
        protected virtual void BuildBounds()
        {
        }

        /// <summary>
        /// The base version reports no hit and leaves the ref arguments unchanged.
        /// </summary>
        public virtual bool Intersect(Ray ray, Matrix world, float rayLength, ref Vector3 hitPoint, ref Vector3 hitNormal, bool exact, ref BoneIntersectSphere.HitLocation hitLocaiton)
        {
            return false;
        }

        /// <summary>
        /// The base version draws nothing; the Render overloads are the drawing path in this class.
        /// </summary>
        public virtual void Draw(Camera camera, Matrix world, Vector3 lightDir, float lightPower, Vector3 headLightDir, Vector3 headLightPos, Vector4 lightColor, float lightRadius, Vector4 ambientColor, float gameBrightness)
        {

        }
    }
}
