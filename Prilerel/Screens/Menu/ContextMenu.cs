/*
 * Shows a small list of text choices at a given screen point, on top of an owning MenuScreen.
 * AddText creates the entries, then LoadContent sizes the box and stacks the entries downward from
 * that point. Drawing grows the box over TimeMs before the entries appear. Choosing an entry
 * passes its text to the owner and closes the menu, and disposal clears the owner's HasContext
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Menu.MenuItems;

namespace Prilerel.Screens.Menu
{
  /// <summary>
  /// Implements an selection menu.
  /// </summary>
  public class ContextMenu : BaseDialog
  {
    private MenuScreen _owner = null;
    private Vector2 _position;
    private Rectangle _bounds;
    private Rectangle _mouseBounds;
    /// <summary>
    /// Milliseconds drawn so far, which drive the opening animation in DrawScreen.
    /// </summary>
    private int _time = 0;

    protected int TimeMs { get; set; }

    /// <summary>
    /// Create instance of ContextMenu.
    /// </summary>
    public ContextMenu(MenuScreen screen, Vector2 position) : base(string.Empty)
    {
      _owner = screen;
      _position = position;

      TimeMs = 250;
      this.ShowClose = false;
    }

    protected override BaseBackground GetBackground()
    {
      return new BlankBackground();
    }

    /// <summary>
    /// Load the content.
    /// </summary>
    public override void LoadContent()
    {
      base.LoadContent();
      // With no entries the layout is skipped, so the bounds stay empty.
      if (!MenuEntries.Any())
        return;
      float verticalMargin = 4 * GameScreen.Scale;

      // Width is the widest entry in unscaled units plus 40, and every ContextEntry is then given
      // that width.
      SetWidth(MenuEntries.Max(e => e.Width) / GameScreen.Scale + 40);

      var h = MenuEntries[0].Height + verticalMargin;
      var x = _position.X;
      var y = _position.Y;
      foreach (var entry in MenuEntries.OfType<ContextEntry>())
      {
        entry.SetWidth(Width);
        entry.Position = new Vector2(x, y);
        y += h;
      }
      // At Scale 1 with three entries 20 high, the step is 24 and y ends 72 below the start. The
      // height is then 72 − 4 = 68, which drops the margin after the last entry.
      SetHeight((int)((y - _position.Y) / GameScreen.Scale) - verticalMargin);

      _bounds = new Rectangle((int)_position.X, (int)_position.Y, Width, Height);
      _mouseBounds = _bounds;
      var allow = (int)(10 * GameScreen.Scale);
      // The mouse area extends 10 scaled pixels beyond each edge of the box.
      _mouseBounds.Inflate(allow, allow);
    }

    /// <summary>
    /// Add menu text.
    /// </summary>
    /// <param name="text">Text collection.</param>
    public void AddText(IEnumerable<string> text)
    {
      foreach (var t in text)
      {
        var entry = new ContextEntry(Font, t);
        // Each handler captures its own entry, so a selection reports that entry's text.
        entry.OnSelected += (o, e) => SelectContext(entry);
        MenuEntries.Add(entry);
      }
    }

    /// <summary>
    /// Callback for when a context menu item is selected.
    /// </summary>
    private void SelectContext(ContextEntry entry)
    {
      _owner.SelectContext(entry.Text);
      ExitScreen();
    }

    protected bool ShowMenu { get; set; }

    protected override void DrawScreen(GameTime gameTime)
    {
      float t = 1;
      _time += gameTime.ElapsedGameTime.Milliseconds;
      // t climbs from 0 to 1 across TimeMs, so at 100 ms of 250 it is 0.4. Once that time is
      // reached, ShowMenu lets DrawMenu draw the entries.
      if (_time < TimeMs)
        t = (float)_time / TimeMs;
      else
        ShowMenu = true;

      SpriteBatch.FillRect(
        PrilerelResources.Blank, 
        _bounds, 
        t,
        Color.White * TransitionAlpha);

      SpriteBatch.DrawRect(_bounds, 1, t, Color.Black * TransitionAlpha);
    }

    protected override void DrawMenu(GameTime gameTime)
    {
      if (!ShowMenu)
        return;
      base.DrawMenu(gameTime);
    }

    protected override void Dispose(bool disposeResources)
    {
      _owner.HasContext = false;
      _owner = null;
    }
  }
}
