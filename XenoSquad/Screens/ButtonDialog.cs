/*
 * Builds dialogs that show a wrapped text message above a column of buttons, plus a profile picker
 * on top of that. TextButtonDialog wraps and centres its message when content loads and pushes the
 * buttons to the bottom of the inner area. ProfileSelectionScreen adds one button per valid
 * profile before that load runs; on a click it selects the profile, fires its callback and closes.
 */
namespace XenoSquad.Screens {
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Prilerel.Screens;
    using Prilerel.Screens.Menu;

    public class TextButtonDialog : ButtonDialog {
        private string _message;
        private Vector2 _messagePosition;
        protected int Gap { get; set; }

        protected SpriteFont TextFont { get; set; }

        public TextButtonDialog(string title, string message) : base(title) {
            _message = message;
            TextFont = GameFonts.MediumFont;
            // Scaled with the screen, so a Scale of 1.5 gives a gap of 24.
            this.Gap = (int)(16.0f * GameScreen.Scale);
        }

        protected override void LoadContent(ContentManager content) {
            // Wraps to 20 units less than the inner width, and _message keeps the wrapped text
            // from then on.
            _message = WordWrapper.WrapText(this.TextFont, _message, (float)(this.InnerBounds.Width - 20), GameScreen.Scale);
            _messagePosition = new Vector2(this.CenterHorizontal(this.TextFont, _message), (float)(this.InnerBounds.Y + this.Gap));
        }

        protected override void LayoutMenu() {
            if(MenuEntries.Count == 0) {
                return;
            }
            // Leaves room for each entry's height plus a gap, and two extra gaps, taking the first
            // entry's height for all entries. With an inner height of 300, entries 40 high, a gap
            // of 16 and three entries, the offset is 300 - (56 * 3 + 32) = 100.
            this.ButtonOffset = (int)(this.InnerBounds.Height - ((MenuEntries[0].Height + this.Gap) * MenuEntries.Count + this.Gap * 2));
            base.LayoutMenu();
        }

        protected override void DrawScreen(GameTime gameTime) {
            base.DrawScreen(gameTime);
            this.SpriteBatch.DrawShadowString(this.TextFont, this._message, _messagePosition, GameScreen.Scale, Color.White, this.TransitionAlpha);
        }
    }

    public class ProfileSelectionScreen : TextButtonDialog {
        private readonly XenoSquad.ClassSystem.XSProfileData _profile;
        public Action OnProfileSelect { get; set; }

        public ProfileSelectionScreen(XenoSquad.ClassSystem.XSProfileData playerProfile) : this(playerProfile, string.Empty, "Select an ExoDrone") {
        }

        protected ProfileSelectionScreen(XenoSquad.ClassSystem.XSProfileData playerProfile, string title, string message) : base(title, message) {
            _profile = playerProfile;
            this.SetWidth(362f);
        }

        protected override void AddLayoutButtons(ContentManager content) {
            this.AddDisplayButton(XboxButtonType.A, "select");
            this.AddDisplayButton(XboxButtonType.B, "exit");
        }

        protected override void LoadContent(ContentManager content) { 
            // Invalid profiles get no button, so DefaultIndex takes the button's position.
            for(var i = 0; i < _profile.Profiles.Count; i++) {
                var pro = _profile.Profiles[i];
                if(!pro.IsValid) {
                    continue;
                }
                this.AddButton(new PlayerProfileButton(pro));
                // For example, with profiles valid, invalid, valid and SelectedProfile 2, two
                // buttons are made and DefaultIndex becomes 1.
                if(i == _profile.SelectedProfile) {
                    this.DefaultIndex = MenuEntries.Count - 1;
                }
            }
            base.LoadContent(content);
        }

        public override void HandleClick(Button button) {
            // Only profile buttons act here; a click on any other button leaves the dialog open.
            var command = button as PlayerProfileButton;
            if(command != null) {
                _profile.Select(command.PlayerData);
                if(this.OnProfileSelect != null) {
                    OnProfileSelect();
                }
                this.ExitScreen();
            }
        }
    }
}
