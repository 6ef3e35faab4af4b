using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// Hit sphere attached to one bone, or placed between two bones when it is LERPED.
    /// </summary>
    public struct BoneIntersectSphere
    {
        public enum BISType
        {
            POINT, LERPED, CUSTOM
        }

        /// <summary>
        /// Hit regions; All, Other, BOUNDS, LERP and MAX come after the body parts and act as
        /// markers.
        /// </summary>
        public enum HitLocation
        {
            Head,
            LeftShoulder,
            LeftElbow,
            LeftHand,
            RightShoulder,
            RightElbow,
            RightHand,
            Pelvis,
            Chest,
            LeftThigh,
            RightThigh,
            RightKnee,
            LeftKnee,
            LeftFoot,
            RightFoot,
            LeftToe,
            RightToe,
            All,
            Other,
            BOUNDS,
            LERP,
            MAX
        }

        public BISType type;
        /// <summary>
        /// boneIndex1 is the second bone used for a between-bones sphere.
        /// </summary>
        public int boneIndex0;
        public int boneIndex1;
        public float radius;
        public HitLocation hitLocation;  // for custom types only
        public Vector3 translation;  // for point offset from bone only in B
    }
}
