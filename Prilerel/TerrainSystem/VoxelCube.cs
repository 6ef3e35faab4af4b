/*
 * Builds and draws one unit cube mesh per voxel type, with texture coordinates from the terrain
 * system's FaceUVs table. InitializeStaticList must run after that table is filled and before
 * VoxelCubes is read, since each constructor reads it and uploads its mesh at once. A cube has six
 * faces of four vertices and two triangles, 24 vertices and 36 indices, and Draw sends them as one
 * indexed triangle list.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.World;
using PrilerelContentProcesser;
using Prilerel.TerrainSystem;

namespace Prilerel.TerrainSystem
{
    public class VoxelCube
    {
        /// <summary>
        /// Filled by InitializeStaticList and indexed by voxel type value.
        /// </summary>
        public static VoxelCube[] VoxelCubes;
        VertexVOXPositionLightTexture[] m_verts;
        UInt16[] m_indices;
        VoxelType m_type;

        public static void InitializeStaticList(GraphicsDevice graphics)
        {
            VoxelCubes = new VoxelCube[99];

            // Index 0 is skipped, so VoxelCubes[0] stays null; types 1 to 98 each get a cube.
            for (int i = 1; i < 99; i++)
                VoxelCubes[i] = new VoxelCube(graphics, (VoxelType)((byte)i));
        }

        public VoxelCube(GraphicsDevice graphics, VoxelType vType)
        {
            m_verts = new VertexVOXPositionLightTexture[24];
            m_indices = new UInt16[36];
            m_type = vType;

            // Each type owns 24 consecutive entries starting from type 1: type 3 reads entries 48
            // to 71.
            int i = ((byte)vType - 1) * 24;
            int actV = 0;
            int actI = 0;

            var voxData = VET_TerrainSystem._blockFaceMapper.FaceUVs;
            // Each vertex takes x, y, z, the face number (0 to 5, the same on all four corners of
            // a face), three zeros, 255 and one UV. All corners of face 0 lie at y = 1.
            m_verts[actV] = new VertexVOXPositionLightTexture(0, 1, 1, 0, 0, 0, 0, 255, voxData[i + 0]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(0, 1, 0, 0, 0, 0, 0, 255, voxData[i + 1]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(1, 1, 0, 0, 0, 0, 0, 255, voxData[i + 2]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(1, 1, 1, 0, 0, 0, 0, 255, voxData[i + 3]);

            // Every face uses corners 0-1-2 and 0-2-3, two triangles sharing the 0-2 diagonal.
            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            actV += 4;
            actI += 6;
            // Face 1: all corners at z = 1.
            m_verts[actV] = new VertexVOXPositionLightTexture(0, 0, 1, 1, 0, 0, 0, 255, voxData[i + 4]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(0, 1, 1, 1, 0, 0, 0, 255, voxData[i + 5]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(1, 1, 1, 1, 0, 0, 0, 255, voxData[i + 6]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(1, 0, 1, 1, 0, 0, 0, 255, voxData[i + 7]);

            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            actV += 4;
            actI += 6;
            // Face 2: all corners at x = 1.
            m_verts[actV] = new VertexVOXPositionLightTexture(1, 0, 1, 2, 0, 0, 0, 255, voxData[i + 8]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(1, 1, 1, 2, 0, 0, 0, 255, voxData[i + 9]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(1, 1, 0, 2, 0, 0, 0, 255, voxData[i + 10]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(1, 0, 0, 2, 0, 0, 0, 255, voxData[i + 11]);

            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            actV += 4;
            actI += 6;
            // Face 3: all corners at y = 0.
            m_verts[actV] = new VertexVOXPositionLightTexture(0, 0, 0, 3, 0, 0, 0, 255, voxData[i + 12]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(0, 0, 1, 3, 0, 0, 0, 255, voxData[i + 13]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(1, 0, 1, 3, 0, 0, 0, 255, voxData[i + 14]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(1, 0, 0, 3, 0, 0, 0, 255, voxData[i + 15]);

            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            actV += 4;
            actI += 6;
            // Face 4: all corners at z = 0.
            m_verts[actV] = new VertexVOXPositionLightTexture(1, 0, 0, 4, 0, 0, 0, 255, voxData[i + 16]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(1, 1, 0, 4, 0, 0, 0, 255, voxData[i + 17]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(0, 1, 0, 4, 0, 0, 0, 255, voxData[i + 18]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(0, 0, 0, 4, 0, 0, 0, 255, voxData[i + 19]);

            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            actV += 4;
            actI += 6;
            // Face 5: all corners at x = 0.
            m_verts[actV] = new VertexVOXPositionLightTexture(0, 0, 0, 5, 0, 0, 0, 255, voxData[i + 20]);
            m_verts[actV + 1] = new VertexVOXPositionLightTexture(0, 1, 0, 5, 0, 0, 0, 255, voxData[i + 21]);
            m_verts[actV + 2] = new VertexVOXPositionLightTexture(0, 1, 1, 5, 0, 0, 0, 255, voxData[i + 22]);
            m_verts[actV + 3] = new VertexVOXPositionLightTexture(0, 0, 1, 5, 0, 0, 0, 255, voxData[i + 23]);

            m_indices[actI] = (UInt16)(actV + 0);
            m_indices[actI + 1] = (UInt16)(actV + 1);
            m_indices[actI + 2] = (UInt16)(actV + 2);
            m_indices[actI + 3] = (UInt16)(actV + 0);
            m_indices[actI + 4] = (UInt16)(actV + 2);
            m_indices[actI + 5] = (UInt16)(actV + 3);

            // After six faces actV is 24 and actI is 36, the exact sizes of m_verts and m_indices.
            actV += 4;
            actI += 6;


            VertexFaceBuffer = new VertexBuffer(graphics,
                                VertexVOXPositionLightTexture.VertexDeclaration, actV, BufferUsage.WriteOnly);
            VertexFaceBuffer.SetData<VertexVOXPositionLightTexture>(m_verts, 0, actV);

            // Sixteen-bit indices suffice because the largest index is 23.
            IndexFaceBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits, actI, BufferUsage.WriteOnly);
            IndexFaceBuffer.SetData<UInt16>(m_indices, 0, actI);


        }

        VertexBuffer VertexFaceBuffer;
        IndexBuffer IndexFaceBuffer;

        public void Draw(GraphicsDevice graphics)
        {
            graphics.SetVertexBuffer(VertexFaceBuffer);
            graphics.Indices = IndexFaceBuffer;
            // Binds this cube's buffers and draws 36 / 3 = 12 triangles; it sets no other device
            // state.
            graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                0,
                0,
                VertexFaceBuffer.VertexCount,
                0,
                IndexFaceBuffer.IndexCount / 3);
        }
    }
}
