namespace Prilerel.Items
{
	public static class BaseItemExtension
	{
		public static bool IsStackable(this BaseItem item)
		{
			return item != null && item.CanStack;
		}
	}
	public static class StackHelper
	{
		/// <summary>
		/// Returns null when the items cannot merge: either is not stackable, names differ, or
		/// either is already full.
		/// </summary>
		public static BaseItem HandleJoin(BaseItem current, BaseItem join)
		{
			if (!current.IsStackable() || !join.IsStackable() || current.Name != join.Name)
			{
				return null;
			}

			if (current.Amount == current.MaxAmount || join.Amount == join.MaxAmount)
			{
				return null;//we can't join this item since current max amount or join max amount has been satisfied.
			}

			return current.Join(join);
		}
	}
}
