/*
 * Runs a first-person player body in a voxel world. Each frame HandleInput applies any pending
 * gravity shift, turns the camera and builds _moveVector; Update then counts down NoGravityMS,
 * runs UpdatePosition and moves the camera. UpdatePosition adds gravity, slides the body through
 * non-walkable voxels by casting rays against boxes, clamps height, checks fall damage, decays
 * thrown velocity and plays sounds, then clears _moveVector. CalculateBodyPositions samples up to
 * four points along Down, and collision, FootVoxel, OnNeighbor and the occupancy checks all read
 * them. The averaged-dt history is static, so every instance shares it.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Helpers;
using Prilerel.Audio;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using PrilerelContentProcesser;
#endregion

namespace Prilerel.GameObjects
{
	public class PlayerController
	{
        /// <summary>
        /// Displacement for the current frame. HandleMovementInput builds it along the personal
        /// axes, UpdatePosition turns it by the camera yaw and adds velocity times dt, and it is
        /// set to zero at the end of each completed UpdatePosition.
        /// </summary>
        protected Vector3 _moveVector = Vector3.Zero;
        /// <summary>
        /// Impulse added by ThrowPlayer. It gets gravity like _velocity, is masked by the same
        /// collisions, and shrinks by a fixed amount each frame until it reaches zero.
        /// </summary>
        private Vector3 _throwVelocity = Vector3.Zero;
        /// <summary>
        /// Only the Sensitivity setter clamps this; the default of 1 is inside its range.
        /// </summary>
        protected float _sensitivity = 1f;
        /// <summary>
        /// Velocity in units per second from gravity, jumps and jetpack thrust; collisions zero its
        /// blocked axes.
        /// </summary>
        private Vector3 _velocity = Vector3.Zero;

        public int MiniMapSize = 300;

        /// <summary>
        /// Ring of the last five frame durations, averaged to smooth motion. It is static, so all
        /// instances share it.
        /// </summary>
        private static float[] lastDT = new float[5];
        private static int lastDTIndex = 0;
        /// <summary>
        /// When set, the next UpdatePosition clears the ring and uses a dt of zero for that frame.
        /// </summary>
        private static bool lastDTReset = true;

        private const float RESETSPEED = -21.333f;
        /// <summary>
        /// Radians per second turned by the rotate buttons in HandleAimInput.
        /// </summary>
        private const float PANSPEED = 0.5f;
        private const float JETPACKSPEED = -1f;

        // Variables for head, foot, and k checks
        private const double VOX_PAD = 0.3; //must be positive
        /// <summary>
        /// Float copy of VOX_PAD, used to widen collision boxes and in AvatarBounds.
        /// </summary>
        private const float fVOX_PAD = (float)VOX_PAD;

        /// <summary>
        /// Sample offsets are measured along Down from _position, so negative values lie above it.
        /// With Down (0,-1,0) and Y 10.5, the head sample is at 10.9 (voxel 10).
        /// </summary>
        private const double dHEAD = -.4;
        /// <summary>
        /// With Down (0,-1,0) and Y 10.5, the foot sample lands at 9.00001, just above the integer
        /// boundary, in voxel 9.
        /// </summary>
        private const double dFOOT = 1.5 - 0.00001;
        /// <summary>
        /// Head-top sample, used only to read the voxel at the top of the head.
        /// </summary>
        private const double dHEADTOP = -.41;
        /// <summary>
        /// Belly offset, applied from the foot sample and not from _position: a foot at 9.00001
        /// puts the belly at 9.70001.
        /// </summary>
        private const double dBELLY = -.7;

        /// <summary>
        /// Float offsets used only by AvatarBounds, which works in single precision.
        /// </summary>
        private const float fHEADTOP = -0.401f;
        private const float fFOOT = 1.499f;
        private const float fBELLY = (float)dBELLY;

        /// <summary>
        /// Puts the player at the centre of the spawn voxel in first-person mode with the default
        /// axes. SetPositionOnInit also records SpawnPosition and aims the yaw.
        /// </summary>
        public PlayerController(Vector3i spawn)
        {
            Camera = new Prilerel.Camera();
            Camera.currentCameraMode = Prilerel.Camera.CameraMode.firstPerson;

            Down = Vector3.Down;
            PersonalRight = Vector3.Right;
            PersonalForward = Vector3.Forward;
            FootVoxel = VoxelType.Air;

            CurrentGravityShift = GravityShift.None;
            
            // Adds 0.5 to each integer coordinate to reach the voxel centre, e.g. (3,40,7) becomes
            // (3.5,40.5,7.5).
            SetPositionOnInit(new Vector3(spawn.X + 0.5f, spawn.Y + 0.5f, spawn.Z + 0.5f));
            SpawnPosition = Position;
        }

        /// <summary>
        /// Adds to the stored impulse, so several throws within one frame stack up.
        /// </summary>
        public void ThrowPlayer(Vector3 throwVelocity)
        {
            _throwVelocity += throwVelocity;
        }

        /// <summary>
        /// Clears all motion, restores the world axes and moves to GlobalHelpers.GetSpawnPoint().
        /// The body samples are refreshed by the next UpdatePosition.
        /// </summary>
        public void ResetForRespawn(float dt)
        {
            _moveVector = Vector3.Zero;
            _velocity = Vector3.Zero;
            _throwVelocity = Vector3.Zero;

            Down = Vector3.Down;
            PersonalRight = Vector3.Right;
            PersonalForward = Vector3.Forward;

            _position = new Vector3d(GlobalHelpers.GetSpawnPoint());

            SetRotation();
            // Also resets the dt history shared by every instance.
            lastDTReset = true;
            SpawnLocationSet = true;
            RespawnHeightSet = false;
        }

        /// <summary>
        /// Sets SpawnLocationSet and leaves RespawnHeightSet as it is.
        /// </summary>
        public void SetSpawnPosition(Vector3 spawnPosition)
        {
            SpawnLocationSet = true;
            SpawnPosition = spawnPosition;
        }

        /// <summary>
        /// Unlike SetPosition, this accepts a zero vector and does not refresh the body samples;
        /// RespawnHeightSet is always cleared.
        /// </summary>
        public void SetPositionOnInit(Vector3 pos)
        {
            SetSpawnPosition(pos);
            RespawnHeightSet = false;
            _position = new Vector3d(pos);
            var pDown = new Vector3d(Down);

            SetRotation();
        }

        /// <summary>
        /// The public form always marks the respawn height as set.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            SetPosition(pos, true);
        }

        void SetPosition(Vector3 pos, bool resetSpawnHeight)
        {
            // A zero vector counts as "no position" and is ignored, so this path cannot place the
            // player at the world origin.
            if (pos == default(Vector3))
            {
                return;
            }

            SpawnLocationSet = true;
            RespawnHeightSet = resetSpawnHeight;
            _position = new Vector3d(pos);
            var pDown = new Vector3d(Down);
            CalculateBodyPositions(pDown);

            SetRotation();
        }

        /// <summary>
        /// Sets the camera yaw from the horizontal vector running from the player to the point
        /// (256, 256) in X and Z. For example, a position of (100, 50, 256) gives (156,0,0), which
        /// normalizes to (1,0,0), facing +X.
        /// </summary>
        void SetRotation()
        {
            if (Camera != null)
            {
                Vector3 awayFromCenter = new Vector3(256, 0, 256) - _position.asVector3();
                awayFromCenter.Y = 0;
                awayFromCenter.Normalize();

                ExtraVectorMath.GetRotationAngles(awayFromCenter, ref Camera.RightLeftRotation,
                                                           ref Camera.UpDownRotation);
            }
        }

        public Prilerel.Camera Camera { get; private set; }

        /// <summary>
        /// Converts the double-precision position to single precision on each read.
        /// </summary>
        public Vector3 Position { get { return _position.asVector3(); } }
        
        /// <summary>
        /// Copies the position, look vector and camera matrices into a new PlayerViewState on each
        /// call.
        /// </summary>
        public Primitive.PlayerViewState GatherViewState()
        {
            return new Primitive.PlayerViewState()
                       {
                           Position = Position,
                           LookVector = Camera.LookVector,
                           projectionMatrix = Camera.projectionMatrix,
                           viewMatrix = Camera.viewMatrix
                       };
        }

        public Vector3 Velocity { get { return _velocity; } }

        public Vector3 SpawnPosition { get; private set; }

        /// <summary>
        /// Writes are clamped to 0.5 through 2.0, so setting 3 stores 2.
        /// </summary>
        public virtual float Sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = MathHelper.Clamp(value, 0.5f, 2.0f); }
        }

        public bool InvertY { get; set; }

        /// <summary>
        /// Gravity direction used for the body samples, gravity, movement and the camera.
        /// RotateDown rounds its components, and the resets keep it axis-aligned.
        /// </summary>
        public Vector3 Down { get; set; }

        /// <summary>
        /// Personal axes that stay perpendicular to Down; RotateDown turns one of them with it.
        /// </summary>
        public Vector3 PersonalRight { get; private set; }

        public Vector3 PersonalForward { get; set; }

        protected World.World World { get { return Prilerel.World.World.WORLD; } }

        public bool SpawnLocationSet { get; private set; }

        public bool RespawnHeightSet { get; private set; }

        /// <summary>
        /// True when the foot voxel's value is zero but a non-walkable voxel diagonally below,
        /// under the overhanging edge of the body, supports the player. It then allows jumping.
        /// </summary>
        public bool OnNeighbor { get; private set; }

        /// <summary>
        /// Voxel the player stands on or in, as chosen by CalculateBodyPositions.
        /// </summary>
        public VoxelType FootVoxel { get; private set; }

        /// <summary>
        /// Distance moved perpendicular to Down during the last frame that was not on an
        /// anti-gravity surface.
        /// </summary>
        public double MoveDistance { get; private set; }

        /// <summary>
        /// Returns the live array of integer sample voxels, not a copy; every
        /// CalculateBodyPositions rewrites all four entries.
        /// </summary>
        public Vector3i[] PositionCheck { get { return _iPositions; } }

        /// <summary>
        /// While positive, UpdatePosition skips gravity. Update lowers it by each frame's
        /// milliseconds, so it can end below zero.
        /// </summary>
        public int NoGravityMS { get; set; }

	    /// <summary>
	    /// Set from the pending shift before the rotation is tried, and kept even when RotateDown
	    /// leaves the axes unchanged.
	    /// </summary>
	    public GravityShift CurrentGravityShift { get; private set; }

        /// <summary>
        /// Smoothed aim deltas kept within ±0.01 by HandleAimInput; the rotation applied here does
        /// not read them.
        /// </summary>
        public float LeftRightLerp { get; set; }

        public float UpDownLerp { get; set; }

        /// <summary>
        /// Receives a damage amount that CheckForFallDamage scales from the excess fall speed.
        /// </summary>
        public Action<float> FallDamageHandler { get; set; }

        public Action JumpHandler { get; set; }

        #region Protected Methods

        /// <summary>
        /// Order matters: NoGravityMS is lowered before UpdatePosition reads it, and the camera
        /// follows the position after it has moved.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (NoGravityMS > 0)
            {
                NoGravityMS -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            UpdatePosition(gameTime);

            // Sets the eye 0.15 against Down from the body position.
            Camera.Update(_position.asVector3() - Down * 0.15f, Down, PersonalRight, PersonalForward, gameTime);
        }

        #endregion Protected Methods

        #region Input

		/// <summary>
		/// Does nothing at all, keyboard and mouse included, unless a gamepad for that index is
		/// reported as connected.
		/// </summary>
		public virtual void HandleInput(GameTime gameTime, InputState input, PlayerIndex? curPlayerIndex)
		{
            if (input == null || curPlayerIndex == null || !input.IsGamePadConnected((PlayerIndex)curPlayerIndex))
                return;

            var playerIndex = (PlayerIndex) curPlayerIndex;

            // Applies the shift before aiming and movement so that both use the new axes.
            HandleGravityShift(input, playerIndex, gameTime);
            HandleAimInput(input, playerIndex, gameTime);

            //We should recalc this after HandleGravityShift.
            CalculateBodyPositions(new Vector3d(Down));

            // Runs after the samples are recalculated, so the jump test reads FootVoxel and
            // OnNeighbor for the current Down.
            HandleMovementInput(input, playerIndex, gameTime);
		}

        /// <summary>
        /// For each counted sample, builds a point that uses the sample's exact coordinates across
        /// Down and its voxel centre along Down. It is a hit if that point lies within 0.8 of the
        /// test voxel's centre on every axis. For example, with Down (0,-1,0), a foot at x 10.2
        /// matches voxel x 9 (distance 0.7) but not x 11 (distance 1.3). The belly sample is never
        /// tested.
        /// </summary>
        public bool IsPlayerVoxel(Vector3i test)
        {
            Vector3d testD = new Vector3d(test) + halfVox;
            // Squaring Down gives 1 on the gravity axis and 0 elsewhere, and upper is its
            // complement.
            Vector3d pDown = new Vector3d(Down * Down);
            Vector3d upper = unitVox - pDown;
            const double ptSquaredMagnitude = 0.8 * 0.8;

            for (int i = 0; i < _positionCount; i++)
            {
                Vector3d pt = _dPositions[i] * upper + (new Vector3d(_iPositions[i])+halfVox) * pDown;
                Vector3d distd = pt - testD;
                distd *= distd;
                if (distd.X <= ptSquaredMagnitude && distd.Y <= ptSquaredMagnitude && distd.Z <= ptSquaredMagnitude)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the body for one frame, using an averaged dt and sliding collision against
        /// non-walkable voxels.
        /// </summary>
        public void UpdatePosition(GameTime gameTime)
        {
            var pDown = new Vector3d(Down);
            CalculateBodyPositions(pDown);

            // If any sample is in an unloaded voxel, the whole frame is skipped: no dt is
            // recorded, nothing moves and _moveVector is not cleared.
            for (int i = 0; i < _positionCount; i++)
            {
                if (_vTypes[i] == VoxelType.Unloaded)
                {
                    return;
                }
            }

            // Smooths dt over five frames. After a reset the first frame uses 0 and the next seeds
            // all five slots; then each frame replaces one slot. Frames of 0.016 then 0.05 average
            // to (0.05 + 4×0.016) / 5 ≈ 0.0228.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (lastDTReset) // Reset average dt
            {
                dt = 0;
                Array.Clear(lastDT, 0, lastDT.Length);
                lastDTReset = false;
                lastDTIndex = 0;
            }

            // Incorporate the current dt into the last dt's
            if (lastDT[0] == 0)
            {
                for (int i = 0; i < lastDT.Length; ++i)
                {
                    lastDT[i] = dt;
                }
            }
            else
            {
                lastDT[lastDTIndex] = dt;
                lastDTIndex = (lastDTIndex + 1) % lastDT.Length;
            }
            // Average out all dt's
            dt = 0;
            for (int i = 0; i < lastDT.Length; ++i)
            {
                dt += lastDT[i];
            }
            dt /= lastDT.Length;

            // Turns the input move around Down by the camera yaw so that forward follows the view
            // heading.
            _moveVector = Vector3.Transform(_moveVector, Quaternion.CreateFromAxisAngle(Down, -Camera.RightLeftRotation));

            var stopAntiGravThisFrame = false;
            // Gravity is applied only after the NoGravityMS window has run out. Only the main
            // velocity reports whether the player is on an anti-gravity surface.
            if (NoGravityMS <= 0)
            {
                _velocity = ApplyGravity(_velocity, dt, out stopAntiGravThisFrame);
                if (_throwVelocity != Vector3.Zero)
                    _throwVelocity = ApplyGravity(_throwVelocity, dt);
            }


            // A speed of 32 or more restores the default gravity axes.
            if (_velocity.LengthSquared() >= 32 * 32)
            {
                ResetDown(dt);
            }

            // Turns the combined velocity into this frame's displacement.
            _moveVector += (_velocity + _throwVelocity) * dt;

            //Kick player back into the world
            if (_position.Y >= 125)
            {
                _moveVector.Y = 0;
                _velocity.Y = 0;
                _throwVelocity.Y = 0;
                _position.Y = 124.99499988555908;
            }



            Vector3 prevMove = _moveVector;
            // Total velocity before collisions; a change from this value after the sweep is
            // treated as an impact.
            Vector3 preVelocity = _velocity + _throwVelocity;

            float mag = _moveVector.Length();
            Vector3d previousPosition = _position;
            if (mag != 0)
            {
                var moveDir = Vector3.Normalize(_moveVector);

                // Builds boxes for nearby solid voxels and one ray per counted sample, all in a
                // local frame near the origin.
                FillBoundingBoxArray(_moveVector, moveDir);

                var didHit = false;
                while (true)
                {
                    float minRayHitDist = 0;
                    int minDistIndex = FindRayHit(out minRayHitDist);

                    // A result of 9999 means no ray hit anything, so the whole move is applied. If
                    // the move is 0.001 or less, the next branch drops it instead.
                    if (minRayHitDist == 9999 && mag > 0.001f)
                    {
                        Vector3 move = _moveVector - moveDir * 0.001f;
                        _position.AddVFloat(_moveVector);
                        break;
                    }
                    else if (mag < minRayHitDist)
                    {
                        if (mag > 0.001f)
                        {
                            Vector3 move = pRays[minDistIndex].Direction * (mag - 0.001f);
                            _position.AddVFloat(move);
                        }

                        break;
                    }
                    else
                    {
                        Vector3 move;
                        Vector3 moveStopMask;

                        // Advances to 0.001 short of the hit, then works out which axis the hit
                        // blocks.
                        if (minRayHitDist > 0.001f)
                        {
                            move = pRays[minDistIndex].Direction * (minRayHitDist - 0.001f);
                            moveStopMask = GenerateDirectionMask(minDistIndex, move, moveDir);
                            _position.AddVFloat(move);
                        }
                        else
                        {
                            // Already touching: no advance. Contact counts as didHit when the
                            // blocked axis is the whole of Down, e.g. blocking Y when Down is
                            // (0,-1,0).
                            move = pRays[minDistIndex].Direction * minRayHitDist;
                            moveStopMask = GenerateDirectionMask(minDistIndex, move, moveDir);

                            move = Vector3.Zero;

                            didHit = (Vector3.One - moveStopMask) * Down == Down;
                        }

                        // Shifts the ray origins by the same amount as _position so the existing
                        // boxes can be used again without rebuilding them.
                        for (int i = 0; i < _positionCount; i++)
                        {
                            pRays[i].Position = pRays[i].Position + move;
                        }

                        // Zeroes the blocked axis everywhere and renormalizes the direction, so
                        // the move slides on. Moving along (0.707,0,0.707) into an X wall leaves
                        // (0,0,1).
                        _velocity *= moveStopMask;
                        _throwVelocity *= moveStopMask;
                        moveDir *= moveStopMask;
                        if (moveDir != Vector3.Zero)
                            moveDir = Vector3.Normalize(moveDir);
                        for (int i = 0; i < _positionCount; i++)
                        {
                            pRays[i].Direction = moveDir;
                        }

                        _moveVector -= move;
                        _moveVector *= moveStopMask;


                        mag = _moveVector.Length();
                        // Stops once the remaining move is tiny or every moving axis is blocked.
                        if (mag <= 0.001f || moveDir == Vector3.Zero)
                            break;
                    }
                }
                // Gravity-axis contact damps velocity by 1 − 3.5·dt, about 0.944 per frame at dt
                // 0.016, unless the player is on an anti-gravity surface.
                if (didHit && !stopAntiGravThisFrame)
                {
                    _velocity *= 1.0f - 3.5f * dt;
                }
            }

            // Repeats the height clamp after movement, because the sweep can carry the body
            // upward.
            if (_position.Y >= 125)
            {
                _moveVector.Y = 0;
                _velocity.Y = 0;
                _throwVelocity.Y = 0;
                _position.Y = 124.99499988555908;
            }

            // Refreshes FootVoxel and OnNeighbor at the final position.
            CalculateBodyPositions(pDown);

            // Runs when masking or damping changed the velocity this frame, and tests the speed
            // from before the impact.
            if (preVelocity != _velocity + _throwVelocity)
                CheckForFallDamage(preVelocity);

            // Shrinks thrown velocity by 10 units per second squared along its own direction and
            // ends at zero.
            if (_throwVelocity != Vector3.Zero)
            {
                if (ExtraVectorMath.CloseCompareVectors(_throwVelocity, Vector3.Zero, 0.001f))
                {
                    _throwVelocity = Vector3.Zero;
                }
                else
                {
                    //Apply Throw Slowdown (What goes up must come down).
                    const float throwSlowdown = 10f;
                    Vector3 throwAcceleration = Vector3.Normalize(_throwVelocity) * throwSlowdown;
                    Vector3 newThrow = _throwVelocity - throwAcceleration * dt;
                    // The per-axis product is negative exactly when that axis changed sign. For
                    // example, a throw of (2,0,0) at dt 0.25 gives newThrow (-0.5,0,0), the
                    // product -1, so X becomes 0; at dt 0.1 it stays at 1.
                    _throwVelocity *= newThrow;
                    //If we've accelerated BACKWARDS, reset that speed to the minimum.
                    if (_throwVelocity.X < 0.0f)
                        newThrow.X = 0.0f;
                    if (_throwVelocity.Y < 0.0f)
                        newThrow.Y = 0.0f;
                    if (_throwVelocity.Z < 0.0f)
                        newThrow.Z = 0.0f;
                    _throwVelocity = newThrow;
                }
            }

            // Standing on an anti-gravity surface restarts a one-second timer and keeps the hum
            // playing.
            if (stopAntiGravThisFrame)
            {
                _stopAntiGravDt = 1f;
                PlaySound("GravPadHum", true);
            }
            else
            {
                _stopAntiGravDt -= dt;
                // The sound stops only on the frame the timer crosses zero. From 0.01 with dt
                // 0.016 it reaches -0.006 and stops; later frames fail the second test.
                if (_stopAntiGravDt < 0 && _stopAntiGravDt + dt > 0)
                {
                    AudioManager.StopSound("GravPadHum", AudioStopOptions.AsAuthored);
                }

                //Calculate MoveDistance
                Vector3d currentPosition = _position;
                // Removes the Down component, so MoveDistance measures only movement across
                // gravity.
                Vector3d offset = dOne - (pDown * pDown);
                double tempMoveDist = Math.Sqrt(((offset) * (previousPosition - currentPosition)).LengthSquared());
                MoveDistance = tempMoveDist;

                const double footStepDistance = 0.005;

                //Play Step Sounds if we've moved enough.
                if (MoveDistance > footStepDistance)
                {
                    PlayStepSound(FootVoxel);
                }
            }

            // Clears the move so that only new input drives the next frame.
            _moveVector = Vector3.Zero;
        }

        /// <summary>
        /// Collects every non-walkable voxel in a region around the samples' current and moved
        /// voxels, with one extra voxel on each side and Y kept within 0 to 127. Each becomes a
        /// unit box widened by VOX_PAD across Down only, stored relative to the region's minimum
        /// corner to keep float values small. Rays for each counted sample are placed in the same
        /// frame.
        /// </summary>
        void FillBoundingBoxArray(Vector3 moveVector, Vector3 dir)
        {
            // Limits each axis of the search region to ±5 voxels.
            moveVector.X = Math.Max(-5.0f, Math.Min(5.0f, moveVector.X));
            moveVector.Y = Math.Max(-5.0f, Math.Min(5.0f, moveVector.Y));
            moveVector.Z = Math.Max(-5.0f, Math.Min(5.0f, moveVector.Z));

            int minX = int.MaxValue, maxX = int.MinValue;
            int minY = int.MaxValue, maxY = int.MinValue;
            int minZ = int.MaxValue, maxZ = int.MinValue;

            Vector3 vbOffset = new Vector3(fVOX_PAD, fVOX_PAD, fVOX_PAD);
            // With Down (0,-1,0) this gives (0.3,0,0.3), so a box at local x 2 spans 1.7 to 3.3
            // but has no padding in Y.
            vbOffset *= Vector3.One - Down * Down;

            Vector3i newPos = default(Vector3i);
            for (int i = 0; i < _positionCount; i++)
            {
                minX = Math.Min(_iPositions[i].X, minX);
                maxX = Math.Max(_iPositions[i].X, maxX);
                minY = Math.Min(_iPositions[i].Y, minY);
                maxY = Math.Max(_iPositions[i].Y, maxY);
                minZ = Math.Min(_iPositions[i].Z, minZ);
                maxZ = Math.Max(_iPositions[i].Z, maxZ);

                newPos.X = (int)(_dPositions[i].X + moveVector.X);
                newPos.Y = (int)(_dPositions[i].Y + moveVector.Y);
                newPos.Z = (int)(_dPositions[i].Z + moveVector.Z);

                minX = Math.Min(newPos.X, minX);
                maxX = Math.Max(newPos.X, maxX);
                minY = Math.Min(newPos.Y, minY);
                maxY = Math.Max(newPos.Y, maxY);
                minZ = Math.Min(newPos.Z, minZ);
                maxZ = Math.Max(newPos.Z, maxZ);
            }

            minX--;
            maxX++;
            minY = Math.Max(0, minY - 1);
            maxY = Math.Min(127, maxY + 1);
            minZ--;
            maxZ++;

            m_bbIndexes = 0;
            for (int y = minY; y <= maxY; y++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    for (int x = minX; x <= maxX; x++)
                    {
                        VoxelType v = (VoxelType)World.VoxelAt(x, y, z);
                        bool walkable = VET_TerrainSystem._voxelCodex.Walkable[(int)v];
                        if (walkable == false)
                        {
                            // The box array grows by ten entries when it is full and never
                            // shrinks, so it is reused across frames.
                            if (m_bbIndexes == bbArray.Length)
                            {
                                BoundingBox[] temp = new BoundingBox[(m_bbIndexes + 10)];
                                Array.Copy(bbArray, temp, bbArray.Length);
                                bbArray = temp;
                            }

                            bbArray[m_bbIndexes].Min.X = x - minX - vbOffset.X;
                            bbArray[m_bbIndexes].Min.Y = y - minY - vbOffset.Y;
                            bbArray[m_bbIndexes].Min.Z = z - minZ - vbOffset.Z;
                            bbArray[m_bbIndexes].Max.X = bbArray[m_bbIndexes].Min.X + 2 * vbOffset.X + 1;
                            bbArray[m_bbIndexes].Max.Y = bbArray[m_bbIndexes].Min.Y + 2 * vbOffset.Y + 1;
                            bbArray[m_bbIndexes].Max.Z = bbArray[m_bbIndexes].Min.Z + 2 * vbOffset.Z + 1;
                            m_bbIndexes++;
                        }
                    }
                }
            }

            var translate = new Vector3d { X = minX, Y = minY, Z = minZ };
            for (int i = 0; i < _positionCount; i++) // translate all position so that bounding boxes are located in a buffer around 0,0,0
            {
                pRays[i].Position = (_dPositions[i] - translate).asVector3();
                pRays[i].Direction = dir;
            }
        }

        /// <summary>
        /// Finds each ray's nearest box hit at a positive distance (9999 and index -1 mean none),
        /// then returns the ray with the smallest distance; on a tie the lower index wins. Rays are
        /// normalized, so distances are in world units and can be compared with the move length.
        /// </summary>
        int FindRayHit(out float minRayHitDist)
        {
            int i, j;
            float? rayHitDist;
            for (i = 0; i < _positionCount; i++) // Find closest intersection, see if we need to stop movement
            {
                minDist[i] = 9999f;
                minBBIndex[i] = -1;
                for (j = 0; j < m_bbIndexes; j++)
                {
                    rayHitDist = bbArray[j].Intersects(pRays[i]);
                    if (rayHitDist != null && rayHitDist > 0 && rayHitDist < (float)minDist[i])
                    {
                        minDist[i] = (float)rayHitDist;
                        minBBIndex[i] = j;
                    }
                }
            }

            int minDistIndex = 0;
            minRayHitDist = minDist[0];
            for (i = 1; i < _positionCount; i++) // Find closest intersection, see if we need to stop movement
            {
                if (minDist[i] < minRayHitDist)
                {
                    minDistIndex = i;
                    minRayHitDist = (float)minDist[i];
                }
            }
            return minDistIndex;
        }

        /// <summary>
        /// Finds the face plane of the hit box nearest to the hit point, considering only axes the
        /// direction actually moves along, and returns a mask with that axis set to zero. For
        /// example, a hit point at x 1.699 against a box starting at 1.7 blocks X. On an exact tie
        /// the earlier axis, X then Y then Z, is kept.
        /// </summary>
        Vector3 GenerateDirectionMask(int rayHitIndex, Vector3 thisMove, Vector3 dir)
        {
            const float ONE = 1.0f;
            const float ZER = 0.0f;
            Vector3 moveStopMask = Vector3.One; // Modification vector for movement
            Vector3 posOffset = pRays[rayHitIndex].Position + thisMove;
            Vector3 differ = posOffset - bbArray[(int)minBBIndex[rayHitIndex]].Min;
            Vector3 offdif = posOffset - bbArray[(int)minBBIndex[rayHitIndex]].Max;
            differ *= differ;
            offdif *= offdif;
            float minDist = 9999f;
            int minIndex = 0;
            if (dir.X != 0)
            {
                if (differ.X < minDist) { minDist = differ.X; minIndex = 0; }
                if (offdif.X < minDist) { minDist = offdif.X; minIndex = 0; }
            }
            if (dir.Y != 0)
            {
                if (differ.Y < minDist) { minDist = differ.Y; minIndex = 1; }
                if (offdif.Y < minDist) { minDist = offdif.Y; minIndex = 1; }
            }
            if (dir.Z != 0)
            {
                if (differ.Z < minDist) { minDist = differ.Z; minIndex = 2; }
                if (offdif.Z < minDist) { minDist = offdif.Z; minIndex = 2; }
            }

            if (minIndex == 0) { moveStopMask.X = ZER;}
            else if (minIndex == 1) moveStopMask.Y = ZER;
            else moveStopMask.Z = ZER;

            return moveStopMask;
        }

        /// <summary>
        /// Only records the request; the next HandleInput applies it and then clears it.
        /// </summary>
        public void ApplyGravity(GravityShift gravityShift)
        {
            _gravityShift = gravityShift;
        }

        /// <summary>
        /// Turns PersonalForward by the yaw to get the look heading, then measures its angles to
        /// ±PersonalRight and ±PersonalForward. Up and Down shifts turn about the axis across the
        /// heading, Left and Right about the other axis, and the nearer half sets the sign. At yaw
        /// 0 the heading equals PersonalForward, so a Down shift calls RotateDown("right", false).
        /// Any other shift value resets to world down.
        /// </summary>
        private void HandleGravityShift(InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            if (_gravityShift == GravityShift.None)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            var rot = Quaternion.CreateFromAxisAngle(Down, -Camera.RightLeftRotation);

            Vector3 lookTransform = Vector3.Transform(PersonalForward, rot);
            lookTransform.Normalize();

            double angle1 = Math.Acos(Vector3.Dot(lookTransform, Vector3.Negate(PersonalRight)));
            double angle2 = Math.Acos(Vector3.Dot(lookTransform, PersonalRight));
            double angle3 = Math.Acos(Vector3.Dot(lookTransform, Vector3.Negate(PersonalForward)));
            double angle4 = Math.Acos(Vector3.Dot(lookTransform, PersonalForward));

            // minAngle1 measures closeness to the forward line and minAngle2 closeness to the
            // right line.
            double minAngle1 = angle4 < angle3 ? angle4 : angle3;
            double minAngle2 = angle2 < angle1 ? angle2 : angle1;
            string referAxis;
            string otherAxis;
            if (minAngle1 < minAngle2)
            {
                referAxis = "right";
                otherAxis = "forward";
            }
            else
            {
                referAxis = "forward";
                otherAxis = "right";
            }
            CurrentGravityShift = _gravityShift;
            bool positive;
            if (_gravityShift == GravityShift.Down)
            {
                if (minAngle1 < minAngle2)
                {
                    positive = angle4 < angle3;
                }
                else
                {
                    positive = angle1 < angle2;
                }

                RotateDown(referAxis, !positive);
            } 
            else if (_gravityShift == GravityShift.Up)
            {
                if (minAngle1 < minAngle2)
                {
                    positive = angle4 < angle3;
                }
                else
                {
                    positive = angle1 < angle2;
                }

                RotateDown(referAxis, positive);
            }
            else if (_gravityShift == GravityShift.Left)
            {
                if (minAngle1 < minAngle2)
                {
                    positive = angle4 < angle3;
                }
                else
                {
                    positive = angle2 < angle1;
                }

                RotateDown(otherAxis, positive);
            }
            else if (_gravityShift == GravityShift.Right)
            {
                if (minAngle1 < minAngle2)
                {
                    positive = angle4 < angle3;
                }
                else
                {
                    positive = angle2 < angle1;
                }

                RotateDown(otherAxis, !positive);
            }
            else
            {
                ResetDown(dt);
                CurrentGravityShift = GravityShift.None;
            }

            // The request is used once, whether or not the rotation succeeded.
            _gravityShift = GravityShift.None;
        }

        /// <summary>
        /// Turns Down and one personal axis by 90° about the chosen axis and rounds the results.
        /// With Down (0,-1,0) and Forward (0,0,-1), −90° about X gives Down (0,0,1) and Forward
        /// (0,-1,0). The change is accepted only if a non-air, loaded voxel lies within 16 voxels
        /// along the new Down, the camera has finished rotating, and the body fits at the centre of
        /// the current voxel.
        /// </summary>
        void RotateDown(string axis, bool positive)
        {
            int multiplier = positive ? 1 : -1;
            Vector3 newDown = Vector3.Zero;
            Vector3 newForward = Vector3.Zero;
            Vector3 newRight = Vector3.Zero;

            switch (axis)
            {
                case "right":
                    newDown = Vector3.Transform(Down, Quaternion.CreateFromAxisAngle(PersonalRight, MathHelper.ToRadians(90 * multiplier)));
                    newDown = ExtraVectorMath.RoundVectorComponents(newDown);
                    newForward = Vector3.Transform(PersonalForward, Quaternion.CreateFromAxisAngle(PersonalRight, MathHelper.ToRadians(90 * multiplier)));
                    newForward = ExtraVectorMath.RoundVectorComponents(newForward);
                    newRight = PersonalRight;
                    newRight = ExtraVectorMath.RoundVectorComponents(newRight);
                    break;
                case "forward":
                    newDown = Vector3.Transform(Down, Quaternion.CreateFromAxisAngle(PersonalForward, MathHelper.ToRadians(90 * multiplier)));
                    newDown = ExtraVectorMath.RoundVectorComponents(newDown);
                    newRight = Vector3.Transform(PersonalRight, Quaternion.CreateFromAxisAngle(PersonalForward, MathHelper.ToRadians(90 * multiplier)));
                    newRight = ExtraVectorMath.RoundVectorComponents(newRight);
                    newForward = PersonalForward;
                    newForward = ExtraVectorMath.RoundVectorComponents(newForward);
                    break;
                default:
                    break;
            }

            int maxDist = 16;
            VoxelType foundBlock = VoxelType.Air;
            foundBlock = GravityUtility.findBlockWithinRange(new Vector3i(_position), new Vector3i(newDown),
                                                             ref maxDist);
            if (foundBlock != VoxelType.Air && foundBlock != VoxelType.Unloaded && Camera.CameraDoneRotating)
            {
                var oldPosition = _position;
                // Snaps to the voxel centre before testing the fit. If the fit is accepted, the
                // snapped position is kept.
                _position.X = (int)_position.X + 0.5;
                _position.Y = (int)_position.Y + 0.5;
                _position.Z = (int)_position.Z + 0.5;
                CalculateBodyPositions(new Vector3d(newDown));
                if (CheckCanOccupy(_vTypes, _positionCount))
                {
                    _velocity = Vector3.Zero;
                    _moveVector = Vector3.Zero;
                    Down = newDown;
                    PersonalRight = newRight;
                    PersonalForward = newForward;
                }
                else
                {
                    // Rejected: restores the old position and samples, so nothing changes.
                    _position = oldPosition;
                    CalculateBodyPositions(new Vector3d(Down));
                }
            }
        }

        /// <summary>
        /// Restores world axes and zero camera angles at once, without moving the player or
        /// checking the fit.
        /// </summary>
        public void ResetDown()
        {
            Down = new Vector3(0, -1, 0);
            PersonalForward = new Vector3(0, 0, -1);
            PersonalRight = new Vector3(1, 0, 0);
            Camera.RightLeftRotation = 0;
            Camera.UpDownRotation = 0;
        }

		/// <summary>
		/// Restores world down only if the body fits. It tries the voxel centre, then one voxel
		/// lower, then one voxel higher, and otherwise gives up with nothing changed.
		/// </summary>
		void ResetDown(float dt)
		{
            if (Down == new Vector3(0, -1, 0))
                return;
            Vector3 newDown = new Vector3(0, -1, 0);
            Vector3 newForward = new Vector3(0, 0, -1);
            Vector3 newRight = new Vector3(1, 0, 0);

            Vector3d oldPosition = _position;
            _position.X = (int)_position.X + 0.5;
            _position.Y = (int)_position.Y + 0.5;
            _position.Z = (int)_position.Z + 0.5;
            CalculateBodyPositions(new Vector3d(newDown));

            if (!CheckCanOccupy(_vTypes, _positionCount))
            {
                _position += new Vector3d(newDown);
                CalculateBodyPositions(new Vector3d(newDown));
                if (!CheckCanOccupy(_vTypes, _positionCount))
                {
                    _position = oldPosition;
                    _position.X = (int)_position.X + 0.5;
                    _position.Y = (int)_position.Y + 0.5;
                    _position.Z = (int)_position.Z + 0.5;
                    _position += new Vector3d(Vector3.Negate(newDown));
                    CalculateBodyPositions(new Vector3d(newDown));
                    if (!CheckCanOccupy(_vTypes, _positionCount))
                    {
                        _position = oldPosition;
                        CalculateBodyPositions(new Vector3d(Down));
                        return;
                    }
                }
            }

            // On success the old speed is carried over: velocity becomes the one-step gravity
            // result from rest scaled by the old speed, and the move becomes the old move length
            // along the new Down plus that velocity.
            float currSpeed = _velocity.Length();
            _velocity = Vector3.Zero;
            float moveSpeed = _moveVector.Length();
            _moveVector = Vector3.Zero;
            Down = newDown;
            PersonalRight = newRight;
            PersonalForward = newForward;

			Camera.UpDownRotation = 0;
			_velocity = ApplyGravity(_velocity, dt);
			_velocity *= currSpeed;
			_moveVector = Down * moveSpeed;
			_moveVector += _velocity;
		}

        /// <summary>
        /// A non-zero delta lowers the ramp time by delta (not below 0) and adds thrust against
        /// Down scaled by 1 − ramp. With speed 20 and delta 0.1, the first call adds 20·0.1·0.1 =
        /// 0.2 upward. A zero delta resets the ramp and the thrust and stops the sound.
        /// </summary>
        public void AdjustJetpackThrust(float speed, float delta)
        {
            if (delta != 0)
            {
                _thrustRampTime = Math.Max(0f, _thrustRampTime - delta);
                float speedMod = 0f + (1f - _thrustRampTime) * (1f - 0f);
                _jetpackVelocity += Down * (-speed * delta * speedMod);
                PlaySound("jetpack", true);
            }
            else
            {
                _thrustRampTime = 1f;
                _jetpackVelocity = Vector3.Zero;
                StopSound("jetpack");
            }
        }

        /// <summary>
        /// True while any thrust has built up since the last zero-delta call.
        /// </summary>
        public bool IsJetPacking
        {
            get { return _jetpackVelocity != Vector3.Zero; }
        }

		/// <summary>
		/// Builds _moveVector for this frame from the keys and the left stick along the personal
		/// axes, handles jumping, and mixes in jetpack thrust.
		/// </summary>
		protected void HandleMovementInput(InputState input, PlayerIndex playerIndex, GameTime gameTime)
		{
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // With the foot in unloaded terrain under rotated gravity, gravity snaps back to world
            // down at once and movement input is skipped this frame.
            if (FootVoxel == VoxelType.Unloaded && Down != new Vector3(0, -1, 0))
            {
                ResetDown();
                return;
            }

            // A jump needs support (a solid foot voxel or OnNeighbor) and a position whose
            // component along Down has a fractional part within 0.001 of 0.5. Y 10.5 passes; Y
            // 10.3 does not.
            if (OnNeighbor || !VET_TerrainSystem._voxelCodex.Walkable[(byte)FootVoxel])
            {
                if (input.IsJump(playerIndex) && Math.Abs(Math.Abs(Vector3.Dot(Position, Down)) % 1 - 0.5f) < .001f)
                {
                    CheckForFallDamage(_velocity);
                    // Launches at 8 units per second against Down, after checking the current
                    // velocity for fall damage.
                    _velocity = Down * -8.0f;

                    var handler = JumpHandler;
                    if(handler!=null)
                        handler();
                }
            }
			// If there's no _input, there's no movement.
			if (input == null)
				return;

			// Make it faster to run than walk.
			float speed = 0;
            if (input.IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex))
                speed = 1.0f;
            else
				speed = 5f;

            if (input.IsNewKeyPress(Keys.LeftShift, playerIndex))
                speed = 1.0f;
            else
                speed = 5f;

		    // Any jetpack thrust overrides the walk speed with 10.
		    speed = _jetpackVelocity != Vector3.Zero ? 10f : speed;

			// Reset _moveVector
			_moveVector = Vector3.Zero;
			// Per-frame distance. Keys and the stick add together, each along its personal axis.
			float moveSpeed = speed * dt;
			// Movement vectors are based on pPersonalForward and pPersonalRight vectors.

			if (input.IsMoveForward(playerIndex))
				_moveVector += PersonalForward * moveSpeed;

			if (input.IsMoveBack(playerIndex))
				_moveVector += Vector3.Negate(PersonalForward) * moveSpeed;

			if (input.IsStrafeLeft(playerIndex))
				_moveVector += Vector3.Negate(PersonalRight) * moveSpeed;

			if (input.IsStrafeRight(playerIndex))
				_moveVector += PersonalRight * moveSpeed;

            var leftThumbStickPos = input.GetLeftThumbStickPos(playerIndex);
            // Each stick axis has a 0.07 dead zone and scales with how far it is pushed.
            if (Math.Abs(leftThumbStickPos.X) > 0.07f)
                _moveVector += PersonalRight * moveSpeed * leftThumbStickPos.X;

            if (Math.Abs(leftThumbStickPos.Y) > 0.07f)
                _moveVector += PersonalForward * moveSpeed * leftThumbStickPos.Y;

            // Runs after the move is built because the velocity cap depends on whether the player
            // is moving.
            ApplyJetPackVelocity();
        }

        /// <summary>
        /// Adds the stored thrust to velocity and caps the speed at 32/9 ≈ 3.56 while moving or
        /// 32/3 ≈ 10.67 otherwise. For example, (0,15,0) with no move becomes (0,10.67,0).
        /// </summary>
        protected void ApplyJetPackVelocity()
        {
            if (_jetpackVelocity != Vector3.Zero)
            {
                _velocity += _jetpackVelocity;
                var tempLength = _velocity.Length();
                if (_velocity != Vector3.Zero)
                    _velocity.Normalize();
                _velocity *= Math.Min(tempLength, 32f / (_moveVector != Vector3.Zero ? 9 : 3));
            }
        }

        protected void HandleAimInput(InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            int invert = InvertY ? -1 : 1;

            Vector2 rightThumbStick = input.GetRightThumbStickPos(playerIndex);
            // Eases each lerp 20% toward a quarter of the stick value; they are later clamped to
            // ±0.01.
            LeftRightLerp = MathHelper.Lerp(LeftRightLerp, rightThumbStick.X / 4f, 0.2f);
            UpDownLerp = MathHelper.Lerp(UpDownLerp, (-rightThumbStick.Y / 4.0f) * invert, 0.2f);

			float deltaX = 0f;
			float deltaY = 0f;
            // The mouse is read only when the right stick is exactly centred.
            if (rightThumbStick == Vector2.Zero)
            {
                var delta = input.GetMouseChange();
                deltaX = delta.X;
                deltaY = delta.Y;
                LeftRightLerp = MathHelper.Lerp(LeftRightLerp, (deltaX) / 1280.0f, 0.2f);
                UpDownLerp = MathHelper.Lerp(UpDownLerp, (deltaY) / 720.0f * invert, 0.2f);
            }

            // The stick turns at 2 radians per second times Sensitivity; pitch is clamped to ±1.55
            // radians.
            Camera.RightLeftRotation -= (rightThumbStick.X * 2.0f) * (float)gameTime.ElapsedGameTime.TotalSeconds * Sensitivity;
			float upDown = Camera.UpDownRotation + (rightThumbStick.Y * 2.0f)
				* (float)gameTime.ElapsedGameTime.TotalSeconds * invert * Sensitivity;
			Camera.UpDownRotation = MathHelper.Clamp(upDown, -1.55f, 1.55f);

            float lerpStopper = 0.01f;
            LeftRightLerp = MathHelper.Clamp(LeftRightLerp, -lerpStopper, lerpStopper);
            UpDownLerp = MathHelper.Clamp(UpDownLerp, -lerpStopper, lerpStopper);

            if (input.IsRotateLeft(playerIndex))
            {
                Camera.RightLeftRotation += (float) gameTime.ElapsedGameTime.TotalSeconds*PANSPEED;
            }

            if (input.IsRotateRight(playerIndex))
            {
                Camera.RightLeftRotation -= (float) gameTime.ElapsedGameTime.TotalSeconds*PANSPEED;
            }

            // When both pitch buttons are held, Down wins, because each branch starts from the
            // same base value.
            float f = Camera.UpDownRotation;
            if (input.IsRotateUp(playerIndex))
            {
                f = Camera.UpDownRotation + (float) gameTime.ElapsedGameTime.TotalSeconds*PANSPEED;
            }

            if (input.IsRotateDown(playerIndex))
            {
                f = Camera.UpDownRotation - (float) gameTime.ElapsedGameTime.TotalSeconds*PANSPEED;
            }

            Camera.UpDownRotation = MathHelper.Clamp(f, -1.55f, 1.55f);

            if (deltaX != 0f)
            {
                // Each 50 pixels of mouse movement turns 0.2 radians at sensitivity 1.
                Camera.RightLeftRotation -= 0.2f * (deltaX / 50f) * Sensitivity;
            }

            if (deltaY != 0f)
            {
                var upDownMouse = InvertY ? Camera.UpDownRotation + (0.2f * (deltaY / 50f) * Sensitivity) : Camera.UpDownRotation - (0.2f * (deltaY / 50f) * Sensitivity);
                Camera.UpDownRotation = MathHelper.Clamp(upDownMouse, -1.55f, 1.55f);
            }
        }

		/// <summary>
		/// Passes the current position and Down to GravityUtility and discards the anti-gravity
		/// flag.
		/// </summary>
		protected Vector3 ApplyGravity(Vector3 velocity, float adjust)
		{
		    bool more;
			return GravityUtility.ApplyGravity(_position, velocity, Down, adjust, out more);
		}

		protected Vector3 ApplyGravity(Vector3 velocity, float adjust, out bool inAntiGrav)
		{
            return GravityUtility.ApplyGravity(_position, velocity, Down, adjust, out inAntiGrav);
		}

        /// <summary>
        /// Places the foot, head, one-above-foot and belly samples along pDown and reads their
        /// voxels. Index 2 is counted only when it lies outside the head voxel, and the belly is
        /// never counted. With Down (0,-1,0) and Y 10.5, index 2 (10.00001) shares the head voxel,
        /// so two samples count and FootVoxel is the voxel under the foot, at y 8. At Y 10.2, index
        /// 2 is in voxel 9, so three count and FootVoxel is the foot's own voxel 8.
        /// </summary>
        public void CalculateBodyPositions(Vector3d pDown)
        {
            _positionCount = 2;
            _dPositions[0] = _position + pDown * dFOOT;
            _dPositions[1] = _position + pDown * dHEAD;
            var dheadtTop = _position + pDown * dHEADTOP;
            _dPositions[2] = _dPositions[0] - pDown;
            _dPositions[3] = _dPositions[0] + pDown * dBELLY;
            _iPositions[0].Set(_dPositions[0]);
            _iPositions[1].Set(_dPositions[1]);
            _iPositions[2].Set(_dPositions[2]);
            _iPositions[3].Set(_dPositions[3]);
            _vTypes[0] = (VoxelType)World.VoxelAt(_iPositions[0]);
            _vTypes[1] = (VoxelType)World.VoxelAt(_iPositions[1]);

            if (_iPositions[1] != _iPositions[2])
            {
                _positionCount++;
                _vTypes[2] = (VoxelType)World.VoxelAt(_iPositions[2]);
                FootVoxel = _vTypes[0];
            }
            else
            {
                Vector3i p = new Vector3i(_dPositions[0] + pDown);
                FootVoxel = (VoxelType)World.VoxelAt(p);
            }

            _headVoxel = (VoxelType)World.VoxelAt(new Vector3i(dheadtTop));

            _vTypes[3] = (VoxelType)World.VoxelAt(_iPositions[3]);

            OnNeighbor = false;
            // Only when the foot voxel's value is zero and there is no motion along Down, this
            // looks for support beside the foot.
            if ((byte)FootVoxel == 0)
            {
                float dot = Vector3.Dot(_velocity, Down);
                if (dot == 0)
                {
                    VoxelType newFoot = VoxelType.Air;
                    Vector3i downi = new Vector3i(Down);
                    int tests = 0;
                    double fX = _dPositions[0].X - _iPositions[0].X;
                    double fY = _dPositions[0].Y - _iPositions[0].Y;
                    double fZ = _dPositions[0].Z - _iPositions[0].Z;
                    // On each axis across Down, a foot fraction of VOX_PAD or less tests the
                    // negative neighbour and one of at least 0.7 tests the positive one; in
                    // between there is no test. For example, x 10.2 (fraction 0.2) tests voxel x
                    // 9, one step along Down.
                    if (downi.X != 0)
                    {
                        if (fY <= VOX_PAD)
                            testS[tests++] = ivYm;
                        else if (fY >= -dBELLY)
                            testS[tests++] = ivY;
                        if (fZ <= VOX_PAD)
                            testS[tests++] = ivZm;
                        else if (fZ >= -dBELLY)
                            testS[tests++] = ivZ;
                    }
                    else if (downi.Y != 0)
                    {
                        if (fX <= VOX_PAD)
                            testS[tests++] = ivXm;
                        else if (fX >= -dBELLY)
                            testS[tests++] = ivX;
                        if (fZ <= VOX_PAD)
                            testS[tests++] = ivZm;
                        else if (fZ >= -dBELLY)
                            testS[tests++] = ivZ;
                    }
                    else if (downi.Z != 0)
                    {
                        if (fX <= VOX_PAD)
                            testS[tests++] = ivXm;
                        else if (fX >= -dBELLY)
                            testS[tests++] = ivX;
                        if (fY <= VOX_PAD)
                            testS[tests++] = ivYm;
                        else if (fY >= -dBELLY)
                            testS[tests++] = ivY;
                    }

                    if (tests > 0)
                        newFoot = (VoxelType)World.VoxelAt(_iPositions[0] + testS[0] + downi);
                    // When two axes qualify and the first neighbour is walkable, the second is
                    // tried, then the diagonal.
                    if (VET_TerrainSystem._voxelCodex.Walkable[(byte)newFoot] && tests == 2)
                    {
                        newFoot = (VoxelType)World.VoxelAt(_iPositions[0] + testS[1] + downi);
                        if (VET_TerrainSystem._voxelCodex.Walkable[(byte)newFoot])
                        {
                            newFoot = (VoxelType)World.VoxelAt(_iPositions[0] + testS[0] + testS[1] + downi);
                        }
                    }
                    if (!VET_TerrainSystem._voxelCodex.Walkable[(byte)newFoot])
                    {
                        OnNeighbor = true;
                        FootVoxel = newFoot;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the avatar's box from the head-top corner to the foot corner, widened by VOX_PAD
        /// along Forward and Right. It works in the fractional part of the position and adds the
        /// integer part at the end. At (10.5,20.5,5.5) with the default axes, the tight box is
        /// (10.2,19.001,5.2)–(10.8,20.901,5.8). The loose box rounds outward one voxel further, to
        /// (9,19,4)–(12,22,7).
        /// </summary>
        public static BoundingBox AvatarBounds(bool tight, WorldAvatar avatar)
        {
            Vector3i iPosition = new Vector3i(avatar.Position);
            Vector3 vPosition = new Vector3((float)(avatar.Position.X - iPosition.X), (float)(avatar.Position.Y - iPosition.Y),
                                            (float)(avatar.Position.Z - iPosition.Z));
            Vector3 worldPosition = iPosition.asVector3();

            Vector3 headPosition = vPosition + fHEADTOP * avatar.Down - fVOX_PAD * avatar.Forward - fVOX_PAD * avatar.Right;
            Vector3 feetPosition = vPosition + fFOOT * avatar.Down + fVOX_PAD * avatar.Forward + fVOX_PAD * avatar.Right;

            Vector3 min = Vector3.Min(headPosition, feetPosition);
            Vector3 max = Vector3.Max(headPosition, feetPosition);

            if (!tight)
            {
                min.X = (int) (min.X + 0.5f) - 1;
                min.Y = (int) (min.Y + 0.5f) - 1;
                min.Z = (int) (min.Z + 0.5f) - 1;
                max.X = (int) (max.X + 0.5f) + 1;
                max.Y = (int) (max.Y + 0.5f) + 1;
                max.Z = (int) (max.Z + 0.5f) + 1;
            }
            return new BoundingBox(min + worldPosition, max + worldPosition);
        }

		/// <summary>
		/// Only speed along Down counts. Above 15, the excess squared is divided by 32² − 15² = 799
		/// and multiplied by 10. Falling at 25 gives (625−225)/799·10 ≈ 5.0, and velocity is
		/// zeroed. A PowerGenerator foot voxel prevents damage.
		/// </summary>
		protected void CheckForFallDamage(Vector3 velocity)
		{
            float dot = Vector3.Dot(velocity, Down);
            if (dot <= 0)
                return;

		    float excessSpeedSq = dot * dot - (15 * 15);
            if (FootVoxel != VoxelType.PowerGenerator && excessSpeedSq > 0)
            {
                PlaySound("HardFall");
                var per = excessSpeedSq / (32 * 32 - 15 * 15);
                var handler = FallDamageHandler;
                if (handler != null)
                {
                    handler(per * 10);
                }
                _velocity = Vector3.Zero;
            }
            else if (velocity.LengthSquared() > 3 * 3)
            {
                PlaySound("SoftFall");
            }
        }


		/// <summary>
		/// Chooses a footstep sound from the voxel type; air is silent and unlisted types use
		/// BasaltStep.
		/// </summary>
		private void PlayStepSound(VoxelType type)
		{
            if (type == VoxelType.Air)
                return;
            switch (type)
			{
                case VoxelType.Bedrock:
                case VoxelType.GravityInhibitor:
                case VoxelType.Regolith:
                case VoxelType.GravitySingularity:
                case VoxelType.PowerGenerator:
				case VoxelType.TeleporterCap:
				case VoxelType.Music:
				    PlaySound("RegoStep");
					break;
                case VoxelType.Bedrock2:
				case VoxelType.Basalt:
				case VoxelType.Cinder:
					PlaySound("BasaltStep");
					break;
				case VoxelType.Ice:
					PlaySound("IceStep");
					break;
				case VoxelType.Epsilon:
				case VoxelType.SagittariusA:
					PlaySound("CrystalStep");
					break;
                case VoxelType.Crystal:
                case VoxelType.Topaz:
                case VoxelType.Amethyst:
                case VoxelType.Emerald:
                case VoxelType.Ruby:
                case VoxelType.Chromium:
                case VoxelType.Corundum:
                case VoxelType.Valuable:
                case VoxelType.Purple:
                case VoxelType.Cymrarite:
                case VoxelType.Vermillion:
					PlaySound("CrystalStep");
					break;
				case VoxelType.GravPad:
				case VoxelType.Ladder:
				case VoxelType.Doorway:
				case VoxelType.TeleporterPad:
				case VoxelType.AlieniumCapIn:
				case VoxelType.AlieniumCapOut:
				case VoxelType.AlieniumConduit:
                case VoxelType.Teleporter:
					PlaySound("MetalStep");
					break;
				default:
					PlaySound("BasaltStep");
					break;
			}
		}

        /// <summary>
        /// These virtual wrappers let subclasses redirect sounds; the anti-gravity hum stop in
        /// UpdatePosition calls AudioManager directly.
        /// </summary>
        protected virtual void PlaySound(string soundType)
        {
            AudioManager.PlaySound(soundType);
        }

        protected virtual void PlaySound(string soundType, bool cacheCue)
        {
            AudioManager.PlaySound(soundType, cacheCue);
        }

        protected virtual void StopSound(string soundType)
        {
            AudioManager.StopSound(soundType);
        }

        /// <summary>
        /// True only if the first count voxels are all walkable; a count of zero returns true.
        /// </summary>
        public bool CheckCanOccupy(VoxelType[] vox, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!VET_TerrainSystem._voxelCodex.Walkable[(byte)vox[i]])
                {
                    return false;
                }
            }
            return true;
        }
        #endregion Protected Methods

	    #region Members


        /// <summary>
        /// Body samples: exact positions, their voxels and voxel types. Only the first
        /// _positionCount entries take part in collision and fit checks.
        /// </summary>
        Vector3d[] _dPositions = new Vector3d[4];
        Vector3i[] _iPositions = new Vector3i[4];
        VoxelType[] _vTypes = new VoxelType[4];
        VoxelType _headVoxel;
        Vector3d _position;
        int _positionCount;

        /// <summary>
        /// Seconds left before the anti-gravity hum stops.
        /// </summary>
        float _stopAntiGravDt;

        readonly Vector3d halfVox = new Vector3d(0.5, 0.5, 0.5);
        readonly Vector3d unitVox = new Vector3d(1, 1, 1);

        /// <summary>
        /// Collision boxes; only the first m_bbIndexes entries are valid.
        /// </summary>
        BoundingBox[] bbArray = new BoundingBox[125];

        /// <summary>
        /// One ray per sample, with its nearest hit distance and box index, filled by FindRayHit.
        /// </summary>
        Ray[] pRays = new Ray[4];
        float[] minDist = new float[4];
        int[] minBBIndex = new int[4];

        int m_bbIndexes;
        Vector3d dOne = new Vector3d(1, 1, 1);

        /// <summary>
        /// Thrust built up by AdjustJetpackThrust and added to velocity during movement input.
        /// </summary>
        protected Vector3 _jetpackVelocity = Vector3.Zero;

        /// <summary>
        /// Ramp from 1 down to 0; thrust reaches full strength at 0.
        /// </summary>
        private float _thrustRampTime = 1f;

        /// <summary>
        /// Gravity shift waiting for the next HandleInput.
        /// </summary>
        GravityShift _gravityShift;

        Vector3i ivX = new Vector3i(1, 0, 0);
        Vector3i ivY = new Vector3i(0, 1, 0);
        Vector3i ivZ = new Vector3i(0, 0, 1);
        Vector3i ivXm = new Vector3i(-1, 0, 0);
        Vector3i ivYm = new Vector3i(0, -1, 0);
        Vector3i ivZm = new Vector3i(0, 0, -1);
        /// <summary>
        /// Scratch for up to two neighbour steps chosen by CalculateBodyPositions.
        /// </summary>
        Vector3i[] testS = new Vector3i[2];

        #endregion Members

    }
}
