/*
 * Draws the voxel world and its effects through one shader effect: opaque and glass terrain
 * chunks, animated and single voxel cubes, glow cubes, a weapon beam cylinder and minimap chunks.
 * SetVoxEffect picks a subclass from the texture sheet style and stores it in the static
 * EffectsHelper. The subclass constructor loads the effect and sampler states, then Init loads
 * textures and caches parameter handles, and Init must come second because it reads _Effect. Each
 * render method picks a technique, sets device blend, depth and sampler state and the shared
 * parameters, then applies passes per object. Parameter values persist on the effect between
 * calls, so a method that skips a parameter draws with whatever the last call left there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;

namespace Prilerel.World
{
    public class EffectVoxMap
    {
        /// <summary>
        /// Taken from the game in the constructor; every blend, depth and sampler change below goes
        /// to this device.
        /// </summary>
        protected GraphicsDevice _graphicsDevice;
        /// <summary>
        /// Assigned only by subclass constructors; base Init reads its Parameters, so it must
        /// already be set when Init runs.
        /// </summary>
        protected Effect _Effect;

        /// <summary>
        /// Handles cached by Init so each frame sets values without looking names up again.
        /// </summary>
        protected EffectParameter xViewProjection_Parameter;
        protected EffectParameter xWorld_Parameter;
        protected EffectParameter xTexture;
        protected EffectParameter xTextureCylinder;

        /// <summary>
        /// Glow cube parameters, set only by RenderGlowCube and RenderGlowCubes.
        /// </summary>
        protected EffectParameter xGlowRetical_Parameter;
        protected EffectParameter xGlowFace_Parameter;
        protected EffectParameter xCornerInColor_Parameter;
        protected EffectParameter xCenterOutColor_Parameter;
        protected EffectParameter xCrackColor_Parameter;

        /// <summary>
        /// Beam parameters, set only by RenderWeaponCylinder.
        /// </summary>
        protected EffectParameter xBeamColor_Parameter;
        protected EffectParameter xBeamPulseColor_Parameter;
        protected EffectParameter xBeamPointing_Parameter;
        protected EffectParameter xBeamPulseInnerColor_Parameter;
        protected EffectParameter xBeamPulsePosition_Parameter;
        protected EffectParameter xBeamPulseLength_Parameter;

        /// <summary>
        /// Lighting parameters shared by the chunk and cube render methods.
        /// </summary>
        protected EffectParameter xSunLight_Parameter;
        protected EffectParameter xSunPos_Parameter;
        protected EffectParameter xLightPos_Parameter;
        protected EffectParameter xLightDir_Parameter;
        protected EffectParameter xLightColor_Parameter;
        protected EffectParameter xLightRadius_Parameter;
        protected EffectParameter xBrightness_Parameter;

        /// <summary>
        /// _samp is bound to sampler slot 0 while chunks draw, and _sampReset, a default-state
        /// sampler, is put back afterwards so later drawing does not inherit the anisotropy and mip
        /// bias.
        /// </summary>
        protected SamplerState _samp;
        protected SamplerState _sampReset;
        protected Texture2D _blockTextures;

        /// <summary>
        /// Loaded by each subclass Init; the glow and beam methods bind them directly instead of
        /// going through the SetTextures hooks.
        /// </summary>
        protected Texture2D _glowCubeTexture;
        protected Texture2D _plasmaBeamTexture;

        /// <summary>
        /// The active renderer, replaced on each SetVoxEffect call that matches a handled style.
        /// </summary>
        public static EffectVoxMap EffectsHelper = null;

        /// <summary>
        /// Ordinary source-alpha over inverse-source-alpha blending for both colour and alpha, used
        /// by the glow cube methods in place of NonPremultiplied.
        /// </summary>
        protected static BlendState BlendGlowCube = new BlendState()
        {
            ColorSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            ColorBlendFunction = BlendFunction.Add,
            AlphaSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
            AlphaBlendFunction = BlendFunction.Add
        };

        /// <summary>
        /// Constructs the subclass for the sheet style and then calls Init on it, keeping the
        /// required constructor-then-Init order.
        /// </summary>
        public static void SetVoxEffect(Game xnaGame, VETTextureSheetDef def)
        {
            switch (def.Style)
            {
                case VETTextureSheetDef.SheetStyle.COLOR62:
                    EffectsHelper = new EffectVoxMap_Color62(xnaGame);
                    EffectsHelper.Init(xnaGame);
                    break;
                case VETTextureSheetDef.SheetStyle.NORMAL_ALIGNED:
                    EffectsHelper = new EffectVoxMap_Normal_Aligned(xnaGame);
                    EffectsHelper.Init(xnaGame);
                    break;
                case VETTextureSheetDef.SheetStyle.NORMAL_UNALIGNED:
                    EffectsHelper = new EffectVoxMap_Normal(xnaGame);
                    EffectsHelper.Init(xnaGame);
                    break;
                // COLOR126 and unknown styles create nothing, so EffectsHelper keeps its previous
                // value, or stays null if none was ever set.
                case VETTextureSheetDef.SheetStyle.COLOR126:
                default:
                    break;
            }
        }

        /// <summary>
        /// Only stores the device; the subclass constructor body runs after this and loads the
        /// effect and samplers.
        /// </summary>
        public EffectVoxMap(Game xnaGame)
        {
            _graphicsDevice = xnaGame.GraphicsDevice;
        }

        /// <summary>
        /// Subclasses load their textures and any extra parameters, then call this to cache the
        /// handles common to all three effects.
        /// </summary>
        public virtual void Init(Game xnaGame)
        {
            EffectParameterCollection paramaters = _Effect.Parameters;

            xViewProjection_Parameter = paramaters["xViewProjection"];
            xWorld_Parameter = paramaters["xWorld"];
                
            xTexture = paramaters["xTexture"];
            xTextureCylinder = paramaters["xTextureCylinder"];

            xSunLight_Parameter = paramaters["xSunLight"];
            xSunPos_Parameter = paramaters["xSunPos"];
            xLightPos_Parameter = paramaters["xLightPos"];
            xLightDir_Parameter = paramaters["xLightDir"];
            xLightColor_Parameter = paramaters["xLightColor"];
            xLightRadius_Parameter = paramaters["xLightRadius"];
            xBrightness_Parameter = paramaters["xBrightness"];

            xGlowRetical_Parameter = paramaters["xGlowRetical"];
            xGlowFace_Parameter = paramaters["xGlowFace"];
            xCornerInColor_Parameter = paramaters["xCornerInColor"];
            xCenterOutColor_Parameter = paramaters["xCenterOutColor"];
            xCrackColor_Parameter = paramaters["xCrackColor"];

            xBeamColor_Parameter = paramaters["xBeamColor"];
            xBeamPulseColor_Parameter = paramaters["xBeamPulseColor"];
            xBeamPulseInnerColor_Parameter = paramaters["xBeamPulseInnerColor"];
            xBeamPointing_Parameter = paramaters["xBeamPointing"];
            xBeamPulsePosition_Parameter = paramaters["xBeamPulsePosition"];
            xBeamPulseLength_Parameter = paramaters["xBeamPulseLength"];
        }

        /// <summary>
        /// Hooks with empty bodies; each subclass names its opaque technique and binds its block
        /// textures here.
        /// </summary>
        protected virtual void SetTechnique() { }
        protected virtual void SetTextures() { }

        /// <summary>
        /// Separate hooks for glass, since glass uses another technique and, in the normal-mapped
        /// subclasses, binds only the colour texture.
        /// </summary>
        protected virtual void SetGlassTechnique() { }
        protected virtual void SetGlassTextures() { }

        #region Render Voxel Chunks
        /// <summary>
        /// Draws opaque chunk geometry in list order. Lighting is set once for the whole list, and
        /// then each chunk is skipped if it has no face buffer or lies wholly outside the frustum;
        /// otherwise it is translated relative to the camera and drawn once per pass.
        /// </summary>
        public void RenderVChunks(Camera camera, RenderList chunks, Vector3 personalDown, float sunLight, float brightness, Vector4 lightColor, float lightRadius, Vector3 sunDir, Frustrum drawFrustrum)
        {
            SetTechnique();
            SetTextures();

            // Set before any chunk draws and restored after the loop.
            _graphicsDevice.SamplerStates[0] = _samp;
            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            xSunLight_Parameter.SetValue(sunLight);

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            // For before the player has geared up, this gives a bil bit of light to the user
            xLightPos_Parameter.SetValue(Vector3.Transform(new Vector3(0f, 0.1f, 0f), camera.cameraRotation));


            // Create a personal best direction
            xLightDir_Parameter.SetValue(Vector3.Normalize(camera.LookVector + personalDown * 0.2f));

            // sunDir is a struct copy, so forcing Y positive changes only the value sent to the
            // shader. For example (0.3, -0.8, 0.5) becomes (0.3, 0.8, 0.5), which keeps the sun
            // above the horizon.
            sunDir.Y = Math.Abs(sunDir.Y);
            xSunPos_Parameter.SetValue(sunDir);
            xLightColor_Parameter.SetValue(lightColor);
            xLightRadius_Parameter.SetValue(lightRadius);
            xBrightness_Parameter.SetValue(brightness);


            // One box is reused for every chunk, sized as a 16-unit cube from the chunk's
            // Position. For example, a chunk at (32,0,16) with the camera at (40,5,20) gives Min
            // (-8,-5,-4) and Max (8,11,12), so the frustum test works in camera-relative space.
            BoundingBox box = new BoundingBox();
            Vector3 voxBBSize = new Vector3(16f, 16f, 16f);

            // _position is used as the count of valid entries in _renderList.
            for (int x = 0; x < chunks._position; x++)
            {
                // Chunks without opaque faces are skipped before the cull test costs anything.
                if (chunks._renderList[x].renderIndexFaceBuffer == null) continue;

                box.Min = chunks._renderList[x].Position - camera.position;
                box.Max = box.Min + voxBBSize;

                // Only boxes wholly outside are culled; partly visible chunks are still drawn.
                if (drawFrustrum.CullTest(box) == Frustrum.CullResult.TotallyOutside) continue;


                // Subtracting the camera position keeps the world translation small, matching the
                // camera-relative cull box above.
                xWorld_Parameter.SetValue(Matrix.CreateTranslation(chunks._renderList[x].Position - camera.position));

                // The chunk is drawn once for each pass in the current technique.
                foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    chunks._renderList[x].Draw(_graphicsDevice);
                }
            }
            // Restores the default sampler so other drawing does not inherit _samp.
            _graphicsDevice.SamplerStates[0] = _sampReset;
        }
        #endregion

        #region RenderVoxGlassChunks
        /// <summary>
        /// Draws glass chunk geometry with the same lighting setup as RenderVChunks, but reads
        /// depth without writing it and walks the list from last to first. Because depth is only
        /// read, glass behind opaque chunks is hidden only if the opaque chunks have already
        /// written depth this frame.
        /// </summary>
        public void RenderGlassVChunks(Camera camera, RenderList chunks, Vector3 personalDown, float sunLight, float brightness, Vector4 lightColor, float lightRadius, Vector3 lightDir, Frustrum drawFrustrum)
        {
            SetGlassTechnique();
            SetGlassTextures();

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            // Depth is read but not written, so overlapping glass faces all blend instead of
            // hiding each other.
            _graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            xSunLight_Parameter.SetValue(sunLight);

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            // For before the player has geared up, this gives a bil bit of light to the user
            xLightPos_Parameter.SetValue(Vector3.Transform(new Vector3(0f, 0.1f, 0f), camera.cameraRotation));
            
            // Create a personal best direction
            xLightDir_Parameter.SetValue(Vector3.Normalize(camera.LookVector + personalDown * 0.2f));

            // Same sign fold as the opaque pass, applied to the copy passed in as lightDir.
            lightDir.Y = Math.Abs(lightDir.Y);
            xSunPos_Parameter.SetValue(lightDir);
            xLightColor_Parameter.SetValue(lightColor);
            xLightRadius_Parameter.SetValue(lightRadius);
            xBrightness_Parameter.SetValue(brightness);


            BoundingBox box = new BoundingBox();
            Vector3 voxBBSize = new Vector3(16f, 16f, 16f);

            // Runs from the last entry to the first, the reverse of the opaque loop.
            for (int x = chunks._position - 1; x >= 0; x--)
            {
                if (chunks._renderList[x].renderIndexFaceBufferGlass == null) continue;

                box.Min = chunks._renderList[x].Position - camera.position;
                box.Max = box.Min + voxBBSize;

                if (drawFrustrum.CullTest(box) == Frustrum.CullResult.TotallyOutside) continue;

                
                xWorld_Parameter.SetValue(Matrix.CreateTranslation(chunks._renderList[x].Position - camera.position));
                foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    chunks._renderList[x].DrawGlass(_graphicsDevice);
                }
            }
            // Depth writing is restored; sampler slot 0 is not touched by this method.
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
        #endregion

        #region RenderVoxelCubes

        /// <summary>
        /// Draws the animated voxel cube set only when VoxelCube_Animate reports it is ready. Only
        /// the technique, textures, sun light and view-projection are set here; world matrices are
        /// left to RenderSet through the passed handle, and xSunPos and the other lights keep their
        /// last values.
        /// </summary>
        public void RenderVoxelCubes(Matrix mView, Matrix mProjection, Vector3 cameraPosition)
        {
            if (!VoxelCube_Animate.RenderReady) return;

            SetTechnique();
            SetTextures();

            // A fixed light level replaces the world sun level passed to the chunk methods.
            xSunLight_Parameter.SetValue(0.9f);
         
            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(mView, mProjection));

            VoxelCube_Animate.RenderSet(xWorld_Parameter, _Effect.CurrentTechnique, cameraPosition, _graphicsDevice);
        }

        /// <summary>
        /// Glass version of RenderVoxelCubes; unlike glass chunks it keeps the Default depth state,
        /// so these glass faces do write depth.
        /// </summary>
        public void RenderVoxelCubesGlass(Matrix mView, Matrix mProjection, Vector3 cameraPosition)
        {
            if (!VoxelCube_Animate.RenderReady) return;

            SetGlassTechnique();
            SetGlassTextures();

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            xSunLight_Parameter.SetValue(0.9f);

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(mView, mProjection));

            VoxelCube_Animate.RenderSetGlass(xWorld_Parameter, _Effect.CurrentTechnique, cameraPosition, _graphicsDevice);
        }
        #endregion

        #region RenderVoxelCube
        /// <summary>
        /// Draws one voxel cube of the given type with a caller-supplied world matrix and applies
        /// only the first pass. The light direction is voxLightPos turned about Y by
        /// -lightRotation. For lightRotation = π/2 the vector (0, 0.447, 0.894) becomes about
        /// (-0.894, 0.447, 0).
        /// </summary>
        public void RenderVoxelCube(Camera camera, Matrix world, byte voxelType, float lightRotation)
        {
            SetTechnique();
            SetTextures();


            // A zero rotation skips building the matrix and sends the fixed direction unchanged,
            // which is the same result.
            if (lightRotation != 0)
            {
                Vector3 result = Vector3.Transform(voxLightPos, Matrix.CreateRotationY(-lightRotation));
                xSunPos_Parameter.SetValue(result);
            }
            else
            {
                xSunPos_Parameter.SetValue(voxLightPos);
            }

            xSunLight_Parameter.SetValue(0.9f);

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xWorld_Parameter.SetValue(world);
            // Only pass 0 is applied here, while the glass version below loops over every pass.
            _Effect.CurrentTechnique.Passes[0].Apply();
            // voxelType is used directly as the index into VoxelCube.VoxelCubes.
            VoxelCube.VoxelCubes[voxelType].Draw(_graphicsDevice);

        }

        public void RenderVoxelCubeGlass(Camera camera, Matrix world, byte voxelType, float lightRotation)
        {
            SetGlassTechnique();
            SetGlassTextures();

            if (lightRotation != 0)
            {
                Vector3 result = Vector3.Transform(voxLightPos, Matrix.CreateRotationY(-lightRotation));
                xSunPos_Parameter.SetValue(result);
            }
            else
            {
                xSunPos_Parameter.SetValue(voxLightPos);
            }
            // The glass cube gets a higher light level, 1.75, than the 0.9 used for opaque cubes.
            xSunLight_Parameter.SetValue(1.75f);

            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xWorld_Parameter.SetValue(world);

            foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                VoxelCube.VoxelCubes[voxelType].Draw(_graphicsDevice);
            }
        }
        #endregion

        #region RenderGlowCube
        /// <summary>
        /// Draws one glow cube. A faceVector with X equal to 2 selects the all-faces technique with
        /// read-only depth; any other value uses GlowTextured with depth writes, and the vector is
        /// also passed to the shader as xGlowFace.
        /// </summary>
        public void RenderGlowCube(Camera camera, GlowCube glowCube, float scale, Vector3 faceVector, Vector4 reticalColor, Vector4 edgeColor, Vector4 centerColor, Vector4 crackColor)
        {
            _graphicsDevice.BlendState = BlendGlowCube;

            if (faceVector.X == 2)
            {
                _graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                _Effect.CurrentTechnique = _Effect.Techniques["GlowTexturedAllFaces"];

            }
            else
            {
                _graphicsDevice.DepthStencilState = DepthStencilState.Default;
                _Effect.CurrentTechnique = _Effect.Techniques["GlowTextured"];
            }

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xTexture.SetValue(_glowCubeTexture);
            xGlowRetical_Parameter.SetValue(reticalColor);
            xGlowFace_Parameter.SetValue(faceVector);
            xCornerInColor_Parameter.SetValue(edgeColor);
            xCenterOutColor_Parameter.SetValue(centerColor);
            xCrackColor_Parameter.SetValue(crackColor);



            // Scales about the cube's centre. For a cube spanning 0 to 1 in local space, scale 1.2
            // shifts it by 0.1 on each axis, so it covers -0.1 to 1.1 around its Position relative
            // to the camera.
            xWorld_Parameter.SetValue(Matrix.CreateScale(scale) * Matrix.CreateTranslation(glowCube.Position - camera.position - new Vector3((scale - 1f) * .5f)));
            foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                glowCube.Draw(_graphicsDevice);
            }
        }

        /// <summary>
        /// Draws the animated glow cube set with the all-faces technique. The reticle colour is
        /// cleared and the face vector is set to (2,0,0), matching the all-faces case in
        /// RenderGlowCube. The colour handles are passed on to RenderSet rather than set here.
        /// </summary>
        public void RenderGlowCubes(Camera camera)
        {
            _graphicsDevice.BlendState = BlendGlowCube;
            _graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            _Effect.CurrentTechnique = _Effect.Techniques["GlowTexturedAllFaces"];

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xTexture.SetValue(_glowCubeTexture);

            xGlowRetical_Parameter.SetValue(Vector4.Zero);
            xGlowFace_Parameter.SetValue(new Vector3(2, 0, 0));


            GlowCubeAnimate.RenderSet(camera, _graphicsDevice, xWorld_Parameter, _Effect.CurrentTechnique, xCornerInColor_Parameter, xCenterOutColor_Parameter, xCrackColor_Parameter);
        }
        #endregion

        #region RenderCylinder

        /// <summary>
        /// Draws the beam cylinder with the Cylinder technique, using the caller's orientation
        /// followed by a camera-relative translation. Depth is read-only while drawing and set back
        /// to Default afterwards; the blend state is left at NonPremultiplied.
        /// </summary>
        public void RenderWeaponCylinder(Camera camera, Vector3 beamPointDir, Matrix cylinderOrientation, Vector3 position, Vector4 beamColor, Vector4 beamPulseColor, Vector4 beamPulseInnerColor, float beamPosition, float beamLength)
        {
            _Effect.CurrentTechnique = _Effect.Techniques["Cylinder"];

            xTextureCylinder.SetValue(_plasmaBeamTexture);
            xBeamPointing_Parameter.SetValue(beamPointDir);
            xBeamColor_Parameter.SetValue(beamColor);
            xBeamPulseColor_Parameter.SetValue(beamPulseColor);
            xBeamPulseInnerColor_Parameter.SetValue(beamPulseInnerColor);
            xBeamPulsePosition_Parameter.SetValue(beamPosition);
            xBeamPulseLength_Parameter.SetValue(beamLength);


            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xWorld_Parameter.SetValue(cylinderOrientation * Matrix.CreateTranslation(position - camera.position));
            foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Cylinder.Draw(_graphicsDevice);
            }
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
        #endregion


        #region RenderVChunks_MiniMap
        /// <summary>
        /// Draws opaque chunks for the minimap with the TexturedMiniMap technique. Unlike
        /// RenderVChunks there is no frustrum culling and no camera offset, so the world matrix
        /// uses each chunk's absolute Position.
        /// </summary>
        public void RenderVChunks_MiniMap(Camera camera, RenderList chunks, float sunLight, float brightness, float playerY)
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedMiniMap"];
            // xPlayerY is looked up by name on every call because Init does not cache a handle for
            // it.
            _Effect.Parameters["xPlayerY"].SetValue(playerY);
            // The opaque hook still binds the subclass textures, including the normal map in the
            // normal-mapped subclasses.
            SetTextures();

            _graphicsDevice.SamplerStates[0] = _samp;
            _graphicsDevice.BlendState = BlendState.NonPremultiplied;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;

            xSunLight_Parameter.SetValue(sunLight);

            // Set the Matricies
            xViewProjection_Parameter.SetValue(Matrix.Multiply(camera.viewMatrix, camera.projectionMatrix));

            xBrightness_Parameter.SetValue(brightness);

            for (int x = 0; x < chunks._position; x++)
            {
                if (chunks._renderList[x].renderIndexFaceBuffer == null) continue;


                xWorld_Parameter.SetValue(Matrix.CreateTranslation(chunks._renderList[x].Position));
                foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    chunks._renderList[x].Draw(_graphicsDevice);
                }
            }
            _graphicsDevice.SamplerStates[0] = _sampReset;
        }
        #endregion
        
        /// <summary>
        /// Normalised (0, 0.5, 1), about (0, 0.447, 0.894); the field initializer runs before any
        /// constructor body, so the value is ready for the first cube draw.
        /// </summary>
        private Vector3 voxLightPos = Vector3.Normalize(new Vector3(0f, 0.5f, 1f));

    }

    /// <summary>
    /// Renderer for the COLOR62 sheet. It uses the "Textured" technique for opaque geometry and
    /// "TexturedTransparent" for glass, and binds only one block texture for both.
    /// </summary>
    public class EffectVoxMap_Color62 : EffectVoxMap
    {
        public EffectVoxMap_Color62(Game xnaGame)
            : base(xnaGame)
        {
            // Create the effect
            _Effect = xnaGame.Content.Load<Effect>("WorldTextures/VoxMapEffect_Color62");
            // A negative mip LOD bias makes sampling pick more detailed mip levels; this sampler
            // goes to slot 0 while chunks draw.
            _samp = new SamplerState
            {
                MaxAnisotropy = 2,
                MipMapLevelOfDetailBias = -1
            };
            _sampReset = new SamplerState();
        }
        /// <summary>
        /// Textures are loaded first, and base.Init then caches the shared handles from the effect
        /// loaded in the constructor.
        /// </summary>
        public override void Init(Game xnaGame)
        {
            // Init the textures
            _blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid_Color_62");
            _glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");
            _plasmaBeamTexture = xnaGame.Content.Load<Texture2D>("Objects/MarineWeapons/LayeredPlasmaCore");


            // Init the rest of the parameters
            base.Init(xnaGame);

        }

        protected override void SetTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["Textured"];
        }
        protected override void SetTextures()
        {
            xTexture.SetValue(_blockTextures);
        }

        //override the Glass portions
        protected override void SetGlassTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
        }
        protected override void SetGlassTextures()
        {
            xTexture.SetValue(_blockTextures);
        }
    }



    /// <summary>
    /// Renderer for the NORMAL_ALIGNED sheet. Opaque drawing uses "TexturedNormal" with a block
    /// texture and a matching normal map, while glass uses "TexturedTransparent" with the colour
    /// texture only.
    /// </summary>
    public class EffectVoxMap_Normal_Aligned : EffectVoxMap
    {
        Texture2D _blockNormalTextures;
        protected EffectParameter xNormal;

        public EffectVoxMap_Normal_Aligned(Game xnaGame)
            : base(xnaGame)
        {
            // Create the effect
            _Effect = xnaGame.Content.Load<Effect>("effects");
            _samp = new SamplerState
            {
                MaxAnisotropy = 2,
                MipMapLevelOfDetailBias = -1
            };
            _sampReset = new SamplerState();
        }
        public override void Init(Game xnaGame)
        {
            // Init the textures
            _blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid");
            _blockNormalTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGridNormals");
            _glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");
            _plasmaBeamTexture = xnaGame.Content.Load<Texture2D>("Objects/MarineWeapons/LayeredPlasmaCore");


            // Add the normals parameter
            EffectParameterCollection paramaters = _Effect.Parameters;
            // Only the normal-mapped subclasses cache xNormal; both this lookup and base.Init read
            // the effect set in the constructor, so their order does not matter.
            xNormal = paramaters["xNormal"];


            // Init the rest of the parameters
            base.Init(xnaGame);

        }

        protected override void SetTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedNormal"];
        }
        /// <summary>
        /// Binds the colour texture and its normal map together so the normal technique samples
        /// matching tiles.
        /// </summary>
        protected override void SetTextures()
        {
            xTexture.SetValue(_blockTextures);
            xNormal.SetValue(_blockNormalTextures);
        }

        //override the Glass portions
        protected override void SetGlassTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
        }
        protected override void SetGlassTextures()
        {
            xTexture.SetValue(_blockTextures);
        }
    }

    /// <summary>
    /// Renderer for the NORMAL_UNALIGNED sheet. It works like the aligned variant but loads its own
    /// effect and its own colour and normal textures.
    /// </summary>
    public class EffectVoxMap_Normal : EffectVoxMap
    {
        Texture2D _blockNormalTextures;
        protected EffectParameter xNormal;
        
        public EffectVoxMap_Normal(Game xnaGame)
            : base(xnaGame)
        {
            // Create the effect
            _Effect = xnaGame.Content.Load<Effect>("WorldTextures/VoxMapEffect_ColorUnAlignedNorm");
            _samp = new SamplerState
            {
                MaxAnisotropy = 2,
                MipMapLevelOfDetailBias = -1
            };
            _sampReset = new SamplerState();
        }
        public override void Init(Game xnaGame)
        {
            // Init the textures
            _blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid_UnAligned");
            _blockNormalTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGridNormals_UnAligned");
            _glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");
            _plasmaBeamTexture = xnaGame.Content.Load<Texture2D>("Objects/MarineWeapons/LayeredPlasmaCore");


            // Add the normals parameter
            EffectParameterCollection paramaters = _Effect.Parameters;
            // Cached here because base Init does not look up xNormal.
            xNormal = paramaters["xNormal"];


            // Init the rest of the parameters
            base.Init(xnaGame);

        }

        protected override void SetTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedNormal"];
        }
        protected override void SetTextures()
        {
            xTexture.SetValue(_blockTextures);
            xNormal.SetValue(_blockNormalTextures);
        }

        //override the Glass portions
        protected override void SetGlassTechnique()
        {
            _Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
        }
        protected override void SetGlassTextures()
        {
            xTexture.SetValue(_blockTextures);
        }
    }

}
