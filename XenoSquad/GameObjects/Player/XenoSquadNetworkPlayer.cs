/*
 * Mirrors a remote player from network messages. Network_PlayerPositionAndFireUpdate passes each
 * PositionAndFiringMessage to NetworkUpdatePosition, which moves the previous target into the Last
 * fields and stores the new one in the Next fields; it then applies death, equipment, jetpack and
 * weapon state. Update blends between the Last and Next samples every frame and ticks the network
 * weapon, the jetpack effects and the minimap and death timers. DrawPlayer draws nothing until the
 * first position has arrived and hides a dead player after three seconds.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.World;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameWorld;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Network.NetMessages;
using XenoSquad.GameObjects.Models;
using Prilerel.Helpers;
using Prilerel.IO;

#endregion Using Statements

namespace XenoSquad.GameObjects.Player
{
	public class XenoSquadNetworkPlayer : XenoSquadPlayer
	{
		private RangeWeapon _networkWeapon = null;

		public Vector3 LastPosition = Vector3.Zero;
		public float LastRightLeftRotation;
		public float LastUpDownRotation;
		public double LastPositionUpdateTime;

		public Vector3 NextPosition = Vector3.Zero;
		public double NextPositionUpdateTime = 1;
		public float NextRightLeftRotation;
		public float NextUpDownRotation;

		private bool isJetPacking = false;
		private Bone jetPack = null;



		public XenoSquadNetworkPlayer()
		{
			// DrawPlayer uses TeamId as the index into MarineTeamTextures, so a real team has to
			// be assigned before the player is drawn.
			TeamId = 0xFF;
		}

		public override void InitializeModel(AnimatedModel baseModel)
		{
			base.InitializeModel(baseModel);

			int i = 0;
			// The neck bone is the anchor that Update passes to the jetpack effect emitter.
			jetPack = PlayerModel.FindBone("Bip01_Neck", ref i);
		}

		public Boolean IsNetworkPositionSet { get; set; }

		#region Update
		public override void Update(GameTime gameTime)
		{
			PrevPosition = Position;

			// NextPosition starts as the zero vector, so no blending happens until a network
			// update has arrived.
			if (NextPosition != default(Vector3))
			{
				double total = NextPositionUpdateTime - LastPositionUpdateTime;
				double elapsed = gameTime.TotalGameTime.TotalMilliseconds - NextPositionUpdateTime;
				// The blend factor is how far the clock has moved past the newest sample, relative
				// to the gap between the last two samples; the +1 keeps the division finite when
				// both samples share a time. Example: samples at 1000 and 1100 ms with the clock
				// at 1150 ms give 50 / 101, about 0.5.
				float lerpScale = MathHelper.Clamp((float)(elapsed / (total + 1)), 0, 1);
				Position = Vector3.Lerp(LastPosition, NextPosition, lerpScale);

				Camera.RightLeftRotation = LastRightLeftRotation + (NextRightLeftRotation - LastRightLeftRotation) * lerpScale;
				Camera.UpDownRotation = LastUpDownRotation + (NextUpDownRotation - LastUpDownRotation) * lerpScale;

				Camera.UpdateViewMatrix(Position - Down * 0.15f); //heigth at view in metres
			}

			if (_networkWeapon != null)
				_networkWeapon.Net_Update(gameTime, XenoSquadWorld.XenoSquadGameWorld);

			//Model specific update function.
			UpdateAnimatedModel(gameTime);

			if (isJetPacking)
				Jetpack.EmitJetPackEffects(this, jetPack, gameTime);

			float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// Counts down the minimap visibility that firing sets, and stops at zero.
			MiniMapActiveDT = Math.Max(0, MiniMapActiveDT - deltaTime);
			if(Dead)
				DeadDT += deltaTime;
		}
		#endregion Update

		#region Draw
		public override void DrawPlayer(Camera camera, PrilerelGameWorld world, GameTime gameTime)
		{
			//don't draw people that don't know where they are
			if (!IsNetworkPositionSet)
				return;

			// After three seconds dead the flag is cleared, so the body stays hidden until a later
			// position update sets the flag again.
			if (Dead && DeadDT > 3.0f)
			{
				IsNetworkPositionSet = false;
				return;
			}


			Vector3 personalDown = Down;
			Vector3 headLightPos = Vector3.Transform(new Vector3(0, 0.1f, 0), camera.cameraRotation);
			Vector3 dir = Vector3.Normalize(camera.LookVector + personalDown * 0.2f);

			float lightRadius;
			Vector4 color = PrilerelPlayer.GetLightColor(out lightRadius);

			Vector3 pOffset = personalDown * (1.5f);

			Matrix rotMatrix = DirectionCodeDecoder.GetRenderRotMatrix(Camera.LookVector, Down);
				Matrix worldViewProjection = Matrix.CreateScale(PlayerModel.ScaleNorm) *
													rotMatrix *
													 Matrix.CreateTranslation(Position - camera.position + pOffset);

				PlayerModel.m_texture = GameModels.MarineTeamTextures[(int)TeamId];
				PlayerModel.Draw(camera, worldViewProjection, world.SunDir, world.SunLevel(Position), dir, headLightPos, color, lightRadius, world.LightLevel(Position), world.Brightness);

			EnergyWeapon ilr = _networkWeapon as EnergyWeapon;
			if (ilr != null)
			{
				ilr.Net_Draw(world, this, camera, gameTime);
			}
		}

		public void Network_PlayerPositionAndFireUpdate(PositionAndFiringMessage msg)
		{
			PlayerModel_Marine pm = PlayerModel;
			
			if (pm == null)
				return;

			NetworkUpdatePosition(msg.Position, msg.ElaspedGameTime, msg.RightLeftRotation, msg.UpDownRotation, (int)msg.Down);

			// The position has already been applied by this point, so on respawn the cleared flag
			// makes the next message snap the player into place instead of blending from the death
			// spot.
			if (Dead != msg.Dead)
			{
				Dead = msg.Dead;
				if(!Dead)
				{
					//respawn, hack..
					IsNetworkPositionSet = false;
					ResetHealth();
				}
			}

			isJetPacking = msg.JetPacking;

			if (Dead)
			{
				//clear gear flags, so you don't obscure death
				pm.SetEquipment(msg.EquipmentID & ~0x3FFFE000L);
			}
			else
			{
				pm.SetEquipment(msg.EquipmentID);

			}

			//weapon update
			RangeWeapon w = _networkWeapon;

			// A weapon change is ignored while the player is dead, so a dead player keeps the
			// previous weapon, or has none.
			if (w == null || w.ItemId != msg.WeaponID)
			{
				if (!Dead)
				{
					//weapon changed
					StopAnimationsAndSounds();
					w = ItemFactory.Factory.GetItem(msg.WeaponID) as RangeWeapon;

					if (w == null)
						return;

					w.SetOwner(this);
					this.SetTool(w);
					_networkWeapon = w;
				}
			}

			if (w == null)
				return;

			if (msg.Firing)
			{
				int currentBulletId = w.GetBulletId();
				// A bullet id of 0 means nothing is loaded. When the bullet is missing or differs
				// from the message's, the message's bullet is loaded and firing restarts.
				if (currentBulletId == 0 || (currentBulletId != msg.BulletID))
				{
					//not installed or changed, make it so
					w.LockNLoad(msg.BulletID);
					w.StartFiring();
				}

				if (!msg.NoShowOnMiniMap)
					MiniMapActiveDT = 3.0f;
			}

			// Keeps the weapon's continuous-fire state in line with the message, so firing stops
			// once the message reports not firing.
			if (w.ContinuousFiring != msg.Firing)
			{
				if (msg.Firing)
					w.StartFiring();
				else
					w.StopFiring();
			}
		}

		protected void NetworkUpdatePosition(Vector3 position, float elapsedGameTime, float rightLeftRotation, float upDownRotation, int personalDown)
		{
			LastPosition = NextPosition;
			LastPositionUpdateTime = NextPositionUpdateTime;
			LastRightLeftRotation = NextRightLeftRotation;
			LastUpDownRotation = NextUpDownRotation;

			NextPosition = position;
			NextPositionUpdateTime = elapsedGameTime;
			NextRightLeftRotation = rightLeftRotation;
			NextUpDownRotation = upDownRotation;

			// The code indexes all three direction tables, so an out-of-range code leaves Down,
			// Right, Forward and the camera axes unchanged.
			if (personalDown >= 0 &&
				personalDown < DirectionCodeDecoder.Direction_Vector3.Length &&
				personalDown < DirectionCodeDecoder.DirectionRight_Vector3.Length &&
				personalDown < DirectionCodeDecoder.DirectionForward_Vector3.Length)
			{
				Down = DirectionCodeDecoder.Direction_Vector3[personalDown];
				Right = DirectionCodeDecoder.DirectionRight_Vector3[personalDown];
				Forward = DirectionCodeDecoder.DirectionForward_Vector3[personalDown];

				Camera.SetAxis(Down, Right, Forward);
			}

			if (!IsNetworkPositionSet)
			{
				// On the first update, LastPosition and the current position both take the new
				// point, so blending starts from there and not from the origin.
				LastPosition = position;
				Position = position; //first time player network positionupdate
				IsNetworkPositionSet = true;
			}
		}

		public void Net_RemoveVoxel(Vector3i position)
		{
			// Only an energy weapon can dig; with any other weapon the removal is dropped.
			EnergyWeapon ilr = _networkWeapon as EnergyWeapon;
			if (ilr != null)
				ilr.Net_Dig(position);
		}

		#endregion Draw

	}
}
