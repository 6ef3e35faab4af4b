/*
 * Static helpers for XNA Vector3 and Matrix: component rounding, tolerance comparisons, a rotation
 * matrix between two directions, and conversion of a direction or a rotation matrix into camera
 * angles. Each method stands alone and keeps no state.
 */
using System;
using Microsoft.Xna.Framework;

namespace Prilerel.Helpers
{
    public static class ExtraVectorMath
    {
        /// <summary>
        /// Math.Round rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static Vector3 RoundVectorComponents(Vector3 vec)
        {
            vec.X = (float)Math.Round(vec.X);
            vec.Y = (float)Math.Round(vec.Y);
            vec.Z = (float)Math.Round(vec.Z);
            return vec;
        }


        /// <summary>
        /// True when each component differs by at most threshold; a difference equal to threshold
        /// still counts as close.
        /// </summary>
        public static bool CloseCompareVectors(Vector3 source, Vector3 target, float threshold)
        {
            
            if (Math.Abs(source.X - target.X) > threshold)
                return false;

            if (Math.Abs(source.Y - target.Y) > threshold)
                return false;

            if (Math.Abs(source.Z - target.Z) > threshold)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike CloseCompareVectors the test is strict, so a difference equal to threshold is not
        /// close.
        /// </summary>
        public static bool CloseCompareComponents(float source, float target, float threshold)
        {
            return Math.Abs(target - source) < threshold;
        }

        /// <summary>
        /// The angle from Acos(dot) is right only for unit vectors; a dot outside -1..1 gives NaN
        /// and returns Identity. Parallel or opposite vectors give a zero cross product and also
        /// return Identity, so no 180-degree turn is produced.
        /// </summary>
        public static Matrix GetRotationMatrix(Vector3 source, Vector3 target)
        {
            // Compute angle between the two vectors
            float dot = Vector3.Dot(source, target);
            if (float.IsNaN(dot))
                return Matrix.Identity;

            float angle = (float)Math.Acos(dot);
            if (float.IsNaN(angle))
                return Matrix.Identity;

            // Compute axis between the two vectors
            Vector3 cross = Vector3.Cross(source, target);
            if (cross == Vector3.Zero)
                return Matrix.Identity;
            cross.Normalize();

            // Create rotation matrix from computed angle and axis
            Matrix result = Matrix.CreateFromAxisAngle(cross, angle);
            return result;
        }

        /// <summary>
        /// Given a rotation (vector) calculates  the rotationYaw and rotationUD (target values) of the originating camera.
        /// </summary>
        /// <param name="pointing">The reference direction vector</param>
        /// <param name="rightLeftRotation">The Camera's new setting </param>
        /// <param name="upDownRotation"></param>
        public static void GetRotationAngles(Vector3 pointing, ref float rightLeftRotation, ref float upDownRotation)
        {
            // For a unit vector the dot with Up is its Y, so upDownRotation is asin(Y) in radians,
            // positive when pointing up.
            float dot = Vector3.Dot(pointing, Vector3.Up);
            upDownRotation = (float)Math.Asin(dot);

            pointing.Y = 0;
            pointing.Normalize();
            
            // Yaw comes from the flattened Z: pointing (-1,0,0) gives acos(0) = π/2, and (1,0,0)
            // gives π + π/2 = 3π/2.
            if(pointing.X < 0)
                rightLeftRotation = (float)Math.Acos(-pointing.Z);
            else
                rightLeftRotation = (float)Math.PI + (float)Math.Acos(pointing.Z);
        }

        
        /// <summary>
        /// Pitch comes from M32. When its cosine is above 0.001, roll and yaw come from atan2 of
        /// M12/M22 and M31/M33; otherwise yaw is fixed at 0 and roll alone comes from M21 and M11.
        /// </summary>
        public static void RotationMatrixToYawPitchRoll(ref Matrix mx, out float Yaw, out float Pitch, out float Roll)
        {
            Pitch = (float)Math.Asin(-mx.M32);
            // Gimbal lock, value = +/- 90 degrees.
            float threshold = 0.001f;
            float test = (float)Math.Cos(Pitch);
            if (test > threshold)
            {
                Roll = (float)Math.Atan2(mx.M12, mx.M22);
                Yaw = (float)Math.Atan2(mx.M31, mx.M33);
            }
            else
            {
                // Not a unique solution.
                Roll = (float)Math.Atan2(-mx.M21, mx.M11);
                Yaw = 0;
            }
        }
    }
}
