using System;

using Twitch.Common.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// Represents the model for a viewer of a stream.
/// </summary>
public class ViewerInfo : INotifyPropertyChanged {
    #region Properties
    private string _Id;
    /// <summary>
    /// The Id of the viewer
    /// </summary>
    public string Id {
        get => this._Id; 
        set { this._Id = value; this.OnPropertyChanged(); }
    }
    
    private string _Type;
    /// <summary>
    /// The type of the user. Twitch, YouTube, etc.
    /// </summary>
    public string Type {
        get => this._Type; 
        set { this._Type = value; this.OnPropertyChanged(); }
    }
    
    private string _Name;
    /// <summary>
    /// The name of the user.
    /// </summary>
    public string Name {
        get { return this._Name; }
        set { this._Name = value; this.OnPropertyChanged(); }
    }
    
   public string displayName;
    /// <summary>
    /// The display name of the user that is shown in chat.
    /// </summary>
    /// 
    public string Display {
        get { return this.displayName; }
        set { this.displayName = value; this.OnPropertyChanged(); }
    }

    private bool _exampt;

    /// <summary>
    /// Whether or not the viewer is exempt from permissions or shouldn't be
    /// added to the database.
    /// </summary>
    public bool Exempt {
        get { return this._exampt; }
        set { this._exampt = value; this.OnPropertyChanged(); }
    }
    
    private ViewerRole _Role;
    /// <summary>
    /// The viewer's role in the stream.
    /// </summary>
    public ViewerRole Role {
        get {
            return this._Role;
        }
        set { this._Role = value; this.OnPropertyChanged(); }
    }
    
    private bool _Present; 
    /// <summary>
    /// Whether or not the viewer is present in this stream.
    /// </summary>
    public bool Present {
        get {
            return this._Present;
        }
        set { this._Present = value; this.OnPropertyChanged(); }
    }
    
    private DateTime _LastActive;
    /// <summary>
    /// The timestamp of when the viewer was last seen in the stream.
    /// </summary>
    public DateTime LastActive {
        get {
            return this._LastActive;
        }
        set { this._LastActive = value; this.OnPropertyChanged(); }
    }
    
    /// <summary>
    /// Whether or not the viewer is the broadcaster.
    /// </summary>
    public bool IsBroadcaster { get => this.Role == ViewerRole.Broadcaster; }
    /// <summary>
    /// Whether or not the viewer is not the broadcaster.
    /// </summary>
    public bool IsNotBroadcaster { get => this.Role != ViewerRole.Broadcaster; }
    /// <summary> 
    /// Whether or not the viewer is a moderator of the stream.
    /// </summary>
    public bool IsMod { get => this.Role == ViewerRole.Moderator; }
    /// <summary>
    /// Whether or not the viewer is a VIP of the stream.
    /// </summary>
    public bool IsVip { get => this.Role == ViewerRole.VIP; }
    /// <summary>
    /// Whether or not the viewer has an account on Twitch.
    /// </summary>
    public bool IsTwitchUser { get => string.Equals(this.Type, "twitch", StringComparison.OrdinalIgnoreCase); }
    /// <summary>
    /// Whether or not the viewer has an account on YouTube.
    /// </summary>
    public bool IsYouTubeUser { get => string.Equals(this.Type, "youtube", StringComparison.OrdinalIgnoreCase); }
    
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
