/*
 * Shows a 400-wide dialog whose text lines come from a content asset named after the title. The
 * constructor removes spaces and apostrophes from the title and, by default, adds a suffix to get
 * the asset name. LoadContent then loads that list of strings and adds each one as fading text,
 * with lines that start with "Version" used as headers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
    public class InfoDialog : FadeDialog
    {
        #region Properties

        protected string Filename { get; private set; }

        #endregion

        public InfoDialog(string text)
            :this(text, true)
        {
            
        }

        protected InfoDialog(string text, bool useExt)
            : base(text)
        {
            SetWidth(400);
            YPosition = TitleYPos;

            const string Ext = "-xbox";

            // Example: the title "What's New" gives "WhatsNew", and then "WhatsNew-xbox" when
            // useExt is true.
            Filename = text.Replace(" ", string.Empty).Replace("'", string.Empty);
            if (useExt)
            {
                Filename += Ext;
            }
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.B, "back");
        }

        protected List<string> GetList()
        {
            return Content.Load<List<string>>(Filename);
        }

        protected override void LoadContent(ContentManager content)
        {
            // Initialize has just set InnerBounds, but FadeDialog calls SetLimits only after this
            // hook returns, so it runs here first to give AddText a valid start position.
            SetLimits();

            var list = GetList();
            foreach (string s in list)
            {
                AddText(s, s.StartsWith("Version"));
            }
        }
    }
}
