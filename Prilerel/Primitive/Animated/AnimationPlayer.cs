using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq.Expressions;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// A class that handles the animation playback of an animated model.
    /// </summary>
    public class AnimationPlayer
    {
        //Setup vars
        private float position;
        private AnimationClip clip;
        private BoneInfo[] boneInfos;
        private int boneCnt;
        private AnimatedModel model;

        //User vars
        public bool Looping;
        public bool LoopLastFrame;
        public float SegmentStart, SegmentEnd;

        /// <summary>
        /// Gets or sets the position of the player in the clip.
        /// </summary>
        public float Position
        {
            get { return position; }
            set
            {
                // Values past the end are clamped to Duration. Negative values are not clamped.
                if (value > Duration)
                    value = Duration;
                position = value;
                foreach (BoneInfo info in boneInfos)
                    info.SetPosition(position);
            }
        }

        /// <summary>
        /// Returns the clip this player is playing.
        /// </summary>
        public AnimationClip Clip
        {
            get { return clip; }
        }

        /// <summary>
        /// Returns the duration of the clip being played (in seconds).
        /// </summary>
        public float Duration
        {
            get { return (float)clip.Duration; }
        }

        /// <summary>
        /// Gets the animated model.
        /// </summary>
        public AnimatedModel Model
        {
            get { return model; }
        }

        public bool isPlaying
        {
            get 
            { 
                // With SegmentEnd 0 and Looping off, this is always false.
                return Looping || Position < SegmentEnd;
            }
        }

        public AnimationPlayer(AnimationClip clip, AnimatedModel model, int frameStart, int frameEnd)
            : this(clip, model)
        {
            //Set start and stop frames for animation
            this.SegmentStart = (float)frameStart / 30;
            this.SegmentEnd = (float)frameEnd / 30;
            Rewind();
        }

        public AnimationPlayer(AnimationClip clip, AnimatedModel model)
        {

            this.clip = clip;
            this.model = model;
            this.boneCnt = clip.Bones.Count;

            //Create boneInfos
            this.boneInfos = new BoneInfo[boneCnt];
            for (int i = 0; i < boneInfos.Length; i++)
            {
                #region Normalize Root Bone
                // Every root keyframe is changed in place to the first translation. This changes
                // the shared clip for every player that uses it, and clip.Bones must hold a bone
                // with at least one keyframe.
                if (i == 0)
                {
                    //Neutralize the translation effect of the base bone of animation by setting all keyframe values to equal the first one.
                    Vector3 firstTranslation = clip.Bones[0].Keyframes[0].Translation;
                    foreach (AnimationClip.Keyframe keyframe in clip.Bones[0].Keyframes)
                    {
                        keyframe.Translation = firstTranslation;
                    }
                }
                #endregion
                boneInfos[i] = new BoneInfo(clip.Bones[i]);
                boneInfos[i].SetModel(model);
            }
            Rewind();
        }
        /// <summary>
        /// Sets the value of bone at boneIndex to its first keyframe Translation value (using its translationMask).
        /// </summary>
        /// <example>If the mask is vector3(0,0,1), this only normalizes translation along the z axis, leaving the x and y untouched.</example>
        /// <param name="boneIndex">The index of the bone in the animation.</param>
        /// <param name="translationMask">Translation values along unit axis vectors. 1=normalized, 0=untouched.</param>
        public void NormalizeKeyframeTranslationForBone(int boneIndex, Vector3 translationMask)
        {
            Vector3 offset = clip.Bones[boneIndex].Keyframes[0].Translation;
            Vector3 maskReverse = Vector3.One - translationMask;
            for (int i = 0; i < clip.Bones[boneIndex].Keyframes.Count; i++)
            {
                Vector3 keyframeOffset = clip.Bones[boneIndex].Keyframes[i].Translation - offset;
                // Changes only the keyframes whose offset points along the mask. Masked axes are
                // set to the first keyframe's value, and the other axes keep their own values.
                if ( Vector3.Dot( keyframeOffset, translationMask ) > 0)
                {
                    clip.Bones[boneIndex].Keyframes[i].Translation = (clip.Bones[boneIndex].Keyframes[i].Translation *maskReverse)+ offset*translationMask ;
                }
            }

        }
        public void ReInitialize(AnimatedModel model, int frameStart, int frameEnd)
        {
            this.SegmentStart = (float)frameStart / 30;
            this.SegmentEnd = (float)frameEnd / 30;
            this.model = model;
            foreach (BoneInfo info in boneInfos)
                info.SetModel(model);
            Rewind();
        }

        public void Rewind()
        {
            Position = SegmentStart;
        }

        public void Update(float ellapsedSeconds)
        {
            UpdateDPos(ellapsedSeconds);
        }

        /// <summary>
        /// At Duration or beyond, playback goes back to SegmentStart even when Looping is off. If
        /// not looping, it stops at SegmentEnd.
        /// </summary>
        public void UpdateDPos(float pos)
        {
            float nextPos = this.Position + pos;
            if ((this.Looping && SegmentEnd != 0 && nextPos >= SegmentEnd) || nextPos >= Duration) // Loop condition
            {
                nextPos = SegmentStart;
            }
            else if ( this.LoopLastFrame && SegmentEnd != 0 && nextPos >= SegmentEnd || nextPos >= Duration) // LoopLastFrame condition
            {
                nextPos = SegmentEnd;
            }
            else if (SegmentEnd != 0 && nextPos >= SegmentEnd)
            {
                nextPos = SegmentEnd;
            }
            Position = nextPos;
        }
        public int CurrentFrame()
        {
            // The 0.005 nudge stops float error from dropping a frame. For example, 1.0/30*30 may
            // come out as 0.9999.
            return (int)((Position * 30) + 0.005f);
        }
        public void SetFrame(int frame)
        {
            // Clamps to the segment. When SegmentEnd is 0, any frame ends up at SegmentStart.
            float SegmentFrame = ((float)frame) / 30;
            // Clamp the frame value between the start and end for this segment
            SegmentFrame = Math.Max(this.SegmentStart, Math.Min(this.SegmentEnd, SegmentFrame));
            Position = SegmentFrame;
        }

        #region Private classes
        /// <summary>
        /// Private class that handles the state of a bone.
        /// </summary>
        private class BoneInfo
        {
            private int currentKeyframe;
            private Bone assignedBone;
            public AnimationClip.Bone ClipBone { get; set; }
            public Bone ModelBone { get { return assignedBone; } }
            public bool valid;

            private Quaternion rotation;
            public Vector3 translation;
            public AnimationClip.Keyframe Keyframe1, Keyframe2;

            public BoneInfo(AnimationClip.Bone bone)
            {
                ClipBone = bone;
                SetKeyframes();
                SetPosition(0);
            }

            public void SetPosition(float position)
            {
                List<AnimationClip.Keyframe> keyframes = ClipBone.Keyframes;
                if (keyframes.Count == 0)
                    return;
                #region keyframe advancement
                // Moves the keyframe pair backwards or forwards, so the cost is small when
                // positions are close together. It stops at the last pair.
                while (position < Keyframe1.Time && currentKeyframe > 0)
                {
                    currentKeyframe--;
                    SetKeyframes();
                }
                while (position >= Keyframe2.Time && currentKeyframe < ClipBone.Keyframes.Count - 2)
                {
                    currentKeyframe++;
                    SetKeyframes();
                }
                #endregion

                // The last keyframe, or a single one, pairs with itself, which avoids dividing by
                // zero.
                if (Keyframe1 == Keyframe2)
                {
                    rotation = Keyframe1.Rotation;
                    translation = Keyframe1.Translation;
                }
                else
                {
                    float interpolation = (float)((position - Keyframe1.Time) / (Keyframe2.Time - Keyframe1.Time));
                    rotation = Quaternion.Slerp(Keyframe1.Rotation, Keyframe2.Rotation, interpolation);
                    translation = Vector3.Lerp(Keyframe1.Translation, Keyframe2.Translation, interpolation);
                }

                valid = true;

                if (assignedBone != null)
                {
                    //create final xform from point vectors + rotation quaternion

                    Matrix xform = Matrix.CreateFromQuaternion(rotation);
                    xform.Translation = translation;
                    assignedBone.SetCompleteTransform(xform);
                }
            }

            private void SetKeyframes()
            {
                if (ClipBone.Keyframes.Count > 0)
                {
                    Keyframe1 = ClipBone.Keyframes[currentKeyframe];
                    if (currentKeyframe == ClipBone.Keyframes.Count - 1)
                        Keyframe2 = Keyframe1;
                    else
                        Keyframe2 = ClipBone.Keyframes[currentKeyframe + 1];
                }
                else
                {
                    Keyframe1 = null;
                    Keyframe2 = null;
                }
            }

            /// <summary>
            /// Sets a model for the BoneInfo class to interpret.
            /// </summary>
            /// <param name="model">The model whose bone matches this clip bone.</param>
            public void SetModel(AnimatedModel model)
            {
                int i = 0;
                // Bones with no match in the model still interpolate but move no model bone.
                assignedBone = model.FindBone(ClipBone.Name, ref i);
            }
        }
        #endregion
    }
}
