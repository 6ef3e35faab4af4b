/*
 * Stores one copied path step: its voxel position and its centred world position.
 */
using Microsoft.Xna.Framework;
using Prilerel.Primitive;

namespace AiLab.Pathfinding
{
    public struct PathNode
    {
        public Vector3i position;
        public Vector3 centeredPos;
    }
}
