using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Twitch.Common.Enums;

/// <summary>
/// Represents a user in a chat channel, including user ID, name, role, subscription status, and presence.
/// </summary>
/// <remarks>Use this class to access information about a chat participant, such as their unique
/// identifier, display name, assigned role, subscription status, and current presence in the channel.
/// Changes to the tracked state properties raise <see cref="PropertyChanged"/>.</remarks>
public class Viewer : INotifyPropertyChanged
{

    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier associated with this instance.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this person.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the display name shown to other users.
    /// </summary>
    [JsonProperty("display")]
    public string Display { get; set; }

    /// <summary>
    /// Gets or sets the role associated with this instance.
    /// </summary>
    [JsonProperty("role")]
    public ViewerRole Role { get; set; }

    /// <summary>
    /// Gets a value indicating whether the user is subscribed.
    /// </summary>
    [JsonProperty("subscribed")]
    public bool Subscribed { get; set; }

    /// <summary>
    /// Defines what type of user this is.
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// Gets a value indicating whether the current instance is present.
    /// </summary>
    [JsonProperty("present")]
    public bool Present
    {
        get => _Present;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Present, value, PropertyChanged, nameof(Present));
    }
    private bool _Present;

    /// <summary>
    /// Gets or sets the date and time of the most recent activity.
    /// </summary>
    [JsonProperty("lastActive")]
    public DateTime LastActive
    {
        get => _LastActive;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _LastActive, value, PropertyChanged, nameof(LastActive));
    }
    private DateTime _LastActive;

    /// <summary>
    /// Gets a value indicating whether the entity is timed out.
    /// </summary>
    [JsonIgnore]
    public bool TimedOut
    {
        get => _TimedOut;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _TimedOut, value, PropertyChanged, nameof(TimedOut));
    }
    private bool _TimedOut;

    /// <summary>
    /// Gets a value indicating whether the viewer is a regular.
    /// </summary>
    [JsonProperty("regular")]
    public bool Regular
    {
        get => _Regular;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Regular, value, PropertyChanged, nameof(Regular));
    }
    private bool _Regular;

    /// <summary>
    /// Gets or sets a value indicating whether the viewer is forced.
    /// </summary>
    [JsonProperty("forced")]
    public bool Forced
    {
        get => _Forced;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Forced, value, PropertyChanged, nameof(Forced));
    }
    private bool _Forced;

    /// <summary>
    /// Gets a value indicating whether the item is currently ignored.
    /// </summary>
    [JsonProperty("ignored")]
    public bool Ignored
    {
        get => _Ignored;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Ignored, value, PropertyChanged, nameof(Ignored));
    }
    private bool _Ignored;

    /// <summary>
    /// Gets or sets the nickname associated with the user.
    /// </summary>
    [JsonProperty("nickname")]
    public string Nickname
    {
        get => _Nickname;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Nickname, value, PropertyChanged, nameof(Nickname));
    }
    private string _Nickname;

    /// <summary>
    /// Gets or sets a value indicating whether to use a random voice for each message.
    /// </summary>
    [JsonProperty("randomVoice")]
    public bool RandomVoice
    {
        get => _RandomVoice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _RandomVoice, value, PropertyChanged, nameof(RandomVoice));
    }
    private bool _RandomVoice;

    /// <summary>
    /// Gets or sets the unique identifier for the voice associated with this instance.
    /// </summary>
    [JsonProperty("voice")]
    public Guid? Voice
    {
        get => _Voice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier.SetField(this, ref _Voice, value, PropertyChanged, nameof(Voice));
    }
    private Guid? _Voice;

    /// <summary>
    /// Gets or sets the most recent voice setting used for output.
    /// </summary>
    [JsonIgnore]
    public VoicePreset LastVoice { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the most recent voice device used.
    /// </summary>
    [JsonIgnore]
    public Guid? LastVoiceDevice { get; set; }

    #endregion Properties




    #region Event Handling

    public event PropertyChangedEventHandler PropertyChanged;

    internal void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Tells the listeners that the named properties were set by the viewer list (they have no change check of their own).
    /// </summary>
    public void RecordUpdate(string propertyName) => OnPropertyChanged(propertyName);

    #endregion Event Handling




    #region Constructors

    /// <summary>
    /// Initializes a new instance of the Viewer class.
    /// </summary>
    public Viewer()
    {
    }

    /// <summary>
    /// Initializes an instance from the specified chat message.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer(ChatMessage2 user) : this()
    {
        Id = user.Id.ToString();
        Name = user.Name;
        Display = user.Display;
        Role = user.Role;
        Subscribed = user.Subscribed;
        LastActive = DateTime.Now;
        Present = true;
        Type = "Viewer";
    }

    #endregion Constructors
}
