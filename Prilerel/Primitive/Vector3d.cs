using System;
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive
{
    /// <summary>
    /// A double-precision position, so that small per-frame moves are not lost far from the
    /// origin; asVector3 hands it back as floats for drawing.
    /// </summary>
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Vector3 v)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        public Vector3d(Vector3i v)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        public void AddVFloat(Vector3 v)
        {
            X += v.X;
            Y += v.Y;
            Z += v.Z;
        }

        public Vector3 asVector3()
        {
            return new Vector3((float)X, (float)Y, (float)Z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Component by component, as a mask: (x, y, z) * (0, 1, 0) keeps only y.
        /// </summary>
        public static Vector3d operator *(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }

        public static Vector3d operator *(Vector3d a, double s)
        {
            return new Vector3d(a.X * s, a.Y * s, a.Z * s);
        }

        public double LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public override string ToString()
        {
            return "vector3d (" + X + "," + Y + "," + Z + ")";
        }
    }
}
