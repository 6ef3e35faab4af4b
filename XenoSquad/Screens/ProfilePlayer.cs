/*
 * Avatar for showing a player model: it never moves, takes no damage, cannot be healed, is never
 * hit by rays, and writes or reads no state. Its only behaviour is Update, which switches the
 * model's firing on and off in a timed loop.
 */
using Microsoft.Xna.Framework;
using Prilerel.IO;
using Prilerel.GameObjects;
using Prilerel.Primitive.Animated;
using Prilerel;
using Prilerel.Primitive;
using Microsoft.Xna.Framework.Graphics;

namespace XenoSquad.Screens
{
	public class ProfilePlayer : WorldAvatar
	{
		const string _playerTag = "Player Profile 3000";

		public override Microsoft.Xna.Framework.Vector3 Velocity
		{
			get { return Vector3.Zero; }
		}

		public override string StringTag
		{
			get { return _playerTag; }
		}

		public bool OnGround { get; set; }

		public ProfilePlayer(AnimatedModel model)
		{
			this.PlayerModel = model;
			OnGround = true;
			UniqueId = -1;
			TeamId = 0;
		}

		public override bool IsOnGround()
		{
			return OnGround;
		}

		public override BoundingBox AvatarBounds(bool tight)
		{
			return _boundingBox;
		}

		/// <summary>
		/// A default BoundingBox with both corners at the origin, returned for every bounds
		/// request.
		/// </summary>
		BoundingBox _boundingBox = new BoundingBox();

		public override void DoDamage(float amount)
		{
		}

		public override bool Heal(float amount)
		{
			return false;
		}

		public override void Die()
		{
			base.Dead = true;
		}

		public override bool Intersect(Microsoft.Xna.Framework.Ray ray, float rayLength, ref Microsoft.Xna.Framework.Vector3 hitPoint, ref Microsoft.Xna.Framework.Vector3 hitNormal, bool exact, ref Prilerel.Primitive.Animated.BoneIntersectSphere.HitLocation hitLocation)
		{
			return false;
		}

		public override void Write(Prilerel.IO.DynamicCustomBinaryBuffer buffer)
		{

		}

		public override void Read(Prilerel.IO.DynamicCustomBinaryBuffer buffer)
		{

		}

		public override int UniqueId { get; set; }

		public override byte TeamId { get; set; }


		double _time;
		int _currentTransition;
		float _transitionTime = 2.0f;

		void Shoot(bool shooting)
		{
			PlayerModel.RequestFire = shooting;
			PlayerModel.IsContinuousFire = shooting;
		}

		public override void Update(GameTime gameTime)
		{
			_time += gameTime.ElapsedGameTime.TotalSeconds;

			// The strict test and the reset of _time to 0 drop any overshoot, so each step lasts
			// its interval plus up to one frame.
			if (_time > _transitionTime)
			{
				_currentTransition++;

				// Steps 3 and 4 have no case and keep the 1-second interval. After the first 2
				// seconds the cycle runs: fire 1.5 s, pause 3 s, fire 2 s, pause 3 s. Step 7 sets
				// the counter to 0, so the next increment returns to step 1.
				switch (_currentTransition)
				{
					case 0:
						Shoot(false);
						_transitionTime = 2.5f;
						break;
					case 1:
						Shoot(true);
						_transitionTime = 1.5f;
						break;
					case 2:
						Shoot(false);
						_transitionTime = 1.0f;
						break;
					case 5:
						Shoot(true);
						break;
					case 6:
						_transitionTime = 1.0f;
						break;
					case 7:
						Shoot(false);
						_transitionTime = 3.0f;
						_currentTransition = 0;
						break;
				}

				_time = 0;
			}
		}

		public override void StopAnimationsAndSounds()
		{

		}
	}
}
