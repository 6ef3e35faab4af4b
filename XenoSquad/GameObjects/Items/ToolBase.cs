/*
 * Places a held tool model in front of its owner's camera each frame, adding a walking bob, a jump
 * offset and timed pull and reload poses, then derives the world-space tip point from the result.
 * SetModel stores scale, offset and rotation, and SetGunTransform bakes them into _gunTransform.
 * Update combines that matrix with sway and camera rotation into _renderGunTransform, which Draw
 * passes to the model renderer and from which ToolTip is taken. StartPullDown, StartPullUp and
 * StartReload set target quaternions and reset timers; Update then advances them through
 * UpdatePull, over half a second, and UpdateReload, over one second. Separate methods compute a
 * tip point for networked avatars and players without sway.
 */
#region

using System;
using AiLab;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.Items;
using Prilerel.Items.Tools;
using Prilerel.Primitive;
using Prilerel.World;
using PrilerelContentProcesser;

#endregion

namespace XenoSquad.GameObjects.Items
{
	public abstract class ToolBase : ModelGear, IToolBase
	{
		/// <summary>
		/// Backing field for ToolTip, rewritten at the end of every Update that has an owner.
		/// </summary>
		private Vector3 tt;
		#region reload positions
		/// <summary>
		/// Update lerps from start to end by PullingDT / 0.5; StartPullDown and StartPullUp fill
		/// these in opposite order.
		/// </summary>
		protected Quaternion pullStartPosition;
		protected Quaternion pullEndPosition;
		/// <summary>
		/// reloadPreRotation is applied inside the model's local transform, before ToolOffset;
		/// reloadPointPosition is applied after it and swings the whole offset tool.
		/// </summary>
		protected Quaternion reloadPreRotation;
		protected Quaternion reloadPointPosition;
		#endregion

		protected Matrix _gunTransform;
		protected Matrix _originalGunTransform;
		/// <summary>
		/// Final per-frame transform used for rendering and for the tip; it stays identity until
		/// Update or SetNetworkToolTip writes it.
		/// </summary>
		protected Matrix _renderGunTransform = Matrix.Identity;

		public int thisCount;
		/// <summary>
		/// Sway state: _moveTime sums milliseconds of ground movement and feeds a sine with a
		/// one-second period, _offset holds the bob amplitude, and _jumpOffset eases toward a
		/// velocity-based lift while airborne.
		/// </summary>
		private Vector3 _lastPos;
		private int _moveTime;
		private float _offset;
		private float _jumpOffset;

		protected ToolBase(string name, GearType gearType, long equipmentCode, int classCode, int xpLevel) : base(name, gearType, equipmentCode, classCode, xpLevel)
		{
			HotbarItem = false;
			// This 10-degree tilt about X and Y is what the three-argument SetModel uses.
			DefaultRotation = new Vector3(MathHelper.ToRadians(10), MathHelper.ToRadians(10), 0);
			ContinuousFiring = false;

			Crosshairs = new Crosshairs();
		}

		public abstract bool Activate(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world);
		public abstract bool ActivateSecondary(bool left);
		public abstract void Draw(Camera camera, GameTime gameTime, float sunLight, Vector3 sunDir, Vector4 ambientColor);

		public bool PreventSway { get; set; }

		public Vector3i? CurrentTargetVoxel { get; protected set; }
		public VoxelType CurrentVoxType { get; protected set; }

		/// <summary>
		/// Stores into the inherited _model; the getter returns null when _model is not a
		/// BaseModel, which Update and Draw test.
		/// </summary>
		protected BaseModel ToolModel { get { return _model as BaseModel; } private set { _model = value; } }
		public Vector3 ToolScale { get; set; }
		public Vector3 ToolOffset { get; set; }
		public Vector3 TipOffset { get; set; }
		public Vector3 ToolRotation { get; set; }
		public Vector3 ReloadPoint { get; set; }

		public virtual Vector3 NetworkTipOffset { get; set; }

		public Vector3 ToolTip { get { return tt; } set { tt = value; } }

		public virtual int Level { get; protected set; }

		public bool ContinuousFiring { get; set; }

		#region Pull Down (Used For Melee)

		public bool PullingDown { get; set; }
		public bool PullingUp { get; set; }
		public bool PullComplete { get; set; }
		private float PullingDT { get; set; }
		public Vector3 PullOffScreenTargetPoint { get; set; }

		#endregion

		#region Reload

		public bool Reloading { get; set; }
		private float ReloadingDT { get; set; }

		#endregion

		public Crosshairs Crosshairs { get; set; }

		protected Vector3 DefaultRotation { get; private set; }

		protected void SetModel(BaseModel toolModel, Vector3 toolScale, Vector3 toolOffset)
		{
			// Uses a zero tip offset, so ToolTip lands at the tool's transformed origin.
			SetModel(toolModel, toolScale, toolOffset, Vector3.Zero, DefaultRotation);
		}

		public void SetModel(BaseModel toolModel, Vector3 toolScale, Vector3 toolOffset, Vector3 tipOffset, Vector3 rotation)
		{
			// toolModel must be non-null, since SetGunTransform reads its ScaleNorm.
			ToolModel = toolModel;
			ToolScale = toolScale;
			ToolOffset = toolOffset;
			TipOffset = tipOffset;
			ToolRotation = rotation;
			SetGunTransform();
		}

		protected void SetGunTransform()
		{
			// XNA multiplies row vectors, so scaling happens first, then the X, Y and Z rotations
			// in that order, then the ToolOffset translation.
			_gunTransform = Matrix.CreateScale(ToolModel.ScaleNorm * ToolScale)
					* Matrix.CreateRotationX(ToolRotation.X)
					* Matrix.CreateRotationY(ToolRotation.Y)
					* Matrix.CreateRotationZ(ToolRotation.Z)
					* Matrix.CreateTranslation(ToolOffset);
			_originalGunTransform = _gunTransform;
		}
		#region Accuracy

		public float AccuracyAdjustment { get; set; }
		public virtual void UpdateAccuracy(double moveDistance)
		{
			// Spread factor grows linearly with movement: 0 gives 1.0 and 0.25 gives 2.0.
			AccuracyAdjustment = 1f + (float)(moveDistance * 4);
		}

		#endregion
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// With no owner, _renderGunTransform and ToolTip keep their last values.
			if(Owner == null) return;

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// update animations
			if(PullingUp || PullingDown) UpdatePull(dt);
			if(Reloading) UpdateReload(dt);

			// sway gun on walking
			Camera c = Owner.Camera;

			if(!PreventSway)
			{
				float jumpRotMat = 0f;
				// _lastPos is only updated on the ground, so in the air every frame counts as
				// moved. When the owner stands still, _offset keeps its last value instead of
				// returning to zero.
				if(_lastPos != Owner.Position)
				{
					if(Owner.IsOnGround())
					{
						_moveTime += gameTime.ElapsedGameTime.Milliseconds;
						_lastPos = Owner.Position;
						// Example: after 250 ms of ground movement, d = 0.5π, sin = 1 and _offset
						// = 0.005.
						double d = _moveTime / 500f;
						d = d * Math.PI; // get the point in the sine wave
						_offset = (float)Math.Sin(d) * .005f;
					}
					else
					{
						jumpRotMat += Owner.Velocity.Y * .005f;
					}
				}

				// lerp to the new position (or back to zero)
				if(_jumpOffset != 0 || jumpRotMat != 0)
				{
					// Each call moves 30% toward the target; with a zero target, 0.01 decays to
					// 0.007, then 0.0049, and snaps to zero once below 0.0001.
					_jumpOffset = MathHelper.Lerp(_jumpOffset, jumpRotMat, .3f);
					if(Math.Abs(_jumpOffset - 0) < .0001) _jumpOffset = 0;
				}
			}

			// perpendicular to the forward and down facing vectors
			float swayXOffset = 0f, swayYOffset = -(_offset / 2), swayZOffset = _offset;
			// jump it up
			swayZOffset += _jumpOffset;

			// Sideways bob is half the amplitude and opposite in sign; with _offset 0.005 that
			// gives -0.0025 along Right and 0.005 plus _jumpOffset along Down.
			Vector3 gunOffset = c.Right * swayYOffset + c.Down * swayZOffset + c.Forward * swayXOffset;

			// Orients the tool along the camera's forward, with up taken as the negated Down
			// vector.
			Matrix baseXform = Matrix.CreateWorld(Vector3.Zero, c.Forward, Vector3.Negate(c.Down));
			
			Quaternion cameraRotation = c.cameraRotation;
			cameraRotation.Normalize();
			
			// PullComplete keeps the final pull pose after the timer stops, until that flag is
			// cleared. This branch takes precedence over reloading.
			if(PullingUp || PullingDown || PullComplete)
			{
				Quaternion debugQ = Quaternion.Lerp(pullStartPosition, pullEndPosition, PullingDT / .5f);

				_renderGunTransform = _gunTransform
										* Matrix.CreateFromQuaternion(debugQ)
										* baseXform
										* Matrix.CreateTranslation(gunOffset)
										* Matrix.CreateFromQuaternion(cameraRotation);
			}
			else if(Reloading && ToolModel != null)
			{
				Quaternion rotQ;
				Quaternion posQ;
				// Timeline: rotation eases in over 0 to 0.25 s, holds, then eases out over 0.75 to
				// 1 s; position goes out over 0 to 0.5 s and back over 0.5 to 1 s. At 0.6 s, rotQ
				// is the full pre-rotation and posQ is 20% of the way back.
				if(ReloadingDT < .5f)
				{
					rotQ = Quaternion.Lerp(Quaternion.Identity, reloadPreRotation, Math.Min(1, ReloadingDT / .25f));
					posQ = Quaternion.Lerp(Quaternion.Identity, reloadPointPosition, ReloadingDT / .5f);
				}
				else
				{
					rotQ = Quaternion.Lerp(reloadPreRotation, Quaternion.Identity, Math.Max(0, (ReloadingDT - .75f) / .25f));
					posQ = Quaternion.Lerp(reloadPointPosition, Quaternion.Identity, (ReloadingDT - .5f) / .5f);
				}

				// Rebuilt here rather than reusing _gunTransform, so rotQ turns the model about
				// its own origin before ToolOffset moves it.
				Matrix xXform =	Matrix.CreateScale(ToolModel.ScaleNorm * ToolScale)
								* Matrix.CreateRotationX(ToolRotation.X)
								* Matrix.CreateRotationY(ToolRotation.Y)
								* Matrix.CreateRotationZ(ToolRotation.Z)
								* Matrix.CreateFromQuaternion(rotQ)
								* Matrix.CreateTranslation(ToolOffset);
				
				_renderGunTransform =	xXform
										* Matrix.CreateFromQuaternion(posQ)
										* baseXform
										* Matrix.CreateTranslation(gunOffset)
										* Matrix.CreateFromQuaternion(cameraRotation);
			}
			else
			{
				_renderGunTransform =	_gunTransform
										* baseXform
										* Matrix.CreateTranslation(gunOffset)
										* Matrix.CreateFromQuaternion(cameraRotation);
			}
			// The render transform has no camera translation, so the camera position is added to
			// get a world-space tip.
			ToolTip = Vector3.Transform(TipOffset, _renderGunTransform) + c.position;
		}

		public virtual void Net_Update(GameTime gameTime, PrilerelGameWorld gameWorld)
		{

		}

		/// <summary>
		/// Tuning aid: while a right-side modifier or LeftAlt is held, one direction key per call
		/// nudges the tip, scale, offset or rotation by 0.005. The transform is rebuilt and the
		/// values printed even when no direction key is down. Tip steps are divided by ScaleNorm so
		/// they stay small after the model scale is applied.
		/// </summary>
		private void UpdateTooltip()
		{
			if(ToolModel == null) return;

			PlayerIndex playerIndex = GlobalHelpers.ControllingPlayer ?? PlayerIndex.One;
			InputState input = InputState.Instance;
			if(input == null) return;

			if(input.IsKeyDown(Keys.RightShift, playerIndex))
			{
				if(input.IsKeyDown(Keys.Right, playerIndex))
					TipOffset += new Vector3(.005f, 0, 0)/ToolModel.ScaleNorm;
				else if(input.IsKeyDown(Keys.Left, playerIndex))
					TipOffset += new Vector3(-.005f, 0, 0)/ToolModel.ScaleNorm;
				else if(input.IsKeyDown(Keys.Up, playerIndex))
					TipOffset += new Vector3(0, .005f, 0)/ToolModel.ScaleNorm;
				else if(input.IsKeyDown(Keys.Down, playerIndex))
					TipOffset += new Vector3(0, -.005f, 0)/ToolModel.ScaleNorm;
				else if(input.IsKeyDown(Keys.Add, playerIndex))
					TipOffset += new Vector3(0, 0, .005f)/ToolModel.ScaleNorm;
				else if(input.IsKeyDown(Keys.Subtract, playerIndex))
					TipOffset += new Vector3(0, 0, -.005f)/ToolModel.ScaleNorm;

				SetGunTransform();

				Console.WriteLine("TipOffset X:{0:0.000} Y:{1:0.000} Z:{2:0.000}", TipOffset.X, TipOffset.Y, TipOffset.Z);
			}
			else if(input.IsKeyDown(Keys.RightAlt, playerIndex))
			{
				if(input.IsKeyDown(Keys.Right, playerIndex))
					ToolScale += new Vector3(.005f, .005f, .005f);
				else if(input.IsKeyDown(Keys.Left, playerIndex))
					ToolScale += new Vector3(-.005f, -.005f, -.005f);

				SetGunTransform();

				Console.WriteLine("ToolScale X:{0:0.000} Y:{1:0.000} Z:{2:0.000}", ToolScale.X, ToolScale.Y, ToolScale.Z);
			}
			else if(input.IsKeyDown(Keys.RightControl, playerIndex))
			{
				if(input.IsKeyDown(Keys.Right, playerIndex))
					ToolOffset += new Vector3(.005f, 0, 0);
				else if(input.IsKeyDown(Keys.Left, playerIndex))
					ToolOffset += new Vector3(-.005f, 0, 0);
				else if(input.IsKeyDown(Keys.Up, playerIndex))
					ToolOffset += new Vector3(0, .005f, 0);
				else if(input.IsKeyDown(Keys.Down, playerIndex))
					ToolOffset += new Vector3(0, -.005f, 0);
				else if(input.IsKeyDown(Keys.Add, playerIndex))
					ToolOffset += new Vector3(0, 0, .005f);
				else if(input.IsKeyDown(Keys.Subtract, playerIndex))
					ToolOffset += new Vector3(0, 0, -.005f);

				SetGunTransform();

				Console.WriteLine("Tool Offset X:{0:0.000} Y:{1:0.000} Z:{2:0.000}", ToolOffset.X, ToolOffset.Y, ToolOffset.Z);
			}
			else if(input.IsKeyDown(Keys.LeftAlt, playerIndex))
			{
				if(input.IsKeyDown(Keys.Right, playerIndex))
					ToolRotation += new Vector3(.005f, 0, 0);
				else if(input.IsKeyDown(Keys.Left, playerIndex))
					ToolRotation += new Vector3(-.005f, 0, 0);
				else if(input.IsKeyDown(Keys.Up, playerIndex))
					ToolRotation += new Vector3(0, .005f, 0);
				else if(input.IsKeyDown(Keys.Down, playerIndex))
					ToolRotation += new Vector3(0, -.005f, 0);
				else if(input.IsKeyDown(Keys.Add, playerIndex))
					ToolRotation += new Vector3(0, 0, .005f);
				else if(input.IsKeyDown(Keys.Subtract, playerIndex))
					ToolRotation += new Vector3(0, 0, -.005f);

				SetGunTransform();

				Console.WriteLine("ToolRotation X:{0:0.000} Y:{1:0.000} Z:{2:0.000}", ToolRotation.X, ToolRotation.Y, ToolRotation.Z);
			}
		}
		/// <summary>
		/// Remote-avatar variant: no model transform or sway, just facing plus a turn about the
		/// avatar's up axis, with NetworkTipOffset added to the avatar position. It overwrites
		/// _renderGunTransform.
		/// </summary>
		public void SetNetworkToolTip(WorldAvatar avatar)
		{
			Matrix baseXform = Matrix.CreateWorld(Vector3.Zero, avatar.Forward, Vector3.Negate(avatar.Down));
			Matrix latMatrix = Matrix.CreateFromAxisAngle(Vector3.Negate(avatar.Down), avatar.Camera.RightLeftRotation);

			_renderGunTransform = baseXform * latMatrix;
			ToolTip = Vector3.Transform(NetworkTipOffset, _renderGunTransform) + avatar.Position;
		}

		/// <summary>
		/// Mirrors Update's default branch without sway or camera rotation and returns the tip
		/// without storing it. It reads Owner.Down, so an owner must be set.
		/// </summary>
		public Vector3 Net_GetToolTip(PrilerelPlayer player)
		{
			Camera c = player.Camera;
			Matrix baseXform = Matrix.CreateWorld(Vector3.Zero, c.Forward, Vector3.Negate(c.Down));

			Matrix latMatrix = DirectionCodeDecoder.GetRenderRotMatrix(c.LookVector, Owner.Down);

			Matrix renderGunTransform = _gunTransform * baseXform * latMatrix;
			
			return Vector3.Transform(TipOffset, renderGunTransform) + player.Position;
		}

		/// <summary>
		/// Uses the _renderGunTransform built in Update, so Update must run first for the pose to
		/// match this frame. Without an owner, the base class draws the item instead.
		/// </summary>
		public override void Draw(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Camera drawCamera)
		{
			if(Owner == null)
			{
				base.Draw(world, player, gameTime, drawCamera);
				return;
			}

			if(ToolModel == null) return;

			Camera c = player.Camera;

			// for attachments
			DrawExtra(world, player, gameTime);

			world.Clear();
			// Small up vector rotated with the camera, plus a look direction tilted 0.2 toward the
			// player's Down; both are passed to Render.
			Vector3 vec = Vector3.Transform(new Vector3(0, 0.1f, 0), c.cameraRotation);
			Vector3 lookAtDir = Vector3.Normalize(c.LookVector + player.Down * 0.2f);
			
			float lightRadius;
			Vector4 lightColor = PrilerelPlayer.GetLightColor(out lightRadius);
			Vector4 vectorLight = world.LightLevel(player.Position);
			
			ToolModel.Render(
				c, _renderGunTransform,
				world.SunDir,
				world.DayLightLevel(),
				Level,
				gameTime,
				lookAtDir, vec,
				lightColor,lightRadius,
				.6f,
				false,
				world.Brightness,
				vectorLight
				);
		}

		/// <summary>
		/// Hook that runs before world.Clear and the tool render.
		/// </summary>
		protected virtual void DrawExtra(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime) { }

		public virtual void StartFiring()
		{
			ContinuousFiring = true;
		}

		public virtual void StopFiring()
		{
			ContinuousFiring = false;
		}

		public virtual void Net_Fire(PrilerelPlayer player, Vector3 endPoint, float dt)
		{

		}

		public virtual float GetToolJitter() { return 0; }

		public virtual void UpdateCrosshairs(GameTime gameTime)
		{

		}

		public virtual Color GetReticleColor()
		{
			return GlobalHelpers.HudBlueColor;
		}

		/// <summary>
		/// The out values are assigned before any return, so callers always receive them.
		/// Owner-bound interactives belonging to someone other than this tool's owner are refused;
		/// Owner must be non-null here.
		/// </summary>
		public virtual bool InteractsWith(IInteractive interactive, out string text, out Color color, out bool xInteractive)
		{
			text = null;
			color = Color.Green;
			xInteractive = true;

			IOwnerInteractive ownerInteractiveItem = interactive as IOwnerInteractive;
			if(ownerInteractiveItem != null && ownerInteractiveItem.UniqueId != Owner.UniqueId) return false;

			text = interactive.GetInteractionText();

			return true;
		}

		#region Pull Down / Pull Up

		/// <summary>
		/// Runs from identity to a rotation that turns the local tip direction toward
		/// PullOffScreenTargetPoint, which must be set beforehand. The direction comes from
		/// _gunTransform, so sway and camera play no part.
		/// </summary>
		public virtual void StartPullDown()
		{
			PullingDown = true;
			PullComplete = false;
			PullingDT = 0;

			pullStartPosition = Quaternion.Identity;
			
			Vector3 mnt = Vector3.Normalize(Vector3.Transform(TipOffset, _gunTransform));

			pullEndPosition = Quaternion.CreateFromRotationMatrix(
								ExtraVectorMath.GetRotationMatrix(mnt,
										PullOffScreenTargetPoint));
		}

		/// <summary>
		/// Mirror of StartPullDown: starts off-screen and returns to identity.
		/// </summary>
		public virtual void StartPullUp()
		{
			PullingUp = true;
			PullComplete = false;
			PullingDT = 0;

			pullEndPosition = Quaternion.Identity;
			
			Vector3 mnt = Vector3.Normalize(Vector3.Transform(TipOffset, _gunTransform));

			pullStartPosition = Quaternion.CreateFromRotationMatrix(
								ExtraVectorMath.GetRotationMatrix(mnt,
										PullOffScreenTargetPoint));
		}

		/// <summary>
		/// After 0.5 s both pull flags clear and PullComplete is set; PullingDT is not reset, so
		/// the final pose holds.
		/// </summary>
		protected virtual void UpdatePull(float dt)
		{
			PullingDT += dt;
			if(PullingDT >= .5f)
			{
				PullComplete = true;
				PullingDown = false;
				PullingUp = false;
			}
		}

		#endregion

		#region Reloading

		/// <summary>
		/// Calling this mid-reload restarts the one-second timeline. The pre-rotation is 70 degrees
		/// of yaw and 20 of pitch; the position swing aims the local tip direction at ReloadPoint.
		/// </summary>
		public void StartReload()
		{
			Reloading = true;
			ReloadingDT = 0f;

			// Reload Pre-Rotation
			reloadPreRotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(70), MathHelper.ToRadians(20), 0);
			
			Vector3 mnt = Vector3.Normalize(Vector3.Transform(TipOffset, _gunTransform));

			reloadPointPosition = Quaternion.CreateFromRotationMatrix(
								ExtraVectorMath.GetRotationMatrix(mnt,
										ReloadPoint));
		}

		protected virtual void UpdateReload(float dt)
		{
			ReloadingDT += dt;
			// Update checks Reloading after this call, so the frame that crosses one second
			// already renders the default pose.
			if(ReloadingDT >= 1f) Reloading = false;
		}
		#endregion
	}
}
