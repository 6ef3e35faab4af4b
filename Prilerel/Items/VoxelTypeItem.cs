/*
 * Defines the shared base for inventory items that sit inside a voxel cell, such as torches.
 * Placing one through a miner tool yields a positioned item (cloned from a stack or the item
 * itself), which is then drawn with a camera-relative matrix. That matrix orients the model so it
 * rests against the surface given by FaceNormal. Position and FaceNormal are saved as XML
 * attributes, and FaceNormal is packed as a single byte after the base class fields.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using Prilerel.IO;
using Prilerel.GameObjects;
using PrilerelContentProcesser;

namespace Prilerel.Items
{
	public abstract class VoxelTypeItem : BaseItem, IVoxelItem
	{
		private static Vector3 Center = new Vector3(0.5f, 0.5f, 0.5f);
		private static Vector3 Down = new Vector3(0.5f, 0.0f, 0.5f);
		private static Vector3 Up = new Vector3(0.5f, 1.0f, 0.5f);
		private static Vector3 Left = new Vector3(0.0f, 0.5f, 0.5f);
		private static Vector3 Right = new Vector3(1.0f, 0.5f, 0.5f);
		private static Vector3 Back = new Vector3(0.5f, 0.5f, 1.0f);
		private static Vector3 Front = new Vector3(0.5f, 0.5f, 0.0f);

		private const float Rotate180 = (float)Math.PI;
		private const float Rotate90 = (float)Math.PI / 2f;

		public new Vector3 RenderPosition
		{
			get { return fPosition; }
			// Writing the float position also updates the integer voxel Position, so the two never
			// drift apart.
			set { fPosition = value; Position = new Vector3i(value); }
		}

        public bool StackableRendering { get; protected set; }
		public bool InMemory { get; set; }

		public float Scale { get; set; }
		public virtual Vector3 FaceNormal { get; set; }
		public virtual BaseModel Model {get { return null; }}

		public int Level { get; set; }

		public bool IsWorldItem { get; protected set; }
		protected VoxelTypeItem(string name, PrilerelContentProcesser.VoxelType voxleType)
		{
			Name = name;
			HotbarItem = true;
			VoxelType vType = voxleType;
			// An unlit torch is stored as the lit type, so both inputs give the same VoxType.
			if (vType == VoxelType.TorchUnlit)
				vType = VoxelType.TorchLit;
			VoxType = vType;
		}

		public VoxelTypeItem()
		{
		}

        public override bool Activate(PrilerelPlayer player, GameTime gameTime, float deltaTime, bool isPrimary, PressState pressState, out bool remove)
        {
            var rtv = player.GetTool() as IMinerTool;
            // Only a secondary-button press while holding an IMinerTool hands the item to the
            // tool. Every other case leaves the item in place and returns false.
            if (rtv != null && !isPrimary && pressState == PressState.Pressed)
                return rtv.Use(this, gameTime, deltaTime, out remove);
            remove = false;
            return false;
        }

		public virtual VoxelTypeItem GetPlacementItem(Vector3i current, Vector3i adjacent, out bool remove)
		{
			var vti = this;
			// For a stack, one unit is taken and a clone is placed. With Amount 3, Amount becomes
			// 2 and remove is false. With Amount 1, it becomes 0 and remove is true.
			if (CanStack)
			{
				remove = --Amount == 0;
				vti = CloneItem() as VoxelTypeItem;
			}
			else
				remove = true;
			// A clone that is not a VoxelTypeItem gives null, and nothing is placed.
			if (vti == null)
				return null;

			vti.RenderPosition = adjacent.asVector3();
			return vti;
		}

		public virtual Color MapColor
		{
			get { return Color.Red; }
		}

		protected Matrix GetRenderMatrix(Vector3 cameraPosition, float normScale)
		{
			return GetRenderMatrix(
				cameraPosition, 
				Matrix.CreateScale(normScale * Scale), 
				FaceNormal, 
				RenderPosition,
				Rotation);
		}

		protected Matrix GetRenderMatrix(
			Vector3 cameraPosition, 
			Matrix scaleMatrix, 
			Vector3 faceNormal,
			Vector3 position,
			float rotation)
		{
			// The transforms apply in order: scale, then yaw, then a tilt onto the face, then
			// translation relative to the camera. The model is anchored at the cell side opposite
			// the normal. For example, with normal (0,1,0), position (4,2,7) and the camera at the
			// origin, the translation is (4.5,2,7.5).
			if (faceNormal == Vector3.Zero)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateTranslation(position - cameraPosition + Center);
			if (faceNormal.Y == 1)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateTranslation(position - cameraPosition + Down);
			if (faceNormal.Y == -1)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateRotationX(Rotate180) *
					Matrix.CreateTranslation(position - cameraPosition + Up);
			if (faceNormal.X == 1)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateRotationZ(-Rotate90) *
					Matrix.CreateTranslation(position - cameraPosition + Left);
			if (faceNormal.X == -1)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateRotationZ(Rotate90) *
					Matrix.CreateTranslation(position - cameraPosition + Right);
			if (faceNormal.Z == 1)
				return scaleMatrix *
					Matrix.CreateRotationY(rotation) *
					Matrix.CreateRotationX(Rotate90) *
					Matrix.CreateTranslation(position - cameraPosition + Front);
			// Any normal not matched above, including Z = -1 and non-axis vectors, falls through
			// to this tilt.
			return scaleMatrix *
				Matrix.CreateRotationY(rotation) *
				Matrix.CreateRotationX(-Rotate90) *
				Matrix.CreateTranslation(position - cameraPosition + Back);
		}

		public virtual void Render(Camera camera, GameTime gameTime, float brightness)
		{
			var model = Model;
		}

		#region Serialization and io

		public override XElement Serialize(string elementName)
		{
			var root = base.Serialize(elementName);
			root.Add(new XAttribute("Position", RenderPosition.Serialize()));
			root.Add(new XAttribute("FaceNormal", FaceNormal.Serialize()));
			return root;
		}

		public override void Deserialize(XElement element)
		{
			// Both attributes are read before base.Deserialize runs.
			RenderPosition = Parse(XmlUtils.GetAttribute(element, "Position"));
			FaceNormal = Parse(XmlUtils.GetAttribute(element, "FaceNormal"));
			base.Deserialize(element);
		}

		protected static Vector3 Parse(string text)
		{
			var vector = new Vector3();
			// Null or empty text gives the zero vector, which GetRenderMatrix treats as centred in
			// the cell.
			if (string.IsNullOrEmpty(text))
				return vector;

			var vals = text.Split('|');
			// The text must contain exactly three '|'-separated parts, or the result is zero. Any
			// part that fails to parse stays 0.
			if (vals.Length == 3)
			{
				float.TryParse(vals[0], out vector.X);
				float.TryParse(vals[1], out vector.Y);
				float.TryParse(vals[2], out vector.Z);
			}

			return vector;
		}

		private static byte FaceNormalToByte(Vector3 faceNormal)
		{
			// The first axis component equal to ±1 decides the code. A vector matching none of
			// them packs as 0, which unpacks to Vector3.Zero.
			if (faceNormal.X == 1) return (byte)1;
			if (faceNormal.X == -1) return (byte)2;
			if (faceNormal.Y == 1) return (byte)3;
			if (faceNormal.Y == -1) return (byte)4;
			if (faceNormal.Z == 1) return (byte)5;
			if (faceNormal.Z == -1) return (byte)6;
			return (byte)0;
		}

		private static Vector3 ByteToFaceNormal(byte b)
		{
			switch (b)
			{
				// Each case here is the exact inverse of the codes in FaceNormalToByte.
				case 1: return Vector3.Right;
				case 2: return Vector3.Left;
				case 3: return Vector3.Up;
				case 4: return Vector3.Down;
				case 5: return Vector3.Backward;
				case 6: return Vector3.Forward;
				default:
					return Vector3.Zero;
			}
		}

		public override void Pack(DynamicCustomBinaryBuffer buffer)
		{
			// The face byte is written after the base fields, so UnPack must read it in the same
			// position.
			base.Pack(buffer);
			var b = FaceNormalToByte(FaceNormal);
			buffer.Write(b);
		}

		public override void UnPack(DynamicCustomBinaryBuffer buffer, bool swapBytes)
		{
			base.UnPack(buffer, swapBytes);
			var b = buffer.ReadByte();
			FaceNormal = ByteToFaceNormal(b);
		}
		#endregion
	}
}
