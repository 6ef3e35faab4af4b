/*
 * Plain holder that pairs a player's display name with a unique id.
 */
namespace XenoSquad.Screens
{
	public class PlayerInfo
	{
		public string Name { get; set; }

		public int UniqueId { get; set; }

		public PlayerInfo()
		{
		}
	}
}
