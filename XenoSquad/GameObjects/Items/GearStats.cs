/*
 * Holds one gear statistic as a name paired with a float value.
 */
namespace XenoSquad.GameObjects.Items
{
	public class GearStats
	{
		#region Properties

		public string Name { get; set; }

		public float Value { get; set; }

		#endregion
	}
}
