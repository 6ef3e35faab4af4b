/*
 * Draws the binocular frame texture as a full-view overlay through the shared clip effect, using a
 * world-view-projection matrix built once in the constructor from a 1280 by 720 orthographic
 * camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Primitive;
using static Prilerel.PrilerelResources;
using XenoSquad.GameObjects;

namespace XenoSquad.Screens.Hud
{
    public class Binoculars : DefaultHudItem
    {
        Matrix viewProj;
        CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();
        public Binoculars()
        {
            DisplayFlag = HudDisplayFlag.SPECIAL;
            orthoCamera.InitializeOrthographic( Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720 );
            // The 640 by 360 scale is half the 1280 by 720 view, so a shape spanning -1 to 1 on X
            // and Y would cover the whole orthographic view.
            viewProj = Matrix.CreateScale( 640f, 360f, 1f ) * Matrix.CreateTranslation( 0f, 0f, -500f ) * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;
        }

        public override void LoadContent( ContentManager contentManager, SpriteFont font )
        {
        }

        public override void Draw( SpriteBatch spriteBatch, GameTime gameTime )
        {
            // The effect is shared, so its technique, texture and matrix are set on every draw
            // rather than once.
            ClipResource.Clip_Effect.CurrentTechnique = ClipResource.Clip_Effect.Techniques["TechniqueTextured"];
            ClipResource.Clip_Effect.TextureLinear = BinocularResource.Frame;
            ClipResource.Clip_Effect.WorldViewProjection = viewProj;
            ClipResource.Clip_Effect.SetOffsetScale( new Vector2( 0.000390625f, 0.00069444446f ), Vector2.One );
            foreach (EffectPass item in ClipResource.Clip_Effect.CurrentTechnique.Passes)
            {
                item.Apply();                
                RenderRect.Draw( GameManager.Game.GraphicsDevice );
            }
        }
    }
}
