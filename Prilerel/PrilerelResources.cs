/*
 * Holds the game's shared textures, effects and colors as static members loaded from a
 * ContentManager. Nested static classes group the assets of each HUD element, the binoculars,
 * post-processing and the controller buttons, and each has its own LoadContent. The top-level
 * LoadContent creates the blank texture, loads the title-screen textures and calls the button
 * loader. The other loaders must be called separately, and Initialize prepares the Cylinder and
 * RenderRect primitives on a graphics device. Every texture and effect member stays null until its
 * loader has run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;

namespace Prilerel
{
    public static class PrilerelResources
    {
        public static Texture2D Blank { get; private set; }
        public static Texture2D MousePointer { get; private set; }
        #region Colors
        /// <summary>
        /// FromNonPremultiplied scales RGB by alpha/255, so an alpha of 201 keeps about 79 percent
        /// of each channel. These are public writable fields, so any code can change the shared
        /// color.
        /// </summary>
        public static Color ActiveColor = Color.FromNonPremultiplied(20, 187, 61, 201);
        public static Color PassiveColor = Color.FromNonPremultiplied(20, 112, 194, 201);
        public static Color WeaponColor = Color.FromNonPremultiplied(255, 255, 255, 192);
        #endregion

        #region Texture Chargen Textures
        public static Texture2D Background { get; private set; }
        public static Texture2D TitleCopyright { get; private set; }
        #endregion
        #region HUD Chargen Textures
        /// <summary>
        /// Crosshair textures: each property is assigned only by this class's LoadContent, so they
        /// stay null until it is called.
        /// </summary>
        public static class CrossHairResource
        {
            #region New REBOOT Textures
            public static Texture2D Round { get; private set; }
            public static Texture2D Round2 { get; private set; }
            public static Texture2D Triangle { get; private set; }
            public static Texture2D Square { get; private set; }
            public static Texture2D Diamond { get; private set; }
            public static Texture2D InnerRings { get; private set; }
            public static Texture2D OuterRings { get; private set; }
            public static Texture2D OuterRings2 { get; private set; }
            public static Texture2D TextPanels { get; private set; }
            #endregion

            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
            {
                #region New REBOOT Textures
                Round = contentManager.Load<Texture2D>(@"Crosshairs\\round");
                Round2 = contentManager.Load<Texture2D>(@"Crosshairs\\round2");
                Triangle = contentManager.Load<Texture2D>(@"Crosshairs\\triangle");
                Square = contentManager.Load<Texture2D>(@"Crosshairs\\square");
                Diamond = contentManager.Load<Texture2D>(@"Crosshairs\\diamond");
                InnerRings = contentManager.Load<Texture2D>(@"Crosshairs\\Inner_Rings");
                OuterRings = contentManager.Load<Texture2D>(@"Crosshairs\\Outter_Rings1");
                OuterRings2 = contentManager.Load<Texture2D>(@"Crosshairs\\Outter_Rings2");
                TextPanels = contentManager.Load<Texture2D>(@"Crosshairs\\Reticle_Text_Boxes");
                #endregion
            }
        }
        #region Ammo-Meter Textures
        /// <summary>
        /// Ammo-meter assets are public writable fields, unlike the crosshair properties, so any
        /// code can replace them.
        /// </summary>
        public static class ClipResource
        {
            public static Texture2D ClipTextures;
            public static Texture2D GunIcons;
            public static Texture2D SelectorIcons;
            public static Texture2D LinePixel;
            public static ClipEffect Clip_Effect;
            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
            {
                SelectorIcons = contentManager.Load<Texture2D>(@"HUD\AmmoMeter\WeaponSelectorIcons");
                ClipTextures = contentManager.Load<Texture2D>(@"HUD\AmmoMeter\ClipAmmo_USE");
                GunIcons = contentManager.Load<Texture2D>(@"HUD\AmmoMeter\GunIcons");
                LinePixel = contentManager.Load<Texture2D>(@"HUD\AmmoMeter\LinePixel");

                // The loaded Effect is wrapped at once, so callers reach it only through the
                // ClipEffect instance.
                Clip_Effect = new ClipEffect(contentManager.Load<Effect>(@"HUD\AmmoMeter\\ClipEffect"));

            }
        }
        #endregion
        #region Grenade-Widget Textures
        public static class GrenadeWidgetResource
        {
            public static Texture2D GrenadeIcon;

            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
            {
                GrenadeIcon = contentManager.Load<Texture2D>(@"HUD\GrenadeWidget\grenadeIcon");
            }
        }
        #endregion
        #region Binocular Textures
        /// <summary>
        /// Binocular overlay frame; loaded only by its own LoadContent.
        /// </summary>
        public static class BinocularResource
        {
            public static Texture2D Frame;

            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
            {
                Frame = contentManager.Load<Texture2D>(@"Binoculars\Standard\Binoculars_Frame");
            }
        }
        #endregion
        #region Player Health and Spine Widget Textures
        /// <summary>
        /// Damage-widget assets, with two effect wrappers built from one loaded effect.
        /// </summary>
        public static class PlayerDamageWidgetResource
        {
            public static Texture2D PlayerDamageWidgetTexture;
            public static Texture2D BasePlateTexture;
            public static PlayerDamageWidgetEffect PlayerDamageWidget_Effect_Primary;
            public static PlayerDamageWidgetEffect PlayerDamageWidget_Effect_Targeted;

            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentManager)
            {
                PlayerDamageWidgetTexture = contentManager.Load<Texture2D>(@"Hud/DamageWidget/DamageWidget");
                BasePlateTexture = contentManager.Load<Texture2D>(@"Hud/DamageWidget/suit-base-pixelperfect-white");

                Effect effect = contentManager.Load<Effect>(@"HUD/DamageWidget/PlayerDamageWidget");
                PlayerDamageWidget_Effect_Primary = new PlayerDamageWidgetEffect(effect);
                // ContentManager hands back the same cached instance for repeated loads of one
                // asset. The Clone gives the targeted wrapper its own Effect, so parameters set on
                // one wrapper do not change the other.
                PlayerDamageWidget_Effect_Targeted = new PlayerDamageWidgetEffect(effect.Clone());

            }
        }
        #endregion
        #region Minimap Textures
        public static class MiniMapResource
        {
            public static MiniMapEffect _minimapEffect;
            public static Texture2D _mapDot, _mapRangeRing, _minimapBackPlate;

            public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
            {
                // The effect is loaded from the content root, while the textures come from the Hud
                // folder.
                _minimapEffect = new MiniMapEffect(content.Load<Effect>("MinimapEffect"));
                _mapDot = content.Load<Texture2D>(@"Hud/MapDot");
                _mapRangeRing = content.Load<Texture2D>(@"Hud/MapDisk");
                _minimapBackPlate = content.Load<Texture2D>(@"Hud/miniMapBackplate");
            }
        }
        #endregion
        #region Value Bar Textures
        /// <summary>
        /// Glass value-bar texture, loaded only by its own LoadContent.
        /// </summary>
        public static class ValueBarResource
        {
            public static Texture2D _valueBar;

            public static void LoadContent(ContentManager content)
            {
                _valueBar = content.Load<Texture2D>(@"Hud/GlassValueBar/GlassValueBar");
            }
        }
        #endregion
        #endregion
        #region PostProcess Effects
        public static class PostProcessResource
        {
            /// <summary>
            /// Kept as a plain Effect, not wrapped like the HUD effects.
            /// </summary>
            public static Effect _postProcessEffect;
            public static void LoadContent(ContentManager content)
            {
                _postProcessEffect = content.Load<Effect>("PostProcessEffects");
            }
        }
        #endregion
        #region XBox Buttons
        /// <summary>
        /// Controller button icons: this is the only nested group loaded by the top-level
        /// LoadContent.
        /// </summary>
        public static class XBoxButtons
        {
            public static Texture2D A { get; private set; }
            public static Texture2D B { get; private set; }
            public static Texture2D Y { get; private set; }
            public static Texture2D X { get; private set; }
            public static Texture2D RightBumper { get; private set; }
            public static Texture2D LeftBumper { get; private set; }
            public static Texture2D RightTrigger { get; private set; }
            public static Texture2D LeftTrigger { get; private set; }

            public static void LoadContent(ContentManager content)
            {
                A = content.Load<Texture2D>(@"ButtonTextures\a");
                B = content.Load<Texture2D>(@"ButtonTextures\b");
                X = content.Load<Texture2D>(@"ButtonTextures\x");
                Y = content.Load<Texture2D>(@"ButtonTextures\y");

                RightBumper = content.Load<Texture2D>(@"ButtonTextures\rb");
                LeftBumper = content.Load<Texture2D>(@"ButtonTextures\lb");

                RightTrigger = content.Load<Texture2D>(@"ButtonTextures\rt");
                LeftTrigger = content.Load<Texture2D>(@"ButtonTextures\lt");
            }
        }
        #endregion

        /// <summary>
        /// Takes the graphics device that Cylinder.Init and RenderRect.Init each need.
        /// </summary>
        public static void Initialize(Microsoft.Xna.Framework.Graphics.GraphicsDevice graphics)
        {
            Cylinder.Init(graphics);
            RenderRect.Init(graphics);
        }

        /// <summary>
        /// Loads only the title textures and the controller buttons; each nested resource class
        /// needs its own LoadContent call.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphics, ContentManager content)
        {
            // Blank is created first because Load falls back to it when an asset is missing.
            Blank = CreateBlank(5,5, graphics);

            Background = Load(content, @"background");
            MousePointer = Load(content, @"mouseCursor");
            TitleCopyright = Load(content, @"titleScreenCopyright");

            XBoxButtons.LoadContent(content);
        }

        /// <summary>
        /// Returns Blank instead of throwing when the asset cannot be loaded, and logs the asset
        /// name. A missing title texture then draws as white. XBoxButtons loads without this guard,
        /// so a missing button texture still throws.
        /// </summary>
        private static Texture2D Load(ContentManager content, string textureResource)
        {
            Texture2D texture = Blank;
            try
            {
                texture = content.Load<Texture2D>(textureResource);
            }
            catch (Exception e)
            {
                Logger.Log(e, "ADD " + textureResource + " TO CONTENT");
            }
            return texture;
        }

        public static Texture2D CreateBlank(int width, int height, GraphicsDevice graphics)
        {
            // Every texel is set to white through one array of width*height colors; e.g. the 5x5
            // blank needs 25 entries.
            Texture2D blank = new Texture2D(graphics, width, height);
            Color[] data = new Color[width*height];
            for (int ii = 0; ii < data.Length; ii++) data[ii] = Color.White;
            blank.SetData<Color>(data);
            return blank;
        }
    }
}
