/*
 * Same structure as the unaligned normal variant, differing only in the assets it loads: the
 * effect named "effects" and the aligned block and normal grids.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceMiner {
	public class EffectVoxMap_Normal_Aligned : EffectVoxMap {
		private Texture2D _blockNormalTextures;

		protected EffectParameter xNormal;

		public EffectVoxMap_Normal_Aligned(Game xnaGame) : base(xnaGame) {
			_Effect = xnaGame.Content.Load<Effect>("effects");
			_samp = new SamplerState { MaxAnisotropy = 2, MipMapLevelOfDetailBias=-1 };
			_sampReset = new SamplerState();
		}
		/// <summary>
		/// Textures load before base.Init; the constructor must already have set _Effect, because
		/// base Init reads its parameters.
		/// </summary>
		public override void Init(Game xnaGame) {
			_blockTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGrid");
			_blockNormalTextures = xnaGame.Content.Load<Texture2D>("WorldTextures/BlockGridNormals");
			_glowCubeTexture = xnaGame.Content.Load<Texture2D>("WorldTextures/GlowCube");

			EffectParameterCollection ps = _Effect.Parameters;
			xNormal = ps["xNormal"];
			
			base.Init(xnaGame);
		}

		protected override void SetTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["TexturedNormal"];
		}
		/// <summary>
		/// Binds both sheets every time, since the glass path rebinds only xTexture and leaves
		/// xNormal as last set.
		/// </summary>
		protected override void SetTextures() {
			xTexture.SetValue(_blockTextures);
			xNormal.SetValue(_blockNormalTextures);
		}

		protected override void SetGlassTechnique() {
			_Effect.CurrentTechnique = _Effect.Techniques["TexturedTransparent"];
		}
		protected override void SetGlassTextures() {
			xTexture.SetValue(_blockTextures);
		}
	}
}
