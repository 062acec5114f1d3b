/*
 * Describes one speech clip: a fresh Id and UTC creation time set at construction, playback
 * settings such as volume, speed, rate and looping, and the raw audio Bytes with their NAudio
 * WaveFormat and Length. Voice name, engine and data are read through the VoiceProfile passed in.
 */
using NAudio.Wave;
using System;

public class AudioClip
{
    public DateTime CreatedUtc { get; private set; }
    public Guid Id { get; private set; }
    public Guid? GroupId { get; set; }
    public string Title { get; set; }
    public string PromptText { get; set; }

    /// <summary>
    /// Fixed at construction; the Voice* members below read it on each access, so later edits to
    /// this same profile object show through.
    /// </summary>
    private readonly VoiceProfile _voice;

    public string VoiceName => _voice.Name;
    public string VoiceEngineId => _voice.EngineId;
    public string VoiceEngineName => _voice.EngineName;
    internal object VoiceData => _voice.Data;

    public double Volume { get; set; }
    public float Speed { get; set; }
    public double Rate { get; set; }
    public bool Looping { get; set; }
    public string Tag { get; set; }
    public object Payload { get; set; }
    public int Channel { get; set; }
    public int SampleOffset { get; set; }
    internal bool IsCached { get; set; }
    internal bool IsStreamed { get; set; }
    public string FileName { get; set; }

    public WaveFormat Format { get; set; }

    public TimeSpan Length { get; set; }

    public byte[] Bytes { get; set; }

    public AudioClip(string title, bool looping, VoiceProfile voice, double volume = 1.0, float speed = 1.0f, double rate = 1.0, System.Guid? groupId = null, object payload = null, bool isStreamed = false)
    {
        CreatedUtc = DateTime.UtcNow;
        Id = Guid.NewGuid();
        GroupId = groupId;
        Title = title;
        _voice = voice;
        Volume = volume;
        Speed = speed;
        Rate = rate;
        this.Looping = looping;
        Payload = payload;
        IsStreamed = isStreamed;
    }

    public override string ToString()
    {
        string tagPrefix = !string.IsNullOrEmpty(this.Tag) ? "tagged; " : "";
        string loopingSuffix = this.Looping ? ", looping" : "";
        // Only a marker is printed when Tag is set, not its text; with a Tag, looping on, voice
        // Anna on engine E and all factors 1 this gives "tagged; voice: Anna (E), volume: 1,
        // speed: 1, rate: 1, looping".
        return string.Format("{0}voice: {1} ({2}), volume: {3}, speed: {4}, rate: {5}{6}", tagPrefix, this.VoiceName, this.VoiceEngineName, this.Volume, this.Speed, this.Rate, loopingSuffix);
    }
}
