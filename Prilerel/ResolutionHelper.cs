/*
 * Turns a resolution label, such as those in SupportedResolutions, into a width, a height and a
 * full-screen flag, and falls back to the 1280 x 720 windowed default when the label can't be
 * used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
    public static class ResolutionHelper
    {
        #region Public Properties

        public static int DefaultWidth { get; set; }
        public static int DefaultHeight { get; set; }
        public static List<string> SupportedResolutions { get; set; }

        #endregion

        #region Initialization

        static ResolutionHelper()
        {
            DefaultWidth = 1280;
            DefaultHeight = 720;

            SupportedResolutions = new List<string>
                {
                    "Full Screen",
                    "1280 x 720",
                    "1024 x 576",
                    "853 x 480",
                    "640 x 360"
                };
        }

        public static void Set( string resolution, ref int width, ref int height, ref bool fullscreen )
        {
            // The outputs are reset first, so every early return below leaves the default windowed
            // size.
            width = DefaultWidth;
            height = DefaultHeight;
            fullscreen = false;

            if( resolution.Equals( "Full Screen", StringComparison.OrdinalIgnoreCase ) )
            {
                fullscreen = true;
                return;
            }

            // Splits on lowercase 'x' only. "1024 x 576" gives "1024 " and " 576", which
            // int.TryParse accepts because it allows surrounding whitespace; "1024X576" gives one
            // part and keeps the defaults.
            var res = resolution.Split( new[] { 'x' } );
            int nw, nh;

            if( res.Length != 2 )
                return;

            if( !int.TryParse( res[0], out nw ) || !int.TryParse( res[1], out nh ) )
                return;

            // Rejects only ratios that exceed the default 16:9 by 0.001 or more. 1024 / 576 equals
            // 16:9 and 853 / 480 is slightly narrower, so both pass.
            if( ( nw / (float) nh ) - ( DefaultWidth / (float) DefaultHeight ) >= 0.001 )
                return;

            width = nw;
            height = nh;
        }

        #endregion
    }
}
