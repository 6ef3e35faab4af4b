using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using Prilerel.Screens;
using Prilerel.IO;
using System.Diagnostics;


namespace Prilerel
{
  // A game used to report fatal errors
  public class ErrorReporter : PrilerelGame
  {
    private SpriteBatch _spriteBatch;

    private SpriteFont _titleFont;
    private SpriteFont _errorFont;
    private SpriteFont _stackFont;

    /// <summary>
    /// Format pattern; {0} is replaced with the game name in the constructor.
    /// </summary>
    private string _title = "An Error occured in {0}";
    private string _instructions = "Please report this to \"http://forums.example\"\nPress Back to Exit";

    private string _messageText = "No Error Found";
    private string _stackTrace = string.Empty;

    private Vector2 _titlePos = new Vector2(100, 100);
    private Vector2 _instructionPos;
    private Vector2 _messagePos;
    private Vector2 _stackTracePos;

    /// <summary>
    /// Base call passes an empty title, null audio and networking off, so no audio content is
    /// loaded and Start skips the Guide setup.
    /// </summary>
    public ErrorReporter(string title, Exception e)
      : base(string.Empty, null, false)
    {
      // title is the name of the game
      _title = string.Format(_title, title);

      // if we are NOT null then we have valid data
      if (e != null)
      {
        _messageText = e.Message;
        // The message and stack trace are kept as they are here. Wrapping waits for LoadContent,
        // when fonts exist to measure with.
        _stackTrace = e.StackTrace;
      }
    }

    #region GameEngine Methods

    // Creates the controller for this game
    protected override GameController CreateGameController()
    {
      return new ReporterController();
    }

    /// <summary>
    /// Left empty so the base fonts, particle task list and network setup do not run for the error
    /// screen.
    /// </summary>
    protected override void InitializeResources()
    {
      // nothing here
    }

    /// <summary>
    /// Left empty so no title screen, particle manager or controller starts for the error screen;
    /// Draw shows the error itself.
    /// </summary>
    public override void Start()
    {
    }

    /// <summary>
    /// Replaces the base LoadContent entirely, so engine resources, audio and particles are not
    /// loaded; only three fonts are.
    /// </summary>
    protected override void LoadContent()
    {
      _spriteBatch = new SpriteBatch( GraphicsDevice );

      _titleFont = Content.Load<SpriteFont>( "Fonts\\gamefont-lg" );
      _errorFont = Content.Load<SpriteFont>( "Fonts\\gamefont-md" );
      _stackFont = Content.Load<SpriteFont>( "Fonts\\gamefont-tn" );

      // calculate positions
      Vector2 pos = _titlePos;

      Vector2 size = _titleFont.MeasureString( _title );
      pos.Y += size.Y + 10;
      _instructionPos = pos;

      size = _errorFont.MeasureString( _instructions );
      pos.Y += size.Y + 10;

      // Wrapped to 1100 pixels, which fits between x = 100 and the 1280 design width with margin.
      _messageText = WordWrapper.WrapText( _errorFont, _messageText, 1100 );
      _messagePos = pos;

      // Without a stack trace, the stack position is never computed and Draw skips it.
      if( _stackTrace != null )
      {
        size = _errorFont.MeasureString( _messageText );
        pos.Y += size.Y + 10;
        _stackTrace = WordWrapper.WrapText( _stackFont, _stackTrace, 1100 );
        _stackTracePos = pos;
      }
    }

    protected override void Update(GameTime gameTime)
    {
      // Listens to the controlling player if one is set, otherwise to player one.
      PlayerIndex pIndex = GlobalHelpers.ControllingPlayer ?? PlayerIndex.One;

      // if we are to exit
      if( GamePad.GetState( pIndex ).IsButtonDown( Buttons.Back ) ||
          Keyboard.GetState( pIndex ).IsKeyDown( Keys.Escape ) )
      {
        Exit();
      }

      // PrilerelGame.Update is not run: it drives the audio engine, the controller and the screens,
      // which the reporter never loads, and would fail on them before the error is shown.
    }

    protected override void Draw(GameTime gameTime)
    {
      GraphicsDevice.Clear( Color.ForestGreen );

      _spriteBatch.Begin();
      _spriteBatch.DrawShadowString( _titleFont, _title, _titlePos, Color.White );
      _spriteBatch.DrawShadowString( _errorFont, _instructions, _instructionPos, Color.White );
      _spriteBatch.DrawShadowString( _errorFont, _messageText, _messagePos, Color.White );

      if( _stackTrace != null )
      {
        _spriteBatch.DrawShadowString( _stackFont, _stackTrace, _stackTracePos, Color.White );
      }

      _spriteBatch.End();
    }

    #endregion
  }
}
