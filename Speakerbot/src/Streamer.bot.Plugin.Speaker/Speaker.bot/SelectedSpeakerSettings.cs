/*
 * Captures a device's name and Id as a selectable entry whose text is the name and whose identity
 * is the Id alone. When built from a DeviceModel, it keeps the name current by listening to every
 * PropertyChanged on that device until Cancel removes the handler. The parameterless form has no
 * device, so Cancel returns at once there.
 */
using System;
using System.ComponentModel;

public class SelectedSpeakerSettings : IEquatable<SelectedSpeakerSettings>
{
    private readonly DeviceModel device;
    private string name;
    private Guid? audioDevice;

    public string SnapshotName
    {
        get => name;
        set => name = value;
    }

    public Guid? SnapshotAudioDevice
    {
        get => audioDevice;
        set => audioDevice = value;
    }

    public SelectedSpeakerSettings()
    {
    }

    public SelectedSpeakerSettings(DeviceModel device)
    {
        this.device = device;
        SnapshotName = device.Name;
        // SnapshotAudioDevice comes from device.Id, so the equality below compares devices by Id.
        SnapshotAudioDevice = new Guid?(device.Id);
        device.PropertyChanged += OnDevicePropertyChanged;
    }

    private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        SnapshotName = device.Name;
    }

    public void Cancel()
    {
        if (device == null) return;
        device.PropertyChanged -= OnDevicePropertyChanged;
    }
    public override string ToString()
    {
        return SnapshotName;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as SelectedSpeakerSettings);
    }

    public bool Equals(SelectedSpeakerSettings other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        if (GetType() != other.GetType()) return false;
        // Names are ignored here, so two entries with the same Id are equal even if one name is
        // stale.
        return SnapshotAudioDevice == other.SnapshotAudioDevice;
    }

    public override int GetHashCode()
    {
        // Hashes the same value Equals compares, and a null Guid? hashes to 0.
        return SnapshotAudioDevice.GetHashCode();
    }

    public static bool operator ==(SelectedSpeakerSettings left, SelectedSpeakerSettings right)
    {
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(SelectedSpeakerSettings left, SelectedSpeakerSettings right)
    {
        return !(left == right);
    }
}
