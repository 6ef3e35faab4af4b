/*
 * Holds a neighbouring voxel position with its length and weight values for pathfinding.
 */
using Prilerel.Primitive;

namespace AiLab.Pathfinding
{
    public struct Neighbor
    {
        public Vector3i pos;
        public float length;
        public float weight;
    }
}
