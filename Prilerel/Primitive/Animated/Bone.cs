using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// A bone of one model instance. Its pose is kept as a translation, rotation and scale on top
    /// of the bind transform from the model; AbsoluteTransform adds the parents' poses, and
    /// SkinTransform (the inverse of the absolute bind pose) takes a vertex from model space into
    /// the bone's space for skinning.
    /// </summary>
    public class Bone
    {
        private Bone parent;
        private Matrix bindTransform;
        private Vector3 bindScale;

        public string Name;
        public int Index;
        public Vector3 Translation = Vector3.Zero;
        public Quaternion Rotation = Quaternion.Identity;
        public Vector3 Scale = Vector3.One;
        public Matrix AbsoluteTransform = Matrix.Identity;
        public Matrix SkinTransform;

        public Bone Parent
        {
            get { return parent; }
        }

        public Matrix BindTransform
        {
            get { return bindTransform; }
        }

        public Bone(string name, int index, Matrix bindTransform, Bone parent)
        {
            Name = name;
            Index = index;
            this.parent = parent;

            // The bind scale is split off so that keyframes, which carry no scale, keep it.
            bindScale = new Vector3(bindTransform.Right.Length(), bindTransform.Up.Length(), bindTransform.Backward.Length());
            bindTransform.Right = bindTransform.Right / bindScale.X;
            bindTransform.Up = bindTransform.Up / bindScale.Y;
            bindTransform.Backward = bindTransform.Backward / bindScale.Z;
            this.bindTransform = bindTransform;

            ComputeAbsoluteTransform();
            SkinTransform = Matrix.Invert(AbsoluteTransform);
        }

        /// <summary>
        /// Parents must be computed before their children (model bone order does that).
        /// </summary>
        public void ComputeAbsoluteTransform()
        {
            Matrix transform = Matrix.CreateScale(Scale * bindScale) *
                Matrix.CreateFromQuaternion(Rotation) *
                Matrix.CreateTranslation(Translation) *
                bindTransform;

            AbsoluteTransform = parent != null ? transform * parent.AbsoluteTransform : transform;
        }

        /// <summary>
        /// Takes a complete bone-to-parent transform (from a keyframe) and keeps it as the pose
        /// relative to the bind transform.
        /// </summary>
        public void SetCompleteTransform(Matrix m)
        {
            Matrix setTo = m * Matrix.Invert(bindTransform);
            Translation = setTo.Translation;
            Rotation = Quaternion.CreateFromRotationMatrix(setTo);
        }

        /// <summary>
        /// Back to the bind pose.
        /// </summary>
        public void ResetPose()
        {
            Translation = Vector3.Zero;
            Rotation = Quaternion.Identity;
            Scale = Vector3.One;
        }
    }
}
