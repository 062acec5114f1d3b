/*
 * Pairs a command string with an optional voice id for JSON storage, and displays as the command
 * text.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;

public class VoiceCommand : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    [JsonProperty("command")]
    public string Command { get; set; }
    [JsonProperty("voice")]
    public Guid? Voice { get; set; }
    public override string ToString() => Command;
}
