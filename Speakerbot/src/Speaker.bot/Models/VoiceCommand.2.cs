/*
 * Holds a command text and an optional voice id, stored in JSON under "command" and "voice"; both
 * setters pass the new value and the PropertyChanged event to SetField.
 */
using Newtonsoft.Json;
using Speaker.bot.Annotations;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class VoiceCommand : INotifyPropertyChanged {

    public event PropertyChangedEventHandler PropertyChanged;

    private string _command;
    private Guid? _voice;

    [JsonProperty("command")]
    public string Command {
        get => _command;
        set => this.SetField( ref _command, value, PropertyChanged );
    }

    [JsonProperty("voice")]
    public Guid? Voice {
        get => _voice;
        set => this.SetField( ref _voice, value, PropertyChanged );
    }

    /// <summary>
    /// Shows the command text, so this returns null while Command is unset.
    /// </summary>
    public override string ToString() => Command;
}
