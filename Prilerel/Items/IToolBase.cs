/*
 * Contract for a held tool or weapon. It covers the reticle, an equipment bit code, raise and
 * lower and reload states, accuracy adjusted by how far the holder moved, primary and secondary
 * activation, and per-frame draw, local update and network update. IMinerTool adds Use, which
 * applies a voxel item and reports through the out flag remove.
 */
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;
using Prilerel.Items.Tools;
using Prilerel.World;

namespace Prilerel.Items
{
    public interface IToolBase
    {
        Crosshairs Crosshairs { get; }
        long EquipmentCode { get; }
        void Targeted(float dt);
        bool PullingUp { get; }
        bool PullingDown { get; }
        /// <summary>
        /// Unlike the other pull and reload states, this one is also settable from outside.
        /// </summary>
        bool PullComplete { get; set; }
        void StartPullUp();
        void StartPullDown();
        bool Reloading { get; }
        void StartReload();
        float AccuracyAdjustment { get; }
        void UpdateAccuracy(double moveDistance);
        bool Activate(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world);
        bool ActivateSecondary(bool left);
        Color GetReticleColor();
        void Draw(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Camera drawCamera);
        void Update(GameTime gameTime);
        void Net_Update(GameTime gameTime, PrilerelGameWorld gameWorld);
    }

    public interface IMinerTool : IToolBase
    {
        bool Use(VoxelTypeItem item, GameTime gameTime, float deltaTime, out bool remove);
    }
}
