/// <summary>
/// A voice of the AllaVel web services, as its voice list gives it.
/// </summary>
public class AllaVelVoice
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public int IsCustom { get; set; }

    public string Language { get; set; }

    public string Accent { get; set; }

    public string Region { get; set; }

    public string Age { get; set; }

    public string Gender { get; set; }

    public string AudioFormat { get; set; }

    public int SampleRate { get; set; }
}
