using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Prilerel.ParticleSystems
{
    /// <summary>
    /// One corner of a particle quad as ParticleBatch fills it: Corner packs the corner code (X,
    /// Y), the particle type (Z) and its life (W); Random packs the sizes and random bytes. The
    /// shader moves the particle from Position by Velocity and Acceleration over its age, which
    /// is the effect's current time minus Time, the time ParticleSystem added it at.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticleVertex : IVertexType
    {
        public Byte4 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Acceleration;
        public Color StartColor;
        public Color EndColor;
        public Color Random;
        public float Time;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Byte4, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Vector3, VertexElementUsage.Normal, 1),
            new VertexElement(40, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(44, VertexElementFormat.Color, VertexElementUsage.Color, 1),
            new VertexElement(48, VertexElementFormat.Color, VertexElementUsage.Color, 2),
            new VertexElement(52, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0));

        public const int SizeInBytes = 56;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
