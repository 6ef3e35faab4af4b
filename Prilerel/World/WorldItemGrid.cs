/*
 * Adds minimap and 3D drawing of the items held in the grid. MiniMapRender plots every
 * VoxelTypeItem as a dot offset from the player on the X/Z plane. DrawWorldItems first selects
 * vlocks near the camera and inside the frustum, counting the voxel types they hold, and then
 * renders their items grouped by type.
 */
namespace Prilerel.World {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Prilerel.GameObjects;
    using Prilerel.Items;
    using Prilerel.Primitive;
    using Prilerel.RenderProcessors;

    public class WorldItemGrid : ItemGrid {
        private readonly List<Int64> _drawableKeys = new List<Int64>();
        /// <summary>
        /// Size of one vlock in world units, added to its minimum corner to form the box tested
        /// against the frustum.
        /// </summary>
        private readonly Vector3 _vlockRange = new Vector3(16f, 128f, 16f);
        private readonly Int32[] _voxTypeCounts = new Int32[Byte.MaxValue];
        /// <summary>
        /// Compared with a squared horizontal distance. For example, a vlock whose minimum corner
        /// lies 100 units off on both X and Z gives 20000, which is at least 16384, so it is
        /// skipped.
        /// </summary>
        private const Single ITEM_DRAW_SQUARED = 128f * 128f;

        public void MiniMapRender(Vector3 playerPosition, SpriteBatch miniMapSpriteBatch, Vector2 center, Texture2D mapDot, Texture2D mapRangeRing) {
            foreach(var container in _itemGrid.Values) {
                foreach(var item in container.Values) {
                    var voxitem = item as VoxelTypeItem;
                    if(voxitem == null) {
                        continue;
                    }
                    var realPosition = voxitem.Location - playerPosition;
                    var color = voxitem.MapColor;
                    miniMapSpriteBatch.Draw(mapDot, center + new Vector2(realPosition.X, realPosition.Z), null, color, 0f, new Vector2(mapDot.Width / 2f, mapDot.Height / 2f), 1f, SpriteEffects.None, 0f);
                }
            }
        }

        public void DrawWorldItems(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Frustrum drawFrustrum) {
            _drawableKeys.Clear();
            Array.Clear(_voxTypeCounts, 0, _voxTypeCounts.Length);
            var vlockBounds = new BoundingBox();
            foreach(var hashKey in _itemGrid.Keys) {
                // Positions are made camera-relative here and in the render pass, and the frustum
                // tests are given those relative values. Only the minimum corner counts toward
                // distance, and Y is ignored.
                vlockBounds.Min = VLockChangeLog.UnpackVLockKeyToWorldPosition(hashKey) - player.Camera.position;
                var squaredDistance = vlockBounds.Min.X * vlockBounds.Min.X + vlockBounds.Min.Z * vlockBounds.Min.Z;
                if(squaredDistance >= ITEM_DRAW_SQUARED) {
                    continue;
                }
                vlockBounds.Max = vlockBounds.Min + _vlockRange;
                if(drawFrustrum.CullTest(vlockBounds) == Frustrum.CullResult.Outside) {
                    continue;
                }
                _drawableKeys.Add(hashKey);
                var items = _itemGrid[hashKey];
                foreach(var item in items.Values) {
                    var voxitem = item as IVoxelItem;
                    if(voxitem != null) {
                        _voxTypeCounts[(byte)voxitem.VoxType]++;
                    }
                }
            }
            if(_drawableKeys.Count == 0) {
                return;
            }
            // Only voxel types 128 to 139 are rendered, one type at a time. The selected vlocks
            // are scanned again for each type with a nonzero count, and since each item matches
            // one type, it is drawn at most once.
            for(var typeId = 128; typeId < 140; typeId++) {
                if(_voxTypeCounts[typeId] == 0) {
                    continue;
                }
                foreach(var key in _drawableKeys) {
                    var items = _itemGrid[key];
                    foreach(var item in items.Values) {
                        var voxitem = item as IVoxelItem;
                        if(voxitem != null) {
                            if((Byte)voxitem.VoxType == typeId) {
                                var realPosition = voxitem.RenderPosition - player.Camera.position;
                                // Each item gets its own test as a sphere of radius 1 around its
                                // render position.
                                if(drawFrustrum.CullTest(realPosition, 1f) != Frustrum.CullResult.Outside) {
                                    voxitem.Render(player.Camera, gameTime, world.Brightness);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
