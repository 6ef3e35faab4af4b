/*
 * Waiting dialog that shows "Joining Game" centred and runs session search on a background thread.
 * The worker fetches the session list and picks a session, then joins it or launches a new game; a
 * failed join also falls back to launching one. Lock guards the cancel flags shared between the UI
 * thread and the worker, and cancelling is accepted only before the worker finishes selecting a
 * session.
 */
using System;
using System.Linq;
using System.Threading;
using Prilerel;
using Prilerel.Screens.Menu;
using Prilerel.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;

namespace XenoSquad.Screens
{
  public class JoiningScreen 
    : BaseDialog
  {
    public JoiningScreen() 
      : base(string.Empty) 
    {
      FadeBackground = LookAndFeel.BackgroundFade;
      SetHeight(120f);
    }

    protected override void AddLayoutButtons(ContentManager content)
    {
      AddDisplayButton(XboxButtonType.Back, "exit");
    }

    protected override void LoadContent(ContentManager content)
    {
      // Centres the title text inside the dialog bounds.
      Vector2 titleSize = Font.MeasureString(JoiningGame) * Scale;

      _textPosition = new Vector2(
        Bounds.X + (Bounds.Width - titleSize.X) / 2f, 
        Bounds.Y + (Bounds.Height - titleSize.Y) / 2f);

      // Searching runs off the UI thread so the dialog keeps updating and can time out or be
      // cancelled.
      Thread thread = new Thread(StartMatch);
      thread.Start();
    }

    protected override BaseBackground GetBackground()
    {
      BaseBackground bg = base.GetBackground();
      bg.InnerMargins = new Margins(-30);
      return bg;
    }

    protected override void DrawMenu(GameTime gameTime)
    {
      SpriteBatch.DrawString(Font, JoiningGame, _textPosition, Scale, TitleColor * TransitionAlpha);
    }

    protected override void Update(GameTime gameTime)
    {
      base.Update(gameTime);

      _timeWaiting += gameTime.ElapsedGameTime.TotalSeconds;

      // After 30 seconds of waiting, an OK box is pushed whose close action resets the game; this
      // happens only once.
      if (_timeWaiting >= 30 && !_timedOut)
      {
        _timedOut = true;
        TransitionOffTime = TimeSpan.Zero;

        MessageBox msg = MessageBox.CreateOk("CONNECTION LOST", "Failed to join a game", TitleYPos);
        msg.FadeBackground = LookAndFeel.BackgroundFade;
        msg.TransitionOnTime = TimeSpan.Zero;
        msg.TransitionOffTime = TimeSpan.Zero;
        msg.OnCloseAction = GameManager.ResetGame;
        AddScreen(msg);
      }
    }

    protected override void OnCancel(PlayerIndex playerIndex)
    {
      lock (Lock)
      {
        // Cancel only counts while the worker has not passed session selection; later presses do
        // nothing.
        if (_canCancel)
          _canceled = true;
      }

      if (_canceled)
        GameManager.ResetGame();
    }

    private void StartMatch()
    {
      _sessionList = PrilerelNetworkHandler.NetworkHandler.GetSessionList();

      NetworkSessionInfo selectedSession = SelectSession(_sessionList);

      // After this point a cancel request is ignored and the chosen join or launch proceeds.
      lock (Lock)
      {
        _canCancel = false;
      }

      if (!_canceled)
      {
        if (selectedSession != null)
        {
          PrilerelNetworkHandler.NetworkHandler.JoinGame(selectedSession, StartGame);
        }
        else
        {
          CreateGame();
        }
      }
    }

    public override void UnloadContent()
    {
      // Dispose of session list after searching is done.
      if (_sessionList != null)
        _sessionList.Dispose();

      base.UnloadContent();
    }

    private void StartGame(bool joined)
    {
      if (joined)
        PrilerelNetworkHandler.NetworkHandler.JoinedGame();
      else
        CreateGame();
    }

    private void CreateGame()
    {
      PrilerelNetworkHandler.NetworkHandler.LaunchGame(new NetworkGameOptions()
      {
        WorldName = "SQUAD",
        AllowHostMigrations = false,
        AllowJoinsInProgress = true,
      });
    }

    private NetworkSessionInfo SelectSession(NetworkSessionList sessions)
    {
      if (sessions.Count == 0)
        return null;

      // Sessions are ordered by descending player count. The first pass takes an odd count below
      // 12, the second any odd count, and otherwise the fullest session is used. Example: counts
      // 13, 8, 5 reject 13 in the first pass and pick 5.
      var ordered = sessions.OrderBy(x => -x.CurrentGamerCount).ToList();

      foreach (NetworkSessionInfo sessionInfo in ordered)
      {
        if (sessionInfo.CurrentGamerCount % 2 != 0 && sessionInfo.CurrentGamerCount < 12)
          return sessionInfo;
      }

      foreach (NetworkSessionInfo sessionInfo in ordered)
      {
        if (sessionInfo.CurrentGamerCount % 2 != 0)
          return sessionInfo;
      }

      return ordered.FirstOrDefault();
    }

    public const string JoiningGame = "Joining Game";

    private Vector2 _textPosition;

    private readonly object Lock = new object();

    private NetworkSessionList _sessionList;
    protected double _timeWaiting;
    private bool _canceled = false;
    /// <summary>
    /// Cleared by the worker once a session is chosen; read together with _canceled under Lock.
    /// </summary>
    private bool _canCancel = true;
    private bool _timedOut = false;
  }
}
