/*
 * The explicit layout puts the type at byte 0 and ID at byte 4, and overlays Vec3 and fValue_0 at
 * byte 8, so fValue_0 shares its bytes with Vec3.X.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
namespace Prilerel.Messaging
{
	public enum MessageTypes
	{
		UPDATE,
		CREATE_VLOCK,
		SET_VLOC_POSITION
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct MessageBase
	{
		[FieldOffset(0)]
		public MessageTypes MessageType;
		[FieldOffset(4)]
		public int ID;

		// VEC3
		[FieldOffset(8)]
		public Vector3 Vec3;
		
		// FLOAT
		[FieldOffset(8)]
		public Single fValue_0;
	}
}
