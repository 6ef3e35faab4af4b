/*
 * Value type bundling a position, a look vector, and view and projection matrices.
 */
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive
{ 
    public struct PlayerViewState
    {
        public Vector3 Position;
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        public Vector3 LookVector;
    }
}
