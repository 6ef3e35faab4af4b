/*
 * Contract exposing a read-only integer player level.
 */
namespace Prilerel
{
    public interface IPlayerMod
    {
        int PlayerLevel { get; }
    }
}
