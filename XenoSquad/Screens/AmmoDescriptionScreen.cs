/*
 * Shows a dialog that lists every ammo type, each with its icon and a wrapped text description.
 * LoadContent builds the rows once: each text is wrapped to the inner width that is left after the
 * icon and the gap, and its wrapped height is measured. DrawScreen then stacks the rows top to
 * bottom using those stored heights. UseShortDescription chooses between the short and long texts,
 * but it is read only while LoadContent builds the rows, so it only has an effect if it is set
 * before then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.Screens
{
    /// <summary>
    /// One row of the list: the icon, the wrapped text, and that text's measured height, which
    /// DrawScreen adds to its y position after drawing the row.
    /// </summary>
    public struct AmmoDescription
    {
        public AmmoSelector Ammo { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public float Height { get; set; }
    }

    public class AmmoDescriptionScreen : BaseDialog
    {
        private AmmoDescription[] _ammoDescription;

        /// <summary>
        /// Space between an icon and its text, and the icon's size, both already multiplied by the
        /// screen scale.
        /// </summary>
        private readonly float _gap;
        private readonly float _ammoSize;

        private readonly SpriteFont _font;

        public bool UseShortDescription { get; set; }

        public AmmoDescriptionScreen()
            : base("AMMO DESCRIPTIONS")
        {
            YPosition = -1;

            // Flag that there is no menu and change the size
            SetWidth(950);
            SetHeight(620);

            FadeBackground = 0.90f;

            // At a scale of 1.5 these become 13.5 and 48 pixels.
            _gap = 9 * GameScreen.Scale;
            _ammoSize = 32 * GameScreen.Scale;

            // Caches the dialog font, so that wrapping, measuring and drawing all use the same
            // font and the stored heights match what is drawn.
            _font = Font;

            // The short texts are the default; the long texts appear only if this is set to false
            // before LoadContent runs.
            UseShortDescription = true;
        }
        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.Button_B, "back");
        }

        protected override void LoadContent(ContentManager content)
        {
            // GetDescription takes its icon and gap space out of this inner width.
            int width = InnerBounds.Width;

            // Array order is drawing order, so the rows appear top to bottom in the order listed
            // here.
            _ammoDescription = new[]
            {
                GetDescription(
                    AmmoType.Normal,
                    "Standard",
                    "A standard slug or concussive based ammo.",
                    "A standard slug or concussive based ammo. These rounds aren't fancy, but they'll get the job done.",
                    width),

                GetDescription(
                    AmmoType.Piercing,
                    "Armor Piercing",
                    "Ammo designed to penetrate heavy armor.",
                    "Ammo designed to penetrate heavy armor. A significant percentage of this round will bypass armor to strike the ExoDrone's vulnerable organic tissue.",
                    width),

                GetDescription(
                    AmmoType.Explosive,
                    "Explosive",
                    "Ammunition designed to cause splash damage and destroy terrain.",
                    "Ammunition designed to cause splash damage and destroy terrain. Very effective against moving targets and targets utilizing heavy cover.",
                    width),

                GetDescription(
                    AmmoType.Smoke,
                    "Smoke",
                    "This ammo is used to control sightlines and to create battlefield confusion.",
                    "This ammo is used to control sightlines and to create battlefield confusion. Smoke rounds and grenades are great tools to provide cover for yourself and allies, as well as to keep opponents blind and scrambling.",
                    width),

                GetDescription(
                    AmmoType.Incindiary,
                    "Incendiary",
                    "Incendiary weapons kill by heating opponents to extreme temperatures, armor grants little protection.",
                    "Incendiary weapons kill by heating opponents to extreme temperatures, armor grants little protection. Though these rounds do no damage the armored shell, they can quickly destroy the biological material protected within.",
                    width),

                GetDescription(
                    AmmoType.Rocket,
                    "Rocket",
                    "Heavy ammunition to reshape terrain and flush out bunkered opponents.",
                    "Heavy ammunition to reshape terrain and flush out bunkered opponents. These rounds are self-propelled and extremely damaging, you won't be able to carry many into battle.",
                    width),

                GetDescription(
                    AmmoType.Chemical,
                    "Chemical",
                    "Extremely deadly toxins which seep through damaged armor to destroy organic tissue.",
                    "Extremely deadly toxins which seeps through damaged armor to destroy organic tissue. Armor must be damaged in order for these rounds to be effective, use it in combination with other attacks for maximum effect.",
                    width),

                GetDescription(
                    AmmoType.Plasma,
                    "Plasma",
                    "Plasma-based ammunition tends to be heavily damaging to organic material.",
                    "Plasma-based ammunition tends to be heavily damaging to organic material. Plasma that burns through armor is easily twice as damaging to organic material than standard ballistic ammuntion.",
                    width),

                GetDescription(
                    AmmoType.EMP,
                    "EMP",
                    "Electromagnetic Pulse ammunition will drain an opponents power core and disable their HUD.",
                    "Electromagnetic Pulse ammunition will drain an opponents power core and disable their HUD. These rounds are excellent for disabling enemy engineers and for downing opponents in flight.",
                    width),
            };
        }

        /// <summary>
        /// Picks the short or long text and prefixes it with the name and a dash, so the name wraps
        /// together with the description. It then wraps the result to the width right of the icon.
        /// For example, with an inner width of 900 at scale 1, the text wraps within 900 - 32 - 9 =
        /// 859 pixels.
        /// </summary>
        private AmmoDescription GetDescription(AmmoType type, string name, string shortDescription, string longDescription, float width)
        {
            width = width - _ammoSize - _gap;

            string description = UseShortDescription ? shortDescription : longDescription;
            description = WordWrapper.WrapText(_font, string.Format("{0} - {1}", name, description), width);

            return new AmmoDescription
            {
                Ammo = new AmmoSelector(type, _ammoSize),
                Description = description,
                Height = _font.MeasureString(description).Y
            };
        }

        /// <summary>
        /// The icon and its text in each row share the same top y. The next row starts right after
        /// the text height, with no extra spacing between rows.
        /// </summary>
        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            float x;
            float y = InnerBounds.Y + 5 * GameScreen.Scale;

            foreach (AmmoDescription ammoDescription in _ammoDescription)
            {
                // x is reset for every row to a 20-pixel (scaled) inset from the inner left edge;
                // the text then starts one icon width plus one gap further right.
                x = InnerBounds.X + 20 * GameScreen.Scale;
                ammoDescription.Ammo.Draw(SpriteBatch, new Vector2(x, y), gameTime);
                x += _ammoSize + _gap;

                SpriteBatch.DrawShadowString(
                    _font,
                    ammoDescription.Description,
                    new Vector2(x, y),
                    Color.White,
                    TransitionAlpha);

                y += ammoDescription.Height;
            }
        }
    }
}
