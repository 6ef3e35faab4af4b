using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive.Models;

namespace Prilerel.Primitive.Animated
{
    /// <summary>
    /// A skinned model with its own bones, so several instances (clones of the loaded one) can
    /// stand in different poses while they share the Model and its ModelExtra (skeleton and
    /// clips). An AnimationPlayer poses the bones; Draw skins the meshes with them. Meshes can be
    /// hidden by name (equipment), and hits are tested against spheres on the bones
    /// (m_boneIntersectIndexes, built by BuildBounds), the first of which bounds the whole body.
    /// </summary>
    public abstract class AnimatedModel : BaseModel
    {
        protected ModelExtra modelExtra;
        protected List<Bone> bones = new List<Bone>();
        /// <summary>
        /// Skinning matrices, one per modelExtra.Skeleton entry.
        /// </summary>
        protected Matrix[] skeleton;
        protected AnimationPlayer player;
        public BoneIntersectSphere[] m_boneIntersectIndexes;

        private readonly HashSet<string> _hiddenMeshes = new HashSet<string>();

        public bool IsFiring;
        public bool IsContinuousFire;
        public bool RequestFire;
        public long WeaponCode;

        public AnimationStateInterpreter AnimationTransitionHelper { get; protected set; }

        public AnimationPlayer Player
        {
            get { return player; }
        }

        public List<AnimationClip> Clips
        {
            get { return modelExtra.Clips; }
        }

        protected AnimatedModel()
        {
        }

        /// <summary>
        /// A new instance of a loaded model: the model data is shared, the bones, pose, mesh
        /// visibility and firing state are its own.
        /// </summary>
        protected AnimatedModel(AnimatedModel clone)
        {
            ms_model = clone.ms_model;
            ms_transforms = clone.ms_transforms;
            m_graphicsDevice = clone.m_graphicsDevice;
            m_blendState = clone.m_blendState;
            m_stencilState = clone.m_stencilState;
            UseColor = clone.UseColor;
            ms_colors = clone.ms_colors;
            ScaleNorm = clone.ScaleNorm;
            UseNorms = clone.UseNorms;
            m_texture = clone.m_texture;
            m_normTexture = clone.m_normTexture;
            modelExtra = clone.modelExtra;
            ObtainBones();
            BuildBounds();
            InitializeAnimationTransitions();
        }

        public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager content, string contentPath, BlendState blendState, DepthStencilState depthStencilState)
        {
            base.LoadContent(graphicsDevice, content, contentPath, blendState, depthStencilState);
            modelExtra = ms_model.Tag as ModelExtra;
            ObtainBones();
            BuildBounds();
            InitializeAnimationTransitions();
        }

        private void ObtainBones()
        {
            bones.Clear();
            foreach (ModelBone modelBone in ms_model.Bones)
            {
                Bone parent = modelBone.Parent != null ? bones[modelBone.Parent.Index] : null;
                bones.Add(new Bone(modelBone.Name, modelBone.Index, modelBone.Transform, parent));
            }
            skeleton = new Matrix[modelExtra.Skeleton.Count];
        }

        protected abstract void InitializeAnimationTransitions();
        public abstract void FireOnce(long equipmentCode);
        public abstract void StartFiring(long equipmentCode);
        public abstract void StopFiring();

        /// <summary>
        /// The bone with that name, whose index is written to index; null (index untouched) when
        /// the model has none.
        /// </summary>
        public Bone FindBone(string name, ref int index)
        {
            foreach (Bone bone in bones)
            {
                if (bone.Name == name)
                {
                    index = bone.Index;
                    return bone;
                }
            }
            return null;
        }

        public void SetMeshVisibility(string meshName, bool visible)
        {
            if (visible)
                _hiddenMeshes.Remove(meshName);
            else
                _hiddenMeshes.Add(meshName);
        }

        public void setAnimationModel(AnimatedModel model, AnimationClip clip)
        {
            player = new AnimationPlayer(clip, model);
        }

        /// <summary>
        /// Plays frames startFrame..endFrame (30 a second) of the current clip from the start.
        /// </summary>
        public void PlayClipSegment(int startFrame, int endFrame, bool loop, bool loopLast)
        {
            player.ReInitialize(this, startFrame, endFrame);
            player.Looping = loop;
            player.LoopLastFrame = loopLast;
        }

        public void Update(float elapsedSeconds)
        {
            player.Update(elapsedSeconds);
        }

        public void UpdateDPos(float distance)
        {
            player.UpdateDPos(distance);
        }

        /// <summary>
        /// Puts every bone back in its bind pose.
        /// </summary>
        public void ResetMeshPartTransforms()
        {
            foreach (Bone bone in bones)
            {
                bone.ResetPose();
            }
            UpdateSkeleton();
        }

        private void UpdateSkeleton()
        {
            foreach (Bone bone in bones)
            {
                bone.ComputeAbsoluteTransform();
            }
            for (int s = 0; s < modelExtra.Skeleton.Count; s++)
            {
                Bone bone = bones[modelExtra.Skeleton[s]];
                skeleton[s] = bone.SkinTransform * bone.AbsoluteTransform;
            }
        }

        public override void Draw(Camera camera, Matrix world, Vector3 lightDir, float lightPower, Vector3 headLightDir, Vector3 headLightPos, Vector4 lightColor, float lightRadius, Vector4 ambientColor, float gameBrightness)
        {
            UpdateSkeleton();
            m_graphicsDevice.BlendState = m_blendState;
            m_graphicsDevice.DepthStencilState = m_stencilState;
            foreach (ModelMesh mesh in ms_model.Meshes)
            {
                if (!_hiddenMeshes.Contains(mesh.Name))
                {
                    DrawMesh(mesh, camera, world, lightDir, lightPower, headLightDir, headLightPos, lightColor, lightRadius, ambientColor, gameBrightness);
                }
            }
        }

        /// <summary>
        /// Draws the one mesh of that name, hidden or not, in the current pose at full brightness.
        /// </summary>
        public void DrawMeshPart(string meshName, Camera camera, Matrix world, Vector3 lightDir, float lightPower, Vector3 headLightDir, Vector3 headLightPos, Vector4 lightColor, float lightRadius, Vector4 ambientColor)
        {
            UpdateSkeleton();
            m_graphicsDevice.BlendState = m_blendState;
            m_graphicsDevice.DepthStencilState = m_stencilState;
            foreach (ModelMesh mesh in ms_model.Meshes)
            {
                if (mesh.Name == meshName)
                {
                    DrawMesh(mesh, camera, world, lightDir, lightPower, headLightDir, headLightPos, lightColor, lightRadius, ambientColor, 1.0f);
                }
            }
        }

        private void DrawMesh(ModelMesh mesh, Camera camera, Matrix world, Vector3 lightDir, float lightPower, Vector3 headLightDir, Vector3 headLightPos, Vector4 lightColor, float lightRadius, Vector4 ambientColor, float brightness)
        {
            foreach (Effect effect in mesh.Effects)
            {
                CustomSkinnedEffectCollapsed skinned = effect as CustomSkinnedEffectCollapsed;
                if (skinned != null)
                {
                    // Skinned vertices are placed by the bone matrices, in model space.
                    skinned.SetBoneTransforms(skeleton);
                    skinned.World = world;
                    skinned.View = camera.viewMatrix;
                    skinned.Projection = camera.projectionMatrix;
                    skinned.EyePosition = Vector3.Zero;
                    skinned.Texture = m_texture;
                    skinned.SunDirection = lightDir;
                    skinned.SunPower = lightPower;
                    skinned.LightDirection = headLightDir;
                    skinned.LightPosition = headLightPos;
                    skinned.LightColor = lightColor;
                    skinned.LightRadius = lightRadius;
                    skinned.AmbientColor = ambientColor;
                    skinned.Brightness = brightness;
                }
                else
                {
                    // A rigid part (remapped to the colour effect) follows its parent bone.
                    effect.Parameters["xWorld"].SetValue(bones[mesh.ParentBone.Index].AbsoluteTransform * world);
                    effect.Parameters["xView"].SetValue(camera.viewMatrix);
                    effect.Parameters["xProjection"].SetValue(camera.projectionMatrix);
                    effect.Parameters["xTexture"].SetValue(m_texture);
                    effect.Parameters["xSunDir"].SetValue(lightDir);
                    effect.Parameters["xSunPower"].SetValue(lightPower);
                    effect.Parameters["xLightPos"].SetValue(headLightPos);
                    effect.Parameters["xLightDir"].SetValue(headLightDir);
                    effect.Parameters["xLightColor"].SetValue(lightColor);
                    effect.Parameters["xLightRadius"].SetValue(lightRadius);
                    effect.Parameters["xBrightness"].SetValue(brightness);
                    effect.Parameters["xAmbientColor"].SetValue(ambientColor);
                    effect.CurrentTechnique = effect.Techniques[0];
                }
            }
            mesh.Draw();
        }

        /// <summary>
        /// Tests the ray against the bone spheres in the current pose, placed by world. The first
        /// sphere bounds the whole body: a ray missing it (or hitting it beyond rayLength) misses.
        /// Unless exact, a hit on it is the answer; with exact the nearest hit of the other spheres
        /// gives the point, normal and location, and passing between them is a miss.
        /// </summary>
        public override bool Intersect(Ray ray, Matrix world, float rayLength, ref Vector3 hitPoint, ref Vector3 hitNormal, bool exact, ref BoneIntersectSphere.HitLocation hitLocaiton)
        {
            if (m_boneIntersectIndexes == null || m_boneIntersectIndexes.Length == 0)
                return false;

            UpdateSkeleton();
            float scale = world.Right.Length();

            Vector3 center;
            float? distance = IntersectSphere(ref ray, ref m_boneIntersectIndexes[0], ref world, scale, out center);
            if (distance == null || distance.Value > rayLength)
                return false;

            int best = 0;
            float bestDistance = distance.Value;
            Vector3 bestCenter = center;
            if (exact)
            {
                best = -1;
                bestDistance = rayLength;
                for (int i = 1; i < m_boneIntersectIndexes.Length; i++)
                {
                    distance = IntersectSphere(ref ray, ref m_boneIntersectIndexes[i], ref world, scale, out center);
                    if (distance != null && distance.Value <= bestDistance)
                    {
                        best = i;
                        bestDistance = distance.Value;
                        bestCenter = center;
                    }
                }
                if (best < 0)
                    return false;
            }

            hitPoint = ray.Position + ray.Direction * bestDistance;
            hitNormal = hitPoint - bestCenter;
            if (hitNormal != Vector3.Zero)
                hitNormal.Normalize();
            hitLocaiton = m_boneIntersectIndexes[best].hitLocation;
            return true;
        }

        private float? IntersectSphere(ref Ray ray, ref BoneIntersectSphere sphere, ref Matrix world, float scale, out Vector3 center)
        {
            center = Vector3.Zero;
            if (sphere.boneIndex0 < 0)
                return null;

            if (sphere.type == BoneIntersectSphere.BISType.LERPED && sphere.boneIndex1 >= 0)
            {
                // Half way between the two bones.
                Vector3 a = bones[sphere.boneIndex0].AbsoluteTransform.Translation;
                Vector3 b = bones[sphere.boneIndex1].AbsoluteTransform.Translation;
                center = Vector3.Transform((a + b) * 0.5f + sphere.translation, world);
            }
            else
            {
                center = Vector3.Transform(sphere.translation, bones[sphere.boneIndex0].AbsoluteTransform * world);
            }
            return ray.Intersects(new BoundingSphere(center, sphere.radius * scale));
        }
    }
}
