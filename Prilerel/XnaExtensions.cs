/*
 * Static extension helpers for developer gamertag checks, rectangle scaling and hit tests,
 * appending integers to a StringBuilder without building a string, and converting a Vector3 to
 * text or bytes and back.
 */
#region USING STATEMENTS
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Prilerel.IO;
#endregion

namespace Prilerel
{
    public static class XnaExtensions
    {
        private static readonly List<string> DevelopersGametags = new List<string>()
        {
            "dev alpha",
            "dev bravo",
            "dev charlie",
            "dev delta",
            "dev echo",
        };

        public static bool IsDeveloper(this string gamerTag)
        {
            if (gamerTag == null)
                return false;

            // Lowercases the tag before lookup, so any casing of a listed tag matches. Null is
            // rejected first because ToLower would throw on it.
            return DevelopersGametags.Contains(gamerTag.ToLower());
        }
        
        public static Rectangle Scale(this Rectangle rectangle, float scale, bool round)
        {
            float x = rectangle.X * scale;
            float y = rectangle.Y * scale;
            float width = rectangle.Width * scale;
            float height = rectangle.Height * scale;
            if (round)
            {
                // Math.Round rounds halves to even, so 1.5 becomes 2 and 2.5 becomes 2. Without
                // rounding the final casts truncate, so 1.5 becomes 1.
                x = (int)Math.Round(x);
                y = (int)Math.Round(y);
                width = (int)Math.Round(width);
                height = (int)Math.Round(height);
            }

            return new Rectangle((int)x, (int)y, (int)width, (int)height);
        }

        public static bool Contains(this Rectangle rect, Vector2 position)
        {
            // Points on the Right and Bottom edges count as inside.
            return position.X >= rect.X && position.X <= rect.Right
               && position.Y >= rect.Y && position.Y <= rect.Bottom;
        }
        /// <summary>
        /// Top Left
        /// </summary>
        public static Vector2 TopLeft(this Rectangle rect)
        {
            return new Vector2(rect.X, rect.Y);
        }

        /// <summary>
        /// Shared scratch buffer reused by every AppendNumber call; 11 characters hold ten digits
        /// and a sign.
        /// </summary>
        static char[] numberBuffer = new char[11];

        public static StringBuilder AppendNumber(this StringBuilder sb, int number)
        {
            bool isNegative = number < 0;
            if (isNegative)
                number = -number;

            int index = numberBuffer.Length;
            do
            {
                // Digits fill from the end backwards: 305 writes '5', '0' and '3' at indexes 10, 9
                // and 8, and then indexes 8 to 10 are appended. The do-while means 0 still writes
                // one '0'.
                index--;
                numberBuffer[index] = (char)('0' + number % 10);
                number /= 10;
            }
            while (number > 0);

            if (isNegative)
            {
                index--;
                numberBuffer[index] = '-';
            }
            sb.Append(numberBuffer, index, numberBuffer.Length - index);
            return sb;
        }
        
        public static string Serialize(this Vector3 vector)
        {
            // The fields are joined with '|' and formatted with the current culture.
            return string.Format("{0}|{1}|{2}", vector.X, vector.Y, vector.Z);
        }

        public static void GetBytes(this Vector3 vector, DynamicCustomBinaryBuffer buffer) 
        {
            // The X, Y, Z order must match the order the FromBytes readers expect.
            buffer.Write(vector.X);
            buffer.Write(vector.Y);
            buffer.Write(vector.Z);
        }
        
        public static Vector3 FromBytes(byte[] data, ref int index)
        {
            // C# evaluates arguments left to right, so the three reads fill X, Y and Z in order
            // and advance index by 12 bytes.
            return new Vector3(GetFloat(data, ref index), GetFloat(data, ref index), GetFloat(data, ref index));
        }

        public static Vector3 FromBytes(DynamicCustomBinaryBuffer buffer, bool swapBytes)
        {
            return new Vector3(buffer.ReadFloat(swapBytes), buffer.ReadFloat(swapBytes), buffer.ReadFloat(swapBytes));
        }

        private static float GetFloat(byte[] data, ref int index)
        {
            // BitConverter reads the bytes in the machine's byte order.
            var f = BitConverter.ToSingle(data, index);
            index += 4;
            return f;
        }

        public static Vector3 Truncate(this Vector3 vector)
        {
            // Casting truncates toward zero, so -1.7 becomes -1.
            return new Vector3((int)vector.X, (int)vector.Y, (int)vector.Z);
        }
    }
}
