/*
 * Auto-scrolling credits dialog that loads a list of InfoHeader entries from the content named by
 * Filename and adds each as text, marked as header or not.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Prilerel.Screens
{
    public class CreditsScreen : InfoDialog
    {
        public CreditsScreen() : base( "CREDITS", false )
        {
            AutoScroll = true;
        }

        protected override void LoadContent( ContentManager content )
        {
            SetLimits();

            // Loads through the Content property, not the content parameter.
            List<InfoHeader> list = Content.Load<List<InfoHeader>>( Filename );

            foreach ( InfoHeader header in list )
            {
                AddText( header.Text, header.IsHeader );
            }
        }
    }
}
