/*
 * Viewer roles, with Unknown as the default value 0.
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
