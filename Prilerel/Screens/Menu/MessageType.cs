/*
 * Lists menu message kinds; YesNoMessage shares YesNo's value, so both compare equal.
 */
namespace Prilerel.Screens.Menu
{
    public enum MessageType
    {
        Ok,
        YesNo,
        YesNoMessage = YesNo
    }
}
