using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// One animation of a skinned model: for each animated bone (by name) its keyframes, each a
    /// time in seconds with the bone's rotation and translation relative to its parent.
    /// </summary>
    public class AnimationClip
    {
        public class Keyframe
        {
            public double Time;
            public Quaternion Rotation;
            public Vector3 Translation;

            public Matrix Transform
            {
                get { return Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Translation); }
                set
                {
                    Matrix transform = value;
                    transform.Right = Vector3.Normalize(transform.Right);
                    transform.Up = Vector3.Normalize(transform.Up);
                    transform.Backward = Vector3.Normalize(transform.Backward);
                    Rotation = Quaternion.CreateFromRotationMatrix(transform);
                    Translation = transform.Translation;
                }
            }
        }

        public class Bone
        {
            public string Name = "";
            public List<Keyframe> Keyframes = new List<Keyframe>();
        }

        public string Name;

        /// <summary>
        /// Length of the clip in seconds.
        /// </summary>
        public double Duration;

        public List<Bone> Bones = new List<Bone>();
    }
}
