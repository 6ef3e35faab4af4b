/*
 * Holds the voxel type codex and the block face mapper as static state shared by terrain code.
 * LoadContent stores both, passes the codex to VertexLightProcessor.SetLookups and builds the
 * VoxelCube static list. FlushTerrainSystem nulls both, so readers of the codex such as
 * VoxLight.GetVoxLight need LoadContent to run again. SyncItems and VLockGenerated are empty
 * virtual hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using Prilerel.RenderProcessors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using System.Xml.Serialization;

namespace Prilerel.TerrainSystem
{
    public class VET_TerrainSystem
    {
        #region VET_TerrainSystem Object vars

        public static VoxelTypeCodex _voxelCodex;
        public static BlockFaceMapper _blockFaceMapper;

        public TerrainGenerator _terrainGeneratorA;
        public TerrainGenerator _terrainGeneratorB;
        #endregion

        public static void LoadContent(VoxelTypeCodex voxelCodex, BlockFaceMapper blockFaceMapper, GraphicsDevice graphics)
        {
            _voxelCodex = voxelCodex;
            _blockFaceMapper = blockFaceMapper;
            VertexLightProcessor.SetLookups(_voxelCodex);
            VoxelCube.InitializeStaticList(graphics);
        }

        public static void FlushTerrainSystem()
        {
            _voxelCodex = null;
            _blockFaceMapper = null;
        }

        public virtual void SyncItems(VLockData vlock, List<Vector3i> mobSpawnPoints, List<Vector3i> itemVects)
        {
        }

        public virtual void VLockGenerated(VLockData vlock)
        {

        }
    }
    
}
