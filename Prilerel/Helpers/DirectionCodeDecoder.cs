/*
 * Converts between the six axis-aligned directions as DirectionCode values, XNA vectors and
 * integer vectors, and builds a render rotation matrix that keeps a given down axis. The static
 * arrays run in parallel, each listing forward, backward, left, right, up and down in that order,
 * so one index picks matching entries across them.
 */
using Microsoft.Xna.Framework;
using Prilerel.Primitive;

namespace Prilerel.Helpers{
    public static class DirectionCodeDecoder{
        public static DirectionCode[] DIRECTIONS = { DirectionCode.FORWARD, DirectionCode.BACKWARD, DirectionCode.LEFT, 
                                                     DirectionCode.RIGHT, DirectionCode.UP, DirectionCode.DOWN };

        public static Vector3[] Direction_Vector3 = {   Vector3.Forward, Vector3.Backward, Vector3.Left,
                                                        Vector3.Right, Vector3.Up, Vector3.Down };
        /// <summary>
        /// Per-direction right and forward axes, matched by index to Direction_Vector3.
        /// </summary>
        public static Vector3[] DirectionRight_Vector3 = {  Vector3.Right, Vector3.Right, Vector3.Down,
                                                            Vector3.Up, Vector3.Left, Vector3.Right };
        public static Vector3[] DirectionForward_Vector3 = { Vector3.Up, Vector3.Down, Vector3.Forward,
                                                             Vector3.Forward, Vector3.Forward, Vector3.Forward };
        public static Vector3i[] Direction_Vector3i = {   new Vector3i( Vector3.Forward),
                                                          new Vector3i( Vector3.Backward),
                                                          new Vector3i( Vector3.Left),
                                                          new Vector3i( Vector3.Right),
                                                          new Vector3i( Vector3.Up),
                                                          new Vector3i( Vector3.Down) };

        /// <summary>
        /// Indexes the table by the code's numeric value, so the enum values must follow the array
        /// order.
        /// </summary>
        public static Vector3i getVector3iForCode(DirectionCode code){
            return Direction_Vector3i[(byte)code];
        }

        /// <summary>
        /// Checks components in a fixed order and matches only exact values of 1 or -1. Any vector
        /// that fits none of the checks, including Y of -1, zero or non-unit vectors, falls through
        /// to DOWN.
        /// </summary>
        public static DirectionCode GetDirForVector3(Vector3 dir){
            if(dir.X == 1) return DirectionCode.RIGHT;
            if(dir.X == -1) return DirectionCode.LEFT;
            if(dir.Y == 1) return DirectionCode.UP;
            if(dir.Z == 1) return DirectionCode.BACKWARD;
            if(dir.Z == -1) return DirectionCode.FORWARD;
            return DirectionCode.DOWN;
        }

        public static Matrix GetRenderRotMatrix(Vector3 look, Vector3 personalDown){
            // The component-wise mask zeroes look along the down axis: down (0,-1,0) gives a mask
            // of (1,0,1), so a look of (3,2,4) flattens to (3,0,4) before normalizing. A look
            // parallel to down flattens to zero and yields Identity.
            look = look * (Vector3.One - (personalDown * personalDown));
            if(look == Vector3.Zero) return Matrix.Identity;
            look = Vector3.Normalize(look);
            Matrix m = Matrix.Identity;
            m.Forward = look;
            m.Down = personalDown;
            // Right is perpendicular to both down and the flattened look, which completes the
            // basis.
            m.Right = Vector3.Normalize(Vector3.Cross(personalDown, look));
            return m;
        }
    }
}
