/*
 * Encodes an item as a 16-bit id, with the top bit flagging that a damage value follows. Unpack
 * reverses this and strips the flag from the id. For example, id 5 with damage packs as 0x8005
 * followed by the damage, and id 5 without damage packs as 0x0005 alone.
 */
using Prilerel.IO;
using Prilerel.Items;

namespace Prilerel.Networking.NetMessages
{
	public static class ItemMessage
	{
		private const ushort DamageBit = 0x8000;
		
		public static void Pack(DynamicCustomBinaryBuffer buffer, BaseItem item)
		{
			var code = (ushort)item.ItemId;
			
			if(item.Damage == 0)
			{
				buffer.Write(code);
			}
			else
			{
				code |= DamageBit;
				buffer.Write(code);
				buffer.Write(item.Damage);
			}
		}
		
		public static ItemInfo Unpack(DynamicCustomBinaryBuffer buffer, bool swapBytes)
		{
			float damage = 0;
			var code = buffer.ReadUshort(swapBytes);
			
			// Damage defaults to 0 when the flag is clear, matching Pack, which omits zero damage.
			if((code & DamageBit) != 0)
				damage = buffer.ReadFloat(swapBytes);
			
			var info = new ItemInfo()
			{
				ItemId = (short)(code & ~DamageBit),
				Damage = damage
			};
			
			return info;
		}
	}
}
