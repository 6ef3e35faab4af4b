/*
 * Builds an axis-aligned cube spanning 0 to 1 on each axis at construction and uploads it to GPU
 * vertex and index buffers. Draw then binds those buffers and issues one indexed draw. Each face
 * has its own four vertices so it can carry its own outward normal and a full 0..1 texture
 * mapping, which is why the 8 corners appear 24 times. Each face is two triangles, its vertices
 * 0-1-2 and 0-2-3.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Primitive
{
    public class GlowCube
    {
        /// <summary>
        /// Buffer objects
        /// </summary>
        private VertexBuffer VertexFaceBuffer;
        /// <summary>
        /// Uses 16-bit indices to match the ushort array; 24 vertices fit easily.
        /// </summary>
        private IndexBuffer IndexFaceBuffer;
        public Vector3 Position;
        /// <summary>
        /// Buffer data
        /// </summary>
        public VertexPositionNormalTexture[] m_vertices = new VertexPositionNormalTexture[24];
        /// <summary>
        /// Sized for exactly six faces: 6 x 4 vertices and 6 x 6 indices, so a seventh face would
        /// run past the arrays. SetData copies them into the buffers, so editing these arrays
        /// afterwards does not change what Draw renders.
        /// </summary>
        public ushort[] m_indices = new ushort[36];

        public GlowCube(GraphicsDevice graphics)
        {

            // add all vertices and indices and then build
            // the vertex and index buffer
            int vertIndex = 0;
            // Both counters advance by 4 and 6 after each face, so each face's indices point at
            // its own four vertices.
            int indIndex = 0;

            // bottom
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), Vector3.UnitY, new Vector2(0, 1));
            // The face labelled bottom lies in the plane y = 1 with normal +Y. Its triangles wind
            // clockwise seen from outside, which is the front-face order under the default
            // CullCounterClockwiseFace state; every face below winds the same way.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), Vector3.UnitY, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitY, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitY, new Vector2(1, 1));
            // Both triangles share the diagonal from the face's vertex 0 to its vertex 2.
            m_indices[indIndex] = (ushort)(vertIndex);
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex );
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            // front
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), Vector3.UnitZ, new Vector2(0, 1));
            // Plane z = 1, normal +Z. Texture coordinates run (0,1), (0,0), (1,0), (1,1) on every
            // face, so each face shows the whole texture.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), Vector3.UnitZ, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitZ, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), Vector3.UnitZ, new Vector2(1, 1));
            m_indices[indIndex] = (ushort)(vertIndex );
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex );
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            // left
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitX, new Vector2(0, 1));
            // Plane x = 0, normal -X.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), -Vector3.UnitX, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(0, 1, 1), -Vector3.UnitX, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), -Vector3.UnitX, new Vector2(1, 1));
            m_indices[indIndex] = (ushort)(vertIndex);
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex);
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            // right
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), Vector3.UnitX, new Vector2(0, 1));
            // Plane x = 1, normal +X.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(1, 1, 1), Vector3.UnitX, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), Vector3.UnitX, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), Vector3.UnitX, new Vector2(1, 1));
            m_indices[indIndex] = (ushort)(vertIndex);
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex );
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            //back face
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitZ, new Vector2(0, 1));
            // Plane z = 0, normal -Z.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), -Vector3.UnitZ, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), -Vector3.UnitZ, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitZ, new Vector2(1, 1));
            m_indices[indIndex] = (ushort)(vertIndex);
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex );
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            // top
            m_vertices[vertIndex] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), -Vector3.UnitY, new Vector2(0, 1));
            // The face labelled top lies in the plane y = 0 with normal -Y, opposite the first
            // face.
            m_vertices[vertIndex + 1] = new VertexPositionNormalTexture(new Vector3(0, 0, 1), -Vector3.UnitY, new Vector2(0, 0));
            m_vertices[vertIndex + 2] = new VertexPositionNormalTexture(new Vector3(1, 0, 1), -Vector3.UnitY, new Vector2(1, 0));
            m_vertices[vertIndex + 3] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), -Vector3.UnitY, new Vector2(1, 1));
            m_indices[indIndex] = (ushort)(vertIndex );
            m_indices[indIndex + 1] = (ushort)(vertIndex + 1);
            m_indices[indIndex + 2] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 3] = (ushort)(vertIndex);
            m_indices[indIndex + 4] = (ushort)(vertIndex + 2);
            m_indices[indIndex + 5] = (ushort)(vertIndex + 3);
            vertIndex += 4;
            indIndex += 6;

            // now create the VertexBuffer and IndexBuffer
            VertexFaceBuffer = new VertexBuffer(graphics, VertexPositionNormalTexture.VertexDeclaration, vertIndex, BufferUsage.WriteOnly);
            // At this point vertIndex is 24 and indIndex is 36, the full arrays. WriteOnly buffers
            // cannot be read back, so the arrays remain the only readable copy.
            VertexFaceBuffer.SetData<VertexPositionNormalTexture>(m_vertices, 0, vertIndex);
            IndexFaceBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits, indIndex, BufferUsage.WriteOnly);
            IndexFaceBuffer.SetData<ushort>(m_indices, 0, indIndex);

        }

        public void Draw(GraphicsDevice graphics)
        {

         
            // set the VertexBuffer and IndexBuffer                    
            graphics.SetVertexBuffer(VertexFaceBuffer);
            // Only binds the buffers and draws, so an effect with its transforms must already be
            // applied by the caller. The draw covers all 24 vertices and 36 / 3 = 12 triangles,
            // starting at index 0.
            graphics.Indices = IndexFaceBuffer;

            // draw the triangles

            graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexFaceBuffer.VertexCount, 0, IndexFaceBuffer.IndexCount / 3);

        }

    }   
}
