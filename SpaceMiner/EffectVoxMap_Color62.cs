/*
 * Variant for the Color62 sheet style: it loads its own effect, uses one block texture for both
 * opaque and glass drawing, and picks the "Textured" or "TexturedTransparent" technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceMiner {
	//Used by Asteroids, contain colors in pixel, not in blending
	public class EffectVoxMap_Color62 : EffectVoxMap {

		public EffectVoxMap_Color62(Game xnaGame) : base(xnaGame) {
			_Effect = xnaGame.Content.Load<Effect>("WorldTextures/VoxMapEffect_Color62");
			// MaxAnisotropy 2 with a LOD bias of -1 selects sharper mip levels for the block
			// sheet; _sampReset is the default sampler restored after chunk drawing.
			_samp = new SamplerState { MaxAnisotropy = 2, MipMapLevelOfDetailBias=-1 };
			_sampReset = new SamplerState();
		}
		public override void Init(Game xnaGame) {
			_blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid_Color_62");
			_glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");
			base.Init(xnaGame);
		}

		protected override void SetTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["Textured"];
		}
		protected override void SetTextures() {
			xTexture.SetValue(_blockTextures);
		}

		protected override void SetGlassTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
		}
		protected override void SetGlassTextures() {
			xTexture.SetValue(_blockTextures);
		}
	}
}
