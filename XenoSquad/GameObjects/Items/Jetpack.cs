/*
 * Defines armor that carries a jetpack, with a speed tier chosen from its XP level, plus particle
 * effects for its exhaust. One overload of EmitJetPackEffects works from a skeleton bone and emits
 * flames and smoke from two nozzles. The other emits only smoke from a single point behind the
 * player. Both rotate local offsets by the camera yaw. When the player's gravity direction is not
 * world down, they also rotate by a matrix that maps Up onto the reversed gravity vector, then
 * translate to the player's position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.ParticleSystems;
using Prilerel.Primitive.Animated;

namespace XenoSquad.GameObjects.Items
{
	public class Jetpack : Armor
	{
		public float Speed
		{
			get;
			private set;
		}
		
		public Jetpack(ArmorSetup setup)
			: base(setup)
		{
			// The comparisons are strict: XPLevel 1000 gives 10, 1001 gives 15, and 10001 gives
			// 20.
			if(setup.XPLevel > 10000)
			{
				Speed = 20f;
			}
			else if(setup.XPLevel > 1000)
			{
				Speed = 15f;
			}
			else
			{
				Speed = 10f;
			}
		}
		
		protected override BaseItem Clone()
		{
			// The copy is rebuilt from the template, so Speed is recomputed from the same XPLevel.
			return new Jetpack(Template);
		}
		
		public static Vector3 LeftThrustPosition = new Vector3(-0.42f, -1.5f, -0.245f);
		public static Vector3 RightThrustPosition = new Vector3(0.425f, -1.47f, -0.205f);
		/// <summary>
		/// Tilts the exhaust direction 60 degrees about the X axis.
		/// </summary>
		public static Matrix TiltDown = Matrix.CreateRotationX(MathHelper.ToRadians(60));
		public static Color JetFlameColor = Color.DodgerBlue;
		public static Color JetSmokeColor = Color.CornflowerBlue;
		
		public static void EmitJetPackEffects(WorldAvatar netPlayer, Bone jetBone, GameTime gameTime)
		{
			// Bone position in model space, scaled by the model's ScaleNorm. The two nozzle
			// offsets are added to it.
			var tail = (Vector3.Transform(jetBone.Translation, jetBone.AbsoluteTransform) * netPlayer.PlayerModel.ScaleNorm);
			
			var thrust1 = tail + LeftThrustPosition;
			var thrust2 = tail + RightThrustPosition;
			
			var bone = jetBone.AbsoluteTransform;
			// Clearing the translation leaves only the bone's rotation, so transforming
			// Vector3.Down gives a direction and not a point.
			bone.Translation = Vector3.Zero;
			
			var down = Vector3.Transform(Vector3.Down, bone) * netPlayer.PlayerModel.ScaleNorm;
			
			thrust1 += down;
			thrust2 += down;
			
			var rotateRightLeft = Matrix.CreateRotationY(netPlayer.Camera.RightLeftRotation);
			
			Vector3 down2;
			if(netPlayer.Down != Vector3.Down)
			{
				var insideOutMatrix = ExtraVectorMath.GetRotationMatrix(Vector3.Up, -netPlayer.Down);
				// XNA composes row-vector matrices left to right, so the yaw is applied before the
				// gravity rotation.
				thrust1 = (Vector3.Transform(thrust1, rotateRightLeft * insideOutMatrix) + netPlayer.Position);
				thrust2 = (Vector3.Transform(thrust2, rotateRightLeft * insideOutMatrix) + netPlayer.Position);
				
				down2 = Vector3.Transform(Vector3.Down, bone * TiltDown * rotateRightLeft * insideOutMatrix) * netPlayer.PlayerModel.ScaleNorm;
			}
			else
			{
				thrust1 = (Vector3.Transform(thrust1, rotateRightLeft) + netPlayer.Position);
				thrust2 = (Vector3.Transform(thrust2, rotateRightLeft) + netPlayer.Position);
				
				down2 = Vector3.Transform(Vector3.Down, bone * TiltDown * rotateRightLeft) * netPlayer.PlayerModel.ScaleNorm;
			}
			
			// Movement since the previous position is added to the flame velocity, so the cones
			// trail along with a moving player.
			var velocity = netPlayer.Position - netPlayer.PrevPosition;
			
			ParticleSystemTask.Construct_ConeTale(thrust1, down2 * 1.5f + velocity, Vector3.Zero, JetFlameColor, 2f, 64, 0);
			ParticleSystemTask.Construct_ConeTale(thrust2, down2 * 1.5f + velocity, Vector3.Zero, JetFlameColor, 2f, 64, 0);
			
			var elapsedTenthSeconds = (int)(gameTime.ElapsedGameTime.TotalSeconds * (double)60);
			var timeInterval = (int)(gameTime.TotalGameTime.TotalSeconds * 64D);
			
			thrust1 += down2 * 0.5f;
			thrust2 += down2 * 0.5f;
			
			ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, JetSmokeColor, 5f, elapsedTenthSeconds, 0);
			ParticleSystemTask.Construct_SmokeTail(thrust2, down2 * 3f, JetSmokeColor, 5f, elapsedTenthSeconds, 0);
			
			// Adds one extra puff per call, rotating through four variants every 1/64 second of
			// game time. At TotalSeconds 1.0, timeInterval is 64, which gives case 0: a gray puff
			// at the left nozzle.
			switch(timeInterval & 0x3)
			{
			case 0:
				ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, Color.Gray, 3f, 2, 0);
				break;
			case 1:
				ParticleSystemTask.Construct_SmokeTail(thrust2, down2 * 3f, Color.Gray, 3f, 2, 0);
				break;
			case 2:
				ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, Color.LightGray, 6f, 2, 0);
				break;
			case 3:
				ParticleSystemTask.Construct_SmokeTail(thrust2, down2 * 3f, Color.LightGray, 6f, 2, 0);
				break;
			default:
				break;
			}
		}
		
		public static void EmitJetPackEffects(XenoSquadPlayer player, GameTime gameTime)
		{
			// A single emission point one unit behind the player's facing, before rotation.
			var thrust1 = -player.Forward;
			
			var rotateRightLeft = Matrix.CreateRotationY(player.Camera.RightLeftRotation);
			
			// When gravity is world down, the smoke direction stays the unrotated world down
			// vector.
			var down2 = Vector3.Down;
			if(player.Down != Vector3.Down)
			{
				var insideOutMatrix = ExtraVectorMath.GetRotationMatrix(Vector3.Up, -player.Down);
				thrust1 = (Vector3.Transform(thrust1, insideOutMatrix * rotateRightLeft) + player.Position);
				
				down2 = Vector3.Transform(Vector3.Down, rotateRightLeft * insideOutMatrix);
			}
			else
			{
				thrust1 = (Vector3.Transform(thrust1, rotateRightLeft) + player.Position);
			}
			
			var elapsedTenthSeconds = (int)(gameTime.ElapsedGameTime.TotalSeconds * (double)60);
			var timeInterval = (int)(gameTime.TotalGameTime.TotalSeconds * 64D);
			
			thrust1 += down2 * 0.5f;
			
			ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, JetSmokeColor, 8f, elapsedTenthSeconds, 0);
			
			// Alternates between gray and light gray every 1/64 second of game time.
			switch(timeInterval & 1)
			{
			case 0:
				ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, Color.Gray, 5f, 2, 0);
				break;
			case 1:
				ParticleSystemTask.Construct_SmokeTail(thrust1, down2 * 3f, Color.LightGray, 5f, 2, 0);
				break;
			default:
				break;
			}
		}
	}
}
