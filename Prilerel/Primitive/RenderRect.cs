/*
 * Builds one shared quad spanning -1 to +1 in X and Y at z = 0 and draws it from static vertex and
 * index buffers. Init must run once a GraphicsDevice exists and before any Draw, because Draw
 * binds the buffers that Init creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Prilerel.Primitive
{    
    public class RenderRect 
    {
        protected static VertexPositionNormalTexture[] m_vertices = new VertexPositionNormalTexture[4];
        protected static ushort[] m_indices = new ushort[6];
        protected static VertexBuffer VertexFaceBuffer;
        protected static IndexBuffer IndexFaceBuffer;

        public static void Init(GraphicsDevice graphics)
        {
            //Prepare FACE
            var p0 = new Vector3(-1, -1, 0);
            var p1 = new Vector3(-1, +1, 0);
            var p2 = new Vector3(+1, -1, 0);
            var p3 = new Vector3(+1, +1, 0);

            // Normals point along +Z, and texture V runs top-down, so the top-left corner (-1, +1)
            // maps to UV (0, 0) and the bottom-left corner to (0, 1).
            m_vertices[0] = new VertexPositionNormalTexture(p0, Vector3.Backward, new Vector2(0, 1));
            m_vertices[1] = new VertexPositionNormalTexture(p1, Vector3.Backward, new Vector2(0, 0));
            m_vertices[2] = new VertexPositionNormalTexture(p3, Vector3.Backward, new Vector2(1, 0));
            m_vertices[3] = new VertexPositionNormalTexture(p2, Vector3.Backward, new Vector2(1, 1));

            // Two triangles, p0-p1-p3 and p0-p3-p2, both wound clockwise as seen from +Z, which is
            // the winding XNA's default cull mode keeps.
            m_indices[0] = 0;
            m_indices[1] = 1;
            m_indices[2] = 2;
            m_indices[3] = 0;
            m_indices[4] = 2;
            m_indices[5] = 3;

            //Setup VB
            VertexFaceBuffer = new VertexBuffer(graphics, VertexPositionNormalTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
            VertexFaceBuffer.SetData(m_vertices, 0, 4);

            //Setup IB
            IndexFaceBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
            IndexFaceBuffer.SetData(m_indices, 0, 6);
        }

        public static void Draw(GraphicsDevice graphics)
        {
            graphics.SetVertexBuffer(VertexFaceBuffer);
            graphics.Indices = IndexFaceBuffer;
            // The primitive count of 2 matches the six indices.
            graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexFaceBuffer.VertexCount, 0, 2);
        }
    }
}
