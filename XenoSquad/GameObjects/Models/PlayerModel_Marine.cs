/*
 * Builds an animated, equippable player character model on top of the animated-model base. It fits
 * hit-test spheres to named bones, builds per-weapon animation state graphs, shows or hides
 * equipment meshes from a bit-coded value and records fire requests. Equipment is a long in which
 * each single bit names one mesh in a static table of 30 entries (2^0 to 2^29), so codes combine
 * with OR and are read back with AND. The weapon bits form one contiguous range, so they can be
 * masked out together. Animation data flows from GetAnimationSetupList through
 * PackStateTransitions into a fresh AnimationStateInterpreter.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.Primitive.Models;

using XenoSquad.ClassSystem;

namespace XenoSquad.GameObjects.Models {
    /// <summary>
    /// Overrides the base model's bounds and animation-transition hooks and adds equipment display.
    /// Both constructors pass straight to the base; the second one starts from an existing
    /// AnimatedModel.
    /// </summary>
    public class PlayerModel_Marine : AnimatedModel {
        #region Constructors
        public PlayerModel_Marine() : base() { }

        public PlayerModel_Marine(AnimatedModel clone) : base(clone) { }
        #endregion

        #region Tags & Sections
        /// <summary>
        /// dictionary of all the equipment that can be worn ordered by equipment code and mesh
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<long, string> _equipmentMeshes = new System.Collections.Generic.Dictionary<long, string>(35) {
                { 1L, "Body" },                        // body

                { 2L, "Jump_pack" },                   // jump pack

                { 4L, "Helmet_01" },                   // helmet
                { 8L, "Helmet_02" },                   // helmet
                { 16L, "Helmet_03" },                  // helmet

                { 32L, "Armor_01_R" },                 // armor right
                { 64L, "Armor_02_R" },                 // armor right
                { 128L, "Armor_03_R" },                // armor right

                { 256L, "Armor_01_L" },                // armor left
                { 512L, "Armor_02_L" },                // armor left
                { 1024L, "Armor_03_L" },               // armor left

                { 2048L, "Shield_3_4" },               // shield (small)               
                { 4096L, "Shield_1_2" },               // shield (large)

                { 8192L, "Power_fist"},                // power fist               
                { 16384L, "Battle_claw"},              // battle claw
                { 32768L, "Chain_sword"},              // chain sword

                { 65536L, "Pistol_02" },               // pistol 2
                { 131072L, "Pistol_01" },              // pistol 1
                { 262144L, "Spear" },                  // spear
                { 524288L, "Rifle" },                  // rifle
                { 1048576L, "Machine_gun" },           // minigun
                { 2097152L, "Shotgun" },               // shotgun
                { 4194304L, "Sniper" },                // sniper
                { 8388608L, "Grenade_launcher" },      // launcher
                { 16777216L, "Flamethrower" },         // flamethrower
                { 33554432L, "Rocket_launcher" },      // rocket launcher
                { 67108864L, "Energy_weapon" },        // lightning
                { 134217728L, "Hammer" },              // hammer
                { 268435456L, "Axe" },                 // axe
                { 536870912L, "Sword_01" },            // sword 1
        };

        /// <summary>
        /// every weapon bit of an equipment code
        /// </summary>
        private const long AllWeaponCodes = 0x3FFFE000L;

        /// <summary>
        /// False until the first SetEquipment(long) call runs. This lets that first call apply even
        /// when its code equals the default value of _equipmentCode.
        /// </summary>
        private bool _equipmentSet;

        /// <summary>
        /// Last code applied by SetEquipment(long). The early-return check compares against it, and
        /// RemoveWeaponFromEquipment starts from it when clearing weapon bits.
        /// </summary>
        private long _equipmentCode;
        #endregion

        #region Methods
        /// <summary>
        /// Sizes the skeleton matrix array, measures the skeleton's extent to get ScaleNorm and a
        /// base sphere radius, then builds 18 hit spheres and stores them in
        /// m_boneIntersectIndexes. Skeleton[0] is read directly, so the skeleton must hold at least
        /// one bone.
        /// </summary>
        protected override void BuildBounds() {
            // One matrix slot per skeleton entry, indexed the same way as modelExtra.Skeleton.
            skeleton = new Matrix[modelExtra.Skeleton.Count];

            // Starting at the float extremes means the first bone sets both corners of the box,
            // and each later bone can only widen it.
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            float diameter = 1.0f;

            int i;
            // Grows an axis-aligned box around every skeleton bone. Each point is the bone's
            // translation pushed through that bone's absolute transform.
            for (i = 0; i < modelExtra.Skeleton.Count; i++) {
                int boneIndex = modelExtra.Skeleton[i];
                Vector3 loc = Vector3.Transform(bones[boneIndex].Translation, bones[boneIndex].AbsoluteTransform);

                min.X = Math.Min(min.X, loc.X);
                min.Y = Math.Min(min.Y, loc.Y);
                min.Z = Math.Min(min.Z, loc.Z);

                max.X = Math.Max(max.X, loc.X);
                max.Y = Math.Max(max.Y, loc.Y);
                max.Z = Math.Max(max.Z, loc.Z);
            }

            // The diameter is the box's diagonal, so the starting value of 1.0 is always replaced
            // here.
            diameter = Vector3.Distance(min, max);

            // Scales the model so its diagonal becomes 2 units; for example, a diameter of 4 gives
            // 1 / 4 * 2 = 0.5.
            ScaleNorm = 1.0f / diameter * 2.0f;

            // Base radius for the part spheres, one eighth of the diagonal. With a diameter of 2
            // it is 0.25, and the multipliers below give spine 0.3125, thighs 0.275 and toes
            // 0.1875.
            float sphereRadius = 0.125f * diameter;

            System.Collections.Generic.List<BoneIntersectSphere> list = new System.Collections.Generic.List<BoneIntersectSphere>();

            // The same sphere variable is refilled for every part. Each block sets all six fields
            // again, so no value from the previous part carries into the next entry.
            BoneIntersectSphere sphere = default(BoneIntersectSphere);

            // Detect torso
            sphere.type = BoneIntersectSphere.BISType.Bone;
            // The first entry sits on the first skeleton bone with radius 0.625 times the
            // diagonal, five times the base radius. It is far larger than the part spheres that
            // follow.
            sphere.boneIndex0 = modelExtra.Skeleton[0];
            sphere.boneIndex1 = -1;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.Torso;
            sphere.radius = diameter * 0.625f;

            list.Add(sphere);

            // head
            int index = -1;
            // index is reset to -1 before each FindBone call, so each lookup starts from no bone
            // rather than from the previous part's index.
            FindBone("Bip01_Neck", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            // The head sphere is offset from the neck bone by -0.3 on X and -0.1 on Y instead of
            // being centred on it.
            sphere.translation = (Vector3.UnitX * -0.3f) + (Vector3.UnitY * -0.1f);
            sphere.hitLocation = BoneIntersectSphere.HitLocation.Head;

            list.Add(sphere);

            // Left arm
            index = -1;
            // Each arm gets three spheres of the base radius, on the upper arm, forearm and hand,
            // tagged as shoulder, arm and hand.
            FindBone("Bip01_L_UpperArm", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftShoulder;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_L_Forearm", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftArm;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_L_Hand", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftHand;
            list.Add(sphere);

            // Right Arm
            index = -1;
            FindBone("Bip01_R_UpperArm", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightShoulder;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_R_Forearm", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightArm;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_R_Hand", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightHand;
            list.Add(sphere);

            // Torso
            index = -1;
            // Upper and lower torso both hang on the spine bone at 1.25 times the base radius. The
            // lower one is shifted -0.3 on X, so the two spheres split the torso along that axis.
            FindBone("Bip01_Spine", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 1.25f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.UpperTorso;
            list.Add(sphere);
            index = -1;
            // This is a second lookup of the same spine bone, made only so the lower-torso sphere
            // can be filled in the same pattern.
            FindBone("Bip01_Spine", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 1.25f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.UnitX * -0.3f;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LowerTorso;
            list.Add(sphere);

            // Upper legs
            index = -1;
            // Thighs use 1.1 times the base radius, a little larger than the other limb spheres.
            FindBone("Bip01_L_Thigh", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 1.1f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftLegUpper;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_R_Thigh", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 1.1f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightLegUpper;
            list.Add(sphere);

            // Lower legs & feet
            index = -1;
            // Calves and feet use the plain base radius, centred on their bones.
            FindBone("Bip01_R_Calf", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightLegLower;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_L_Calf", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftLegLower;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_L_Foot", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftFoot;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_R_Foot", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.Zero;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightFoot;
            list.Add(sphere);
            index = -1;
            // Toe spheres are three quarters of the base radius and moved +0.2 on Y away from the
            // toe bone.
            FindBone("Bip01_L_Toe0", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 0.75f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.UnitY * 0.2f;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.LeftToes;
            list.Add(sphere);
            index = -1;
            FindBone("Bip01_R_Toe0", ref index);
            sphere.boneIndex0 = index;
            sphere.boneIndex1 = -1;
            sphere.radius = sphereRadius * 0.75f;
            sphere.type = BoneIntersectSphere.BISType.Bone;
            sphere.translation = Vector3.UnitY * 0.2f;
            sphere.hitLocation = BoneIntersectSphere.HitLocation.RightToes;
            list.Add(sphere);

            // store bounds
            m_boneIntersectIndexes = list.ToArray();
        }

        /// <summary>
        /// Builds the interpreter in a local variable and assigns it only after every setup has
        /// been packed. AnimationTransitionHelper is therefore replaced in one step rather than
        /// filled piece by piece.
        /// </summary>
        protected override void InitializeAnimationTransitions() {
            AnimationStateInterpreter animationHelper = new AnimationStateInterpreter();
            System.Collections.Generic.List<AnimationSetup> listSetup = GetAnimationSetupList();
            foreach (var setup in listSetup) {
                // Every setup, including the first one with default values, registers its own set
                // of states under its weapon code.
                PackStateTransitions(animationHelper, setup);
            }

            this.AnimationTransitionHelper = animationHelper;
        }

        /// <summary>
        /// For one weapon setup, creates the six movement states and wires which state each may
        /// switch to. It then registers them and three death states through AddWeaponsIdleState,
        /// and six fire states through AddWeaponsFireState, all under setup.WeaponCode.
        /// </summary>
        protected void PackStateTransitions(AnimationStateInterpreter animationHelper, AnimationSetup setup) {
            #region Create & Pack Unsheathed
            AnimationStateTransition idle = GetIdleState(setup);
            AnimationStateTransition walk = GetWalkState(setup);
            AnimationStateTransition walkLoop = GetWalkLoopState(setup);
            AnimationStateTransition run = GetRunState(setup);
            AnimationStateTransition jump = GetJumpState(setup);
            AnimationStateTransition fall = GetFallState(setup);

            // TransitionStates is indexed by the target state's enum value, so an empty slot is a
            // switch this state does not offer. Idle here can go to walk, jump or run, but not
            // straight to fall or walk loop.
            idle.TransitionStates[(int) walk.ThisState] = walk;
            idle.TransitionStates[(int) jump.ThisState] = jump;
            idle.TransitionStates[(int) run.ThisState] = run;

            walk.TransitionStates[(int) idle.ThisState] = idle;
            // Walk and run are the only ways into the walk loop; no entry leads there from idle,
            // jump or fall.
            walk.TransitionStates[(int) walkLoop.ThisState] = walkLoop;
            walk.TransitionStates[(int) run.ThisState] = run;
            walk.TransitionStates[(int) jump.ThisState] = jump;
            walk.TransitionStates[(int) fall.ThisState] = fall;

            walkLoop.TransitionStates[(int) idle.ThisState] = idle;
            walkLoop.TransitionStates[(int) jump.ThisState] = jump;
            walkLoop.TransitionStates[(int) fall.ThisState] = fall;
            walkLoop.TransitionStates[(int) run.ThisState] = run;

            // In this table jump leads only to fall, and fall then leads back to idle, walk or
            // run.
            jump.TransitionStates[(int) fall.ThisState] = fall;

            fall.TransitionStates[(int) idle.ThisState] = idle;
            fall.TransitionStates[(int) walk.ThisState] = walk;
            fall.TransitionStates[(int) run.ThisState] = run;

            // Run is the only state that links to all five of the others.
            run.TransitionStates[(int) idle.ThisState] = idle;
            run.TransitionStates[(int) walk.ThisState] = walk;
            run.TransitionStates[(int) walkLoop.ThisState] = walkLoop;
            run.TransitionStates[(int) jump.ThisState] = jump;
            run.TransitionStates[(int) fall.ThisState] = fall;


            // Movement, death and fire states below are all filed under this same weapon code.
            long weaponCode = setup.WeaponCode;
            animationHelper.AddWeaponsIdleState(weaponCode, idle);
            animationHelper.AddWeaponsIdleState(weaponCode, walk);
            animationHelper.AddWeaponsIdleState(weaponCode, walkLoop);
            animationHelper.AddWeaponsIdleState(weaponCode, jump);
            animationHelper.AddWeaponsIdleState(weaponCode, fall);
            animationHelper.AddWeaponsIdleState(weaponCode, run);

            // Death states use fixed frame ranges, 2195–2235, 2240–2290 and 2300–2370, for every
            // setup. They are not linked into the transition table above.
            animationHelper.AddWeaponsIdleState(weaponCode, GetDeathState(weaponCode, AnimationStateInterpreter.AnimationState.DeathHeadShot, 2195, 2235));

            animationHelper.AddWeaponsIdleState(weaponCode, GetDeathState(weaponCode, AnimationStateInterpreter.AnimationState.DeathBackShot, 2240, 2290));

            animationHelper.AddWeaponsIdleState(weaponCode, GetDeathState(weaponCode, AnimationStateInterpreter.AnimationState.DeathFrontShot, 2300, 2370));

            // One fire state is built per movement state from the same setup. Only the Run variant
            // takes different frames and a different rate.
            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.Idle, setup));

            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.Walk, setup));

            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.WalkLoop, setup));

            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.Run, setup));

            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.Jump, setup));

            animationHelper.AddWeaponsFireState(weaponCode, GetFireState(AnimationStateInterpreter.AnimationState.Fall, setup));
            #endregion
        }

        /// <summary>
        /// Death clips play once without looping, timed by the clock at the normal rate, over the
        /// given frame range.
        /// </summary>
        private AnimationStateTransition GetDeathState(long weaponCode, AnimationStateInterpreter.AnimationState state, int startFrame, int endFrame) {
            return new AnimationStateTransition() {
                ThisState = state,
                ThisWeaponCode = weaponCode,
                StartFrame = startFrame,
                EndFrame = endFrame,
                CutOverFrameForward = 0,
                Loop = false,
                LoopLast = false,
                SetByTime = true,
                RateMultiplier = 1.0f,
            };
        }

        /// <summary>
        /// Loop and LoopLast both come from setup.Loop, so the entries that set Loop = true repeat
        /// their fire clip. ThisWeaponCode and SetByTime are not set here. Running fire uses the
        /// FireRun frames at 0.0035, the same rate as GetRunState; every other state uses
        /// FireStart/FireEnd at 1.5. The pistol entry, for example, gives 3320–3340 while running
        /// and 810–820 otherwise.
        /// </summary>
        private AnimationStateTransition GetFireState(AnimationStateInterpreter.AnimationState state, AnimationSetup setup) {
            AnimationStateTransition fireState = new AnimationStateTransition() {
                ThisState = state,
                Loop = setup.Loop,
                LoopLast = setup.Loop
            };
            if (state == AnimationStateInterpreter.AnimationState.Run) {
                fireState.StartFrame = setup.FireRunStartFrame;
                fireState.EndFrame = setup.FireRunEndFrame;
                fireState.RateMultiplier = 0.0035f;
            } else {
                fireState.StartFrame = setup.FireStartFrame;
                fireState.EndFrame = setup.FireEndFrame;
                fireState.RateMultiplier = 1.5f;
            }

            return fireState;
        }

        /// <summary>
        /// Idle loops its whole frame range, timed by the clock at the normal rate.
        /// </summary>
        private AnimationStateTransition GetIdleState(AnimationSetup setup) {
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.Idle,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.IdleStartFrame,
                EndFrame = setup.IdleEndFrame,
                Loop = true,
                LoopLast = true,
                SetByTime = true,
                RateMultiplier = 1.0f,
            };
        }

        /// <summary>
        /// Walk is not timed by clock (SetByTime false) and plays at 0.0125. Its cut-over frames
        /// come from the per-setup WalkCutOver values.
        /// </summary>
        private AnimationStateTransition GetWalkState(AnimationSetup setup) {
            // Walk plays once; repetition comes from the walk-loop state it links to.
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.Walk,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.WalkStartFrame,
                EndFrame = setup.WalkEndFrame,
                CutOverFrameForward = setup.WalkCutOverFrameForward,
                CutOverFrameReverse = setup.WalkCutOverFrameReverse,
                Loop = false,
                LoopLast = false,
                SetByTime = false,
                RateMultiplier = 0.0125f
            };
        }

        /// <summary>
        /// In every setup that sets both, the walk-loop range equals the walk cut-over range; for
        /// example, 1385–1425 sits inside the walk clip 1365–1465. Like walk, it is not clock-timed
        /// and plays at 0.0125.
        /// </summary>
        private AnimationStateTransition GetWalkLoopState(AnimationSetup setup) {
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.WalkLoop,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.WalkLoopStartFrame,
                EndFrame = setup.WalkLoopEndFrame,
                CutOverFrameForward = 0,
                Loop = true,
                LoopLast = true,
                SetByTime = false,
                RateMultiplier = 0.0125f
            };
        }

        /// <summary>
        /// Run loops, is not clock-timed and uses the smallest rate here, 0.0035, which the running
        /// fire state copies.
        /// </summary>
        private AnimationStateTransition GetRunState(AnimationSetup setup) {
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.Run,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.RunStartFrame,
                EndFrame = setup.RunEndFrame,
                CutOverFrameForward = 0,
                Loop = true,
                LoopLast = true,
                SetByTime = false,
                RateMultiplier = 0.0035f
            };
        }

        /// <summary>
        /// Jump plays once, timed by the clock at the normal rate; in the table its only exit is
        /// fall.
        /// </summary>
        private AnimationStateTransition GetJumpState(AnimationSetup setup) {
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.Jump,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.JumpStartFrame,
                EndFrame = setup.JumpEndFrame,
                CutOverFrameForward = 0,
                Loop = false,
                LoopLast = false,
                SetByTime = true,
                RateMultiplier = 1.0f,
            };
        }
        /// <summary>
        /// Fall plays once, timed by the clock, and the table lets it lead to idle, walk or run.
        /// </summary>
        private AnimationStateTransition GetFallState(AnimationSetup setup) {
            return new AnimationStateTransition() {
                ThisState = AnimationStateInterpreter.AnimationState.Fall,
                ThisWeaponCode = setup.WeaponCode,
                StartFrame = setup.FallStartFrame,
                EndFrame = setup.FallEndFrame,
                CutOverFrameForward = 0,
                Loop = false,
                LoopLast = false,
                SetByTime = true,
                RateMultiplier = 1.0f
            };
        }

        /// <summary>
        /// Requests a single shot and records which equipment fires. Clearing IsContinuousFire also
        /// means a later StartFiring call passes its check.
        /// </summary>
        public override void FireOnce(long equipmentCode) {
            this.RequestFire = true;
            this.IsContinuousFire = false;
            this.WeaponCode = equipmentCode;
        }

        public override void StartFiring(long equipmentCode) {
            // Skips only when continuous fire is on and firing is already under way. Repeated
            // calls while held therefore neither re-request nor change WeaponCode; once either
            // flag is false, a new request goes through.
            if (!IsContinuousFire || !IsFiring) {
                this.RequestFire = true;
                this.IsContinuousFire = true;
                this.WeaponCode = equipmentCode;
            }
        }
        /// <summary>
        /// Only the continuous flag is cleared; RequestFire and IsFiring are not touched here.
        /// </summary>
        public override void StopFiring() {
            this.IsContinuousFire = false;
        }

        /// <summary>
        /// Starts the animation player on the model's clip of that index.
        /// </summary>
        public void SetAnimationModel(int clipIndex) {
            setAnimationModel(this, Clips[clipIndex]);
        }

        public void UpdateDisplay(GameTime gameTime) {
            // Time is passed to the animation player only while it is playing, as the frame's
            // elapsed seconds.
            if (Player.isPlaying) {
                Player.Update((float) gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// set the display for the weapon after a new weapon is set
        /// </summary>
        /// <param name="loadOut"></param>
        /// <param name="weaponId"></param>
        public void SetEquipment(LoadOut loadOut, int weaponId) {
            // WeaponCode is updated even when the mesh call below returns early because the code
            // is unchanged.
            WeaponCode = LoadOut.GetEquipmentCode(weaponId);
            // Mesh visibility comes from the whole loadout code for weaponId, not just the weapon
            // bit.
            SetEquipment(loadOut.ToCode(weaponId));
        }

        /// <summary>
        /// set the display for armour based off the equiment code supplied
        /// </summary>
        /// <param name="code">unique code for the equipment eg. Body | Helmet_Light | Armor_Light | Shield_Small | Machine_Gun | Sword_01</param>
        public void SetEquipment(long code) {
            // check if the equipment has been set before
            if (_equipmentCode == code && _equipmentSet) { return; }

            // After this point, a call with the same code returns at once; a call with any other
            // code reapplies every mesh.
            _equipmentSet = true;
            _equipmentCode = code;

            // loop thru every item of equipment
            foreach (var equipment in _equipmentMeshes.Keys) {
                // Keys run from 2^0 to 2^29, so the int cast cannot overflow. The int is widened
                // back to long for the dictionary lookup and for the AND with code.
                var cEquipment = (int) equipment;
                var mesh = _equipmentMeshes[cEquipment];

                // Each mesh is shown when its bit is in code and hidden otherwise, so every call
                // sets all 30 meshes, and bits of code outside the table have no effect. For
                // example, 1 | 4 | 524288 = 524293 shows Body, Helmet_01 and Rifle and hides the
                // other 27.
                SetMeshVisibility(mesh, ((cEquipment & code) != 0));
            }
        }

        public void RemoveWeaponFromEquipment() {
            // The mask spans bits 2^13 (8192) through 2^29, Power_fist to Sword_01. Body, jump
            // pack, helmet, armour and shield bits survive, so 293 | 524288 becomes 293.
            long newCode = _equipmentCode & ~AllWeaponCodes;
            // Goes through the normal SetEquipment path, so it returns early when there were no
            // weapon bits and that code was already applied.
            SetEquipment(newCode);
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Builds one setup per weapon code in a fixed order. The last eight entries set only
        /// WeaponCode, so they take every frame range and Loop from AnimationSetup's defaults.
        /// </summary>
        private System.Collections.Generic.List<AnimationSetup> GetAnimationSetupList() {
            System.Collections.Generic.List<AnimationSetup> list = new System.Collections.Generic.List<AnimationSetup>(30);
            // The first entry sets nothing, so a setup carrying AnimationSetup's default values,
            // including its default WeaponCode, is packed as well.
            list.Add(new AnimationSetup());

            // Pistol
            AnimationSetup pistol = new AnimationSetup() {
                WeaponCode = 65536L,
                FireStartFrame = 810,
                FireEndFrame = 820,
                FireRunStartFrame = 3320,
                FireRunEndFrame = 3340
            };
            // This entry overrides only the fire frames; its idle, walk, run, jump and fall ranges
            // are the defaults.
            list.Add(pistol);

            // Rifle
            AnimationSetup rifle = new AnimationSetup() {
                WeaponCode = 2097152L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                FireStartFrame = 1630,
                FireEndFrame = 1670,
                FireRunStartFrame = 3650,
                FireRunEndFrame = 3690
            };
            // Walk cut-over frames are set but walk-loop frames are not, so this entry's walk loop
            // uses the default range.
            list.Add(rifle);

            // Minigun
            AnimationSetup minigun = new AnimationSetup() {
                WeaponCode = 1048576L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                WalkLoopStartFrame = 1385,
                WalkLoopEndFrame = 1425,
                FireStartFrame = 1598,
                FireEndFrame = 1625,
                FireRunStartFrame = 3600,
                FireRunEndFrame = 3640,
                Loop = true
            };
            // Loop = true makes every fire state of this entry repeat, over 1598–1625 normally or
            // 3600–3640 while running.
            list.Add(minigun);

            // Shotgun
            AnimationSetup shotgun = new AnimationSetup() {
                WeaponCode = 33554432L,
                IdleStartFrame = 1930,
                IdleEndFrame = 2030,
                WalkStartFrame = 1830,
                WalkEndFrame = 1930,
                WalkCutOverFrameForward = 1850,
                WalkCutOverFrameReverse = 1890,
                WalkLoopStartFrame = 1850,
                WalkLoopEndFrame = 1890,
                FireStartFrame = 2030,
                FireEndFrame = 2060,
                FireRunStartFrame = 3850,
                FireRunEndFrame = 3890
            };
            // This entry and the 67108864 entry use a second idle and walk block (1930–2030 and
            // 1830–1930). The other ranged entries share 1465–1565 and 1365–1465.
            list.Add(shotgun);

            // Sniper
            AnimationSetup sniper = new AnimationSetup() {
                WeaponCode = 524288L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                WalkLoopStartFrame = 1385,
                WalkLoopEndFrame = 1425,
                FireStartFrame = 1565,
                FireEndFrame = 1590,
                FireRunStartFrame = 3650,
                FireRunEndFrame = 3690
            };
            list.Add(sniper);

            // Grenade Launcher
            AnimationSetup grenadeLauncher = new AnimationSetup() {
                WeaponCode = 4194304L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                WalkLoopStartFrame = 1385,
                WalkLoopEndFrame = 1425,
                FireStartFrame = 1690,
                FireEndFrame = 1720,
                FireRunStartFrame = 3710,
                FireRunEndFrame = 3740
            };
            list.Add(grenadeLauncher);

            // Flamethrower
            AnimationSetup flamethrower = new AnimationSetup() {
                WeaponCode = 8388608L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                WalkLoopStartFrame = 1385,
                WalkLoopEndFrame = 1425,
                FireStartFrame = 1720,
                FireEndFrame = 1760,
                FireRunStartFrame = 3750,
                FireRunEndFrame = 3790
            };
            list.Add(flamethrower);

            // Rocket
            AnimationSetup rocket = new AnimationSetup() {
                WeaponCode = 67108864L,
                IdleStartFrame = 1930,
                IdleEndFrame = 2030,
                WalkStartFrame = 1830,
                WalkEndFrame = 1930,
                WalkCutOverFrameForward = 1850,
                WalkCutOverFrameReverse = 1890,
                WalkLoopStartFrame = 1850,
                WalkLoopEndFrame = 1890,
                FireStartFrame = 2060,
                FireEndFrame = 2100,
                FireRunStartFrame = 3900,
                FireRunEndFrame = 3940
            };
            list.Add(rocket);

            // Lightning
            AnimationSetup lightning = new AnimationSetup() {
                WeaponCode = 16777216L,
                IdleStartFrame = 1465,
                IdleEndFrame = 1565,
                WalkStartFrame = 1365,
                WalkEndFrame = 1465,
                WalkCutOverFrameForward = 1385,
                WalkCutOverFrameReverse = 1425,
                WalkLoopStartFrame = 1385,
                WalkLoopEndFrame = 1425,
                FireStartFrame = 1775,
                FireEndFrame = 1805,
                FireRunStartFrame = 3810,
                FireRunEndFrame = 3840,
                Loop = true
            };
            // This is the second entry with Loop = true, so its fire states repeat as well.
            list.Add(lightning);

            // Hammer
            AnimationSetup hammer = new AnimationSetup() { WeaponCode = 8192L };
            list.Add(hammer);

            // Axe
            AnimationSetup axe = new AnimationSetup() { WeaponCode = 16384L };
            list.Add(axe);

            // Sword
            AnimationSetup sword = new AnimationSetup() { WeaponCode = 32768L };
            list.Add(sword);

            // Machete
            AnimationSetup machete = new AnimationSetup() { WeaponCode = 262144L };
            list.Add(machete);

            // Shovel
            AnimationSetup shovel = new AnimationSetup() { WeaponCode = 131072L };
            list.Add(shovel);

            // Mace
            AnimationSetup mace = new AnimationSetup() { WeaponCode = 134217728L };
            list.Add(mace);

            // Golf Club
            AnimationSetup golfClub = new AnimationSetup() { WeaponCode = 268435456L };
            list.Add(golfClub);

            // Spear
            AnimationSetup spear = new AnimationSetup() { WeaponCode = 536870912L };
            list.Add(spear);

            // Returns 18 setups, which InitializeAnimationTransitions packs in this order.
            return list;
        }
        #endregion
    }
}
