/*
 * Plain data holders: RemovalResult carries the outcome of a removal as two flags and a count, and
 * Voice pairs a VoiceProfile with speed, pitch and volume settings that callers can change after
 * construction.
 */
using System.Runtime.CompilerServices;

public class RemovalResult
{
    private bool _removed;
    private bool _found;
    private int _count;

    public bool Removed
    {
        get { return _removed; }
        set { _removed = value; }
    }
    public bool Found
    {
        get { return _found; }
        set { _found = value; }
    }
    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }
}

public class Voice
{
    private double _speed;
    private double _pitch;
    private double _volume;
    
    /// <summary>
    /// Name is read from this profile on each access rather than stored in Voice.
    /// </summary>
    private readonly VoiceProfile _provider;

    public string Name
    {
        get { return _provider.Name; }
    }

    public double Speed
    {
        get { return _speed; }
        set { _speed = value; }
    }
    public double Pitch
    {
        get { return _pitch; }
        set { _pitch = value; }
    }
    public double Volume
    {
        get { return _volume; }
        set { _volume = value; }
    }

    /// <summary>
    /// Each setting defaults to 1.0 and is stored as given, with no range check.
    /// </summary>
    public Voice(VoiceProfile provider, double speed = 1.0, double pitch = 1.0, double volume = 1.0)
    {
        _provider = provider;
        Speed = speed;
        Pitch = pitch;
        Volume = volume;
    }
}
