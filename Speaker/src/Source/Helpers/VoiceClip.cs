/*
 * Holds one speech request and, once other code fills them in, its rendered results. The
 * constructor stamps a UTC creation time and a fresh Guid, then copies in the text, the voice and
 * the prosody settings. The voice is fixed for the clip's lifetime, and the voice-related
 * properties read straight through to it. The result members (Audio, Format, Length, OutputPath,
 * ExceptionText) keep their default values until something assigns them. ToString builds a
 * one-line summary from the settings.
 */
using System;
using NAudio.Wave;

public class VoiceClip : AudioSession
{
    private DateTime createdUtc;

    private Guid id;

    private Guid? deviceId;

    private string text;

    private string annotation;

    private double pitch;

    private float volume;

    private double rate;

    private bool isRandomVoice;

    private string label;

    private object context;

    /// <summary>
    /// Set only through its property, and nothing here derives it from Text, so it stays 0 until
    /// assigned; the same holds for ssmlLength.
    /// </summary>
    private int textLength;

    private int ssmlLength;

    /// <summary>
    /// Readonly and assigned only in the constructor, so VoiceName, EngineId, EngineName and
    /// VoiceData always reflect the voice passed there; a null voice makes each of those getters
    /// throw NullReferenceException.
    /// </summary>
    private readonly VoiceInfo voice;

    private bool isCancelled;

    private bool skipPlayback;

    private string exceptionText;

    private string outputPath;

    private WaveFormat format;

    private TimeSpan length;

    /// <summary>
    /// Nothing in this class keeps Audio, Format and Length consistent with one another, so
    /// whichever code fills them must do so.
    /// </summary>
    private byte[] audio;

    public DateTime CreatedUtc
    {
        get
        {
            return createdUtc;
        }
        private set
        {
            createdUtc = value;
        }
    }

    public Guid Id
    {
        get
        {
            return id;
        }
        private set
        {
            id = value;
        }
    }

    public Guid? DeviceId
    {
        get
        {
            return deviceId;
        }
        set
        {
            deviceId = value;
        }
    }

    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }

    public string Annotation
    {
        get
        {
            return annotation;
        }
        set
        {
            annotation = value;
        }
    }

    public string VoiceName => voice.Name;

    public string EngineId => voice.EngineId;

    public string EngineName => voice.EngineName;

    internal object VoiceData => voice.Data;

    public double Pitch
    {
        get
        {
            return pitch;
        }
        set
        {
            pitch = value;
        }
    }

    public float Volume
    {
        get
        {
            return volume;
        }
        set
        {
            volume = value;
        }
    }

    public double Rate
    {
        get
        {
            return rate;
        }
        set
        {
            rate = value;
        }
    }

    public bool IsRandomVoice
    {
        get
        {
            return isRandomVoice;
        }
        set
        {
            isRandomVoice = value;
        }
    }

    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;
        }
    }

    public object Context
    {
        get
        {
            return context;
        }
        set
        {
            context = value;
        }
    }

    public int TextLength
    {
        get
        {
            return textLength;
        }
        set
        {
            textLength = value;
        }
    }

    public int SsmlLength
    {
        get
        {
            return ssmlLength;
        }
        set
        {
            ssmlLength = value;
        }
    }

    internal bool IsCancelled
    {
        get
        {
            return isCancelled;
        }
        set
        {
            isCancelled = value;
        }
    }

    internal bool SkipPlayback
    {
        get
        {
            return skipPlayback;
        }
        set
        {
            skipPlayback = value;
        }
    }

    public string ExceptionText
    {
        get
        {
            return exceptionText;
        }
        set
        {
            exceptionText = value;
        }
    }

    public string OutputPath
    {
        get
        {
            return outputPath;
        }
        set
        {
            outputPath = value;
        }
    }

    public WaveFormat Format
    {
        get
        {
            return format;
        }
        set
        {
            format = value;
        }
    }

    public TimeSpan Length
    {
        get
        {
            return length;
        }
        set
        {
            length = value;
        }
    }

    public byte[] Audio
    {
        get
        {
            return audio;
        }
        set
        {
            audio = value;
        }
    }

    /// <summary>
    /// Pitch, volume and rate are stored as given, with no range check, and each defaults to 1.
    /// Label, Annotation, TextLength, SsmlLength and all result members are not set here.
    /// </summary>
    public VoiceClip(string text, bool isRandomVoice, VoiceInfo voice, double pitch = 1.0, float volume = 1f, double rate = 1.0, Guid? deviceId = default(Guid?), object context = null, bool skipPlayback = false)
    {
        // CreatedUtc and Id can be set only here because their setters are private, so every clip
        // gets a new Guid even when its settings match another clip's.
        CreatedUtc = DateTime.UtcNow;
        Id = Guid.NewGuid();
        DeviceId = deviceId;
        Text = text;
        IsRandomVoice = isRandomVoice;
        // Written to the field directly because the field is readonly and has no property setter.
        this.voice = voice;
        this.pitch = pitch;
        this.volume = volume;
        this.rate = rate;
        this.context = context;
        SkipPlayback = skipPlayback;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override string ToString()
    {
        // Seven arguments fill the format string: "tagged; " when Label is non-empty, the voice
        // and engine names, then pitch, volume and rate, and a marker only when IsRandomVoice is
        // set. For example, a clip with a null Label and IsRandomVoice false passes empty strings
        // in the first and last slots.
        return FormatMessage(Module.q<string>(-2052397909), new object[7]
        {
        (!IsBlank(Label)) ? "tagged; " : "",
        VoiceName,
        EngineName,
        Pitch,
        Volume,
        Rate,
        IsRandomVoice ? Module.r<string>(-1904458548) : ""
        });
    }

    /// <summary>
    /// Returns true for both null and empty, while a string of only whitespace counts as not blank.
    /// </summary>
    internal static bool IsBlank(string value)
    {
        return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// string.Format throws FormatException if the format string references an index past
    /// args.Length - 1.
    /// </summary>
    internal static string FormatMessage(string format, object[] args)
    {
        return string.Format(format, args);
    }
}
