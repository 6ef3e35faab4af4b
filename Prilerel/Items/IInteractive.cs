/*
 * Contracts for objects a player can interact with: each reports which interaction kinds it
 * accepts and the text to show, and receives the player plus an interact flag; IOwnerInteractive
 * only carries a settable unique id.
 */
using Prilerel.GameObjects;

namespace Prilerel.Items
{
    public enum InteractionType
    {
        XInteract = 0,
        TriggerInteract
    }

    public interface IInteractive
    {
        void PlayerInteract(PrilerelPlayer player, bool interact);
        bool IsInteractType(InteractionType type);
        string GetInteractionText();
    }

    public interface IOwnerInteractive
    {
        int UniqueId { get; set; }
    }
}
