/*
 * Builds a copy of a string in which each character the given SpriteFont has no glyph for becomes
 * a space, so the length and character positions stay the same as the input's.
 */
using System;
using System.Linq;
using Prilerel.IO;

using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Helpers
{
    /// <summary>
    /// Small helper that replaces characters the font cannot draw with spaces
    /// </summary>
    public static class StringCleaner
    {
        public static string GetCleanString(string inputString, SpriteFont spriteFont)
        {
            char[] inp = inputString.ToCharArray();
            char[] outp = new char[inp.Length];
            for (int i = 0; i < inp.Length; i++)
            {
                // With a font lacking 'é', "aéb" comes out as "a b".
                if(spriteFont.Characters.Contains(inp[i]))
                {
                    outp[i] = inp[i];
                }
                else
                {
                    outp[i] = ' '; 
                }
            }
            return new string(outp);
        }
    }
}
