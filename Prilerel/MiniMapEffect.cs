using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
  /// <summary>
  /// Effect used for drawing the vertical lines on point placements in the minimap.
  /// </summary>
  public class MiniMapEffect : Effect
  {
    #region Effect Parameters

    /// <summary>
    /// Cached in the constructor so the parameters are not looked up by name on every draw.
    /// </summary>
    EffectParameter textureParam;
    EffectParameter worldViewProjectionParam;
    EffectParameter dotColorParam;

    #endregion

    #region Effect Properties

    /// <summary>
    /// World view projection matrix.
    /// </summary>
    public Matrix WorldViewProjection
    {
      set { worldViewProjection = value; }
      get { return worldViewProjection; }
    }

    /// <summary>
    /// Color of the drawn object
    /// </summary>
    public Vector4 DotColor
    {
      get { return dotColor; }
      set
      {
        // Marks the color so that OnApply uploads it only once per change.
        colorDirty = true;
        dotColor = value;
      }
    }

    /// <summary>
    /// Texture of the drawn object
    /// </summary>
    public Texture2D Texture
    {
      // Unlike the other values, the texture is passed straight to the effect, not cached.
      get { return textureParam.GetValueTexture2D(); }
      set
      {
        textureParam.SetValue(value);
      }
    }

    #endregion

    #region Fields

    Matrix worldViewProjection = Matrix.Identity;

    Vector4 dotColor;

    bool colorDirty;
    #endregion

    #region Public Methods

    /// <summary>
    /// Create a new effect to draw vertical lines in the minimap.
    /// </summary>
    /// <param name="effect">The inherited effect.</param>
    public MiniMapEffect(Effect effect) : base(effect)
    {
      // The shader must declare xTexture, xWorldViewProjection and xColor, or these parameters are
      // null and later calls throw.
      CacheEffectParameters();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Caches the Effect Parameter objects.
    /// </summary>
    void CacheEffectParameters()
    {
      textureParam = Parameters["xTexture"];
      worldViewProjectionParam = Parameters["xWorldViewProjection"];
      dotColorParam = Parameters["xColor"];
    }

    /// <summary>
    /// Update as needed.
    /// </summary>
    protected override void OnApply()
    {
      // Tell Effect to apply our changes.
      worldViewProjectionParam.SetValue(worldViewProjection);

      // Has our color data changed since the last time we were drawn?
      if (colorDirty)
      {
        // Until DotColor is set, the shader keeps its own default color.
        dotColorParam.SetValue(dotColor);
        colorDirty = false;
      }
    }
    #endregion
  }
}
