using System;

/// <summary>
/// Provides extension methods for creating viewer records from other user representations.
/// </summary>
public static class ViewerExtensions
{

    /// <summary>
    /// Converts an Account instance to a Viewer representation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static Viewer ToViewer(this Account message) => new Viewer()
    {
        Id = message.Id.ToString(),
        Name = message.Name,
        Display = message.Display,
        Role = message.Role,
        Subscribed = message.Subscribed,
        Type = "Viewer"
    };

    /// <summary>
    /// Converts a ChatMessage2 instance to a Viewer representation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static Viewer ToViewer(this ChatMessage2 user) => new Viewer()
    {
        Id = user.Id,
        Name = user.Name,
        Display = user.Display,
        Role = user.Role,
        Subscribed = user.Subscribed,
        Type = "Viewer"
    };
}
