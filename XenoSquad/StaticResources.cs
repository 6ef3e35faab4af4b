/*
 * Loads shared menu textures and other static game content into static properties that screens and
 * HUD items read, and sets the default dialog and menu manager. The textures are grouped in nested
 * static classes, and each class has its own loader. The outer LoadContent loads its own
 * backgrounds first, then models and particles, then calls the nested and engine loaders in a
 * fixed sequence. InitializeResources is a separate step that creates objects but loads no
 * content.
 */
namespace XenoSquad {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Prilerel;
    using Prilerel.ParticleSystems;
    using Prilerel.Screens.Menu;
    using Prilerel.Screens;
    using PrilerelResources = Prilerel.PrilerelResources;
    using static Prilerel.PrilerelResources;

    public static class StaticResources {
        public static Texture2D MenuBackground { get; private set; }
        public static Texture2D ProfileBackground { get; private set; }
        public static Texture2D ProfileTitle { get; private set; }
        public static Texture2D TeamBackground { get; private set; }
        public static Texture2D GameStatsBackground { get; private set; }

        /// <summary>
        /// Unlike the textures, ForeColor has a public setter, so any code can change the shared
        /// text color. Calling LoadContent again resets it to light blue.
        /// </summary>
        public static Color ForeColor { get; set; }

        public static class DefaultButton {

            /// <summary>
            /// This is the default button's only texture. It is read from the same EditProfile
            /// folder as the profile and weapon widgets.
            /// </summary>
            public static Texture2D Up { get; private set; }

            public static void LoadContent(ContentManager contentManager) {
                // Texture paths are relative to the content root and use escaped backslashes. A
                // missing asset throws ContentLoadException from Load.
                Up = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\ButtonUp");
            }
        }
        
        public static class ClassIcon {

            /// <summary>
            /// There is one icon per class name. Each stays null until ClassIcon.LoadContent runs.
            /// </summary>
            public static Texture2D Marine { get; private set; }

            public static Texture2D Engineer { get; private set; }

            public static Texture2D Scout { get; private set; }

            public static Texture2D Medic { get; private set; }

            public static Texture2D Commander { get; private set; }

            /// <summary>
            /// ContentManager caches assets by name, so calling this twice returns the same texture
            /// instances instead of reading the files again.
            /// </summary>
            public static void LoadContent(ContentManager contentManager) {
                ClassIcon.Marine = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\Marine");
                ClassIcon.Engineer = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\Engineer");
                ClassIcon.Scout = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\Scout");
                ClassIcon.Medic = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\Medic");
                ClassIcon.Commander = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\Commander");
            }
        }

        public static class EditProfile {

            /// <summary>
            /// These four are the visual states of a profile button. They load from ProfileUp,
            /// ProfileDown, ProfileSelected and ProfileLocked.
            /// </summary>
            public static Texture2D Up { get; private set; }

            public static Texture2D Down { get; private set; }

            public static Texture2D Selected { get; private set; }

            public static Texture2D Locked { get; private set; }

            public static void LoadContent(ContentManager contentManager) {
                EditProfile.Up = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\ProfileUp");
                EditProfile.Down = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\ProfileDown");
                EditProfile.Selected = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\ProfileSelected");
                EditProfile.Locked = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\ProfileLocked");
            }
        }

        public static class EditWeapons {

            public static Texture2D Up { get; private set; }

            public static Texture2D Down { get; private set; }

            public static Texture2D Selected { get; private set; }

            public static Texture2D Disabled { get; private set; }

            /// <summary>
            /// The weapon textures follow the profile set, except that the fourth state is Disabled
            /// rather than Locked.
            /// </summary>
            public static void LoadContent(ContentManager contentManager) {
                EditWeapons.Up = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\WeaponUp");
                EditWeapons.Down = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\WeaponDown");
                EditWeapons.Selected = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\WeaponSelected");
                EditWeapons.Disabled = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\WeaponDisabled");
            }
        }

        /// <summary>
        /// This must run before any screen or HUD reads these properties, because they stay null
        /// until it has run.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager) {
            // MenuBackground is read from Default directly under MenuTextures. The two other
            // backgrounds come from the Backgrounds subfolder.
            MenuBackground = contentManager.Load<Texture2D>("MenuTextures\\Default");
            ProfileBackground = contentManager.Load<Texture2D>("MenuTextures\\Backgrounds\\ProfileBackground");
            ProfileTitle = contentManager.Load<Texture2D>("MenuTextures\\EditProfile\\TitleBox");
            TeamBackground = contentManager.Load<Texture2D>("MenuTextures\\Backgrounds\\TeamBackground");

            // This is a settable default that other code may change after loading.
            StaticResources.ForeColor = Color.LightBlue;

            // Model and particle content loads before the widget resources. Any dependencies
            // between them would depend on this order.
            GameModels.LoadContent(graphicsDevice, contentManager);
            ParticleSystemManager.StaticLoadContent(contentManager);
            // The widget loaders run after models and particle systems. If any Load throws, the
            // rest of this sequence is skipped and later properties stay null.
            StaticResources.DefaultButton.LoadContent(contentManager);
            StaticResources.EditProfile.LoadContent(contentManager);
            StaticResources.EditWeapons.LoadContent(contentManager);
            StaticResources.ClassIcon.LoadContent(contentManager);
            // These engine loaders are reached through the PrilerelResources alias. The using
            // static import also exposes their nested types by short name.
            PrilerelResources.CrossHairResource.LoadContent(contentManager);
            PrilerelResources.ClipResource.LoadContent(contentManager);
            PrilerelResources.GrenadeWidgetResource.LoadContent(contentManager);
            PrilerelResources.BinocularResource.LoadContent(contentManager);
            PrilerelResources.PlayerDamageWidgetResource.LoadContent(contentManager);
            PrilerelResources.MiniMapResource.LoadContent(contentManager);
            PrilerelResources.ValueBarResource.LoadContent(contentManager);
            PrilerelResources.PostProcessResource.LoadContent(contentManager);

            // The sky sphere needs the graphics device to build its geometry, unlike the
            // texture-only loaders above.
            SpaceMiner.SkySphere.LoadContent(graphicsDevice, contentManager);

        }

        /// <summary>
        /// Creates the default dialog background and the menu manager. It is separate from
        /// LoadContent and touches no content.
        /// </summary>
        public static void InitializeResources() {
            // This assignment overwrites whatever LookAndFeel held before. Calling it again
            // replaces the dialog background and menu manager with new instances.
            LookAndFeel.DefaultDialog = new XenoSquad.Screens.Backgrounds.DefaultBackground();
            LookAndFeel.MenuManager = new XenoSquad.Screens.MenuManager();
        }
    }
}
