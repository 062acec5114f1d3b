/*
 * Holds a command phrase and an optional voice Guid, read from and written to JSON as "command"
 * and "voice". Both setters pass the backing field by reference, the new value, the
 * PropertyChanged event and the property name to one shared helper.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class VoiceCommand : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _command;

    [JsonProperty("command")]
    public string Command
    {
        get => _command;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _4za7uv1VZLZaniS4iknGTg5nFwG._MeWEI7KCFi9TBmueDRiyQynCWRx(this, ref _command, value, PropertyChanged, "Command");
    }

    /// <summary>
    /// Nullable, so a command may carry no voice Guid at all.
    /// </summary>
    private Nullable<Guid> _voice;

    [JsonProperty("voice")]
    public Nullable<Guid> Voice
    {
        get => _voice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _4za7uv1VZLZaniS4iknGTg5nFwG._MeWEI7KCFi9TBmueDRiyQynCWRx(this, ref _voice, value, PropertyChanged, "Voice");
    }

    /// <summary>
    /// Returns the phrase itself, or null while Command is unset.
    /// </summary>
    public override string ToString() => Command;
}
