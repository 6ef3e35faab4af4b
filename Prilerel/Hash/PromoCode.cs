/*
 * Produces and checks a nine-character promo code tied to a gamer tag and to two titles from
 * GristmillGames, and draws a boxed panel that shows it. The code hashes the gamer tag and both
 * titles, combines them as tag plus issuing title minus target title, and formats the last nine
 * characters as xxx-xxx-xxx. PromoCode generates a code on construction and lays out its three
 * lines once. CheckCode, run in the target game, recomputes the code for each listed title to find
 * which game issued it.
 */
using System;
using BigInteger = System.Numerics.BigInteger;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

namespace Prilerel.Hash
{
    public class PromoCode
    {
        private readonly SpriteFont _font;
        private string _code;
        private string _game;
        private string _unlocks = "for unlocks";
        private string _debugCode;
        private Rectangle _bounds;
        private Vector2 _codePosition;
        private Vector2 _gamePosition;
        private Vector2 _unlocksPosition;
        private Vector2 _debugPosition;

        /// <summary>
        /// Moves only the panel origin; line offsets are relative to it and added in Draw.
        /// </summary>
        public Vector2 Position
        {
            set
            {
                _bounds.X = (int)value.X;
                _bounds.Y = (int)value.Y;
            }
        }

        public Color ForeColor { get; set; }

        public PromoCode(SpriteFont font, string gamerTag)
        {
            _font = font;

            string title2;
            _code = "Promo code: " + CodeGenerator.Generate(gamerTag, out title2);
            _game = string.Format("Enter in {0}", title2);
            Vector2 codeSize = font.MeasureString(_code);
            Vector2 unlocksSize = font.MeasureString(_unlocks);
            Vector2 gameSz = font.MeasureString(_game);
            // Width follows the wider of the code and game lines plus 20; the unlocks line is not
            // measured into the width.
            int width = (int)MathHelper.Max(codeSize.X, gameSz.X) + 20;
            int height = (int)(codeSize.Y + gameSz.Y + unlocksSize.Y) + 40;
            _bounds = new Rectangle(0, 0, width, height);

            // Lines stack from the top with 10 pixels above each: game, then unlocks, then code,
            // each centred in the panel width.
            float y = 10;
            _gamePosition = new Vector2((width - gameSz.X) / 2, y);
            y += gameSz.Y + 10;
            _unlocksPosition = new Vector2((width - unlocksSize.X) / 2, y);
            y += unlocksSize.Y + 10;
            _codePosition = new Vector2((width - codeSize.X) / 2, y);
            ForeColor = Color.White;
        }

        public void Draw(MenuScreen screen, GameTime gameTime)
        {
            SpriteBatch b = screen.SpriteBatch;
            float a = screen.TransitionAlpha;
            float s = GameScreen.Scale;

            var color = Color.White;
            // Background and border fade with the screen's TransitionAlpha.
            b.FillRect(_bounds, s, Color.Black * a * 0.5f);
            b.DrawRect(_bounds, 2, s, color * a);

            Vector2 loc = new Vector2(_bounds.X, _bounds.Y);
            b.DrawShadowString(_font, _game, _gamePosition + loc, color, a);
            b.DrawShadowString(_font, _unlocks, _unlocksPosition + loc, color, a);
            b.DrawShadowString(_font, _code, _codePosition + loc, color, a);
        }
    }

    public class CodeGenerator
    {
        public static readonly string[] GristmillGames = {
            "Xenominer",
            "DownGate"
        };

        /// <summary>
        /// Sets the bit for the game's index in GristmillGames: Xenominer gives 1 and DownGate
        /// gives 2, so a flag of 0 with DownGate becomes 2. An unknown name returns the flag
        /// unchanged.
        /// </summary>
        public static int AdjustCodeFlag(string codeName, int codeFlag)
        {
            int i = 1;
            foreach (string game in GristmillGames)
            {
                if (codeName == game)
                {
                    codeFlag |= i;
                    break;
                }
                i = i << 1;
            }
            return codeFlag;
        }

        public static string Generate(string gamerTag, out string title2)
        {
            string title1 = GameManager.Game.Title;
            title2 = title1;
            // Draws random entries until one differs from the running game's title, so the target
            // is another game.
            while (title2 == title1)
            {
                title2 = GristmillGames[GlobalHelpers.GlobalRandom.Next(GristmillGames.Length)];
            }
            return Generate(gamerTag, title1, title2);
        }

        public static string Generate(string gamerTag, string title, string title2)
        {
            BigInteger h = FnvHash.GetHash(gamerTag, 128);
            BigInteger a = FnvHash.GetHash(title, 64);
            BigInteger b = FnvHash.GetHash(title2, 64);
            // The issuing title adds and the target title subtracts, so swapping the two yields a
            // different code; CheckCode relies on this order.
            BigInteger h2 = h + a - b;
            string hs = h2.ToString(36);
            // Only the last nine characters are kept; Substring throws if the string is shorter.
            return GetCode(hs.Substring(hs.Length - 9));
        }

        private static string GetCode(string code)
        {
            // Dashes at 3 and then 7 give xxx-xxx-xxx, so abcdefghi becomes abc-def-ghi, and every
            // 0 becomes O.
            StringBuilder s = new StringBuilder(11);
            s.Append(code);
            s.Insert(3, "-");
            s.Insert(7, "-");
            s.Replace('0', 'O');
            return s.ToString();
        }

        public static string CheckCode(string gamerTag, string hash)
        {
            if (hash != null && hash.Length > 8)
            {
                // Input typed without dashes is formatted the same way before comparing.
                if (hash.IndexOf("-") == -1)
                {
                    hash = GetCode(hash);
                }
                foreach (string title in GristmillGames)
                {
                    // Each listed title is tried as the issuer with this game as target, matching
                    // how Generate built the code in the issuing game; the comparison ignores
                    // case.
                    string s = Generate(gamerTag, title, GameManager.Game.Title);
                    if (s.Equals(hash, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return title;
                    }
                }
            }
            // Null means the hash was too short or matched no title.
            return null;
        }
    }
}
