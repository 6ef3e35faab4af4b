namespace Prilerel.Screens.Menu
{
  /// <summary>
  /// Defines a menu item margin.
  /// </summary>
  public struct Margins
  {
    /// <summary>
    /// Left margin.
    /// </summary>
    public int Left { get; set; }

    /// <summary>
    /// Right margin.
    /// </summary>
    public int Right { get; set; }

    /// <summary>
    /// Top margin.
    /// </summary>
    public int Top { get; set; }

    /// <summary>
    /// Bottom margin
    /// </summary>
    public int Bottom { get; set; }

    /// <summary>
    /// Create a Margins instance.
    /// </summary>
    /// <param name="x">Margin size for all sides.</param>
    public Margins(int x)
      : this(x, x, x, x)
    { }

    /// <summary>
    /// Create a Margins instance.
    /// </summary>
    /// <param name="left">The left margin.</param>
    /// <param name="top">The top margin.</param>
    public Margins(int left, int top) : this(left, top, left, top) { }

    /// <summary>
    /// Create a Margins instance.
    /// </summary>
    /// <param name="left">The left margin.</param>
    /// <param name="top">The top margin.</param>
    /// <param name="right">The right margin.</param>
    /// <param name="bottom">The bottom margin.</param>
    public Margins(int left, int top, int right, int bottom) : this()
    {
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }

    /// <summary>
    /// Scale the Margins instance.
    /// </summary>
    /// <param name="scale">The scale value.</param>
    /// <returns>A new scaled Margins instance.</returns>
    public Margins Scale(float scale)
    {
      // Each side is truncated toward zero, e.g. 5 * 1.5 gives 7, not 8.
      return new Margins(
        (int)(Left * scale),
        (int)(Top * scale),
        (int)(Right * scale),
        (int)(Bottom * scale)
      );
    }
  }
}
