/*
 * Builds the geometry of one axis-aligned cube of side 2 around a center point, in a single color,
 * for drawing as an indexed triangle list. InitVoxelSpaceAs stores the color, then fills the eight
 * corner vertices, then fills the index table that picks three faces from them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;

namespace Prilerel.Primitive
{
  public class VoxelSpace
  {
    public VertexPositionColor[] m_vertices = new VertexPositionColor[8];
    public int[] m_indices = new int[18];

    public Color m_color;
    public void InitVoxelSpaceAs(PrilerelContentProcesser.VoxelType vox, Color color, Vector3 center)
    {
      // The color is stored first because SetUpVertices copies m_color into every vertex.
      m_color = color;
      SetUpVertices(center);
      SetUpIndices();
    }

    /// <summary>
    /// Corners lie at center ±1 on each axis, with indices 0–3 on the Y−1 layer and 4–7 on the Y+1
    /// layer. With center (0,0,0), vertex 0 is (−1,−1,1) and vertex 7 is (1,1,−1).
    /// </summary>
    private void SetUpVertices(Vector3 center)
    {
      m_vertices[0] = new VertexPositionColor(new Vector3(center.X - 1.0f, center.Y - 1.0f, center.Z + 1.0f), m_color);
      m_vertices[1] = new VertexPositionColor(new Vector3(center.X + 1.0f, center.Y - 1.0f, center.Z + 1.0f), m_color);
      m_vertices[2] = new VertexPositionColor(new Vector3(center.X - 1.0f, center.Y - 1.0f, center.Z - 1.0f), m_color);
      m_vertices[3] = new VertexPositionColor(new Vector3(center.X + 1.0f, center.Y - 1.0f, center.Z - 1.0f), m_color);

      m_vertices[4] = new VertexPositionColor(new Vector3(center.X - 1.0f, center.Y + 1.0f, center.Z + 1.0f), m_color);
      m_vertices[5] = new VertexPositionColor(new Vector3(center.X + 1.0f, center.Y + 1.0f, center.Z + 1.0f), m_color);
      m_vertices[6] = new VertexPositionColor(new Vector3(center.X - 1.0f, center.Y + 1.0f, center.Z - 1.0f), m_color);
      m_vertices[7] = new VertexPositionColor(new Vector3(center.X + 1.0f, center.Y + 1.0f, center.Z - 1.0f), m_color);
    }

    /// <summary>
    /// Six triangles of three indices each cover only three faces: vertices 7, 5, 4 and 6 form the
    /// Y+1 face, 3, 1, 5 and 7 the X+1 face, and 0, 4, 5 and 1 the Z+1 face.
    /// </summary>
    private void SetUpIndices()
    {
      m_indices[0] = 7;
      m_indices[1] = 5;
      m_indices[2] = 4;
      m_indices[3] = 7;
      m_indices[4] = 4;
      m_indices[5] = 6;
      m_indices[6] = 3;
      m_indices[7] = 1;
      m_indices[8] = 5;
      m_indices[9] = 3;
      m_indices[10] = 5;
      m_indices[11] = 7;
      m_indices[12] = 0;
      m_indices[13] = 4;
      m_indices[14] = 5;
      m_indices[15] = 0;
      m_indices[16] = 5;
      m_indices[17] = 1;
    }

  }
}
