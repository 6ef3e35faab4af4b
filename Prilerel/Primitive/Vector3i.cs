/*
 * An integer voxel position with conversions from float and double vectors, integer and float
 * distances, component arithmetic including offsets by a Vector3sb, and value equality whose hash
 * mixes each component with its own multiplier.
 */
using System;
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive
{
    /// <summary>
    /// A whole-voxel position. Float positions are cut toward zero, the same way World.VoxelAt
    /// turns a Vector3 into voxel coordinates.
    /// </summary>
    public struct Vector3i
    {
        public int X;
        public int Y;
        public int Z;

        public static readonly Vector3i Zero = new Vector3i(0, 0, 0);

        public Vector3i(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Each cast truncates, so (-1.7, 2.9, 0.4) becomes (-1, 2, 0), and -0.5 and 0.5 both land
        /// in voxel 0.
        /// </summary>
        public Vector3i(Vector3 v)
        {
            X = (int)v.X;
            Y = (int)v.Y;
            Z = (int)v.Z;
        }

        public Vector3i(Vector3d v)
        {
            X = (int)v.X;
            Y = (int)v.Y;
            Z = (int)v.Z;
        }

        /// <summary>
        /// Overwrites this instance in place, with the same truncation as the Vector3d constructor.
        /// </summary>
        public void Set(Vector3d v)
        {
            X = (int)v.X;
            Y = (int)v.Y;
            Z = (int)v.Z;
        }

        public Vector3 asVector3()
        {
            return new Vector3(X, Y, Z);
        }

        /// <summary>
        /// The middle of the voxel.
        /// </summary>
        public Vector3 Center()
        {
            return new Vector3(X + 0.5f, Y + 0.5f, Z + 0.5f);
        }

        /// <summary>
        /// Uses the integer DistanceSquared overload: from (0,0,0) to (1,2,2) that is 9, giving 3.
        /// </summary>
        public float Distance(Vector3i other)
        {
            return (float)Math.Sqrt(DistanceSquared(this, other));
        }

        /// <summary>
        /// Measures from the voxel's corner (asVector3), not from its Center.
        /// </summary>
        public static float DistanceSquared(Vector3i a, Vector3 b)
        {
            return Vector3.DistanceSquared(a.asVector3(), b);
        }

        /// <summary>
        /// The squares are summed in int arithmetic, so a difference of more than about 46340 on
        /// any axis overflows.
        /// </summary>
        public static int DistanceSquared(Vector3i a, Vector3i b)
        {
            int dx = a.X - b.X;
            int dy = a.Y - b.Y;
            int dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static Vector3i operator +(Vector3i a, Vector3i b)
        {
            return new Vector3i(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3i operator +(Vector3i a, Vector3sb b)
        {
            return new Vector3i(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3i operator -(Vector3i a, Vector3i b)
        {
            return new Vector3i(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static bool operator ==(Vector3i a, Vector3i b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3i a, Vector3i b)
        {
            return a.X != b.X || a.Y != b.Y || a.Z != b.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3i && this == (Vector3i)obj;
        }

        /// <summary>
        /// Each component is scaled by its own constant before the XOR, so permutations such as
        /// (1,2,3) and (3,2,1) usually hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return (X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791);
        }

        public override string ToString()
        {
            return "vector3i (" + X + "," + Y + "," + Z + ")";
        }
    }
}
