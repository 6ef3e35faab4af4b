#region using

using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Input;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.World;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Mobs;
using XenoSquad.GameObjects.Player;
using XenoSquad.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terrain.XM_TerrainSystem;
using XenoSquad.Screens.Hud;
using Prilerel.Helpers;
using XenoSquad.Network;
using Prilerel.Items;

#endregion

namespace XenoSquad
{
    public class XenoSquadGame : PrilerelGame
    {
        public XenoSquadGame() : base("ObveMex","XenoSquad")
        {
            // Offset the title art to make room for the wider menu panel on the pause menu.
            LookAndFeel.TitleXPos = 735;
        }

        protected override GameController CreateGameController()
        {
            return new ArenaController();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // LoadContent (run by base.Initialize) does not read the terrain version; InitializeSystem
            // reads it when a match builds its terrain, so setting it here is in time.
            Terrain.XM_TerrainSystem.Xenominer_TerrainSystem._TerrainVersion = Terrain.XM_TerrainSystem.Xenominer_TerrainSystem.TerrainVersion.ARENA_1;   // For Arena Maps

            // The base net codes are registered first, then the squad-specific ones, so both sets
            // are known before any network message arrives.
            NetCodeManager.RegisterNetCodes<NetCode>();  //XMGame code.
            NetCodeManager.RegisterNetCodes<SquadNetCode>();  // Xenosquad custom net codes.
            NetCodeManager.RegisterNetCodes<MobNetCode>();

            ExperienceHelper.Initialize();
        }

        protected override void LoadContent()
        {
            // Fonts are loaded first, because the later resource loaders may draw or measure text.
            GameFonts.LoadContent<XenoSquadFonts>(Content);

            // All resources that need to be built before loading (e.g. need 
            // vertices to create buffers) must be set in this method:
            StaticResources.LoadContent(GraphicsDevice, Content);
            HudEffects.LoadContent(GraphicsDevice, Content);

            Xenominer_TerrainSystem.LoadContent(this, Content, GraphicsDevice);           // From XM

            ItemFactory.LoadContent(new XenoSquadItemFactory(),Content);

            

            // Maps are set up after the terrain and item factories are loaded, since a map refers
            // to both.
            XenoSquadMaps.Initialize();

            // The base class loads last so the game-specific content is ready when it starts.
            base.LoadContent();
        }

        protected override void InitializeResources()
        {
            // All resources that don't need content can
            // be initialized in this method:
            base.InitializeResources();
            StaticResources.InitializeResources();
            ItemFactory.InitializeResources();
        }

        protected override void Update(GameTime gameTime)
        {
            
            // The network game state advances before the base update, so screens see this frame's
            // state.
            NetworkGameState.GameState.Update(gameTime);
            
                base.Update(gameTime);
        }

        // Flush character for safe close.
        public override void Quit(bool closeStorage)
        {
            base.Quit(closeStorage);
            // Runs after base.Quit, so player data is saved once shutdown has begun.
            XenoSquadPlayerSystem.Flush();
        }
    }
}
