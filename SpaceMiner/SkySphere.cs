/*
 * Loads a sky-dome model, a color texture and a custom effect into static fields, then draws the
 * dome each frame with a turn driven by the hour of day. LoadContent must run before Draw, because
 * Draw reads the model, bone transforms, texture, effect and graphics device that LoadContent
 * stores. LoadContent puts the texture on each mesh's BasicEffect, but Draw then replaces every
 * mesh part's effect with the custom effect and passes the matrices and texture through its named
 * parameters. Draw makes depth read-only while the dome is drawn and restores the default
 * afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Prilerel;

namespace SpaceMiner
{
    public class SkySphere
    {
        public static Model ms_skySphere;
        public static Matrix[] ms_skyTransforms;
        public static Texture2D ms_skyTxtColor;
        public static GraphicsDevice m_graphicsDevice;
        public static Effect m_skyEffect;
        public static Effect atmosphere;
        public static float Scale = 20000;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            ms_skySphere = content.Load<Model>("SkySphere\\skysphere");
            ms_skyTxtColor = content.Load<Texture2D>("SkySphere\\SkySphere5");
            m_skyEffect = content.Load<Effect>("Skyeffects");

            foreach (ModelMesh skyMesh in ms_skySphere.Meshes)
            {
                foreach (Effect currentEffect in skyMesh.Effects)
                {
                    BasicEffect skyeffect;
                    // A direct cast, so any mesh effect that is not a BasicEffect throws
                    // InvalidCastException here.
                    skyeffect = (BasicEffect)currentEffect;
                    skyeffect.Texture = ms_skyTxtColor;
                    skyeffect.TextureEnabled = true;
                }
            }
            // Absolute bone transforms are captured once at load time, and Draw indexes them by
            // each mesh's parent bone.
            ms_skyTransforms = new Matrix[ms_skySphere.Bones.Count];
            ms_skySphere.CopyAbsoluteBoneTransformsTo(ms_skyTransforms);

            m_graphicsDevice = graphicsDevice;

        }

        public static void Draw(Camera camera, Vector3 playerPosition, float DaylightLevel, float hourRotation)
        {
            // Shifting by 12 hours before converting to a turn means hour 0 gives 12/24 of a full
            // turn (π radians) and hour 6 gives 18/24 (1.5π).
            hourRotation += 12;
            m_graphicsDevice.BlendState = BlendState.Opaque;
            // The dome is depth-tested but writes no depth values.
            m_graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            foreach (ModelMesh mesh in ms_skySphere.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = m_skyEffect;
                    // Order is rotate, scale to Scale, translate, then the bone transform. X and Z
                    // are multiplied by zero, so only height moves the dome, e.g. playerPosition.Y
                    // 405 gives a Y offset of -(405-150)/255 = -1.
                    m_skyEffect.Parameters["xWorld"].SetValue(
                    Matrix.CreateRotationX(MathHelper.PiOver2) //because the skysphere's face is off
                    * Matrix.CreateRotationY(hourRotation / 24 * 2 * MathHelper.Pi) //the sun rotation
                        * Matrix.CreateScale(Scale)
                      * Matrix.CreateTranslation((0 * playerPosition.X), -(playerPosition.Y - 150) / 255, (0 * playerPosition.Z)) 
                      * ms_skyTransforms[mesh.ParentBone.Index]);
                    /////////set world view and rojection to the effect so that our model can use it
                    m_skyEffect.Parameters["xView"].SetValue(camera.viewMatrix);
                    m_skyEffect.Parameters["xProjection"].SetValue(camera.projectionMatrix);
                    m_skyEffect.Parameters["xTexture"].SetValue(ms_skyTxtColor);
                }
                // Draws every part of the mesh with the parameters last set on the shared custom
                // effect.
                mesh.Draw();
            }

            // Restores depth writes so later geometry in the frame is depth-written normally.
            m_graphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
