/*
 * Base screen for dialogs. LoadContent sets them up in a fixed order: reset, then, on first load
 * only, layout buttons, Initialize (background, position, bounds), the subclass content hook, the
 * menu base, the optional close button, and finally the row of hint buttons under the dialog.
 * Update calls UpdateDialog on the frame the dialog stops being covered. AddDialog opens child
 * dialogs at positions relative to this one. ExitScreen runs OnCloseAction once and then clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Prilerel.Screens.Menu
{
    public abstract class BaseDialog : ButtonMenu
    {
        #region Properties

        /// <summary>
        /// The value -1 is a marker for XPosition or YPosition that makes Initialize center the
        /// dialog on that axis in the viewport.
        /// </summary>
        public const int CenterY = -1;

        public const int CenterX = -1;

        public string Title { get; private set; }

        public Color TitleColor { get; set; }

        public bool ShowClose { get; set; }

        protected Button CloseButton { get; private set; }

        public int YPosition { get; set; }

        public int XPosition { get; set; }

        protected int Width { get; private set; }

        protected int Height { get; private set; }

        public Action OnCloseAction { get; set; }

        /// <summary>
        /// The value is scaled and then truncated. Example: 400 at scale 1.5 gives 600.
        /// </summary>
        public void SetWidth(float width) { Width = (int)(width * GameScreen.Scale); }

        public void SetHeight(float height) { Height = (int)(height * GameScreen.Scale); }

        /// <summary>
        /// When true, LoadContent adds no close button.
        /// </summary>
        public bool XboxDisplay { get; set; }

        #endregion

        #region Fields - Drawing

        /// <summary>
        /// Scaled once, when the dialog is constructed.
        /// </summary>
        public readonly int TitleYPos = (int)(LookAndFeel.TitleYPos * GameScreen.Scale);

        public readonly int TitleXPos = (int)(LookAndFeel.TitleXPos * GameScreen.Scale);

        public Rectangle Bounds { get; private set; }

        public Rectangle InnerBounds { get; protected set; }

        protected BaseBackground Background { get; set; }

        #endregion

        #region Fields - Buttons

        /// <summary>
        /// Image buttons drawn in a centered row along the bottom edge of Bounds.
        /// LayoutDisplayButtons assumes every image has the same width as the first one.
        /// </summary>
        protected readonly Dictionary<string, ButtonInfo> ButtonList = new Dictionary<string, ButtonInfo>();
        protected class ButtonInfo
        {
            public Texture2D Image;
            public Vector2 Position;
        }

        #endregion

        #region Fields - Xbox Button Display

        /// <summary>
        /// Hint buttons that still have Position equal to Vector2.Zero at layout time are centered
        /// in a row under the dialog. Buttons with any other position keep it.
        /// </summary>
        protected List<XboxButton> XboxDisplayButtons = new List<XboxButton>();

        #endregion
        
        protected BaseDialog(string title)
            : base()
        {
            Title = title;
            TitleColor = Color.White;

            YPosition = CenterY;
            XPosition = CenterX;

            ShowClose = true;

            // Here XboxDisplay can only be turned on. Otherwise it stays false unless it is set
            // through the property.
            if (GlobalHelpers.ShowXBoxButtons)
            {
                XboxDisplay = true;
            }
        }

        #region Update

        /// <summary>
        /// Holds the covered state from the previous frame, so UpdateDialog runs once per change
        /// from covered to uncovered (for example, when a child dialog closes) and not on every
        /// frame.
        /// </summary>
        private bool _covered;
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (_covered != coveredByOtherScreen)
            {
                _covered = coveredByOtherScreen;

                if (!_covered)
                {
                    UpdateDialog();
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to refresh their contents after another screen stops covering this
        /// one. It does nothing by default.
        /// </summary>
        protected virtual void UpdateDialog()
        {

        }

        #endregion

        #region Initialize

        /// <summary>
        /// Width and Height must already be set. Bounds and InnerBounds are only valid after this
        /// runs, so every layout step that follows depends on it.
        /// </summary>
        protected virtual void Initialize()
        {
            Background = GetBackground();
            Background.LoadContent(Content);
            Background.Title = Title;
            Background.SetBounds(Width, Height);

            if (YPosition == CenterY)
            {
                // Example: a viewport height of 720 and a background height of 400 give a Y of
                // 160.
                YPosition = (Viewport.Height - Background.Bounds.Height) / 2;
            }

            if (XPosition == CenterX)
            {
                XPosition = (Viewport.Width - Background.Bounds.Width) / 2;
            }

            // Bounds are copied only after the offset, so they are in screen coordinates.
            Background.Offset(XPosition, YPosition);

            Bounds = Background.Bounds;
            InnerBounds = Background.InnerBounds;
        }

        protected virtual BaseBackground GetBackground()
        {
            return LookAndFeel.DefaultDialog.Clone();
        }

        protected static int ScaleValue(int size)
        {
            return (int)(size * GameScreen.Scale);
        }

        #endregion

        #region XBox Buttons

        protected void AddDisplayButton(XboxButtonType buttonType, string text)
        {
            AddDisplayButton(buttonType, text, null);
        }

        /// <summary>
        /// A null position leaves the button's default position, so LayoutDisplayButtons can place
        /// it if that position is Vector2.Zero.
        /// </summary>
        protected void AddDisplayButton(XboxButtonType buttonType, string text, Vector2? position)
        {
            var button = new XboxButton(buttonType, text);

            if (position.HasValue)
            {
                button.Position = position.Value;
            }

            AddDisplayButton(button);
        }

        protected void AddDisplayButton(XboxButton button)
        {
            XboxDisplayButtons.Add(button);
        }

        #endregion

        #region LoadContent

        public override void LoadContent()
        {
            // Runs on every call. All the later steps are skipped once IsLoaded is true.
            ResetScreen();

            if (IsLoaded)
            {
                return;
            }

            // Hint buttons must be added before LayoutDisplayButtons runs at the end. The content
            // hook comes after Initialize so subclasses can read InnerBounds.
            AddLayoutButtons(Content);

            Initialize();
            LoadContent(Content);
            base.LoadContent();

            if (!XboxDisplay && ShowClose)
            {
                // Needs Background.ClosePosition, so it must come after Initialize.
                AddCloseButton(Content);
            }

            LayoutDisplayButtons();
        }

        protected virtual void AddLayoutButtons(ContentManager content)
        {

        }

        protected virtual void LoadContent(ContentManager content)
        {

        }

        protected virtual void AddCloseButton(ContentManager content)
        {
            var button = new CloseButton(this);
            button.SetPosition(Background.ClosePosition);

            CloseButton = button;
        }

        protected virtual void LayoutDisplayButtons()
        {
            int count = ButtonList.Count;
            if (count > 0)
            {
                var values = ButtonList.Values;
                int width = ButtonList.Values.First().Image.Width;

                // The gap between buttons is 40 unscaled pixels, and there is no gap after the
                // last one. Example: three 64-wide images give 104*3-40 = 272. With Bounds at X
                // 100 and width 400, the row starts at 100+(400-272)/2 = 164.
                int totalLength = ((width + 40) * count) - 40;

                int currentX = Bounds.X + (Bounds.Width - totalLength) / 2;

                foreach (var info in values)
                {
                    info.Position = new Vector2(currentX, Bounds.Bottom);
                    currentX += width + 40;
                }
            }

            if (XboxDisplayButtons.Count() > 0)
            {
                // This query is deferred, so Sum and the loop each filter the list again. A button
                // gets its new position only after it has been yielded, so the loop still visits
                // it.
                var unplacedButtons = from b in XboxDisplayButtons
                            where b.Position == Vector2.Zero
                            select b;
                // Example: widths 80 and 60 give 120+100-40 = 180. With no unplaced buttons the
                // total is -40 and the loop does nothing.
                float totalLength = unplacedButtons.Sum(b => b.Width + 40) - 40;

                float currentX = Bounds.X + (Bounds.Width - totalLength) / 2;

                foreach (var button in unplacedButtons)
                {
                    button.Position = new Vector2(currentX, Bounds.Bottom);
                    currentX += button.Width + 40;
                }
            }
        }

        #endregion

        #region Centering Helpers

        protected float CenterHorizontal(string text)
        {
            return CenterHorizontal(Font, text);
        }

        protected float CenterHorizontal(StringBuilder text)
        {
            // The text is measured in font units and multiplied by GameScreen.Scale. Example:
            // InnerBounds X 50 and width 300 with a 100-unit string at scale 1.5 give
            // 50+(300-150)/2 = 125.
            return InnerBounds.X + (InnerBounds.Width - (Font.MeasureString(text).X * GameScreen.Scale)) / 2;
        }

        protected float CenterHorizontal(SpriteFont font, string text)
        {
            return InnerBounds.X + (InnerBounds.Width - (font.MeasureString(text).X * GameScreen.Scale)) / 2;
        }

        protected float CenterHorizontal(MenuEntry entry)
        {
            // MenuEntry.Width is used as it is, with no scaling applied.
            return InnerBounds.X + (InnerBounds.Width - entry.Width) / 2;
        }

        protected float CenterVertical(string text)
        {
            return CenterVertical(Font, text);
        }

        protected float CenterVertical(StringBuilder text)
        {
            return InnerBounds.Y + (InnerBounds.Height - (Font.MeasureString(text).Y * GameScreen.Scale)) / 2;
        }

        protected float CenterVertical(SpriteFont font, string text)
        {
            return InnerBounds.Y + (InnerBounds.Height - (font.MeasureString(text).Y * GameScreen.Scale)) / 2;
        }

        protected float CenterVertical(MenuEntry entry)
        {
            return InnerBounds.Y + (InnerBounds.Height - entry.Height) / 2;
        }

        #endregion

        #region AddDialog

        public void AddDialog(BaseDialog dialog, bool ignoreOffset)
        {
            if (ignoreOffset)
            {
                // The child is added without changing its own XPosition and YPosition, so center
                // markers still apply.
                AddScreen(dialog, false);
                return;
            }

            AddDialog(dialog);
        }

        public void AddDialog(BaseDialog dialog)
        {
            AddDialog(dialog, 0, 0);
        }

        /// <summary>
        /// Replaces the child's position with this dialog's position plus the offset. This
        /// overrides any centering or position the child set in its constructor.
        /// </summary>
        public void AddDialog(BaseDialog dialog, int xOffset, int yOffset)
        {
            dialog.XPosition = this.XPosition + xOffset;
            dialog.YPosition = this.YPosition + yOffset;

            AddScreen(dialog, false);
        }

        #endregion

        #region Drawing

        protected override void DrawScreen(GameTime gameTime)
        {
            Background.Draw(SpriteBatch, gameTime, TitleColor, TransitionAlpha);

            // Hint and image buttons are hidden while another screen covers this one.
            if (!IsCovered)
            {
                DrawDisplayButtons();
            }
        }

        protected virtual void DrawDisplayButtons()
        {
            // Buttons appear only once the fade reaches 0.6, and from then on they fade with the
            // dialog.
            if (TransitionAlpha < .6)
            {
                return;
            }

            Color buttonColor = Color.White * TransitionAlpha;
            foreach (var info in ButtonList.Values)
            {
                SpriteBatch.Draw(info.Image, info.Position, buttonColor);
            }

            foreach (var button in XboxDisplayButtons)
            {
                button.Draw(SpriteBatch, TransitionAlpha);
            }
        }

        #endregion

        #region Menu Methods

        public bool IgnoreCloseActionOnCancel { get; set; }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cleared before base.OnCancel, so if the cancel leads to ExitScreen there is no
            // action left to run.
            if (IgnoreCloseActionOnCancel)
            {
                OnCloseAction = null;
            }

            base.OnCancel(playerIndex);
        }

        #endregion

        public override void ExitScreen()
        {
            base.ExitScreen();

            // Runs after base.ExitScreen and is then cleared, so one assigned action runs at most
            // once, even if ExitScreen is called again.
            if (OnCloseAction != null)
            {
                OnCloseAction();
                OnCloseAction = null;
            }
        }
    }
}
