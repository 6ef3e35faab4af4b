/*
 * Static store for menu colours, sound cue names, title placement, textures, fonts and the default
 * dialog background. The static constructor fills the plain defaults and creates the MenuManager.
 * LoadContent then loads the textures and hands the button set to the nested Button class, so it
 * must run before any menu uses those textures. The fonts are not assigned in this class and stay
 * null until a caller sets them.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Prilerel.Screens.Menu
{
    /// <summary>
    ///     Encapsulates the various rendering and layout settings that
    ///     together determine the look and feel of a menu system.
    /// </summary>
    public static class LookAndFeel
    {
        /// <summary>
        /// Created once by the static constructor; the public setter allows replacing it.
        /// </summary>
        public static MenuManager MenuManager { get; set; }

        public static Color Hud { get; set; }

        public static Color Normal { get; set; }
        public static Color Highlight { get; set; }
        public static Color Disabled { get; set; }
        public static Color DisabledHighlight { get; set; }

        /// <summary>
        /// Sound cue names are kept as strings, not as loaded assets.
        /// </summary>
        public static string MenuSelect { get; set; }
        public static string MenuDisabledSelect { get; set; }
        public static string MenuMove { get; set; }

        public static int TitleYPos { get; set; }
        public const int CenterY = -1;
        
        public static int TitleXPos { get; set; }
        /// <summary>
        /// TitleXPos starts at this marker value instead of a pixel coordinate, while TitleYPos
        /// starts at a fixed 255.
        /// </summary>
        public const int CenterX = -1;

        static LookAndFeel()
        {
            Hud = GlobalHelpers.HudBlueColor;
            Normal = Color.White;
            Highlight = Color.Yellow;
            Disabled = Color.Gray;
            DisabledHighlight = Color.Goldenrod;

            MenuSelect = "Button_Beep";
            MenuDisabledSelect = "NoPlace";
            MenuMove = "Menu_Swoosh";

            TitleYPos = 255;
            TitleXPos = CenterX;

            // The default dialog background starts as a BlankBackground.
            DefaultDialog = new BlankBackground();
            BackgroundFade = 0.75f;

            MenuManager = new MenuManager();
        }

        public static void LoadContent(ContentManager contentManager)
        {
            Standard = contentManager.Load<Texture2D>(@"MenuTextures\Standard");
            Selected = contentManager.Load<Texture2D>(@"MenuTextures\Selected");
            Pressed = contentManager.Load<Texture2D>(@"MenuTextures\Pressed");
            Inactive = contentManager.Load<Texture2D>(@"MenuTextures\Inactive");
            TextShadow = contentManager.Load<Texture2D>(@"MenuTextures\TextShadow");

            // Maps the loaded set onto button states: Standard as Up, Pressed as Down, Selected as
            // Selected and Inactive as Disabled.
            Button.SetButtonStates(Standard, Pressed, Selected, Inactive, TextShadow);

            //
            // Load dialog textures
            //

            UpArrow = contentManager.Load<Texture2D>(@"MenuTextures\Dialog\arrow-up-red");
            DownArrow = contentManager.Load<Texture2D>(@"MenuTextures\Dialog\arrow-down-red");
            Checkbox = contentManager.Load<Texture2D>(@"MenuTextures\Dialog\Checkbox");
            Slider = contentManager.Load<Texture2D>(@"MenuTextures\Dialog\Slider");
            CloseButton = contentManager.Load<Texture2D>(@"MenuTextures\Done_button_inactive");
            CloseButtonHover = contentManager.Load<Texture2D>(@"MenuTextures\Done_button_hover");
        }
        #region LookAndFeel.Button

        public static class Button
        {
            public static Texture2D Up { get; set; }
            public static Texture2D Down { get; set; }
            public static Texture2D Selected { get; set; }
            public static Texture2D Disabled { get; set; }
            public static Texture2D TextShadow { get; set; }
            public static int ShadowWidth { get; set; }
            public static int ShadowHeight { get; set; }

            public static void SetButtonStates(Texture2D up, Texture2D down, Texture2D selected, Texture2D disabled, Texture2D textShadow)
            {
                Up = up;
                Down = down;
                Selected = selected;
                Disabled = disabled;
                TextShadow = textShadow;
                // The shadow size is reset to 15 by 4 on every call, whatever was set before.
                ShadowWidth = 15;
                ShadowHeight = 4;
            }
        }

        #endregion

        #region Dialog

        /// <summary>
        /// These five have private setters, so only LoadContent assigns them; the dialog textures
        /// below can also be set from outside.
        /// </summary>
        public static Texture2D Standard { get; private set; }
        public static Texture2D Selected { get; private set; }
        public static Texture2D Pressed { get; private set; }
        public static Texture2D Inactive { get; private set; }
        public static Texture2D TextShadow { get; private set; }
        public static Texture2D UpArrow { get; set; }
        public static Texture2D DownArrow { get; set; }
        public static Texture2D CloseButton { get; set; }
        public static Texture2D CloseButtonHover { get; set; }
        public static Texture2D Checkbox { get; set; }
        public static Texture2D Slider { get; set; }

        public static SpriteFont MenuFont { get; set; }
        public static SpriteFont DialogTitleFont { get; set; }
        public static SpriteFont MessageBoxFont { get; set; }

        public static BaseBackground DefaultDialog { get; set; }

        /// <summary>
        /// Set to 0.75 by the static constructor.
        /// </summary>
        public static float BackgroundFade { get; set; }
        #endregion
    }
}
