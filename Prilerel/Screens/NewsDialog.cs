/*
 * News menu with one button per topic and a few centered lines of information text above them.
 * Credits opens the credits screen, and Content, present only when codes are enabled, asks for a
 * promo code through the on-screen keyboard. Every other button opens an InfoDialog titled with
 * the button text, which loads the text asset named after it. A code entry is checked against the
 * gamer tag, and the result goes to OnSaveAction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Hash;
using Prilerel.Network;
using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
    public class NewsDialog : ButtonDialog
    {
        public bool EnableCodes { get; set; }

        public Action<string> OnSaveAction { get; set; }

        public NewsDialog() : this(false)
        {
        }

        #region Constants

        private const string ComingSoon = "Coming Soon";
        private const string WhatsNew = "What's New";
        private const string Fixes = "Bug Fixes";
        private const string Credits = "Credits";
        private const string Code = "Content";

        #endregion

        #region Fields

        /// <summary>
        /// Maps each information line to its position. A repeated string would keep only its last
        /// position.
        /// </summary>
        private readonly Dictionary<string, Vector2> _text = new Dictionary<string, Vector2>();

        #endregion

        public NewsDialog(bool enableCodes)
            : base("News")
        {
            SetWidth(400);
            YPosition = TitleYPos;

            EnableCodes = enableCodes;
            if (enableCodes)
            {
                // Made taller when the fifth button, Content, is shown.
                SetHeight(400);
            }
        }

        #region Content

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.A, "select");
            AddDisplayButton(XboxButtonType.B, "back");
        }

        protected override void LoadContent(ContentManager content)
        {
            // Reserves the top 120 scaled pixels for the information text. LayoutMenu, which runs
            // after this hook, centers the buttons in the space left below it.
            ButtonOffset = BaseDialog.ScaleValue(120);

            AddButton(ComingSoon);
            AddButton(WhatsNew);
            AddButton(Fixes);
            AddButton(Credits);
            if (EnableCodes)
            {
                AddButton(Code);
            }

            float yPos = InnerBounds.Y;

            AddText(String.Format("{0} Information", GameManager.Title), ref yPos);
            AddText("www.elvemex.example", ref yPos);
            // A gap of 15 scaled pixels between the two text groups.
            yPos += 15 * GameScreen.Scale;
            AddText("Forums", ref yPos);
            AddText("forums.elvemex.example", ref yPos);
        }

        #endregion

        public override void HandleClick(Button button)
        {
            if (button.Text == Credits)
            {
                AddDialog(new CreditsScreen());
            }
            else if (button.Text == Code)
            {
                KeyboardHelper.GetKeyboardInput(ScreenManager, ControllingPlayer.Value,
                                                "Enter Promo Code", "", "", SaveCode);
            }
            else
            {
                // Example: "Coming Soon" loads the asset "ComingSoon-xbox".
                AddDialog(new InfoDialog(button.Text));
            }
        }

        private void SaveCode(string code)
        {
            // The result of the check is passed on as it is. It is dropped when no OnSaveAction is
            // set.
            string ret = CodeGenerator.CheckCode(NetworkManager.GamerTag, code);
            if (OnSaveAction != null)
            {
                OnSaveAction(ret);
            }
        }

        private void AddText(string text, ref float y)
        {
            Vector2 size = Font.MeasureString(text) * GameScreen.Scale;

            // Centered horizontally in InnerBounds. y then moves down by the scaled height of the
            // line.
            _text[text] = new Vector2(InnerBounds.X + ((InnerBounds.Width - size.X) / 2), y);
            y += size.Y;
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            foreach (var key in _text.Keys)
            {
                // Drawn after the base, so the text appears over the dialog background.
                SpriteBatch.DrawShadowString(Font, key, _text[key], GameScreen.Scale, Color.White, TransitionAlpha);
            }
        }
    }
}
