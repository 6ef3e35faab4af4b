using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// What a skinned model carries in its Tag: the skeleton (model bone index of each skinning
    /// matrix, in the order the vertices' blend indices use) and the animation clips.
    /// </summary>
    public class ModelExtra
    {
        public List<int> Skeleton = new List<int>();
        public List<AnimationClip> Clips = new List<AnimationClip>();
    }

    /// <summary>
    /// Reads a ModelExtra from content, in this order: skeleton count (int32) and that many bone
    /// indices (int32); clip count (int32), and for each clip its name (string), duration in
    /// seconds (double), bone count (int32), and for each bone its name (string), keyframe count
    /// (int32) and the keyframes: time (double), rotation (quaternion), translation (vector3).
    /// </summary>
    public class ModelExtraReader : ContentTypeReader<ModelExtra>
    {
        protected override ModelExtra Read(ContentReader input, ModelExtra existingInstance)
        {
            ModelExtra extra = existingInstance ?? new ModelExtra();
            int skeletonCount = input.ReadInt32();
            for (int i = 0; i < skeletonCount; i++)
            {
                extra.Skeleton.Add(input.ReadInt32());
            }
            int clipCount = input.ReadInt32();
            for (int c = 0; c < clipCount; c++)
            {
                AnimationClip clip = new AnimationClip();
                clip.Name = input.ReadString();
                clip.Duration = input.ReadDouble();
                int boneCount = input.ReadInt32();
                for (int b = 0; b < boneCount; b++)
                {
                    AnimationClip.Bone bone = new AnimationClip.Bone();
                    bone.Name = input.ReadString();
                    int keyframeCount = input.ReadInt32();
                    for (int k = 0; k < keyframeCount; k++)
                    {
                        AnimationClip.Keyframe keyframe = new AnimationClip.Keyframe();
                        keyframe.Time = input.ReadDouble();
                        keyframe.Rotation = input.ReadQuaternion();
                        keyframe.Translation = input.ReadVector3();
                        bone.Keyframes.Add(keyframe);
                    }
                    clip.Bones.Add(bone);
                }
                extra.Clips.Add(clip);
            }
            return extra;
        }
    }
}
