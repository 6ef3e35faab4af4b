using System;

namespace Prilerel.Primitive
{
    /// <summary>
    /// A light colour of three 4-bit channels (0-15), one byte each. The packed form is the one
    /// VertexLightProcessor keeps per voxel: red in bits 12-15, green in 8-11, blue in 4-7; the
    /// low 4 bits (sun) are left 0.
    /// </summary>
    public struct Vector3b
    {
        public byte X;
        public byte Y;
        public byte Z;

        public Vector3b(byte x, byte y, byte z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Unpacks a colour in the RGBX layout, e.g. 0xF840 gives (15, 8, 4).
        /// </summary>
        public Vector3b(ushort packedColor)
        {
            X = (byte)((packedColor >> 12) & 15);
            Y = (byte)((packedColor >> 8) & 15);
            Z = (byte)((packedColor >> 4) & 15);
        }

        public ushort PackAsColor_RGBX()
        {
            return (ushort)(((X & 15) << 12) | ((Y & 15) << 8) | ((Z & 15) << 4));
        }

        public static bool operator ==(Vector3b a, Vector3b b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3b a, Vector3b b)
        {
            return a.X != b.X || a.Y != b.Y || a.Z != b.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3b && this == (Vector3b)obj;
        }

        public override int GetHashCode()
        {
            return PackAsColor_RGBX();
        }

        public override string ToString()
        {
            return "vector3b (" + X + "," + Y + "," + Z + ")";
        }
    }
}
