/*
 * Holds the animation frame ranges for one model, with defaults set by the constructor that can
 * all be overwritten afterwards. Each action is a start and end frame. WeaponCode and Loop keep
 * their type defaults of 0 and false.
 */
namespace XenoSquad.GameObjects.Models
{
    public class AnimationSetup
    {
        public AnimationSetup()
        {
            IdleStartFrame = 100;
            IdleEndFrame = 220;

            // The walk loop, 370 to 410, sits inside the full walk range of 350 to 450. The
            // forward and reverse cut-over frames equal the loop's two ends.
            WalkStartFrame = 350;
            WalkEndFrame = 450;
            WalkCutOverFrameForward = 370;
            WalkCutOverFrameReverse = 410;
            WalkLoopStartFrame = 370;
            WalkLoopEndFrame = 410;

            RunStartFrame = 2140;
            RunEndFrame = 2160;

            JumpStartFrame = 650;
            JumpEndFrame = 671;

            // Fall is the single frame 671, which is also the last jump frame.
            FallStartFrame = 671;
            FallEndFrame = 671;

            FireStartFrame = 810;
            FireEndFrame = 820;
            FireRunStartFrame = 3320;
            FireRunEndFrame = 3340;
        }

        public long WeaponCode { get; set; }
        public int IdleStartFrame { get; set; }
        public int IdleEndFrame { get; set; }
        public int WalkStartFrame { get; set; }
        public int WalkEndFrame { get; set; }
        public int WalkCutOverFrameForward { get; set; }
        public int WalkCutOverFrameReverse { get; set; }
        public int WalkLoopStartFrame { get; set; }
        public int WalkLoopEndFrame { get; set; }
        public int RunStartFrame { get; set; }
        public int RunEndFrame { get; set; }
        public int JumpStartFrame { get; set; }
        public int JumpEndFrame { get; set; }
        public int FallStartFrame { get; set; }
        public int FallEndFrame { get; set; }
        public int FireStartFrame { get; set; }
        public int FireEndFrame { get; set; }
        public int FireRunStartFrame { get; set; }
        public int FireRunEndFrame { get; set; }
        public bool Loop { get; set; }
    }

}
