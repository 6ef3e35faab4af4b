/*
 * A dialog that shows the shared options as checkboxes and sliders and writes them back when Save
 * is clicked. The constructor takes OptionsIO.Options and, if a gameplay screen is given, passes
 * the options to it. LoadContent builds the controls from the current values. Clicking Save reads
 * every control back by its label text, updates the audio flags, passes the options to the game
 * screen again, saves them, shows whether the save worked and closes the dialog. Because controls
 * are found by label, the label strings act as keys.
 */
#region

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.World;

#endregion

namespace XenoSquad.Screens
{
    public class UserOptions<TW, TP> : BaseDialog
        where TW : PrilerelGameWorld
        where TP : PrilerelPlayer
    {
        /// <summary>
        /// These labels are both the displayed text and the keys used by Checked and SliderValue,
        /// so each must be unique among the menu entries.
        /// </summary>
        private const string InvertY = "Invert Y";
        private const string Music = "Music";
        private const string Effects = "Effects";
        private const string Save = "Save";
        private const string Sensitivity = "Sensitivity";
        private const string Brightness = "Brightness";

        /// <summary>
        /// Pixel gap below each checkbox and between wrapped columns; unlike the other offsets, it
        /// is not multiplied by GameScreen.Scale.
        /// </summary>
        private const int Gap = 4;

        private const string SaveSuccess = "Game settings saved";
        private const string SaveFailure = "Failed to save game settings";

        private readonly OptionsIO _options;

        private readonly GameplayScreen<TW, TP> _gameScreen;

        /// <summary>
        /// With no gameplay screen, both SetOptions calls are skipped.
        /// </summary>
        public UserOptions()
            :this(null)
        { }

        public UserOptions(GameplayScreen<TW,TP> gameScreen) 
            : base("USER OPTIONS") 
        {
            _gameScreen = gameScreen;

            // Holds the shared instance itself, so UpdateOptions changes it in place before Save
            // writes it.
            _options = OptionsIO.Options;

            if (_gameScreen != null)
            {
                _gameScreen.SetOptions(_options);
            }
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.Action, "select");
            AddDisplayButton(XboxButtonType.RightTrigger, "back"); 
        }

        protected override void LoadContent(ContentManager content)
        {
            // Invert Y fills the left column. The right column starts back at startY and sits 10 ×
            // Scale to the right of the widest left box; with a 120-wide box and Scale 1, it
            // begins at InnerBounds.X + 150.
            float x = InnerBounds.X + 20;
            float y = InnerBounds.Y + 15;
            float startY = y;
            float maxWidth = 0f;

            // NOTE:  Set the drawing order of these checkboxes 
            // so linking works correctly for the right column

            var invertY = AddCheckBox(InvertY, ref x, ref y, ref maxWidth, _options.InvertY);
            x += maxWidth + 10 * GameScreen.Scale;

            y = startY;
            maxWidth = 0f;
            var music = AddCheckBox(Music, ref x, ref y, ref maxWidth, _options.PlayMusic);
            var effects = AddCheckBox(Effects, ref x, ref y, ref maxWidth, _options.PlaySounds);
            y += 8;

            MenuEntry.Link(true, new MenuEntry[] { invertY, music });

            // Sliders are 40 × Scale narrower than the inner bounds and stack below the
            // checkboxes.
            float width = InnerBounds.Width - 40 * GameScreen.Scale;

            y += 4 * GameScreen.Scale;
            AddSlider(Sensitivity, width, _options.Sensitivity, ref y);
            y += 10 * GameScreen.Scale;
            AddSlider(Brightness, width, _options.Brightness, ref y);

            var button = AddButton(Save);
            // Replaces the running y, so the Save button sits 9 × Scale above the bottom edge
            // however tall the sliders are.
            y = (int) (InnerBounds.Bottom - button.Height - 9 * GameScreen.Scale);
            button.Position = new Vector2(CenterHorizontal(button), y);

        }

        /// <summary>
        /// Places the box at x,y, moves y down by its height plus Gap and keeps maxWidth at the
        /// widest box so far. Once y reaches InnerBounds.Bottom, it wraps to a new column at
        /// InnerBounds.Y, not at startY. For example, a 30-high box placed 20 above the bottom
        /// pushes y 14 past the bottom and triggers the wrap.
        /// </summary>
        private Checkbox AddCheckBox(string text, ref float x, ref float y, ref float maxWidth, bool check)
        {
            var box = new Checkbox(Font, text) { Selected = check };
            box.Position = new Vector2(x, y);
            box.Load(Content);

            MenuEntries.Add(box);

            maxWidth = Math.Max(maxWidth, box.Width);
            y += box.Height + Gap;

            if (y >= InnerBounds.Bottom)
            {
                y = InnerBounds.Y;
                x += maxWidth + Gap;
                maxWidth = 0f;
            }

            return box;
        }

        /// <summary>
        /// Each slider runs from 0 to 100, starts at the stored integer option, is centred
        /// horizontally and moves y down by its height only.
        /// </summary>
        private void AddSlider(string text,float width ,int value, ref float y)
        {
            var slider = new Slider(Font,text,0,100)
                         {
                             MaxWidth = width,
                             Value = value
                         };
            slider.Position = new Vector2(CenterHorizontal(slider), y);
            y += slider.Height;
            MenuEntries.Add(slider);
        }

        /// <summary>
        /// Only the Save button is acted on; clicks on other buttons do nothing here.
        /// </summary>
        public override void HandleClick (Button button)
        {
            if (button.Text == Save)
            {
                OnSave();
            }
        }

        /// <summary>
        /// The controls are read first, so the audio manager, the game screen and the saved file
        /// all get the new values. The dialog closes whether or not the save succeeded.
        /// </summary>
        private void OnSave()
        {
            UpdateOptions();
            AudioManager.SoundEnabled = _options.PlaySounds;
            AudioManager.MusicEnabled = _options.PlayMusic;

            if (_gameScreen != null)
            {
                _gameScreen.SetOptions(_options);
            }

            string message = _options.Save() ? SaveSuccess : SaveFailure;
            AddDialog(MessageBox.CreateOk(message, YPosition));

            ExitScreen();
        }

        private void UpdateOptions()
        {
            _options.InvertY = Checked(InvertY);
            _options.PlayMusic = Checked(Music);
            _options.PlaySounds = Checked(Effects);
            // The cast truncates the slider's float, so 73.9 is stored as 73.
            _options.Brightness = (int) SliderValue(Brightness);
            _options.Sensitivity = (int) SliderValue(Sensitivity);
        }

        private bool Checked(string text)
        {
            // Takes the first entry with matching text; if none exists or it is not a checkbox,
            // the result is false.
            var result = MenuEntries.FirstOrDefault(x=> x.Text == text) as Checkbox;
            return result != null && result.Selected;
        }

        private float SliderValue(string text)
        {
            var entry = MenuEntries.FirstOrDefault(x => x.Text == text);
            var result = entry as Slider;
            // Returns 0 when no slider carries that label.
            return result == null ? 0 : result.Value;
        }
    }
}
