using System.Drawing;

/// <summary>
/// The main window's images (missing from the first commit, art included): a blank placeholder where the window shows
/// an image (the account pictures before they are loaded).
/// </summary>
internal static class AppResources
{
    internal static Bitmap ImageAsset3 { get; } = new Bitmap(48, 48);
}
