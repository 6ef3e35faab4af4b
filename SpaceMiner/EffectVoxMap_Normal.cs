/*
 * Variant for the unaligned normal-mapped sheet style. Opaque drawing binds a color and a normal
 * texture under "TexturedNormal", while glass drawing binds only the color texture under
 * "TexturedTransparent".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceMiner {
	public class EffectVoxMap_Normal : EffectVoxMap {
		private Texture2D _blockNormalTextures;
		
		protected EffectParameter xNormal;

		public EffectVoxMap_Normal(Game xnaGame) : base(xnaGame) {
			_Effect = xnaGame.Content.Load<Effect>("WorldTextures/VoxMapEffect_ColorUnAlignedNorm");
			_samp = new SamplerState { MaxAnisotropy = 2, MipMapLevelOfDetailBias=-1 };
			_sampReset = new SamplerState();
		}
		public override void Init(Game xnaGame) {

			_blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid_UnAligned");
			_blockNormalTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGridNormals_UnAligned");
			_glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");

			// xNormal is fetched here because base Init caches only the shared parameters;
			// base.Init runs after the textures are loaded.
			EffectParameterCollection ps = _Effect.Parameters;
			xNormal = ps["xNormal"];
			
			base.Init(xnaGame);
		}

		protected override void SetTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["TexturedNormal"];
		}
		protected override void SetTextures() {
			xTexture.SetValue(_blockTextures);
			xNormal.SetValue(_blockNormalTextures);
		}

		protected override void SetGlassTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
		}
		/// <summary>
		/// xNormal is not rebound for glass, so it keeps the value from the last SetTextures call.
		/// </summary>
		protected override void SetGlassTextures() {
			xTexture.SetValue(_blockTextures);
		}
	}
}
