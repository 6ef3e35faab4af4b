/*
 * Animates voxel cubes that move and scale from a start to an end over a set time, then returns
 * them to a pool. LaunchCube reuses a pooled cube or makes a new one and adds it to the active
 * list. Update advances every active cube once per frame and sets RenderReady. RenderSet draws the
 * opaque cubes and RenderSetGlass draws the translucent ones, chosen by the same lookup table. All
 * lists are static and guarded by locking the active list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;
using Microsoft.Xna.Framework.Graphics;
using PrilerelContentProcesser;

namespace Prilerel.Primitive
{
    public class VoxelCube_Animate
    {
        Vector3 StartPosition, EndPosition;
        float StartScale, EndScale;

        int vType;
        float Time, TansitionTime;
        Vector3 Position;
        float Scale;

        static List<VoxelCube_Animate> _animatedCubes = new List<VoxelCube_Animate>();
        /// <summary>
        /// Pool of finished cubes. Guarded by the lock on _animatedCubes, in both LaunchCube
        /// and Update.
        /// </summary>
        static List<VoxelCube_Animate> _emptyList = new List<VoxelCube_Animate>();

        public static void LaunchCube(VoxelType vType, Vector3 startPosition, Vector3 endPosition, float startScale, float endScale, float transitionTime)
        {
            VoxelCube_Animate cube;
            lock (_animatedCubes)
            {
                if (_emptyList.Count != 0)
                {
                    cube = _emptyList[0];
                    // The cube is taken out of the pool under the lock, then filled outside it;
                    // this is possible because it is in neither list at that point.
                    _emptyList.RemoveAt(0);
                }
                else
                    cube = new VoxelCube_Animate();
            }

            cube.StartPosition = startPosition;
            cube.EndPosition = endPosition;
            cube.StartScale = startScale;
            cube.EndScale = endScale;
            cube.TansitionTime = transitionTime;
            cube.Time = 0;
            // Stored as a number used to index the translucency table and VoxelCube.VoxelCubes.
            cube.vType = (byte)vType;

            lock (_animatedCubes)
            {
                _animatedCubes.Add(cube);
            }
        }

        public static bool RenderReady = false;

        public static void Update(GameTime gameTime)
        {
            // An empty list skips the lock and the time step.
            if (_animatedCubes.Count == 0)
            {
                RenderReady = false;
                return;
            }

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            lock (_animatedCubes)
            {
                for (int i = 0; i < _animatedCubes.Count; i++)
                {
                    VoxelCube_Animate a = _animatedCubes[i];

                    a.Time += elapsedTime;
                    if (a.Time >= a.TansitionTime)
                    {
                        // A finished cube is moved to the pool, and i is stepped back so the next
                        // cube, which shifts into slot i, is not skipped. A removed cube is never
                        // drawn at its end position.
                        _animatedCubes.RemoveAt(i);
                        _emptyList.Add(a);
                        i--;
                    }

                    // Linear blend: with a transition time of 0.5 and an elapsed time of 0.2,
                    // strength is 0.4, so the cube is 40 percent of the way from start to end.
                    float strength = a.Time / a.TansitionTime;
                    a.Position = ((a.EndPosition - a.StartPosition) * strength) + a.StartPosition;
                    a.Scale = ((a.EndScale - a.StartScale) * strength) + a.StartScale;
                }
                RenderReady = _animatedCubes.Count != 0;
            }
        }

        public static void RenderSet(EffectParameter xWorld, EffectTechnique effectTechnique, Vector3 cameraPosition, GraphicsDevice graphicsDevice)
        {
            lock (_animatedCubes)
            {
                foreach (VoxelCube_Animate a in _animatedCubes)
                {
                    // Translucent types are left for RenderSetGlass.
                    if (VertexLightProcessor._translucentTypes[a.vType])
                        continue;

                    // The cube is placed relative to the camera, so the camera position is
                    // subtracted here instead of being in the view matrix.
                    xWorld.SetValue(Matrix.CreateScale(a.Scale) * Matrix.CreateTranslation(a.Position - cameraPosition));

                    foreach (EffectPass pass in effectTechnique.Passes)
                    {
                        pass.Apply();
                        VoxelCube.VoxelCubes[a.vType].Draw(graphicsDevice);
                    }
                }
            }
        }

        public static void RenderSetGlass(EffectParameter xWorld, EffectTechnique effectTechnique, Vector3 cameraPosition, GraphicsDevice graphicsDevice)
        {
            lock (_animatedCubes)
            {
                foreach (VoxelCube_Animate a in _animatedCubes)
                {
                    if (!VertexLightProcessor._translucentTypes[a.vType])
                        continue;

                    xWorld.SetValue(Matrix.CreateScale(a.Scale) * Matrix.CreateTranslation(a.Position - cameraPosition));

                    foreach (EffectPass pass in effectTechnique.Passes)
                    {
                        pass.Apply();
                        VoxelCube.VoxelCubes[a.vType].Draw(graphicsDevice);
                    }
                }
            }

        }
    }
}
