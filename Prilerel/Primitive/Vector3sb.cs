/*
 * Three-component vector of signed bytes with value equality, wrapping addition, and a
 * pipe-separated text form that Parse reads back.
 */
using System;

namespace Prilerel.Primitive
{
    public struct Vector3sb
    {
        //Sizeof = 3 bytes

        public sbyte X;
        public sbyte Y;
        public sbyte Z;
        
        public Vector3sb(sbyte x, sbyte y, sbyte z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Each cast keeps only the low 8 bits in the default unchecked context, so 130 becomes
        /// -126.
        /// </summary>
        public Vector3sb(int x, int y, int z)
        {
            X = (sbyte)x;
            Y = (sbyte)y;
            Z = (sbyte)z;
        }

        public override bool Equals(object obj)
        {
            if (obj is Vector3sb)
            {
                var tmp = (Vector3sb)obj;
                return X == tmp.X && Y == tmp.Y && Z == tmp.Z;
            }
            // Arguments that are not a Vector3sb fall back to the base value-type comparison.
            return base.Equals(obj);
        }

        public static bool operator ==(Vector3sb a, Vector3sb b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3sb a, Vector3sb b)
        {
            return a.X != b.X || a.Y != b.Y || a.Z != b.Z;
        }

        public static Vector3sb operator +(Vector3sb a, Vector3sb b)
        {
            // Each sum is cast back to sbyte, so 100 + 100 wraps to -56 in an unchecked context.
            return new Vector3sb((sbyte)(a.X + b.X), (sbyte)(a.Y + b.Y), (sbyte)(a.Z + b.Z));
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal vectors always get equal hashes, but distinct ones can collide: (1,2,3) and
            // (0,0,0) both give 0.
            return X ^ Y ^ Z;
        }

        public override string ToString()
        {
            return "vector3sb (" + X + "," + Y + "," + Z + ")";
        }

        public string Serialize()
        {
            // Example: (1,-2,3) becomes "1|-2|3".
            return string.Format("{0}|{1}|{2}", X, Y, Z);
        }

        public static Vector3sb Parse(string text)
        {
            var split = text.Split('|');
            Vector3sb result = new Vector3sb();

            // Any piece count other than three returns (0,0,0); a piece that fails to parse leaves
            // that component at 0.
            if (split.Length == 3)
            {
                sbyte.TryParse(split[0], out result.X);
                sbyte.TryParse(split[1], out result.Y);
                sbyte.TryParse(split[2], out result.Z);
            }
            return result;
        }
    }
}
