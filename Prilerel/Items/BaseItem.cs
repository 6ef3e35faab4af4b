using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Primitive;
using Prilerel.World;

namespace Prilerel.Items
{
	public abstract class BaseItem : INetworkObject
	{
		#region XmlIds

		public const string XmlId = "Id";
		public const string XmlDamage = "Damage";
		public const string XmlAmount = "Amount";
		public const string XmlRotation = "Rotation";
		public const int MaxStackSize = 100;
		#endregion

		protected BaseModel _model;


		#region Network
		public int NetworkId { get; set; }

		#endregion

		public int ItemId { get; internal set; }

		public string Name { get; protected set; }
		public virtual String Description { get; set; }
		public virtual String DrawName { get { return Name; } }
		public bool HotbarItem { get; protected set; }
		public bool Droppable { get; protected set; }

		#region FloatingPosition

		public Vector3i Position { get; set; }
		public Vector3 Location { get { return Position.asVector3(); } }
		public DateTime Expiration { get; set; }
		/// <summary>
		/// Minutes used for Expiration.
		/// </summary>
		public virtual int ExpirationMinutes { get { return 120; } }
		public Vector3 fPosition { get; set; }
		public Vector3 Velocity { get; set; }

		#endregion
		public float Rotation { get; set; }

		public WorldAvatar Owner { get; protected set; }
		public VoxelType VoxType { get; set; }

		protected bool SpinOnDrop { get; set; }

		public virtual float NormalizedAmount
		{
			get
			{
				return -1;
			}
		}


		#region Methods
		public virtual void SetOwner(WorldAvatar player)
		{
			Owner = player;
		}


		public virtual void Initialize()
		{

		}
		public virtual void Update(GameTime gameTime)
		{

		}

		public void Update(PrilerelGameWorld world, GameTime time)
		{
			// An item inside an error voxel is not moved.
			if (world.IsErrorVoxel(fPosition))
				return;
			// Velocity damped by 1% per update. Only the falling branch uses it.
			Vector3 velocity = Velocity*0.99f;

			// Probes 0.15 below the item. If that spot is not walkable, the item is grounded. The
			// sound plays only on the update that stops a moving item.
			if (!world.IsWalkable(fPosition + Vector3.Down * 0.15f))
			{
				if (Velocity != Vector3.Zero)
				{
					AudioManager.PlaySoundOnceAtPosition("ItemFall", fPosition);
				}
				Velocity = Vector3.Zero;
			}
			else
			{
				bool debug;
				Velocity = GravityUtility.ApplyGravity(new Vector3d(fPosition), velocity, Vector3.Down*0.5f, (float) time.ElapsedGameTime.TotalSeconds, out debug);
				// Looks 0.5 units ahead in the horizontal direction of travel, so the item halts
				// half a unit short of a wall.
				Vector3 nextPosition = fPosition + Velocity*(float) time.ElapsedGameTime.TotalSeconds;
				Vector3 horizontalLookAhead = Velocity;
				horizontalLookAhead.Y = 0;
				if (horizontalLookAhead != Vector3.Zero)
				{
					horizontalLookAhead = Vector3.Normalize(horizontalLookAhead)*0.5f;
					nextPosition += horizontalLookAhead;
				}
				if (!world.IsWalkable(nextPosition))
				{
					// When the item is blocked, its velocity becomes a tiny upward push and the
					// position is not changed.
					Velocity = Vector3.Up*0.01f;
				}
				else
				{
					// Removes the look-ahead so that only the real step is applied.
					fPosition = nextPosition - horizontalLookAhead;
				}
			}
			// The integer cell follows fPosition. Lighting in Draw reads it.
			Position = new Vector3i(fPosition);
			if( Velocity != Vector3.Zero && SpinOnDrop)
				Rotation += (5f*(float) time.ElapsedGameTime.TotalSeconds);
		}

		public virtual void Draw(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Camera drawCamera)
		{
			if (_model == null)
			{
				// Items with no model fall back to the crate, which spins when dropped.
				_model = BaseModel.GetModel("CRATE");
				SpinOnDrop = true;
			}

			var world_ = Matrix.CreateScale(_model.ScaleNorm)
						* Matrix.CreateRotationY( Rotation )
						* Matrix.CreateTranslation(fPosition - player.Position);
			var offset = Vector3.Transform(new Vector3(0, 0.1f, 0), drawCamera.cameraRotation);

			Vector3 lightDir = Vector3.Normalize(drawCamera.LookVector + player.Down * 0.2f);
			float lightRadius;
			var color = PrilerelPlayer.GetLightColor(out lightRadius);
			_model.Render(drawCamera, world_, world.SunDir, world.DayLightLevel(), 1, gameTime, 
				lightDir, offset, color, lightRadius, 1f, false, world.Brightness, 
				world.LightLevel(Position.asVector3()));
		}
		#endregion

		#region Damage


		/// <summary>
		/// The item has lost value due to damage.
		/// </summary>
		/// <remarks>
		/// Value of 100 is useless, 0 is full value.
		/// </remarks>
		public float Damage { get; private set; }

		/// <summary>
		/// Repair the item to full value.
		/// </summary>
		public virtual void Repair()
		{
			Damage = 0;
		}

		/// <summary>
		/// Lose value due to damage.
		/// </summary>
		/// <param name="amount">
		/// Amount of value to subtract. This value can be negative to invoke a repair for the amount.
		/// </param>
		public virtual void SetDamage(float amount)
		{
			// Result is kept in 0..100. For example, 95 + 10 gives 100, and 3 - 5 gives 0.
			Damage += amount;
			Damage = MathHelper.Clamp(Damage, 0, 100);
		} 
		#endregion


		/// <summary>
		/// Performs an objects default action call.
		/// </summary>
		/// <param name="player">Player that is currently active in the game world.</param>
		/// <param name="isPrimary">If true, the primary action is performed.
		/// If false, it's the object's secondary action.</param>
		/// <param name="pressState">How this action has been triggered.</param>
		/// <returns>True if the action took a negative toll on the item such as
		/// durability or fluid usage.  </returns>
		public virtual bool Activate(PrilerelPlayer player, GameTime gameTime, float deltaTime, bool isPrimary, PressState pressState, out bool remove)
		{
			AudioManager.PlaySound("Button_Beep");
			remove = false;
			return false;
		}

		/// <summary>
		/// Called when a player picks up this item.
		/// </summary>
		/// <param name="player"></param>
		/// <remarks>
		/// If you are picking up a device with anything physics related, be sure to
		/// re-initialize the object in this method.
		/// </remarks>
		public virtual void Pickup(PrilerelPlayer player)
		{
		}

		public override string ToString()
		{
			return Name;
		}

		public BaseItem CloneItem()
		{
			var item = Clone();
			// Initialize runs before ItemId is copied onto the clone.
			item.Initialize();
			item.ItemId = ItemId;
			return item;
		}

		protected abstract BaseItem Clone();

		protected string ClassName { get { return GetType().Name; } }

		public BaseItem()
		{
			VoxType = VoxelType.None;
			Droppable = true;
			CanStack = false;
			Amount = 1;
		}

		#region Serialize Deserialize

		public XElement Serialize()
		{
			return Serialize("Item");
		}

		public virtual XElement Serialize(string elementName)
		{
			var element = new XElement(elementName,
				new XAttribute(XmlId, ItemId),
				new XAttribute(XmlDamage, Damage),
				new XAttribute(XmlRotation, Rotation)
				);
			// Amount is written only above 1. Deserialize defaults a missing Amount to 1.
			if (Amount > 1)
				element.Add(new XAttribute(XmlAmount, Amount));
			return element;
		}

		public virtual void Deserialize(XElement element)
		{
			ItemId = element.GetIntAttribute(XmlId, 0);
			Damage = element.GetFloatAttribute(XmlDamage, 0);
			Amount = element.GetIntAttribute(XmlAmount, 1);
			Rotation = element.GetFloatAttribute(XmlRotation, 0);
		}

		protected string GetDamage()
		{
			string text;
			// Bands: below 1 None, below 20 Mild, below 40 Moderate, below 80 Major, below 95
			// Critical, otherwise Useless.
			if (Damage < 1)
				text = "None";
			else if (Damage < 20)
				text = "Mild";
			else if (Damage < 40)
				text = "Moderate";
			else if (Damage < 80)
				text = "Major";
			else if (Damage < 95)
				text = "Critical";
			else
				text = "Useless";

			return string.Format("Damage: {0}", text);
		}

		public virtual string GetInformation(bool withName)
		{
			if (!withName)
				return string.Empty;
			return string.Format("Item: {0}\n", Name);
		}

		public virtual void Pack(DynamicCustomBinaryBuffer buffer)
		{
			buffer.Write(ItemId);
			buffer.Write(NetworkId);
			buffer.Write(fPosition);
			// Amount is sent as one byte. MaxStackSize 100 fits.
			buffer.Write((byte) Amount);
			buffer.Write((byte)( Damage/100f*255 ));
			buffer.Write(Rotation);
		}

		public virtual void UnPack(DynamicCustomBinaryBuffer buffer, bool swapBytes)
		{
			// Reads in the order Pack writes, starting after ItemId.
			NetworkId = buffer.ReadInt32(swapBytes);
			fPosition = buffer.ReadVector3(swapBytes);
			Position = new Vector3i(fPosition);
			Amount = buffer.ReadByte();
			Damage = buffer.ReadByte() / 255f * 100f;
			Rotation = buffer.ReadFloat(swapBytes);
		}

		#endregion


		#region Stacks

		/// <summary>
		/// Whether or not this object can stack as a Minecraft item.
		/// </summary>
		public bool CanStack { get; protected set; }

		/// <summary>
		/// Amount of items if this item is a stack.
		/// </summary>
		public int Amount { get; set; }

		/// <summary>
		/// The maximum amount that can be in this stack.
		/// </summary>
		public int MaxAmount
		{
			get
			{
				if (!CanStack)
					return 1;
				return MaxStackSize;
			}
		}

		/// <summary>
		/// Returns the remainder left in joinStack. Names must match. For example, 80 joined with
		/// 50 leaves 100 here and 30 in joinStack. A full stack or a non-stacking item returns
		/// joinStack unchanged.
		/// </summary>
		public BaseItem Join(BaseItem joinStack)
		{
			if (CanStack &&
					Amount < MaxStackSize &&
					joinStack.IsStackable() &&
					Name == joinStack.Name)
			{
				Amount += joinStack.Amount;
				joinStack.Amount = 0;
				if (Amount > MaxStackSize)
				{
					joinStack.Amount = Amount - MaxStackSize;
					Amount = MaxStackSize;
				}
			}
			return joinStack;
		}

		public bool Combine(BaseItem combine)
		{
			// True only when the whole of combine was absorbed. Null gives false.
			return combine != null && Join(combine).Amount == 0;
		}

		/// <summary>
		/// Always yields at least one item, even when Amount is 0. For example, a stackable 250
		/// gives 100, 100, 50. A non-stacking item with Amount 3 gives three items of 1.
		/// </summary>
		public IEnumerable<BaseItem> Split()
		{
			var items = new List<BaseItem>();
			int count = Amount;
			do
			{
				var newItem = CloneItem();
				newItem.Amount = Math.Min(count, MaxAmount);
				items.Add(newItem);
				count -= MaxAmount;
			}
			while (count > 0);
			return items;
		}

		/// <summary>
		/// Returns the part that could not be removed. A non-stacking item returns the full amount
		/// and keeps its own Amount.
		/// </summary>
		public int Remove(int amount)
		{
			if (CanStack)
			{
				if (amount > Amount)
				{
					amount -= Amount;
					Amount = 0;
				}
				else
				{
					Amount -= amount;
					amount = 0;
				}
			}

			return amount;
		}

		#endregion
	}
}
