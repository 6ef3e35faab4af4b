/*
 * Packs a frame delta into a message's fValue_0 with type UPDATE, and reads it back.
 */
namespace Prilerel.Messaging
{
	public class Message_Update
	{
		public static void FillUpdate ( ref MessageBase msg, float dt )
		{
			msg.MessageType = MessageTypes.UPDATE;

			msg.fValue_0 = dt;
		}

		public static float UnpackUpdate ( ref MessageBase msg )
		{
			return msg.fValue_0;
		}
	}
}
