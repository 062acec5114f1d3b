/*
 * Describes one voice for serialization with Json.NET, mapping each property to a camelCase JSON
 * key. Data is an untyped object carried alongside the descriptive fields. ToString joins the name
 * and engine name with two fixed pieces.
 */
using Newtonsoft.Json;

public class VoiceInfo
{
    private string name;

    private string engineId;

    private string engineName;

    private object data;

    private string locale;

    private bool excludeFromRandom;

    [JsonProperty("name")]
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    [JsonProperty("engineId")]
    public string EngineId
    {
        get
        {
            return engineId;
        }
        set
        {
            engineId = value;
        }
    }

    [JsonProperty("engineName")]
    public string EngineName
    {
        get
        {
            return engineName;
        }
        set
        {
            engineName = value;
        }
    }

    [JsonProperty("data")]
    public object Data
    {
        get
        {
            return data;
        }
        set
        {
            data = value;
        }
    }

    [JsonProperty("locale")]
    public string Locale
    {
        get
        {
            return locale;
        }
        set
        {
            locale = value;
        }
    }

    /// <summary>
    /// Neither constructor sets this, so it is false unless assigned directly or read from JSON.
    /// </summary>
    [JsonProperty("excludeFromRandom")]
    public bool ExcludeFromRandom
    {
        get
        {
            return excludeFromRandom;
        }
        set
        {
            excludeFromRandom = value;
        }
    }

    /// <summary>
    /// Json.NET uses a public parameterless constructor when one exists and then fills properties
    /// from the matching keys.
    /// </summary>
    public VoiceInfo()
    {
    }

    /// <summary>
    /// Arguments are copied as given, and none is checked for null.
    /// </summary>
    public VoiceInfo(string name, string locale, object data, string engineId, string engineName)
    {
        Name = name;
        Locale = locale;
        Data = data;
        EngineId = engineId;
        EngineName = engineName;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override string ToString()
    {
        // The result is Name first, then a fixed separator, EngineName, and a fixed suffix.
        return Concatenate(Name, Module.p<string>(-350127565), EngineName, Module.o<string>(1048948082));
    }

    /// <summary>
    /// C# string concatenation treats null operands as empty, so a null Name or EngineName drops
    /// out of the result instead of throwing.
    /// </summary>
    internal static string Concatenate(string first, string second, string third, string fourth)
    {
        return first + second + third + fourth;
    }
}
