namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class GenderTrait : Trait
    {
        /// <summary>
        /// Gender Type for Item.
        /// <para>Set through Constructors; Read-only.</para>
        /// </summary>
        public GenderType gender { get; protected set; }

        public GenderTrait(GenderType type)
        {
            gender = type;
        }
    }
}
