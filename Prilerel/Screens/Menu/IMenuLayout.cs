/*
 * Contract for placing menu entries within bounds, with an overload that also takes an integer
 * gap.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
     public interface IMenuLayout
     {
         void LayoutMenu(IList<MenuEntry> menuEntries, Rectangle bounds);
         void LayoutMenu(IList<MenuEntry> menuEntries, Rectangle bounds, int gap);
     }
}
