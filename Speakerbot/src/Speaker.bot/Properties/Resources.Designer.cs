using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal class AppResources
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal AppResources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceStore
    {
        get
        {
            if (resourceMan == null)
            {
                resourceMan = new ResourceManager(typeof(AppResources).FullName, typeof(AppResources).Assembly);
            }
            return resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get { return resourceCulture; }
        set { resourceCulture = value; }
    }

    internal static Bitmap ImageAsset1
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset1), resourceCulture); }
    }

    internal static Bitmap ImageAsset2
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset2), resourceCulture); }
    }

    internal static Bitmap ImageAsset3
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset3), resourceCulture); }
    }

    internal static Bitmap ImageAsset4
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset4), resourceCulture); }
    }

    internal static Bitmap ImageAsset5
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset5), resourceCulture); }
    }

    internal static string TextResource
    {
        get { return ResourceStore.GetString(nameof(TextResource), resourceCulture); }
    }

    internal static Bitmap ImageAsset6
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset6), resourceCulture); }
    }

    internal static Bitmap ImageAsset7
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset7), resourceCulture); }
    }

    internal static Icon IconAsset
    {
        get { return (Icon)ResourceStore.GetObject(nameof(IconAsset), resourceCulture); }
    }

    internal static Bitmap ImageAsset8
    {
        get { return (Bitmap)ResourceStore.GetObject(nameof(ImageAsset8), resourceCulture); }
    }
}
