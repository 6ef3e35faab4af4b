using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using Color = Microsoft.Xna.Framework.Color;

namespace Prilerel.IO
{
    /// <summary>
    /// Static store of keyed debug lines that any thread can write. Every read, write and render
    /// takes the same lock.
    /// </summary>
    public class Logging
    {
        static object m_lockObject = new object();

        static Dictionary<string, string> m_logMessages = new Dictionary<string, string>();


        /// <summary>
        /// Used to log events during the game.
        /// </summary>
        /// <param name="key">used to identify the message</param>
        /// <param name="message">the message to display under the key</param>
        public static void LogMessage( string key, string message )
        {
            lock ( m_lockObject )
            {
                // Assigning through the indexer replaces any earlier message under the key, so
                // each key shows only its latest line.
                m_logMessages[ key ] = message;
            }
        }

        /// <summary>
        /// Returns the log message stored under the key.
        /// </summary>
        /// <param name="key">used to identify the message</param>
        /// <returns></returns>
        public static string GetLogMessage(string key)
        {
            string message;

			lock ( m_lockObject )
			{
                // A missing key leaves message null, and null is returned.
                m_logMessages.TryGetValue( key, out message );
			}

        	return message;
        }

        /// <summary>
        /// Renders each log message to the screen at the current screen position, incrementing with each message.
        /// </summary>
        /// <param name="spriteBatch">the sprite batch the strings will be rendered in</param>
        /// <param name="spriteFont">the font that the debug messages will use</param>
        /// <param name="Position">the possition on screen the first message will be printed</param>
        /// <param name="color">the color of the rendered messages</param>
        public static void RenderStrings( SpriteBatch spriteBatch, SpriteFont spriteFont, Vector2 Position, Color color )
        {
            lock ( m_lockObject )
            {
                string value = null;

                // Each row's offset comes from the previous value, so even the first row moves
                // down 20 first. A value with n line breaks pushes the next key down 20 * (n + 1),
                // e.g. "a\nb" gives 40. Rows follow dictionary enumeration order.
                foreach (var key in m_logMessages.Keys)
                {
                    //1 or more messages we skip more rows
                    if ( value != null && value.Contains( '\n' ) )
                        Position.Y += 20 * value.Split( '\n' ).Count();
                    else
                        Position.Y += 20;

                    value = m_logMessages[key];

                    spriteBatch.DrawString( spriteFont, string.Format( "{0} :: {1}", key, value ), Position, color );
                }
            }
        }
    }
}
