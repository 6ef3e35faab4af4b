/*
 * Holds the game's shared fonts in static properties. LoadContent<T> creates the concrete subclass
 * and has it fill those properties through LoadFonts. VerifyLoadedFonts then checks the four size
 * fonts and three LookAndFeel fonts, and it throws if LoadContent never ran.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Menu;

namespace Prilerel.Screens {
    /// <summary>
    /// Holds the fonts shared by the game. A concrete subclass loads them
    /// from a content manager.
    /// </summary>
    public abstract class GameFonts {
        /// <summary>
        /// The single loaded instance, which each LoadContent call replaces.
        /// </summary>
        private static GameFonts _fonts;

        protected abstract void LoadFonts(ContentManager contentManager);

        public static void LoadContent<T>(ContentManager content) where T : GameFonts, new() {
            _fonts = new T();
            _fonts.LoadFonts(content);
        }

        /// <summary>
        /// Subclasses can override this to check a different font set. The base version stops at
        /// the first missing font.
        /// </summary>
        protected virtual void VerifyFonts() {
            var fonts = new[]
                            {
                                TinyFont, SmallFont, MediumFont, LargeFont,
                                LookAndFeel.MenuFont, LookAndFeel.DialogTitleFont, LookAndFeel.MessageBoxFont
                            };
            VerifyFonts(fonts);
        }

        public static void VerifyLoadedFonts() {
            if(_fonts == null) throw new Exception();
            _fonts.VerifyFonts();
        }

        /// <summary>
        /// Throws "Missing fonts" on the first null entry. An empty array passes.
        /// </summary>
        protected void VerifyFonts(SpriteFont[] fonts) {
            foreach(var spriteFont in fonts) {
                if(spriteFont == null) throw new Exception("Missing fonts");
            }
        }

        public static SpriteFont TinyFont { get; protected set; }
        public static SpriteFont SmallFont { get; protected set; }
        public static SpriteFont MediumFont { get; protected set; }
        public static SpriteFont LargeFont { get; protected set; }
    }
}
