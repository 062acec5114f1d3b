public class VoiceDescriptor
{
    private double _width = 1d;
    private double _height = 1d;
    private double _pitch = 1d;
    private readonly VoiceInfo _voice;

    public string Name
    {
        get
        {
            return this._voice.Name;
        }
    }

    public double Width
    {
        get
        {
            return this._width;
        }
        set
        {
            this._width = value;
        }
    }

    public double Height
    {
        get
        {
            return this._height;
        }
        set
        {
            this._height = value;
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

    public VoiceDescriptor(VoiceInfo voice, double width = 1d, double height = 1d, double pitch = 1d)
    {
        this.Width = width;
        this.Height = height;
        this.Pitch = pitch;
        this._voice = voice;
    }
}
