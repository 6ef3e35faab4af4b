using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens
{
    /// <summary>
    /// Breaks text into lines that fit a width when drawn with a font. Existing line breaks are
    /// kept; lines break between words, and a word wider than the whole line is broken between
    /// its characters.
    /// </summary>
    public static class WordWrapper
    {
        public static string WrapText(SpriteFont font, string text, float maxWidth)
        {
            return WrapText(font, text, maxWidth, 1f);
        }

        /// <summary>
        /// maxWidth is in screen pixels; the text is measured at the given draw scale.
        /// </summary>
        public static string WrapText(SpriteFont font, string text, float maxWidth, float scale)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = new StringBuilder(text.Length + 16);
            var paragraphs = text.Replace("\r\n", "\n").Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                    result.Append('\n');

                var line = new StringBuilder();
                foreach (var word in paragraphs[p].Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (Fits(font, candidate, maxWidth, scale))
                    {
                        line.Clear().Append(candidate);
                        continue;
                    }

                    if (line.Length > 0)
                    {
                        result.Append(line).Append('\n');
                        line.Clear();
                    }

                    // A word too wide for a line of its own is cut where the width runs out.
                    foreach (char c in word)
                    {
                        if (line.Length > 0 && !Fits(font, line.ToString() + c, maxWidth, scale))
                        {
                            result.Append(line).Append('\n');
                            line.Clear();
                        }
                        line.Append(c);
                    }
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Wraps the text of the builder in place.
        /// </summary>
        public static void WrapText(SpriteFont font, StringBuilder text, float maxWidth, float scale)
        {
            var wrapped = WrapText(font, text.ToString(), maxWidth, scale);
            text.Clear().Append(wrapped);
        }

        private static bool Fits(SpriteFont font, string text, float maxWidth, float scale)
        {
            return font.MeasureString(text).X * scale <= maxWidth;
        }
    }
}
