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
            POINT, LERPED, CUSTOM,
            Bone = POINT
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
            MAX,

            // Names the game reads for the same places: a sphere on the forearm is the elbow's,
            // the calf the knee's; whole-body damage (an explosion) is All, damage from no hit
            // box (a fall) is Other, and both come after the 17 body parts.
            Torso = Chest,
            UpperTorso = Chest,
            LowerTorso = Pelvis,
            LeftArm = LeftElbow,
            RightArm = RightElbow,
            L_Arm = LeftShoulder,
            R_Arm = RightShoulder,
            L_Forearm = LeftElbow,
            R_Forearm = RightElbow,
            LeftLegUpper = LeftThigh,
            RightLegUpper = RightThigh,
            L_Thigh = LeftThigh,
            R_Thigh = RightThigh,
            LeftLegLower = LeftKnee,
            RightLegLower = RightKnee,
            L_Shin = LeftKnee,
            R_Shin = RightKnee,
            FootL = LeftFoot,
            FootR = RightFoot,
            L_Foot = LeftFoot,
            R_Foot = RightFoot,
            LeftToes = LeftToe,
            RightToes = RightToe,
            L_Toe = LeftToe,
            R_Toe = RightToe,
            DamageColdZone1 = All,
            Explosion = All,
            DamageColdZone2 = Other,
            Feet = Other,
            Miss = MAX + 1,
            None = Miss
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
