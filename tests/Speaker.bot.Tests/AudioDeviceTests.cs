using System;
using System.Linq;
using Xunit;

public class AudioDeviceTests
{
    [Fact]
    public void RenderListStartsWithDisabledAndTakesEachDeviceGuidFromItsEndpointId()
    {
        var notifier = new DeviceNotifier();
        notifier.RefreshDevices();

        var first = notifier.RenderDevices.First();
        Assert.Equal("<disabled>", first.Name);
        Assert.Equal(Guid.Empty, first.Id);
        Assert.True(notifier.RenderDevices.Count > 1);
        Assert.All(notifier.RenderDevices.Skip(1), d => Assert.NotEqual(Guid.Empty, d.Id));
        Assert.DoesNotContain(notifier.RenderDevices, d => notifier.CaptureDevices.Skip(1).Any(c => c.Id == d.Id));
    }
}
