// Content generator: placeholder effects. The content builder cannot compile .fx here (it needs
// wine), so each effect the code loads is written directly in MonoGame's compiled effect format
// (an .xnb holding an MGFX version 10 OpenGL blob) with the techniques, passes and parameters
// (names and types) that the code uses. The shaders are trivial GLSL: the vertex shader
// transforms POSITION0 by the technique's matrices and the pixel shader draws one flat colour
// (3D ones shaded by face direction so shapes stay readable). Techniques used through
// SpriteBatch.Begin(effect) have passes without shaders, so SpriteBatch draws the sprites as
// they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGenerator
{
    enum P { Matrix, Texture, Vector, Bones }

    class Tech
    {
        public string Name;
        public string[] Chain;     // matrices applied in order (row vector * M1 * M2 ...); null: no shaders
        public float[] Color;      // flat colour, rgba
        public bool Shade;         // shade by face direction (3D geometry)
        public bool Voxel;         // chunk vertices: POSITION0 is a Byte4 (x, y, z, face id), drawn with w = 1
    }

    class EffectSpec
    {
        public string Path;
        public List<(string Name, P Kind)> Params = new List<(string, P)>();
        public List<Tech> Techs = new List<Tech>();

        public EffectSpec(string path) { Path = path; }

        public EffectSpec Add(P kind, params string[] names)
        {
            foreach (var n in names) Params.Add((n, kind));
            return this;
        }

        public EffectSpec Tech(string name, string[] chain, float[] color, bool shade = false, bool voxel = false)
        {
            Techs.Add(new Tech { Name = name, Chain = chain, Color = color, Shade = shade, Voxel = voxel });
            return this;
        }
    }

    static class Effects
    {
        public const int MaxBones = 72;   // CustomSkinnedEffectCollapsed.MaxBones

        static readonly float[] Grey = { 0.55f, 0.52f, 0.48f, 1f };
        static readonly float[] Glass = { 0.6f, 0.7f, 0.8f, 0.5f };
        static readonly float[] Glow = { 1f, 1f, 1f, 0.3f };
        static readonly float[] Beam = { 0.3f, 0.6f, 1f, 0.6f };
        static readonly float[] Hud = { 1f, 1f, 1f, 0.2f };
        static readonly float[] Faint = { 1f, 1f, 1f, 0.05f };
        static readonly float[] Sky = { 0.05f, 0.07f, 0.15f, 1f };

        static EffectSpec VoxMap(string path)
        {
            string[] c = { "xWorld", "xViewProjection" };
            return new EffectSpec(path)
                .Add(P.Matrix, "xViewProjection", "xWorld")
                .Add(P.Texture, "xTexture", "xTextureCylinder", "xNormal")
                .Add(P.Vector, "xSunLight", "xSunPos", "xLightPos", "xLightDir", "xLightColor", "xLightRadius",
                     "xBrightness", "xGlowRetical", "xGlowFace", "xCornerInColor", "xCenterOutColor", "xCrackColor",
                     "xBeamColor", "xBeamPulseColor", "xBeamPulseInnerColor", "xBeamPointing", "xBeamPulsePosition",
                     "xBeamPulseLength", "xPlayerY")
                .Tech("Textured", c, Grey, true, true)
                .Tech("TexturedTransparent", c, Glass, true, true)
                .Tech("TexturedNormal", c, Grey, true, true)
                .Tech("GlowTextured", c, Glow)
                .Tech("GlowTexturedAllFaces", c, Glow)
                .Tech("Cylinder", c, Beam)
                .Tech("TexturedMiniMap", c, Grey, true, true);
        }

        /// <summary>Every effect the code loads, by content name.</summary>
        public static List<EffectSpec> All()
        {
            string[] wvp3 = { "xWorld", "xView", "xProjection" };
            string[] wvp = { "xWorldViewProjection" };
            var list = new List<EffectSpec>
            {
                VoxMap("WorldTextures/VoxMapEffect_Color62"),
                VoxMap("WorldTextures/VoxMapEffect_ColorUnAlignedNorm"),
                VoxMap("effects"),

                new EffectSpec("Modeleffects")
                    .Add(P.Matrix, "xWorld", "xView", "xProjection")
                    .Add(P.Texture, "xTexture", "xTextureNormal")
                    .Add(P.Vector, "xColor", "xSunDir", "xSunPower", "xLightPos", "xLightDir", "xLightColor",
                         "xLightRadius", "xBrightness", "xAmbientColor", "xEyePosition")
                    .Tech("Colored", wvp3, Grey, true)
                    .Tech("ColoredNormals", wvp3, Grey, true),

                new EffectSpec("ModelShaders/CustomSkinnedCollapsed")
                    .Add(P.Texture, "Texture", "TextureNorm")
                    .Add(P.Matrix, "World", "WorldViewProj")
                    .Add(P.Bones, "Bones")
                    .Add(P.Vector, "xEyePosition", "xSunDir", "xSunPower", "xBrightness", "xLightDir", "xLightPos",
                         "xLightColor", "xLightRadius", "xAmbientColor")
                    .Tech("SkinnedEffect", new[] { "WorldViewProj" }, Grey, true),

                new EffectSpec("Skyeffects")
                    .Add(P.Matrix, "xWorld", "xView", "xProjection")
                    .Add(P.Texture, "xTexture")
                    .Tech("SkySphere", wvp3, Sky),

                new EffectSpec("hudEffects")
                    .Add(P.Matrix, "xView", "xProjection", "xWorld", "xWorldViewProjection")
                    .Add(P.Texture, "xTexture", "xTextureNorm", "xTexturePoint")
                    .Add(P.Vector, "xGlowThreshold", "xGlowColor", "LightDirection", "sineOffset", "sineFreq",
                         "LightColor", "AmbientColor")
                    .Tech("Textured", wvp3, Hud)
                    .Tech("StatusBar", wvp3, Hud)
                    .Tech("SineWave", wvp3, Hud)
                    .Tech("Trace", wvp3, Hud)
                    .Tech("TexturedGlow", wvp3, Hud)
                    .Tech("NormalMap", wvp3, Faint)
                    .Tech("TexturedValueBar", wvp, Hud),

                new EffectSpec("RadiationBar")
                    .Add(P.Vector, "value")
                    .Tech("RadiationBar", null, null),

                new EffectSpec("PostProcessEffects")
                    .Add(P.Vector, "fNoiseAmount", "fTimer", "iSeed")
                    .Tech("PostProcessNoise", null, null)
                    .Tech("PostProcessHit", null, null),

                new EffectSpec("HUD/AmmoMeter/ClipEffect")
                    .Add(P.Matrix, "xWorldViewProjection")
                    .Add(P.Texture, "xTextureLinear", "xTexturePoint")
                    .Add(P.Vector, "xColor_BarBorderColor", "xColor_ClipBulletColor", "xClipMax", "xClipBulletCount",
                         "xTextureOffset", "xTextureScale")
                    .Tech("TechniqueTextured", wvp, Hud)
                    .Tech("TechniqueTextured_Ammo", wvp, Hud),

                new EffectSpec("MinimapEffect")
                    .Add(P.Texture, "xTexture")
                    .Add(P.Matrix, "xWorldViewProjection")
                    .Add(P.Vector, "xColor")
                    .Tech("Technique_MapDot", wvp, Hud)
                    .Tech("TechniqueTextured_Disk", wvp, Hud),

                new EffectSpec("HUD/DamageWidget/PlayerDamageWidget")
                    .Add(P.Texture, "xTexture")
                    .Add(P.Matrix, "xWorldViewProjection")
                    .Add(P.Vector, Enumerable.Range(1, 15).Select(i => "xColorZone" + i).ToArray())
                    .Tech("TechniqueDamageWidget", wvp, Hud),

                new EffectSpec("ParticleSystem/ParticleEffect")
                    .Add(P.Matrix, "xView", "xProjection")
                    .Add(P.Vector, "xAspect", "xCurrentTime", "xDuration", "xSpritesWide")
                    .Add(P.Texture, "xTexture")
                    .Tech("Particles", new[] { "xView", "xProjection" }, Glow),
            };
            return list;
        }

        public static void WriteAll(string contentDir)
        {
            foreach (var spec in All())
            {
                byte[] mgfx = Mgfx(spec);
                Xnb.Write(Path.Combine(contentDir, spec.Path + ".xnb"),
                    new[] { "Microsoft.Xna.Framework.Content.EffectReader" + Xnb.Graphics },
                    w =>
                    {
                        Xnb.Write7Bit(w, 1);
                        w.Write(mgfx.Length);
                        w.Write(mgfx);
                    }, null);
            }
        }

        const int Signature = 0x5846474D; // "MGFX" little-endian

        static byte[] Mgfx(EffectSpec spec)
        {
            int ParamIndex(string name) => spec.Params.FindIndex(p => p.Name == name);

            // One vertex shader and one constant buffer per distinct matrix chain, one pixel
            // shader per distinct colour.
            var chains = spec.Techs.Where(t => t.Chain != null).Select(ChainKey).Distinct().ToList();
            var colors = spec.Techs.Where(t => t.Chain != null).Select(t => ColorKey(t)).Distinct().ToList();

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(Signature);
            w.Write((byte)10);   // MGFX version of MonoGame 3.8.x
            w.Write((byte)0);    // profile: OpenGL
            w.Write(StableHash(spec.Path));

            // constant buffers
            w.Write(chains.Count);
            foreach (var c in chains)
            {
                var names = c.Split('|')[0].Split(',');
                w.Write("vs_uniforms_vec4");
                w.Write((short)(64 * names.Length));
                w.Write(names.Length);
                for (int i = 0; i < names.Length; i++)
                {
                    w.Write(ParamIndex(names[i]));
                    w.Write((ushort)(64 * i));
                }
            }

            // shaders: vertex shaders first, then pixel shaders
            w.Write(chains.Count + colors.Count);
            for (int i = 0; i < chains.Count; i++)
            {
                var parts = chains[i].Split('|');
                WriteShader(w, true, VertexGlsl(parts[0].Split(',').Length, parts.Contains("s"), parts.Contains("v")), new[] { (byte)i });
            }
            foreach (var c in colors)
                WriteShader(w, false, PixelGlsl(c), new byte[0]);

            // parameters
            w.Write(spec.Params.Count);
            foreach (var p in spec.Params)
                WriteParam(w, p.Name, p.Kind);

            // techniques, one pass each
            w.Write(spec.Techs.Count);
            foreach (var t in spec.Techs)
            {
                w.Write(t.Name);
                w.Write(0);          // annotations
                w.Write(1);          // passes
                w.Write("P0");
                w.Write(0);
                if (t.Chain == null)
                {
                    w.Write(-1);
                    w.Write(-1);
                }
                else
                {
                    w.Write(chains.IndexOf(ChainKey(t)));
                    w.Write(chains.Count + colors.IndexOf(ColorKey(t)));
                }
                // In MonoGame a pass without its own states leaves the device's blend,
                // depth-stencil and rasterizer states as they are when it applies, so the states
                // the calling code set decide, for example, how the half-transparent colours
                // blend.
                w.Write(false);      // no blend state
                w.Write(false);      // no depth stencil state
                w.Write(false);      // no rasterizer state
            }
            w.Write(Signature);
            w.Flush();
            return ms.ToArray();
        }

        static string ChainKey(Tech t) => string.Join(",", t.Chain) + (t.Shade ? "|s" : "") + (t.Voxel ? "|v" : "");

        static string ColorKey(Tech t) =>
            string.Join(",", t.Color.Select(f => f.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture))) + (t.Shade ? "|s" : "");

        static void WriteShader(BinaryWriter w, bool vertex, string glsl, byte[] cbuffers)
        {
            w.Write(vertex);
            var code = Encoding.ASCII.GetBytes(glsl);
            w.Write(code.Length);
            w.Write(code);
            // No sampler is written, so MonoGame binds no texture when the pass applies: a texture
            // set on a texture parameter is stored in the parameter but never reaches the screen.
            w.Write((byte)0);                 // samplers
            w.Write((byte)cbuffers.Length);
            w.Write(cbuffers);
            if (vertex)
            {
                // Only the position element is declared as an attribute, so other elements of the
                // vertex data, such as texture coordinates or normals, are not read by these
                // shaders.
                w.Write((byte)1);             // attributes
                w.Write("vs_v0");
                w.Write((byte)0);             // VertexElementUsage.Position
                w.Write((byte)0);             // usage index
                w.Write((short)0);
            }
            else
                w.Write((byte)0);
        }

        // EffectParameterClass: Scalar 0, Vector 1, Matrix 2, Object 3.
        // EffectParameterType: Single 3, Texture2D 7.
        static void WriteParam(BinaryWriter w, string name, P kind)
        {
            switch (kind)
            {
                case P.Matrix:
                    WriteParamHeader(w, 2, 3, name, 4, 4);
                    w.Write(0); w.Write(0);   // no elements, no struct members
                    Xnb.Write(w, new float[16]);
                    break;
                case P.Bones:
                    WriteParamHeader(w, 2, 3, name, 4, 4);
                    // The array takes up to MaxBones matrices through SetValue, but no shader here
                    // reads it: the skinned technique's chain is WorldViewProj alone, so bone
                    // transforms never move the vertices.
                    w.Write(MaxBones);
                    for (int i = 0; i < MaxBones; i++)
                    {
                        WriteParamHeader(w, 2, 3, "", 4, 4);
                        w.Write(0); w.Write(0);
                        Xnb.Write(w, new float[16]);
                    }
                    w.Write(0);
                    break;
                case P.Texture:
                    WriteParamHeader(w, 3, 7, name, 0, 0);
                    w.Write(0); w.Write(0);
                    break;
                default:
                    // float4: takes SetValue of float, int, Vector2/3/4 and Quaternion alike
                    WriteParamHeader(w, 1, 3, name, 1, 4);
                    w.Write(0); w.Write(0);
                    Xnb.Write(w, new float[4]);
                    break;
            }
        }

        static void WriteParamHeader(BinaryWriter w, byte cls, byte type, string name, byte rows, byte cols)
        {
            w.Write(cls);
            w.Write(type);
            w.Write(name);
            w.Write("");        // semantic
            w.Write(0);         // annotations
            w.Write(rows);
            w.Write(cols);
        }

        const string Precision = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n";

        static string VertexGlsl(int matrices, bool shade, bool voxel)
        {
            var sb = new StringBuilder(Precision);
            sb.Append("uniform vec4 vs_uniforms_vec4[" + (4 * matrices) + "];\n");
            sb.Append("uniform vec4 posFixup;\nattribute vec4 vs_v0;\n");
            if (shade) sb.Append("varying vec4 vFacePos;\n");
            string position = voxel ? "vec4(vs_v0.xyz, 1.0)" : "vs_v0";
            sb.Append("void main()\n{\n\tvec4 p = " + position + ";\n");
            for (int m = 0; m < matrices; m++)
            {
                int b = 4 * m;
                sb.Append($"\tp = vec4(dot(p, vs_uniforms_vec4[{b}]), dot(p, vs_uniforms_vec4[{b + 1}]), dot(p, vs_uniforms_vec4[{b + 2}]), dot(p, vs_uniforms_vec4[{b + 3}]));\n");
                // position after the first matrix (world space when there are more) gives the faces
                if (shade && (m == 0 && matrices > 1))
                    sb.Append("\tvFacePos = p;\n");
            }
            if (shade && matrices == 1)
                sb.Append("\tvFacePos = " + position + ";\n");
            sb.Append("\tgl_Position = p;\n");
            sb.Append("\tgl_Position.y = gl_Position.y * posFixup.y;\n");
            sb.Append("\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n");
            sb.Append("\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            return sb.ToString();
        }

        static string PixelGlsl(string colorKey)
        {
            var parts = colorKey.Split('|');
            string color = "vec4(" + parts[0] + ")";
            var sb = new StringBuilder(Precision);
            if (parts.Length > 1)
            {
                sb.Append("varying vec4 vFacePos;\nvoid main()\n{\n");
                sb.Append("\tvec3 n = cross(dFdx(vFacePos.xyz), dFdy(vFacePos.xyz));\n");
                sb.Append("\tfloat l = length(n);\n");
                sb.Append("\tfloat s = l > 0.0 ? 0.55 + 0.45 * abs(dot(n / l, vec3(0.267, 0.802, 0.535))) : 1.0;\n");
                sb.Append("\tvec4 c = " + color + ";\n");
                sb.Append("\tgl_FragColor = vec4(c.rgb * s, c.a);\n}\n");
            }
            else
                sb.Append("void main()\n{\n\tgl_FragColor = " + color + ";\n}\n");
            return sb.ToString();
        }

        /// <summary>The effect cache key: distinct per effect, the same on every run.</summary>
        static int StableHash(string s)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char ch in s)
                    h = (h ^ ch) * 16777619;
                return h;
            }
        }
    }
}
