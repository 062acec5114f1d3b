// Stand-in for NAudio.Wasapi's device enumeration (Windows Core Audio, COM): WASAPI cannot be had here.
// It lists a fixed set of output and input endpoints with Windows-style endpoint ids; nothing is ever plugged in or out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture, All }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, Unplugged = 8, All = 15 }

    public enum Role { Console, Multimedia, Communications }

    public struct PropertyKey
    {
        public Guid formatId;
        public int propertyId;
    }

    public class MMDevice
    {
        internal MMDevice(string friendlyName, Guid guid, DataFlow dataFlow)
        {
            FriendlyName = friendlyName;
            ID = "{0.0." + (dataFlow == DataFlow.Render ? "0" : "1") + ".00000000}.{" + guid + "}";
            DataFlow = dataFlow;
        }

        public string ID { get; }
        public string FriendlyName { get; }
        public DataFlow DataFlow { get; }
        public DeviceState State => DeviceState.Active;
        public override string ToString() => FriendlyName;
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>
    {
        private readonly List<MMDevice> _devices;
        internal MMDeviceCollection(IEnumerable<MMDevice> devices) { _devices = devices.ToList(); }
        public int Count => _devices.Count;
        public MMDevice this[int index] => _devices[index];
        public IEnumerator<MMDevice> GetEnumerator() => _devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MMDeviceEnumerator : IDisposable
    {
        internal static readonly MMDevice[] Devices =
        {
            new MMDevice("Speakers (WAV file output)", new Guid("5b1c4c1e-3f4e-4a39-9d3b-0f6f1a2e8c01"), DataFlow.Render),
            new MMDevice("Headphones (WAV file output)", new Guid("5b1c4c1e-3f4e-4a39-9d3b-0f6f1a2e8c02"), DataFlow.Render),
            new MMDevice("Microphone (silent input)", new Guid("5b1c4c1e-3f4e-4a39-9d3b-0f6f1a2e8c03"), DataFlow.Capture),
        };

        public MMDeviceCollection EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask) =>
            new MMDeviceCollection(Devices.Where(d => (dataFlow == DataFlow.All || d.DataFlow == dataFlow) && (stateMask & d.State) != 0));

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => Devices.First(d => d.DataFlow == dataFlow);

        public MMDevice GetDevice(string id) => Devices.First(d => d.ID == id);

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client) => 0;

        public int UnregisterEndpointNotificationCallback(IMMNotificationClient client) => 0;

        public void Dispose() { }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}
