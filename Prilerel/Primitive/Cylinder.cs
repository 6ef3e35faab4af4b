/*
 * Builds one shared open cylinder mesh with 16 sides and no end caps, and draws it. Init fills
 * static vertex and index arrays and uploads them to GPU buffers, and Draw renders from those
 * buffers, so Init must run first. PointCylinder makes a scale-and-rotation matrix that stretches
 * the unit cylinder from one point toward another.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Helpers;

namespace Prilerel.Primitive
{
    public class Cylinder
    {
        /// <summary>
        /// 17 rings of 2 vertices (i runs 0..16), because the seam is duplicated so the texture U
        /// coordinate can run from 0 to 1.
        /// </summary>
        protected static VertexPositionNormalTexture[] m_vertices = new VertexPositionNormalTexture[34];
        /// <summary>
        /// 16 side quads, each made of two triangles with 3 indices, gives 96.
        /// </summary>
        protected static ushort[] m_indices = new ushort[96];
        private const int EDGES = 16;
        protected static VertexBuffer VertexFaceBuffer;
        protected static IndexBuffer IndexFaceBuffer;

        public static void Init(GraphicsDevice graphics)
        {
            int currVertex = 0, currIndex = 0;
            // The loop bound is inclusive, so the last pair lands at angle 2π, on the same spot as
            // the first pair but with U = 1.
            for (int i = 0; i <= EDGES; i++)
            {
                // The unit cylinder has radius 1 around the Z axis and runs from z = 0 to z = -1,
                // which is Vector3.Forward in XNA.
                Vector3 v1 = new Vector3(0, 1, 0);
                Vector3 v2 = new Vector3(0, 1, -1);
                Matrix rot = Matrix.CreateRotationZ((float)(i * Math.PI * 2) / EDGES);
                v1 = Vector3.Transform(v1, rot);
                v2 = Vector3.Transform(v2, rot);
                // The normal is the radial direction; zeroing Z keeps it perpendicular to the
                // axis.
                Vector3 v1norm = v1;
                v1norm.Z = 0;
                m_vertices[currVertex] = new VertexPositionNormalTexture(v1, v1norm, new Vector2(((float)i) / EDGES, 1));
                m_vertices[currVertex + 1] = new VertexPositionNormalTexture(v2, v1norm, new Vector2(((float)i) / EDGES, 0));
                // Each pair after the first closes a quad with the previous pair. The previous top
                // and bottom are currVertex-2 and -1, and the current top and bottom are
                // currVertex and +1.
                if (i > 0)
                {
                    m_indices[currIndex] = (ushort)(currVertex - 2);
                    m_indices[currIndex + 1] = (ushort)(currVertex + 1);
                    m_indices[currIndex + 2] = (ushort)(currVertex - 1);
                    m_indices[currIndex + 3] = (ushort)(currVertex - 2);
                    m_indices[currIndex + 4] = (ushort)(currVertex);
                    m_indices[currIndex + 5] = (ushort)(currVertex + 1);
                    currIndex += 6;
                }
                currVertex += 2;
            }

            // currVertex ends at 34 and currIndex at 96, which are exactly the array sizes.
            VertexFaceBuffer = new VertexBuffer(graphics, VertexPositionNormalTexture.VertexDeclaration, currVertex, BufferUsage.WriteOnly);
            VertexFaceBuffer.SetData(m_vertices, 0, currVertex);

            IndexFaceBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits, (currIndex), BufferUsage.WriteOnly);
            IndexFaceBuffer.SetData(m_indices, 0, currIndex);

        }

        public static void Draw(GraphicsDevice graphics)
        {
            graphics.SetVertexBuffer(VertexFaceBuffer);
            graphics.Indices = IndexFaceBuffer;
            // The triangle count is the index count divided by 3, which is 32 for this mesh.
            graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexFaceBuffer.VertexCount, 0, IndexFaceBuffer.IndexCount / 3);
        }

        /// <summary>
        /// Scales X and Y by radius and the length along Z by the distance between the points, then
        /// rotates Forward onto the normalized direction. For example, source (0,0,0) and target
        /// (0,3,0) give height 3, pointing along +Y. The result has no translation, so the base
        /// stays at the origin until it is moved to source.
        /// </summary>
        public static Matrix PointCylinder(Vector3 target, Vector3 source, float radius)
        {
            Vector3 direction = target - source;
            float height = direction.Length();
            direction.Normalize();
            return Matrix.CreateScale(radius, radius, height) * ExtraVectorMath.GetRotationMatrix(Vector3.Forward, direction);
        }

    }
}
