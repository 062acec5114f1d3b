/*
 * Keeps two lists of audio endpoints, one for playback and one for recording, and keeps them
 * current from Core Audio endpoint notifications. The constructor registers the watcher with its
 * enumerator, RefreshDevices rebuilds both lists from a full enumeration, and the notification
 * handlers then add, remove or update entries in place and raise events. Each entry is a Label
 * keyed by a GUID taken from the fifth dot-separated segment of the endpoint ID, with IsPrimary
 * true when the endpoint is active. Each list starts with a placeholder entry whose Id is
 * Guid.Empty, added only by the refresh methods.
 */
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.Linq;

public class MMDeviceWatcher : IMMNotificationClient
{
    /// <summary>
    /// The same enumerator receives notifications and resolves device IDs inside the handlers, so
    /// it lives as long as the watcher.
    /// </summary>
    private readonly MMDeviceEnumerator _enumerator;

    private readonly ICollection<Label> _renderDevices = new List<Label>();
    private readonly ICollection<Label> _captureDevices = new List<Label>();

    public ICollection<Label> RenderDevices => _renderDevices;
    public ICollection<Label> CaptureDevices => _captureDevices;

    /// <summary>
    /// GenericChanged follows render-side changes and DeviceSetChanged follows capture-side ones,
    /// each raised after the more specific event.
    /// </summary>
    public event EventHandler GenericChanged;
    public event EventHandler DeviceSetChanged;

    public event EventHandler<Label> RenderDeviceAdded;
    public event EventHandler<Label> CaptureDeviceAdded;

    public event EventHandler<Label> RenderDeviceRemoved;
    public event EventHandler<Label> CaptureDeviceRemoved;

    public event EventHandler<Label> RenderDeviceStateChanged;
    public event EventHandler<Label> CaptureDeviceStateChanged;

    public MMDeviceWatcher()
    {
        var enumerator = _enumerator = new();

        // Registration happens before any refresh, so notifications can arrive while both lists
        // are empty; a later RefreshDevices clears whatever they added.
        enumerator.RegisterEndpointNotificationCallback(this);
    }

    public void RefreshDevices()
    {
        RefreshRenderDevices();

        RefreshCaptureDevices();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RefreshRenderDevices()
    {
        // Clearing replaces every entry with new Label objects, so references that listeners kept
        // from earlier events no longer match list members.
        RenderDevices.Clear();

        // After a refresh this placeholder is always at index 0, ahead of every enumerated
        // endpoint.
        RenderDevices.Add(new()
        {
            Name = "[Any Speaker]",
            Id = Guid.Empty,
            IsPrimary = true
        });

        // DeviceState.All also returns disabled, unplugged and not-present endpoints, which are
        // listed with IsPrimary false.
        var playbacks = _enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All);

        using var enumerator = playbacks.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var device = enumerator.Current;

            try
            {
                var ids = device.ID;

                // The ID must split on '.' into at least five parts, with the part at index 4
                // parsing as a GUID; otherwise the indexing or Guid.Parse throws and the catch
                // below skips only this device.
                var guid = Guid.Parse(ids.Split('.')[4]);

                var item = new Label()
                {
                    Name = device.FriendlyName,
                    Id = guid,
                    IsPrimary = device.State == global::NAudio.CoreAudioApi.DeviceState.Active
                };

                RenderDevices.Add(item);
            }
            catch (Exception ex)
            {
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RefreshCaptureDevices()
    {
        CaptureDevices.Clear();

        CaptureDevices.Add(new()
        {
            Name = "[Any Microphone]",
            Id = Guid.Empty,
            IsPrimary = true
        });

        // Same pass as for render devices, filtered by DataFlow.Capture instead.
        var playbacks = _enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All);

        using var enumerator = playbacks.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var device = enumerator.Current;

            try
            {
                var ids = device.ID;

                var guid = Guid.Parse(ids.Split('.')[4]);

                var item = new Label()
                {
                    Name = device.FriendlyName,
                    Id = guid,
                    IsPrimary = device.State == global::NAudio.CoreAudioApi.DeviceState.Active
                };

                CaptureDevices.Add(item);
            }
            catch (Exception ex)
            {
            }
        }
    }

    public void OnDeviceAdded(string deviceId)
    {
        var device = _enumerator.GetDevice(deviceId);

        // This parse has no try/catch, so an ID that does not yield a GUID throws out of the
        // handler.
        var ids = device.ID;

        var guid = Guid.Parse(ids.Split('.')[4]);

        var item = new Label()
        {
            Name = device.FriendlyName,
            Id = guid,
            IsPrimary = device.State == global::NAudio.CoreAudioApi.DeviceState.Active
        };

        // No check for an existing entry with the same GUID is made, so a repeated add
        // notification appends a second entry.
        if (device.DataFlow == DataFlow.Render)
        {
            RenderDevices.Add(item);

            RenderDeviceAdded?.Invoke(this, item);

            GenericChanged?.Invoke(this, EventArgs.Empty);
        }
        else if (device.DataFlow == DataFlow.Capture)
        {
            CaptureDevices.Add(item);

            CaptureDeviceAdded?.Invoke(this, item);

            DeviceSetChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void OnDeviceRemoved(string deviceId)
    {
        var device = _enumerator.GetDevice(deviceId);

        var guid = Guid.Parse(device.ID.Split('.')[4]);

        // The GUID is looked up only in the list matching the device's flow; if no entry matches,
        // the method returns without raising any event.
        var devices = device.DataFlow == DataFlow.Capture ? CaptureDevices : RenderDevices;

        var item = devices.FirstOrDefault(i => i.Id == guid);

        if (item == null)
        {
            return;
        }

        if (device.DataFlow == DataFlow.Render)
        {
            RenderDevices.Remove(item);

            RenderDeviceRemoved?.Invoke(this, item);

            GenericChanged?.Invoke(this, EventArgs.Empty);
        }
        else if (device.DataFlow == DataFlow.Capture)
        {
            CaptureDevices.Remove(item);

            CaptureDeviceRemoved?.Invoke(this, item);

            DeviceSetChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
        var device = _enumerator.GetDevice(deviceId);

        var guid = Guid.Parse(device.ID.Split('.')[4]);

        // Both lists are searched up front, but only the result matching the device's flow is used
        // below.
        var item = RenderDevices.FirstOrDefault(i => i.Id == guid);
        var capture = CaptureDevices.FirstOrDefault(i => i.Id == guid);

        if (device.DataFlow == DataFlow.Render)
        {
            // A state change for an endpoint not yet listed is handled as an add and raises
            // RenderDeviceAdded instead of RenderDeviceStateChanged.
            if (item == null)
            {
                item = new Label()
                {
                    Name = device.FriendlyName,
                    Id = guid,
                    IsPrimary = device.State == global::NAudio.CoreAudioApi.DeviceState.Active
                };

                RenderDevices.Add(item);

                RenderDeviceAdded?.Invoke(this, item);
            }
            else
            {
                // Existing entries take their flag from the newState argument, while new entries
                // read device.State instead.
                item.IsPrimary = newState == global::NAudio.CoreAudioApi.DeviceState.Active;

                RenderDeviceStateChanged?.Invoke(this, item);
            }

            GenericChanged?.Invoke(this, EventArgs.Empty);
        }
        else if (device.DataFlow == DataFlow.Capture)
        {
            if (capture == null)
            {
                capture = new()
                {
                    Name = device.FriendlyName,
                    Id = guid,
                    IsPrimary = device.State == global::NAudio.CoreAudioApi.DeviceState.Active
                };

                CaptureDevices.Add(capture);

                CaptureDeviceAdded?.Invoke(this, capture);
            }
            else
            {
                capture.IsPrimary = newState == global::NAudio.CoreAudioApi.DeviceState.Active;

                CaptureDeviceStateChanged?.Invoke(this, capture);
            }

            DeviceSetChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Default-device and property changes are ignored, so an endpoint whose friendly name changes
    /// keeps its old Name until the next refresh.
    /// </summary>
    public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
    {
    }

    public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
    {
    }
}
