/*
 * Three privacy settings. FriendsOnly is 0, so it is the default.
 */
namespace Prilerel.Network
{
    public enum Privacy
    {
        FriendsOnly,
        Public,
        InviteOnly
    }
}
