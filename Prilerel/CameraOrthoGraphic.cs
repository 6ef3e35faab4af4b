/**
 * CAMERA ORTHO GRAPHIC
 * A camera using the Orthographic viewpoint.
 * This camera does not support movement.
 **/

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Prilerel
{
    /// <summary>
    /// Sets up a fixed orthographic camera by filling the base Camera's position, direction vectors
    /// and view and projection matrices. The constructor uses the parameterless initializer, which
    /// puts the eye at z = 1000 looking at the origin with a 1280 by 720 view. The second
    /// initializer rebuilds the same state from a position, basis and size given by the caller.
    /// </summary>
    public class CameraOrthoGraphic : Camera
    {
        /// <summary>
        /// A new camera is usable at once because both matrices are built here.
        /// </summary>
        public CameraOrthoGraphic()
        {
            this.InitializeOrthographic();
        }

        public void InitializeOrthographic()
        {
            this.position = new Vector3(0f, 0f, 1000);

            Vector3 target = new Vector3(0, 0, 0);

            this.Forward = Vector3.Forward;
            this.Right = Vector3.Right;
            this.Down = Vector3.Down;
            this.LookVector = Vector3.Forward;

            this.viewMatrix = Matrix.CreateLookAt(this.position, target, Vector3.Up);
            // The near plane is at 0 and the far plane at 1000, which is the eye's distance from
            // the origin, so the z = 0 plane lies exactly on the far limit.
            this.projectionMatrix = Matrix.CreateOrthographic(1280f, 720f, 0, 1000f);
        }

        public void InitializeOrthographic(Vector3 inputPosition, Vector3 up, Vector3 forward,
            Vector3 right, int width, int height)
        {
            this.position = inputPosition;

            // The target is one step along forward, so CreateLookAt uses only the direction of
            // forward.
            Vector3 target = inputPosition + forward;

            this.Forward = forward;
            this.LookVector = forward;
            this.Down = -up;
            this.Right = right;

            this.viewMatrix = Matrix.CreateLookAt(this.position, target, up);
            // Width and height set the visible area in world units, while the depth range stays 0
            // to 1000 whatever the position.
            this.projectionMatrix = Matrix.CreateOrthographic(width, height, 0, 1000f);
        }
    }
}
