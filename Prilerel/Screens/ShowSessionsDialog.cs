/*
 * Scrolling dialog listing current network sessions, fetched on a background thread on load and
 * whenever the timer fires. The worker builds a new entry list and hands it over through
 * _updateList; Update on the game loop swaps it into MenuEntries and clears _updating. As
 * _updating is cleared only there, no new fetch starts before the last result is taken in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Network;
using Prilerel.Screens.Menu;
using Prilerel.Screens.Menu.MenuItems;

namespace Prilerel.Screens
{
    public class ShowSessionsDialog : ScrollDialog
    {
        private readonly Timer _timer;

        private bool _updating;
        private List<MenuEntry> _updateList;

        public ShowSessionsDialog() : base("CURRENT SESSIONS")
        {
            Font = GameFonts.SmallFont;
            MaxEntries = 12;
            // The timer, advanced in UpdateMenu, calls RefreshList each time its 8000 Delay
            // elapses.
            _timer = new Timer
            {
                OnTime = RefreshList,
                Delay = 8000
            };
        }

        protected override void LoadContent(ContentManager content)
        {
            RefreshList();
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.B, "back");
        }

        protected override void UpdateMenu(GameTime gameTime)
        {
            base.UpdateMenu(gameTime);
            _timer.Update(gameTime);
        }

        private void RefreshList()
        {
            // Returns while a fetch is pending, so at most one worker runs.
            if (_updating)
                return;

            _updating = true;
            new Thread(() =>
                           {
                               var entryList = new List<MenuEntry>();
                               NetworkSessionList list = null;
                               try
                               {
                                   list = PrilerelNetworkHandler.NetworkHandler.GetSessionList();
                                   Setup(entryList, list);
                               }
                               catch (Exception ex)
                               {
                                   // A failure becomes one text entry wrapped to the dialog width,
                                   // so the list is still replaced and _updating still clears.
                                   entryList.Add(new Text(Font, ex.Message, InnerBounds.Width));
                               }
                               finally
                               {
                                   // The session list is disposed whether building succeeded or
                                   // not; _updateList is set last, after the entries are complete.
                                   if (list != null)
                                       list.Dispose();

                                   _updateList = entryList;
                               }
                           }).Start();
        }

        private void Setup(List<MenuEntry> entryList, NetworkSessionList list)
        {
            foreach (var sessionInfo in list)
            {
                entryList.Add(new SessionEntry(Font, sessionInfo, InnerBounds.Width));
            }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Reading the field once keeps the null check and the swap on the same list.
            var NewEntries = _updateList;
            if(NewEntries != null)
            {
                _updateList = null;
                MenuEntries.Clear();
                MenuEntries.AddRange(NewEntries);

                _updating = false;
            }
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);
            // Shown from the start of a fetch until Update takes in its result.
            if (_updating)
                SpriteBatch.DrawString(Font, "Refreshing", InnerBounds.TopLeft(), Color.Red);

        }

    }
}
