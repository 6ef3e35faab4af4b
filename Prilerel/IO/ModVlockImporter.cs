/*
 * Declares an importer type whose only member is an empty constructor, so it holds no state and
 * does nothing yet.
 */
using Microsoft.Xna.Framework;

using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;

using Prilerel.MiniMapBase;


namespace Prilerel.IO
{
    public class ModVlockImporter
    {
        public ModVlockImporter() 
        { 
        }
    }
}
