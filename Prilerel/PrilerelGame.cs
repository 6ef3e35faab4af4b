using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.MiniMapBase;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.ParticleSystems;

namespace Prilerel
{
  /// <summary>
  /// A top level game object for Prilerel applications.
  /// The PrilerelGame abstract class is intended to be
  /// a convenient container for reusable versions of previous projects
  /// </summary>
  public abstract class PrilerelGame : Game
  {
    #region Constants

    /// <summary>
    /// Passed to ParticleSystemManager.Initialize as its core count.
    /// </summary>
    private const int PARTICLE_SYSTEM_CORE_NUMBER = 4;
    /// <summary>
    /// Layout width the game is designed for; GameScale is the real back buffer width divided by
    /// this.
    /// </summary>
    public const float TargetWidth = 1280;

    #endregion Constants

    /// <summary>
    /// Returns the title of this game
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Returns if this game supports multiplayer
    /// </summary>
    public bool IsNetworkSupported { get; private set; }

    /// <summary>
    /// Returns the ScreenManager for this game
    /// </summary>
    public ScreenManager ScreenManager { get; private set; }

    /// <summary>
    /// Returns the <see cref="GameController"/> for this game.
    /// </summary>
    public GameController GameController { get; private set; }

    /// <summary>
    /// Asks for a 1280x720 back buffer. The device may pick another size, so Initialize reads the
    /// actual size back rather than using these values.
    /// </summary>
    protected void SetupGraphics(GraphicsDeviceManager graphics)
    {
      graphics.PreferredBackBufferWidth = (int)TargetWidth;
      graphics.PreferredBackBufferHeight = 720;
    }

    private readonly string _audioContent;
    private bool _ioFailure = false;

    /// <summary>
    /// MonoGame quits SDL when a game is disposed; on Linux the next game in the process (the
    /// ErrorReporter after a crash) then crashes inside GLX. SDL's EGL path starts again cleanly,
    /// once the GL libraries SDL unloads at its quit are kept loaded: MonoGame keeps their entry points.
    /// </summary>
    static PrilerelGame()
    {
      if (OperatingSystem.IsLinux())
      {
        setenv("SDL_VIDEO_X11_FORCE_EGL", "1", 0);
        foreach (var lib in new[] { "libGL.so.1", "libEGL.so.1" })
          System.Runtime.InteropServices.NativeLibrary.TryLoad(lib, out _);
      }
    }

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Creates a new PrilerelGame with a title and network support.
    /// </summary>
    /// <param name="title">The title of this game.</param>
    /// <param name="audioContent">The location of the audio directory (null if no audio)</param>
    protected PrilerelGame(string title, string audioContent)
      : this(title, audioContent, true) { }
    /// <summary>
    /// Network support can only be turned on here. When enableNetwork is false, Start skips the
    /// Guide setup.
    /// </summary>
    protected PrilerelGame(string title, string audioContent, bool enableNetwork)
    {
      this.Title = title;
      _audioContent = audioContent;

      // Every Content.Load path, such as "Fonts\\gamefont-lg", is relative to this folder.
      Content.RootDirectory = "Content";

      // Remove all game components
      Components.Clear();

      // Initialize the network. 
      if (enableNetwork)
      {
        IsNetworkSupported = true;
      }

      // Setup the graphics manager.
      GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
      // Locks presentation to the display refresh, so Update and Draw pacing follows vsync.
      graphics.SynchronizeWithVerticalRetrace = true;

      SetupGraphics(graphics);

      // ScreenManager is the only component added after the Clear above, so base.Update and
      // base.Draw drive only the screens.
      ScreenManager = new ScreenManager(this);
      Components.Add(ScreenManager);
    }

    /// <summary>
    /// Abstract method that creates the game specific controller
    /// </summary>
    protected abstract GameController CreateGameController();

    /// <summary>
    /// Override to make sure all gamelogic is started when the System is up and running.
    /// </summary>
    protected override void Initialize()
    {
      // Reads the size the device actually created. A 1920 wide back buffer gives GameScale 1920 /
      // 1280 = 1.5, and 1280 gives 1.0.
      GlobalHelpers.screenHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
      GlobalHelpers.GameScale = GraphicsDevice.PresentationParameters.BackBufferWidth / TargetWidth;
      // The mouse is re-centred here after each gameplay frame (InputState.ResetMouse).
      InputState.ScreenBounds = GraphicsDevice.Viewport.Bounds;

      // init our resources
      PrilerelResources.Initialize(GraphicsDevice);
      ParticleSystemManager.Initialize(GraphicsDevice, true, PARTICLE_SYSTEM_CORE_NUMBER);

      // In XNA, base.Initialize calls LoadContent. Steps below this line can rely on fonts and
      // particle content already being loaded.
      base.Initialize();

      // Runs after content is loaded, because GameFonts.VerifyLoadedFonts checks fonts that
      // LoadContent brought in.
      InitializeResources();

      // create our gamecontroller
      GameController = CreateGameController();

      // launch the rest of the game
      Start();
    }

    /// <summary>
    /// Override to load game specific content
    /// </summary>
    protected override void LoadContent()
    {
      // Called by base.Initialize, after PrilerelResources.Initialize and
      // ParticleSystemManager.Initialize have received the graphics device.
      LookAndFeel.LoadContent(Content);
      PrilerelResources.LoadContent( GraphicsDevice, Content);
      // _audioContent may be null when the game has no audio.
      AudioManager.LoadAudioContent(_audioContent);
      ParticleSystemManager.StaticLoadContent(Content);
      // Static particle content is loaded before the manager instance's own content.
      ParticleSystemManager.Manager.LoadContent();
    }

    /// <summary>
    /// Override to initialize game specific resources
    /// </summary>
    protected virtual void InitializeResources()
    {
      GameFonts.VerifyLoadedFonts();
      ParticleSystemTaskList.RegisterPSTaskList();
      NetworkManager.Initialize();
    }

    /// <summary>
    /// Also called by ResetGame after Quit, so every step here must work again on a torn-down game.
    /// </summary>
    public virtual void Start()
    {
      if (IsNetworkSupported)
      {
        // Guide calls can throw when gamer services are unavailable. The error is logged and
        // startup continues without notification placement.
        try
        {
          // Setup popups. 
          Guide.NotificationPosition = NotificationPosition.CenterRight;
        }
        catch (Exception ex)
        {
          Logger.Log(ex);
        }
      }

      // launch the splash screens
      ScreenManager.AddScreen(new BackgroundScreen());
      // The start menu receives the storage failure flag from the last Update, so a reset caused
      // by an IO failure can show it.
      ScreenManager.AddScreen(new StartMenu(_ioFailure));
      ParticleSystemManager.Manager.StartManager(false);

      GameController.Initialize();
    }

    /// <summary>
    /// Storage failure is polled each frame. While StorageContainerIO.IOFailure stays set, the game
    /// resets on every Update.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
      _ioFailure = StorageContainerIO.IOFailure;

      if (_ioFailure)
      {
        ResetGame();
      }

      AudioManager.Update(gameTime);
      // Copies the map points into the main thread snapshot before the controller and screens
      // update, so they read one consistent list for this frame.
      MapPointList.MapPoints.CopyList(MapPointListSnapShot._mapPointSnapshot_MainThread);

      GameController.Update(gameTime);
      
      base.Update(gameTime);

      // Graphics resources queued for disposal are released here on the thread that owns the
      // device, after this frame's updates are done.
      GraphicsResourceDisposer.VideoThread_DisposeResource();
    }

    protected override void Draw(GameTime gameTime)
    {
      GraphicsDevice.Clear(Color.Black);

      base.Draw(gameTime);

      // The controller draws after the screens, so its output appears on top of them.
      GameController.Draw(GameManager.ScreenManager.SpriteBatch);
    }

    /// <summary>
    /// Resets the game after an invite, keeping the storage open.
    /// </summary>
    public void ResetForInvite()
    {
      // Storage stays open, and unlike ResetGame, no start menu is added; only the background
      // screen returns.
      Quit(false);

      ScreenManager.AddScreen(new BackgroundScreen());

      ParticleSystemManager.Manager.StartManager(false);
      GameController.Initialize();
    }

    public void ResetGame()
    {
      // The cursor is turned back on before the teardown and restart.
      ScreenManager.DrawCursor = true;

      Quit();

      Start();
    }

    /// <summary>
    /// Quits the game and closes the storage.
    /// </summary>
    public void Quit()
    {
      Quit(true);
    }

    /// <summary>
    /// Teardown order: sounds stop first, then screens, controller, network, storage and particles.
    /// Logs and avatar data are flushed last.
    /// </summary>
    public virtual void Quit(bool closeStorage)
    {
      AudioManager.StopSounds(true);

      ScreenManager.ClearScreens(true);

      GameController.End();

      PrilerelNetworkHandler.NetworkHandler.StopNetwork();
      NetworkGameState.GameState.Clear();

      GlobalHelpers.tutorialsTemp = null;
      
      if (closeStorage)
      {
        StorageContainerIO.DeInit();
      }

      ParticleSystemManager.Manager.StopManager(false);
      
      VLockChangeLog.FlushLog();

      WorldAvatarListSingleton.Instance.Flush();
    }

  }
}
