/*
 * Holds the per-player class record that EditProfileScreen stores, and a dialog base whose AddList
 * gives each list a MenuBackground built from the list's current Bounds before adding it to
 * MenuLists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.ClassSystem;
using Prilerel.Primitive.Animated;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Models;
using XenoSquad.Screens.Backgrounds;

namespace XenoSquad.Screens
{
    public struct ClassData
    {
        public long Experience { get; set; }
        public byte ClassType { get; set; }
    }

    public abstract class ListDialog : BaseDialog
    {
        protected ListDialog(string title) : base(title)
        {
        }

        protected void AddList(MenuEntryList list)
        {
            var e = new MenuBackground(list.Bounds);
            list.SetBackground(e);
            MenuLists.Add(list);
        }
    }
}
