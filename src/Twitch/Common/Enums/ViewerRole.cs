/*
 * Roles a viewer can hold in a channel, with Unknown as the zero default.
 */
namespace Twitch.Common.Enums
{
    public enum ViewerRole
    {
        Unknown,
        Viewer,
        Vip,
        Moderator,
        Broadcaster
    }
}
