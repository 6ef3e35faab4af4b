/*
 * Defines a plain stackable item whose clone copies only its name.
 */
namespace Prilerel.Items
{
	public class GeneralItem : BaseItem
	{
		public GeneralItem(string name)
			: this()
		{
            Name = name;
		}

		protected override BaseItem Clone()
		{
            return new GeneralItem(Name);
		}

        public GeneralItem()
			: base()
		{
			this.CanStack = true;
		}
	}
}
