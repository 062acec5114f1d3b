/*
 * Binds a chat command string to an optional voice Guid, serialized as "command" and "voice"; both
 * setters pass the PropertyChanged event to ChangeNotifier.SetProperty.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

public class VoiceCommand : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private string _command;
    /// <summary>
    /// Twitch command such as 
    /// </summary>
    [JsonProperty("command")]
    public string Command
    {
        get => _command;
        set => ChangeNotifier.SetProperty(this, ref _command, value, PropertyChanged, nameof(Command));
    }

    private Guid? _voice;

    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _voice;
        set => ChangeNotifier.SetProperty(this, ref _voice, value, PropertyChanged, nameof(Voice));
    }
    /// <summary>
    /// Returns only Command, so a list of commands shows the command text.
    /// </summary>
    public override string ToString()
    {
        return Command;
    }
}
