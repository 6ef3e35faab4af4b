/*
 * A compact 12-byte vertex with a matching VertexDeclaration. A Byte4 holds x, y, z and w, a
 * second Byte4 bound as Color holds r, g, b and s, and a NormalizedShort2 holds the texture
 * coordinate.
 */
namespace Prilerel.World
{
    public struct VertexVOXPositionLightTexture
    {
        /// <summary>
        /// 4 + 4 + 4 bytes; this must stay in step with the element offsets 0, 4 and 8 in the
        /// declaration below.
        /// </summary>
        public const int SizeInBytes = 12;

        public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 Pos_w;
        public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 Light;
        public Microsoft.Xna.Framework.Graphics.PackedVector.NormalizedShort2 Texture;

        /// <summary>
        /// An all-zero Byte4 value.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 pack0
            = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0, 0, 0, 0);

        /// <summary>
        /// The element order and offsets must match the field order, since the device reads each
        /// vertex as raw bytes at these offsets.
        /// </summary>
        public static readonly 
            Microsoft.Xna.Framework.Graphics.VertexDeclaration VertexDeclaration 
            = new Microsoft.Xna.Framework.Graphics.VertexDeclaration( new Microsoft.Xna.Framework.Graphics.VertexElement[]
	        {
                new Microsoft.Xna.Framework.Graphics.VertexElement(0, 
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Byte4, 
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.Position, 
                    0),

                new Microsoft.Xna.Framework.Graphics.VertexElement(4, 
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.Byte4, 
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color, 
                    0),

                new Microsoft.Xna.Framework.Graphics.VertexElement(8, 
                    Microsoft.Xna.Framework.Graphics.VertexElementFormat.NormalizedShort2, 
                    Microsoft.Xna.Framework.Graphics.VertexElementUsage.TextureCoordinate, 
                    0),

            });

        /// <summary>
        /// Each int is packed into one unsigned byte, so values are meant to fall in 0..255. The
        /// NormalizedShort2 texture coordinate covers -1 to 1.
        /// </summary>
        public VertexVOXPositionLightTexture(int x, int y, int z, 
            int w, 
            int r, int g, int b, int s, 
            Microsoft.Xna.Framework.Graphics.PackedVector.NormalizedShort2 texture)
        {
            Pos_w = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(x, y, z, w);
            Light = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(r, g, b, s);
            Texture = texture;
        }
    }
}
