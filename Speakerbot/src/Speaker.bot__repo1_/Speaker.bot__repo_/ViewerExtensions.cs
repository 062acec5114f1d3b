/*
 * Builds a new Viewer from a ChatterSnapshot or a Viewer2, copying identity, role and subscription
 * fields.
 */
using System.Runtime.CompilerServices;

public static class ViewerExtensions
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static Viewer ToViewer(this ChatterSnapshot snapshot)
	{
		// Unlike the Viewer(Viewer2) constructor, these converters leave Present false and
		// LastActive at DateTime.MinValue.
		return new Viewer
		{
			Id = snapshot.GetId().ToString(),
			Name = snapshot.GetName(),
			Display = snapshot.GetDisplay(),
			Role = snapshot.GetRole(),
			IsFollower = snapshot.GetIsSubscribed(),
			DisplayName = Module.p<string>(1385340195)
		};
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static Viewer ToViewer(this Viewer2 viewer)
	{
		return new Viewer
		{
			Id = viewer.GetId(),
			Name = viewer.GetName(),
			Display = viewer.GetDisplay(),
			Role = viewer.GetRole(),
			IsFollower = viewer.GetIsSubscribed(),
			DisplayName = Module.p<string>(1385340195)
		};
	}
}
