// Stand-in for NAudio.Wasapi's WasapiOut (Windows Core Audio playback, COM): no audio device can be had here.
// Playing writes what the player is given to one WAV file per output device, in real time (as a device would take it),
// so that a run can listen to or measure what was played. The folder is the environment variable
// SPEAKERBOT_AUDIO_OUT, else "audio-out" beside the program; each device's file (its name, ".wav") holds its last playback.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;

namespace NAudio.CoreAudioApi
{
    public enum AudioClientShareMode { Shared, Exclusive }
}

namespace NAudio.Wave
{
    using NAudio.CoreAudioApi;

    public class WasapiOut : IWavePlayer
    {
        private readonly MMDevice _device;
        private readonly int _latency;
        private IWaveProvider _source;
        private Thread _thread;
        private volatile bool _stopping;

        public WasapiOut()
            : this(new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Console), AudioClientShareMode.Shared, true, 200)
        {
        }

        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            _device = device;
            _latency = latency;
        }

        public static string OutputFolder =>
            Environment.GetEnvironmentVariable("SPEAKERBOT_AUDIO_OUT") is string folder && folder.Length > 0
                ? folder
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audio-out");

        public static string FileOf(MMDevice device) =>
            Path.Combine(OutputFolder, new string(device.FriendlyName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()) + ".wav");

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState { get; private set; }

        public float Volume { get; set; } = 1f;

        public WaveFormat OutputWaveFormat => _source?.WaveFormat;

        public void Init(IWaveProvider waveProvider)
        {
            _source = waveProvider;
        }

        public void Play()
        {
            if (PlaybackState == PlaybackState.Playing) return;
            PlaybackState = PlaybackState.Playing;
            _stopping = false;
            _thread = new Thread(Render) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
        }

        public void Pause()
        {
            Stop();
        }

        private void Render()
        {
            Exception error = null;
            try
            {
                Directory.CreateDirectory(OutputFolder);
                using (var writer = new WaveFileWriter(FileOf(_device), _source.WaveFormat))
                {
                    var buffer = new byte[_source.WaveFormat.AverageBytesPerSecond * _latency / 1000 / _source.WaveFormat.BlockAlign * _source.WaveFormat.BlockAlign];
                    var started = DateTime.UtcNow;
                    int read;
                    while (!_stopping && (read = _source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, read);
                        var ahead = TimeSpan.FromSeconds((double)writer.Length / _source.WaveFormat.AverageBytesPerSecond) - (DateTime.UtcNow - started);
                        if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            PlaybackState = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
