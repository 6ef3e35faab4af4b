/*
 * Contract for a voxel item. It pairs a settable integer grid Position with a float
 * RenderPosition, and adds its model, scale, face normal and a Render call that takes a
 * brightness.
 */
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;

namespace Prilerel.Primitive
{
    public interface IVoxelItem : INetworkObject
    {
        Vector3i Position { get; set; }
        VoxelType VoxType { get; }
        Vector3 RenderPosition { get; }
        float Scale { get; }
        Vector3 FaceNormal { get; set; }
        BaseModel Model { get; }
        void Render(Camera camera, GameTime gameTime, float brightness);
    }
}
