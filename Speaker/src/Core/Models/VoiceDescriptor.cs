/// <summary>
/// Pairs a VoiceInfo with pitch, volume and rate values, each defaulting to 1, and exposes the
/// voice's name.
/// </summary>
public class VoiceDescriptor
{
    /// <summary>
    /// The constructor overwrites these initial values with its arguments, whose defaults are also
    /// 1.
    /// </summary>
    private double _pitch = 1d;
    private double _volume = 1d;
    private double _rate = 1d;
    /// <summary>
    /// Set only in the constructor. A null voice is accepted there, but reading Name then throws
    /// NullReferenceException.
    /// </summary>
    private readonly VoiceInfo _voice;

    public string Name
    {
        get
        {
            return this._voice.Name;
        }
    }

    public double Pitch
    {
        get
        {
            return this._pitch;
        }
        set
        {
            this._pitch = value;
        }
    }

    public double Volume
    {
        get
        {
            return this._volume;
        }
        set
        {
            this._volume = value;
        }
    }

    public double Rate
    {
        get
        {
            return this._rate;
        }
        set
        {
            this._rate = value;
        }
    }

    /// <summary>
    /// There are no range checks: any double, including zero or a negative number, is stored as
    /// given.
    /// </summary>
    public VoiceDescriptor(VoiceInfo voice, double pitch = 1d, double volume = 1d, double rate = 1d)
    {
        this.Pitch = pitch;
        this.Volume = volume;
        this.Rate = rate;
        this._voice = voice;
    }
}
