/*
 * SpriteBatch helpers for text with a drop shadow or a one-pixel outline, scaled textures and
 * images, solid and outlined rectangles made from the blank texture, and a full-viewport fade. The
 * shorter DrawShadowString overloads supply scale 1 or alpha 1 and forward to the full string or
 * StringBuilder versions. Every helper draws into a batch that the caller has already begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace Prilerel.Screens
{
    public static class Extensions
    {
        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, string message, Vector2 position, Color color)
        {
            spriteBatch.DrawShadowString(font, message, position, 1, color);
        }

        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, string message, Vector2 position, Color color, float alpha)
        {
            spriteBatch.DrawShadowString(font, message, position, 1, color, alpha);
        }

        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, string message, Vector2 position, float scale, Color color, float alpha)
        {
            // Only null is skipped. An empty string is passed on to DrawString.
            if (message == null)
            {
                Logger.DebugLog("Drawing null or empty string");
                return;
            }
            // draw shadow
            spriteBatch.DrawString(font, message, position + Vector2.One,
                Color.Black * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            // draw message
            spriteBatch.DrawString(font, message, position, color * alpha,
                0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the text in black at the four diagonal one-pixel offsets, then in the given colour
        /// on top at the original spot. Trace from (10,10): outlines at (9,9), (9,11), (11,11) and
        /// (11,9), then the text at (10,10).
        /// </summary>
        public static void DrawOutlineString(this SpriteBatch spriteBatch, SpriteFont font, string message, Vector2 position, Color color, float alpha)
        {
            Color outlineColor = Color.Black * alpha;
            // Multiplying a Color by alpha scales all four channels, which is how a fade works
            // under XNA's premultiplied-alpha blending.
            color *= alpha;

            Vector2 actPos = position - Vector2.One;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y += 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.X += 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y -= 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y += 1;
            actPos.X -= 1;
            spriteBatch.DrawString(font, message, actPos, color);
        }

        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder message, Vector2 position, Color color)
        {
            spriteBatch.DrawShadowString(font, message, position, 1, color, 1);
        }

        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, string message, Vector2 position, float scale, Color color)
        {
            spriteBatch.DrawShadowString(font, message, position, scale, color, 1);
        }

        public static void DrawShadowString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder message, Vector2 position, float scale, Color color, float alpha)
        {
            // draw shadow
            spriteBatch.DrawString(font, message, position + Vector2.One,
                Color.Black * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            // draw message
            spriteBatch.DrawString(font, message, position, color * alpha,
                0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The same five-pass outline as the string overload, taking a StringBuilder instead.
        /// </summary>
        public static void DrawOutlineString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder message, Vector2 position, Color color, float alpha)
        {
            Color outlineColor = Color.Black * alpha;
            color *= alpha;

            Vector2 actPos = position - Vector2.One;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y += 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.X += 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y -= 2;
            spriteBatch.DrawString(font, message, actPos, outlineColor);
            actPos.Y += 1;
            actPos.X -= 1;
            spriteBatch.DrawString(font, message, actPos, color);
        }

        /// <summary>
        /// Draws the texture at its position unchanged and scales it by the global game scale that
        /// Image.Scale returns.
        /// </summary>
        public static void DrawImage(this SpriteBatch spriteBatch, Image image, Color color)
        {
            spriteBatch.Draw(
                image.Texture,
                image.Position,
                null,
                image.Scale,
                color
            );
        }

        /// <summary>
        /// Unlike SpriteBatch's own overloads, this scales the position as well as the glyphs, so a
        /// layout written for scale 1 keeps its proportions. With scale 0.5, text placed at
        /// (200,100) is drawn at (100,50) at half size.
        /// </summary>
        public static void DrawString(this SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, Color color)
        {
            spriteBatch.DrawString(
                font,
                text,
                position * scale,
                color,
                0, Vector2.Zero, scale, SpriteEffects.None, 0f
            );
        }

        public static void DrawString(this SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, Vector2 position, float scale, Color color)
        {
            spriteBatch.DrawString(
                font,
                text,
                position * scale,
                color,
                0, Vector2.Zero, scale, SpriteEffects.None, 0f
            );
        }

        /// <summary>
        /// Only the rectangle's top-left corner is used, scaled along with the texture. Its width
        /// and height are ignored, and the texture keeps its own size times scale.
        /// </summary>
        public static void Draw(this SpriteBatch spriteBatch, Texture2D image, Rectangle bounds, float scale, Color color)
        {
            spriteBatch.Draw(
                image,
                new Vector2(bounds.X, bounds.Y) * scale,
                null,
                color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f
            );
        }

        /// <summary>
        /// Stretches the texture, or its source region, to fill the rectangle returned by
        /// bounds.Scale(scale, false).
        /// </summary>
        public static void Draw(this SpriteBatch spriteBatch, Texture2D image, Rectangle bounds, Rectangle? source, float scale, Color color)
        {
            spriteBatch.Draw(
                image,
                bounds.Scale(scale, false),
                source,
                color
            );
        }

        /// <summary>
        /// The position is used as given and only the texture is scaled, unlike the Rectangle
        /// overload that scales the corner too.
        /// </summary>
        public static void Draw(this SpriteBatch spriteBatch, Texture2D image, Vector2 position, float scale, Color color)
        {
            spriteBatch.Draw(
                image,
                position,
                null,
                color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f
            );
        }

        public static void Draw(this SpriteBatch spriteBatch, Texture2D image, Vector2 position, Rectangle? source, float scale, Color color)
        {
            spriteBatch.Draw(
                image,
                position,
                source,
                color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f
            );
        }

        public static void FillRect(this SpriteBatch spriteBatch, Rectangle bounds, float scale, Color color)
        {
            spriteBatch.FillRect(PrilerelResources.Blank, bounds, scale, color);
        }

        public static void FillRect(this SpriteBatch spriteBatch, Texture2D image, Rectangle bounds, float scale, Color color)
        {
            // Width and height are scaled and truncated while X and Y stay put, so the fill grows
            // from its top-left corner. For example, (10,10,100,50) at scale 1.5 fills
            // (10,10,150,75). Scale 1 is passed on because the size already includes the scale.
            bounds = new Rectangle(bounds.X, bounds.Y, (int)(bounds.Width * scale), (int)(bounds.Height * scale));
            spriteBatch.Draw(image, bounds, null, 1f, color);
        }

        /// <summary>
        /// Draws four bands: full-width top and bottom strips, plus two side strips that fit
        /// between them. Trace with (0,0,100,50), thickness 2 and scale 1: the height is 46, the
        /// top is at y 0, the sides run from y 2 at x 0 and x 98, and the bottom is at y 48.
        /// </summary>
        public static void DrawRect(this SpriteBatch spriteBatch, Rectangle bounds, int thickness, float scale, Color color)
        {
            int width = (int)(bounds.Width * scale);
            int height = (int)(bounds.Height * scale) - (thickness * 2);
            int x = bounds.X;
            int y = bounds.Y;
            spriteBatch.Draw(PrilerelResources.Blank, new Rectangle(x, y, width, thickness), color);
            y += thickness;
            spriteBatch.Draw(PrilerelResources.Blank, new Rectangle(x, y, thickness, height), color);
            spriteBatch.Draw(PrilerelResources.Blank, new Rectangle(x + width - thickness, y, thickness, height), color);
            y += height;
            spriteBatch.Draw(PrilerelResources.Blank, new Rectangle(x, y, width, thickness), color);
        }

        public static void FadeBackground(this SpriteBatch spriteBatch, Viewport viewport, Color color, float fade)
        {
            // Values outside (0,1] draw nothing. A fade of 0 makes no draw call, and values above
            // 1 are skipped rather than clamped.
            if (fade > 0 && fade <= 1)
                spriteBatch.Draw(PrilerelResources.Blank,
                    new Rectangle(0, 0, viewport.Width, viewport.Height),
                    color * fade);
        }

        public static float GetHeight(this SpriteFont font)
        {
            if (font == null)
                return 0;
            // Line height comes from measuring the two-character sample "Mj", which has a tall
            // glyph and a descender. A null font gives 0.
            return font.MeasureString("Mj").Y;
        }

        public static void Set(this StringBuilder sb, string text)
        {
            // Setting Length to 0 empties the builder but keeps its capacity, so a reused builder
            // avoids new allocations.
            sb.Length = 0;
            sb.Append(text);
        }
    }
}
