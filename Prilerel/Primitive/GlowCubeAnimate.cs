/*
 * Animates short-lived, fading glows on cubes through static shared state. GlowACube adds an entry
 * to the active list and reuses a finished entry from a pool when one exists. Update advances each
 * entry's time and lowers the alpha of its three colours. RenderSet draws every active entry with
 * the single GlowCube mesh that Init creates. Entries whose time reaches their transition time go
 * back to the pool, Init must run before RenderSet, and RenderReady shows whether anything is left
 * to draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Prilerel.Primitive
{

    public class GlowCubeAnimate
    {
        private static List<GlowCubeAnimate> _glowCubes = new List<GlowCubeAnimate>();
        /// <summary>
        /// Holds finished entries, which GlowACube hands out again before it allocates new ones.
        /// </summary>
        private static List<GlowCubeAnimate> _emptyList = new List<GlowCubeAnimate>();

        private float Time, TansitionTime;
        public Vector3 Position;
        public float Scale;

        public Vector4 EdgeColor;
        public Vector4 CenterColor;
        public Vector4 CrackColor;



        public static bool RenderReady = false;
        private static GlowCube _glowCube = null;


        public static void Init(GraphicsDevice graphicsDevice)
        {
            _glowCube = new GlowCube(graphicsDevice);
        }

        public static void GlowACube(Vector3 position, float scale, float transitionTime, Vector4 edgeColor, Vector4 centerColor, Vector4 crackColor)
        {
            GlowCubeAnimate newTemp;
            if (_emptyList.Count != 0)
            {
                newTemp = _emptyList[0];
                _emptyList.RemoveAt(0);
            }
            else
            {
                newTemp = new GlowCubeAnimate();
            }

            newTemp.Position = position;
            newTemp.Scale = scale;
            newTemp.TansitionTime = transitionTime;
            newTemp.Time            = 0;
            newTemp.EdgeColor       = edgeColor;
            newTemp.CrackColor      = crackColor;
            newTemp.CenterColor     = centerColor;

            lock (_glowCubes) _glowCubes.Add(newTemp);
                
        }

        public static void Update(GameTime gameTime)
        {
            // With no active entries, Update does no work and clears RenderReady.
            if (_glowCubes.Count == 0)
            {
                RenderReady = false;
                return;
            }

            float DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            lock (_glowCubes)
            {
                for (int i = 0; i < _glowCubes.Count; i++)
                {
                    GlowCubeAnimate glowCube = _glowCubes[i];
                    glowCube.Time += DeltaTime;
                    // An expired entry moves to the pool, and i steps back so that the entry which
                    // slid into index i is not skipped; the expired entry's alphas are still
                    // written below.
                    if (glowCube.Time >= glowCube.TansitionTime)
                    {
                        _glowCubes.RemoveAt(i);
                        _emptyList.Add(glowCube);
                        i--;
                    }
                    // Example: at t = 0.5 the center alpha is 0.5, the crack alpha 0.45 and the
                    // edge alpha 0.25. The edge reaches 0 near t = 0.67 and the crack near t =
                    // 0.91, so the edges fade first.
                    float t = glowCube.Time / glowCube.TansitionTime;
                    glowCube.CenterColor.W = 1 - t;
                    glowCube.CrackColor.W = Math.Max(0, 1 - t * 1.1f);
                    glowCube.EdgeColor.W = Math.Max(0, 1 - t * 1.5f);
                }
                RenderReady = (_glowCubes.Count > 0);
            }
        }

        public static void RenderSet(Camera camera, GraphicsDevice graphicsDevice, EffectParameter xWorld, EffectTechnique effectTechnique,
                                    EffectParameter xCornerInColor_Parameter, EffectParameter xCenterOutColor_Parameter, EffectParameter xCrackColor_Parameter)
        {
            lock (_glowCubes)
            {
                for (int i = 0; i < _glowCubes.Count; i++)
                {
                    GlowCubeAnimate glowCube = _glowCubes[i];
                    xCornerInColor_Parameter.SetValue(glowCube.EdgeColor);
                    xCenterOutColor_Parameter.SetValue(glowCube.CenterColor);
                    xCrackColor_Parameter.SetValue(glowCube.CrackColor);

                    // A unit cube scaled by s is shifted back by (s - 1) / 2, which keeps its
                    // centre where the unscaled cube's centre was; for example, s = 1.2 shifts it
                    // by 0.1. The camera position is subtracted so the placement is relative to
                    // the camera.
                    xWorld.SetValue(Matrix.CreateScale(glowCube.Scale) * Matrix.CreateTranslation(glowCube.Position - camera.position - new Vector3((glowCube.Scale - 1) * .5f)));

                    // Each pass of the technique draws the cube once with the colours set above.
                    foreach (EffectPass pass in effectTechnique.Passes)
                    {
                        pass.Apply();
                        _glowCube.Draw(graphicsDevice);
                    }
                }
            }
        }
    }
}
