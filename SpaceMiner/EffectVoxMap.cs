/*
 * Renders voxel terrain chunks, animated and icon voxel cubes, glow cubes and weapon beams through
 * one shader effect whose techniques and textures a subclass supplies. SetVoxEffect builds a
 * subclass by sheet style, and that subclass loads the effect; Init then caches parameter handles,
 * and the result is kept in the static EffectsHelper. Each render method picks a technique, sets
 * blend and depth state and the shared parameters, then draws each object once per pass.
 * Parameters that a method leaves unset keep the last value written to them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Primitive;
using System;

namespace SpaceMiner
{
	public class EffectVoxMap
	{
		/// <summary>
		/// Holds the active variant. It stays null until SetVoxEffect runs with a listed style, and
		/// each such call replaces it with a freshly loaded instance.
		/// </summary>
		public static EffectVoxMap EffectsHelper = null;
		protected GraphicsDevice _graphicsDevice;
		/// <summary>
		/// Set by each subclass constructor; base Init reads its parameters, so it must exist
		/// before Init is called.
		/// </summary>
		protected Effect _Effect;
		
		protected EffectParameter xViewProjection_Parameter;
		protected EffectParameter xWorld_Parameter;
		protected EffectParameter xTexture;
		
		protected EffectParameter xGlowRetical_Parameter;
		protected EffectParameter xGlowFace_Parameter;
		protected EffectParameter xCornerInColor_Parameter;
		protected EffectParameter xCenterOutColor_Parameter;
		protected EffectParameter xCrackColor_Parameter;
		
		protected EffectParameter xBeamColor_Parameter;
		protected EffectParameter xBeamPulseColor_Parameter;
		protected EffectParameter xBeamPulsePosition_Parameter;
		protected EffectParameter xBeamPulseLength_Parameter;

		protected EffectParameter xSunLight_Parameter;
		protected EffectParameter xSunPos_Parameter;
		protected EffectParameter xLightPos_Parameter;
		protected EffectParameter xLightDir_Parameter;
		protected EffectParameter xLightColor_Parameter;
		protected EffectParameter xLightRadius_Parameter;
		protected EffectParameter xBrightness_Parameter;
		
		/// <summary>
		/// _samp is placed in sampler slot 0 only for chunk drawing, and _sampReset is put back
		/// afterwards.
		/// </summary>
		protected SamplerState _samp;
		protected SamplerState _sampReset;
		protected Texture2D _blockTextures;
		protected Texture2D _glowCubeTexture;

		/// <summary>
		/// Fixed light direction, about (0, 0.447, 0.894) after normalizing, used only by the
		/// single-cube icon methods.
		/// </summary>
		private Vector3 voxLightPos = Vector3.Normalize(new Vector3(0f,.5f,1f)); //Elevated Noon, in X axis.

		//Set BLEND to ColorSourceBlend=One, ColorDestinationBlend=InverseSrcAlpha
		//Alpha blending forumula is (Sc * S) + (Dc * [1-S]) where the alpha is the blend factor.
		public static BlendState BlendGlowCube = new BlendState { // Additive Alpha
			ColorSourceBlend = Blend.One,
			ColorDestinationBlend = Blend.InverseSourceAlpha,
			ColorBlendFunction = BlendFunction.Add,
			AlphaSourceBlend = Blend.One,
			AlphaDestinationBlend = Blend.InverseSourceAlpha,
			AlphaBlendFunction = BlendFunction.Add
		};

		/// <summary>
		/// A style that matches no case leaves EffectsHelper as it was.
		/// </summary>
		public static void SetVoxEffect(Game xnaGame, Prilerel.TerrainSystem.VETTextureSheetDef def) {
			switch (def.Style) {
			case Prilerel.TerrainSystem.VETTextureSheetDef.SheetStyle.Color62:
				EffectsHelper = new EffectVoxMap_Color62(xnaGame);
				EffectsHelper.Init(xnaGame);
				break;
			case Prilerel.TerrainSystem.VETTextureSheetDef.SheetStyle.Normal_Aligned:
				EffectsHelper = new EffectVoxMap_Normal_Aligned(xnaGame);
				EffectsHelper.Init(xnaGame);
				break;
			case Prilerel.TerrainSystem.VETTextureSheetDef.SheetStyle.Normal_UnAligned:
				EffectsHelper = new EffectVoxMap_Normal(xnaGame);
				EffectsHelper.Init(xnaGame);
				break;
			}
		}
		
		public EffectVoxMap(Game xnaGame) {
			_graphicsDevice = xnaGame.GraphicsDevice;
		}

		/// <summary>
		/// Caches parameter handles by name so that render calls skip lookups; subclass overrides
		/// load textures before calling this.
		/// </summary>
		public virtual void Init(Game xnaGame) {
			EffectParameterCollection ps = _Effect.Parameters;
			xViewProjection_Parameter = ps["xViewProjection"];
			xWorld_Parameter = ps["xWorld"];
			xTexture = ps["xTexture"];
			
			xSunLight_Parameter = ps["xSunLight"];
			xSunPos_Parameter = ps["xSunPos"];
			xLightPos_Parameter = ps["xLightPos"];
			xLightDir_Parameter = ps["xLightDir"];
			xLightColor_Parameter = ps["xLightColor"];
			xLightRadius_Parameter = ps["xLightRadius"];
			xBrightness_Parameter = ps["xBrightness"];

			xGlowRetical_Parameter = ps["xGlowRetical"];
			xGlowFace_Parameter = ps["xGlowFace"];
			xCornerInColor_Parameter = ps["xCornerInColor"];
			xCenterOutColor_Parameter = ps["xCenterOutColor"];
			xCrackColor_Parameter = ps["xCrackColor"];

			xBeamColor_Parameter = ps["xBeamColor"];
			xBeamPulseColor_Parameter = ps["xBeamPulseColor"];
			xBeamPulsePosition_Parameter = ps["xBeamPulsePosition"];
			xBeamPulseLength_Parameter = ps["xBeamPulseLength"];
		}

		/// <summary>
		/// Hooks that the render methods call first; the base versions do nothing, so the subclass
		/// alone chooses technique and textures.
		/// </summary>
		protected virtual void SetTechnique() {}
		protected virtual void SetTextures() {}
		protected virtual void SetGlassTechnique() {}
		protected virtual void SetGlassTextures() {}

		/// <summary>
		/// Draws opaque chunks with depth tested and written. Each world matrix is a pure
		/// translation by position minus cameraPosition, so mView must treat the camera as the
		/// origin.
		/// </summary>
		public void RenderVChunks(Matrix mView, Matrix mProjection, Vector3 cameraPosition, 
			RenderList chunks,
			float sunLight,
			float brightness,
			Quaternion player_cameraRotation, Vector3 player_LookVector, 
			Vector3 player_PersonalDown, Vector4 lightColor,
			float lightRadius, Vector3 lightDir, GameTime gameTime)
		{
			SetTechnique();
			SetTextures();

			_graphicsDevice.SamplerStates[0] = _samp;
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			xSunLight_Parameter.SetValue(sunLight);
			xViewProjection_Parameter.SetValue(mView*mProjection);
			// Places the player light 0.1 units along the rotated local Y axis, just off the
			// camera.
			xLightPos_Parameter.SetValue(Vector3.Transform(new Vector3(0,0.1f,0), player_cameraRotation));
			
			// Tilts the look direction toward the player's down vector before normalizing: look
			// (0,0,1) with down (0,-1,0) gives (0,-0.2,1), about (0,-0.196,0.981).
			xLightDir_Parameter.SetValue(Vector3.Normalize(player_LookVector + (player_PersonalDown*0.2f)));
			// Folds the sun direction into non-negative Y, so (0.3,-0.8,0.5) becomes
			// (0.3,0.8,0.5); lightDir is a struct copy, so the caller's vector is untouched.
			lightDir.Y = Math.Abs(lightDir.Y);
			xSunPos_Parameter.SetValue(lightDir);
			xLightColor_Parameter.SetValue(lightColor);
			xLightRadius_Parameter.SetValue(lightRadius);
			xBrightness_Parameter.SetValue(brightness);

			// Only the first _position entries of _renderList are drawn, so _position serves as
			// the live count.
			for(int i=0; i<chunks._position; i++) {
				xWorld_Parameter.SetValue(
					Matrix.CreateTranslation(
						chunks._renderList[i].Position - cameraPosition)
				);
				
				foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
					pass.Apply();
					chunks._renderList[i].Draw(_graphicsDevice);
				}
			}
			
			// Restores the default sampler so that later drawing does not inherit the anisotropy
			// and LOD bias.
			_graphicsDevice.SamplerStates[0] = _sampReset;
		}
		
		/// <summary>
		/// Draws glass after the opaque pass. DepthRead tests against existing depth without
		/// writing it, so overlapping glass faces blend instead of hiding each other.
		/// </summary>
		public void RenderGlassVChunks(Matrix mView, Matrix mProjection, Vector3 cameraPosition, 
			RenderList chunks,
			float sunLight,
			float brightness,
			Quaternion player_cameraRotation, Vector3 player_LookVector, 
			Vector3 player_PersonalDown, Vector4 lightColor,
			float lightRadius, Vector3 lightDir)
		{
			SetGlassTechnique();
			SetGlassTextures();
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			
			xSunLight_Parameter.SetValue(sunLight);
			xViewProjection_Parameter.SetValue(mView*mProjection);
			xLightPos_Parameter.SetValue(Vector3.Transform(new Vector3(0,0.1f,0), player_cameraRotation));
			
			xLightDir_Parameter.SetValue(Vector3.Normalize(player_LookVector + (player_PersonalDown*0.2f)));
			lightDir.Y = Math.Abs(lightDir.Y);
			xSunPos_Parameter.SetValue(lightDir);
			xLightColor_Parameter.SetValue(lightColor);
			xLightRadius_Parameter.SetValue(lightRadius);
			xBrightness_Parameter.SetValue(brightness);
			
			// Walks the list from its last entry to its first, the reverse of the opaque order,
			// since blended results depend on draw order.
			for(int i=chunks._position-1; i>=0; i--) { //Begin At Back
				xWorld_Parameter.SetValue(
					Matrix.CreateTranslation(
						chunks._renderList[i].Position - cameraPosition)
				);
				
				foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
					pass.Apply();
					chunks._renderList[i].DrawGlass(_graphicsDevice);
				}
			}
			
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
		}

		/// <summary>
		/// Does nothing until VoxelCube_Animate reports ready. The world parameter and technique
		/// are handed over so that RenderSet sets each cube's transform, while sun position and
		/// light colors carry over from the last chunk render.
		/// </summary>
		public void RenderVoxelCubes(Matrix mView, Matrix mProjection, Vector3 cameraPosition) {
			if (!VoxelCube_Animate.RenderReady) return;
			SetTechnique();
			SetTextures();
			xSunLight_Parameter.SetValue(0.9f);
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			xViewProjection_Parameter.SetValue(mView*mProjection);

			VoxelCube_Animate.RenderSet(xWorld_Parameter, _Effect.CurrentTechnique, cameraPosition, _graphicsDevice);
		}
		
		public void RenderVoxelCubesGlass(Matrix mView, Matrix mProjection, Vector3 cameraPosition) {
			if (!VoxelCube_Animate.RenderReady) return;
			SetGlassTechnique();
			SetGlassTextures();
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			
			xSunLight_Parameter.SetValue(0.9f);
			xViewProjection_Parameter.SetValue(mView*mProjection);

			VoxelCube_Animate.RenderSetGlass(xWorld_Parameter, _Effect.CurrentTechnique, cameraPosition, _graphicsDevice);
		}
		
		//Used for Tool Item Icon
		public void RenderVoxelCube(Camera camera, Matrix world, byte voxelType, float lightRotation) {
			SetTechnique();
			SetTextures();
			if (lightRotation != 0) {
				Vector3 vL = Vector3.Transform(voxLightPos, Matrix.CreateRotationY(-lightRotation));
				xSunPos_Parameter.SetValue(vL);
			} else xSunPos_Parameter.SetValue(voxLightPos);
			xSunLight_Parameter.SetValue(0.9f);
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			xViewProjection_Parameter.SetValue(camera.viewMatrix * camera.projectionMatrix);
			xWorld_Parameter.SetValue(world);
			
			foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
				pass.Apply();
				// Indexes the static VoxelCubes table by voxelType, so the byte must name an
				// existing entry.
				Prilerel.TerrainSystem.VoxelCube.VoxelCubes[voxelType].Draw(_graphicsDevice);
			}
		}
		
		/// <summary>
		/// Like RenderVoxelCube, but with the glass technique and a stronger sun factor; depth is
		/// written here.
		/// </summary>
		public void RenderVoxelCubeGlass(Camera camera, Matrix world, byte voxelType, float lightRotation) {
			SetGlassTechnique();
			SetGlassTextures();
			if (lightRotation != 0) {
				Vector3 vL = Vector3.Transform(voxLightPos, Matrix.CreateRotationY(-lightRotation));
				xSunPos_Parameter.SetValue(vL);
			} else xSunPos_Parameter.SetValue(voxLightPos);
			xSunLight_Parameter.SetValue(1.75f);
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			xViewProjection_Parameter.SetValue(camera.viewMatrix * camera.projectionMatrix);
			xWorld_Parameter.SetValue(world);
			
			foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
				pass.Apply();
				Prilerel.TerrainSystem.VoxelCube.VoxelCubes[voxelType].Draw(_graphicsDevice);
			}
		}
		
		/// <summary>
		/// A faceVector.X of exactly 2 picks the all-faces technique with depth only read; any
		/// other value uses GlowTextured with depth writes. The scale is followed by a shift of
		/// (scale-1)/2 per axis so local 0.5 stays put: with scale 1.2, 0.5 becomes 0.6, and the
		/// 0.1 shift brings it back.
		/// </summary>
		public void RenderGlowCube(Matrix mView, Matrix mProjection, Vector3 cameraPosition, 
			GlowCube glowCube, float scale,
			Vector3 faceVector, //"Turn on Face" are the X,Y,Z values not 0.
			Vector4 reticalColor, Vector4 edgeColor, Vector4 centerColor, Vector4 crackColor) {
			
			_graphicsDevice.BlendState = BlendGlowCube;
			
			if (faceVector.X==2) {
				_graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
				_Effect.CurrentTechnique = _Effect.Techniques["GlowTexturedAllFaces"];
			} else {
				_graphicsDevice.DepthStencilState = DepthStencilState.Default;
				_Effect.CurrentTechnique = _Effect.Techniques["GlowTextured"];
			}
			
			xViewProjection_Parameter.SetValue(mView*mProjection);
			xTexture.SetValue(_glowCubeTexture);
			xGlowRetical_Parameter.SetValue(reticalColor);
			xGlowFace_Parameter.SetValue(faceVector);
			xCornerInColor_Parameter.SetValue(edgeColor);
			xCenterOutColor_Parameter.SetValue(centerColor);
			xCrackColor_Parameter.SetValue(crackColor);

			xWorld_Parameter.SetValue(
					Matrix.CreateScale(scale) *
					Matrix.CreateTranslation(
						glowCube.Position - cameraPosition - new Vector3((scale-1)*0.5f))
			);

			foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
				pass.Apply();
				glowCube.Draw(_graphicsDevice);
			}
		}
	
		/// <summary>
		/// Orientation is applied before the camera-relative translation. Depth is only read while
		/// the Cylinder geometry draws, then set back to Default.
		/// </summary>
		public void RenderWeaponCylinder(Matrix mView, Matrix mProjection, Vector3 cameraPosition, Matrix cylinderOrientation, Vector3 position, Vector4 beamColor, Vector4 beamPulseColor, float beamPosition, float beamPulseLength) {
			_Effect.CurrentTechnique = _Effect.Techniques["Cylinder"];

			xBeamColor_Parameter.SetValue(beamColor);
			xBeamPulseColor_Parameter.SetValue(beamPulseColor);
			xBeamPulsePosition_Parameter.SetValue(beamPosition);
			xBeamPulseLength_Parameter.SetValue(beamPulseLength);
			
			_graphicsDevice.BlendState = BlendState.NonPremultiplied;
			_graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			
			xViewProjection_Parameter.SetValue(mView*mProjection);
			
			xWorld_Parameter.SetValue(
				 cylinderOrientation * Matrix.CreateTranslation(position - cameraPosition)
			);
			
			foreach(EffectPass pass in _Effect.CurrentTechnique.Passes) {
				pass.Apply();
				Cylinder.Draw(_graphicsDevice);
			}
			_graphicsDevice.DepthStencilState = DepthStencilState.Default;
		}

	} //End class EffectVoxMap

} //End NameSpace
