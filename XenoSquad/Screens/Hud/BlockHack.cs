/*
 * Draws a strip of up to 32 voxel cubes near the bottom of the HUD while the player holds an
 * EnergyWeapon. Update records whether the current tool is one, and Draw returns early when it is
 * not. The cube types come from the inherited Value, and the middle entry is drawn larger and
 * spinning. LoadContent stores the instance in the static _blockHack field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using static XenoSquad.Screens.Hud.HudEffects;
using Prilerel;
using Prilerel.Screens.Hud;
using XenoSquad.GameWorld;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using Prilerel.Items;

namespace XenoSquad.Screens.Hud
{
    public class BlockHack : DefaultHudItem
    {
        public static BlockHack _blockHack;
        bool _isUsingEnergyWeapon;

        public override void LoadContent(ContentManager contentManager, SpriteFont font)
        {
            _blockHack = this;
        }

        public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
        {

            var tool = screen.Player.GetTool() as EnergyWeapon;
            _isUsingEnergyWeapon = tool != null ;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!_isUsingEnergyWeapon)
            {
                return;
            }

            Matrix rot;
            float camRot = 0;
            float size = 22;
            rot = DefaultRot;
            int tempPos = (int)Value;
            float xoffset = 20;
            for (int x = 0; x < 32;x++ )
            {
                // The cube type for slot x is (83 + Value + x) mod 99. With Value 0, slot 0 shows
                // 83, slot 15 shows 98 and slot 16 gives 0. A 0 is skipped before xoffset
                // advances, so the cubes after it move left by one place.
                byte item = (byte)((83 + tempPos + x) %99);
                if (item == 0)
                    continue;

                float yoffset = 680;
                Matrix m;
                // Slot 16 gets 10 extra pixels on each side, 1.5 times the size and a spin of 2
                // radians per second of game time.
                if (x == 16) //selected item
                {
                    xoffset += 10;
                    camRot = (float)gameTime.TotalGameTime.TotalSeconds * 2;
                    rot = GetRotation(size * 1.5f, camRot);
                    // Subtracting 640 and 360 and flipping y turns pixel positions into
                    // coordinates centred on (640, 360) for the orthographic camera.
                    m = Matrix.CreateScale(size * 1.5f) * rot * Matrix.CreateTranslation(xoffset - 640, -(yoffset - 360), 50);

                    xoffset += 10;
                }
                else
                {
                    m = Matrix.CreateScale(size) * DefaultRot *
                        Matrix.CreateTranslation(xoffset - 640, -(yoffset - 360), 50);
                    camRot = 0;
                }


                if (Prilerel.World.EffectVoxMap.EffectsHelper != null)
                {
                    // Translucent cube types use the glass renderer and all others use the plain
                    // one. Nothing is drawn if there is no effects helper.
                    if (Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Translucent[(int)item])
                    {
                        Prilerel.World.EffectVoxMap.EffectsHelper.RenderVoxelCubeGlass(orthoCamera, m,
                            item, camRot);
                    }
                    else
                    {
                        Prilerel.World.EffectVoxMap.EffectsHelper.RenderVoxelCube(orthoCamera, m,
                            item, camRot);
                    }
                }

                xoffset += 40;
            }
        }

        static readonly Matrix RotX = Matrix.CreateRotationX(MathHelper.ToRadians(20));
        static readonly Matrix DefaultRot = Matrix.CreateRotationY(MathHelper.ToRadians(30)) * RotX;

        private Camera orthoCamera = new CameraOrthoGraphic();

        /// <summary>
        /// Moves the cube so the pivot sits at the origin, spins it about Y, moves it back, then
        /// applies the same X tilt as DefaultRot. This makes the enlarged cube spin about an offset
        /// of half its scaled size.
        /// </summary>
        static Matrix GetRotation(float scale, float rotation)
        {
            Matrix r;
            float multiplier = 1.2f;
            r = Matrix.CreateScale(multiplier);
            float f = scale * multiplier / 2f;
            r *= Matrix.CreateTranslation(-f, 1, -f);
            r *= Matrix.CreateRotationY(rotation);
            r *= Matrix.CreateTranslation(f, 1, f);
            r *= RotX;
            return r;
        }

    }
}
