/*
 * Carries a byte array and an error string; a null Error means the data is valid.
 */
using System;

using Microsoft.Xna.Framework;


namespace Prilerel.Primitive
{
    public struct BinaryData
    {
        public byte[] Data { get; set; }
        public String Error { get; set; }
        public bool IsValid { get { return (Error == null); } }

    }
}
