/*
 * Holds a set of HUD items under string keys and drives them through load, update, render-target
 * drawing, drawing and disposal. Each frame a mask from the player's current weapon picks which
 * items run: only items whose DisplayFlag shares a bit with the mask are processed, and items
 * marked OffWhenCovered are skipped while the screen is covered. Items must be added before
 * LoadContent for them to be loaded and arranged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using Prilerel.GameObjects;
using Prilerel.World;
using XenoSquad.GameObjects.Items;

namespace Prilerel.Screens.Hud
{
    public abstract class HudScreen<TW, TP> : GameScreen
        where TW : PrilerelGameWorld
        where TP : PrilerelPlayer
    {
        private readonly Dictionary<string, HudItem<TW, TP>> _items = new Dictionary<string, HudItem<TW, TP>>();

        public bool Visible { get; set; }

        public TW World { get; set; }

        public TP Player { get; set; }

        protected HudScreen(SpriteFont font)
        {
            IsHUD = true;
            Visible = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            Font = font;
        }

        /// <summary>
        /// Collection of Hud Items
        /// </summary>
        protected IEnumerable<HudItem<TW, TP>> Items
        {
            get { return _items.Values; }
        }

        public void Add(object key, HudItem<TW, TP> item)
        {
            // Keys are compared by their ToString text, so two keys with the same text share a
            // slot and a later Add replaces the earlier item.
            _items[key.ToString()] = item;
        }

        public bool Remove(object key)
        {
            return _items.Remove(key.ToString());
        }

        public HudItem<TW, TP> Get(object key)
        {
            HudItem<TW, TP> item;
            // Returns null instead of throwing when no item has the key.
            return _items.TryGetValue(key.ToString(), out item) ? item : null;
        }

        public override void LoadContent()
        {
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            Viewport viewport = graphics.Viewport;
            int width = viewport.Width;
            int height = graphics.Viewport.Height;

            foreach (HudItem<TW, TP> item in Items)
            {
                item.LoadContent(Content, Font);
            }

            foreach (var item in Items)
            {
                // Every item loads its content before any item initializes resources, and
                // ArrangeItems runs only after both passes.
                item.InitializeResources();
            }

            ArrangeItems();

            base.LoadContent();
        }

        protected override void Dispose(bool disposeResources)
        {
            // Each item is disposed; the dictionary keeps its entries.
            foreach (HudItem<TW, TP> item in Items)
            {
                item.Dispose();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Covered Hud needs to be updated regardless of Covered state. If covered it will be for the MessageBoxScreen
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        protected override void Update(GameTime gameTime)
        {
            int mask = GetActiveMask();

            foreach (HudItem<TW, TP> item in Items)
            {
                // Dont update Hud if covered an item wants to be off when covered
                if (IsCovered && item.OffWhenCovered)
                    continue;

                // An item with DisplayFlag 1 runs only unzoomed, 2 only zoomed, 3 in both, and 0
                // never.
                if ((mask & item.DisplayFlag) == 0)
                    continue;

                item.Update(this, gameTime);
            }
        }

        public override void DrawToRenderTargets(GameTime gameTime)
        {
            int mask = GetActiveMask();

            foreach (HudItem<TW, TP> item in Items)
            {
                // Dont update Hud if covered an item wants to be off when covered
                if (IsCovered && item.OffWhenCovered)
                    continue;

                if ((mask & item.DisplayFlag) == 0)
                    continue;

                // Same filter as Update, applied before render-target drawing.
                item.DrawToRenderTargets(this, SpriteBatch, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn when hidden, when the player has the HUD disabled, or when the game
            // is not running.
            if (!Visible || Player.HUDDisabled || !GameManager.IsRunning())
            {
                return;
            }

            int mask = GetActiveMask();

            // One Begin and End pair wraps every item's Draw call.
            SpriteBatch.Begin();
            
            foreach (HudItem<TW,TP> item in Items)
            {
                // Dont draw Hud if covered an item wants to be off when covered
                if (IsCovered && item.OffWhenCovered)
                    continue;

                if ((mask & item.DisplayFlag) == 0)
                    continue;

                item.Draw(SpriteBatch, gameTime);
            }

            SpriteBatch.End();
        }

        private int GetActiveMask()
        {
            // Mask 1 when the tool is not a RangeWeapon or its Zoom is exactly 1, otherwise mask
            // 2.
            RangeWeapon weapon = Player.GetTool() as RangeWeapon;
            if (weapon == null || weapon.Zoom == 1)
            {
                return 1;
            }

            return 2;
        }

        protected abstract void ArrangeItems();
    }
}
