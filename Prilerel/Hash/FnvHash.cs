using System;
using System.Numerics;
using System.Text;

namespace Prilerel.Hash
{
    /// <summary>
    /// FNV-1a hash of a string's UTF-8 bytes, 64 or 128 bits wide, as an unsigned BigInteger:
    /// start from the offset basis, and for each byte xor it in and multiply by the FNV prime,
    /// modulo 2^bits.
    /// </summary>
    public static class FnvHash
    {
        static readonly BigInteger Offset64 = BigInteger.Parse("14695981039346656037");
        static readonly BigInteger Prime64 = BigInteger.Parse("1099511628211");
        static readonly BigInteger Offset128 = BigInteger.Parse("144066263297769815596495629667062367629");
        static readonly BigInteger Prime128 = BigInteger.Parse("309485009821345068724781371");

        public static BigInteger GetHash(string text, int bits)
        {
            BigInteger hash, prime;
            switch (bits)
            {
                case 64:
                    hash = Offset64;
                    prime = Prime64;
                    break;
                case 128:
                    hash = Offset128;
                    prime = Prime128;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("bits", bits, "FNV hashes here are 64 or 128 bits");
            }
            BigInteger mask = (BigInteger.One << bits) - 1;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                hash ^= b;
                hash = (hash * prime) & mask;
            }
            return hash;
        }
    }

    public static class BigIntegerExtensions
    {
        const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// The value written in the given base (2 to 36), lower-case digits, a '-' before a
        /// negative one.
        /// </summary>
        public static string ToString(this BigInteger value, int radix)
        {
            if (radix < 2 || radix > 36)
                throw new ArgumentOutOfRangeException("radix");
            if (value.IsZero)
                return "0";
            bool negative = value.Sign < 0;
            BigInteger rest = BigInteger.Abs(value);
            StringBuilder s = new StringBuilder();
            while (!rest.IsZero)
            {
                s.Insert(0, Digits[(int)(rest % radix)]);
                rest /= radix;
            }
            if (negative)
                s.Insert(0, '-');
            return s.ToString();
        }
    }
}
