/*
 * String constants for dialog answers. The value of Ok is the upper-case text OK.
 */
namespace Prilerel.Screens.Menu
{
    public static class MessageText
    {
        public const string Yes = "Yes";
        public const string No = "No";
        public const string Ok = "OK";
    }
}
