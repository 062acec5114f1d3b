// Stand-in for NAudio's Mp3FileReader, which decodes through Windows' ACM codecs and so cannot run here.
// It is NAudio.Core's Mp3FileReaderBase with a frame decompressor that hands each MP3 frame to NLayer's decoder.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(Stream inputStream)
            : base(inputStream, format => new NLayerFrameDecompressor(format))
        {
        }

        private class NLayerFrameDecompressor : IMp3FrameDecompressor
        {
            private readonly MpegFrameDecoder _decoder = new MpegFrameDecoder();
            private readonly float[] _samples = new float[1152 * 2];

            public NLayerFrameDecompressor(WaveFormat mp3Format)
            {
                OutputFormat = new WaveFormat(mp3Format.SampleRate, 16, mp3Format.Channels);
            }

            public WaveFormat OutputFormat { get; }

            public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
            {
                var count = _decoder.DecodeFrame(new Frame(frame), _samples, 0);
                for (var i = 0; i < count; i++)
                {
                    var sample = (short)(Math.Max(-1f, Math.Min(1f, _samples[i])) * short.MaxValue);
                    dest[destOffset + i * 2] = (byte)sample;
                    dest[destOffset + i * 2 + 1] = (byte)(sample >> 8);
                }

                return count * 2;
            }

            public void Reset() => _decoder.Reset();

            public void Dispose()
            {
            }
        }

        // NLayer reads a frame's bits through IMpegFrame; this one reads them from NAudio's parsed Mp3Frame.
        private class Frame : IMpegFrame
        {
            private readonly Mp3Frame _frame;
            private int _bit;

            public Frame(Mp3Frame frame) { _frame = frame; }

            public int SampleRate => _frame.SampleRate;
            public int SampleRateIndex => (_frame.RawData[2] >> 2) & 3;
            public int FrameLength => _frame.FrameLength;
            public int BitRate => _frame.BitRate;
            public NLayer.MpegVersion Version => _frame.MpegVersion == NAudio.Wave.MpegVersion.Version1 ? NLayer.MpegVersion.Version1
                : _frame.MpegVersion == NAudio.Wave.MpegVersion.Version2 ? NLayer.MpegVersion.Version2 : NLayer.MpegVersion.Version25;
            public NLayer.MpegLayer Layer => _frame.MpegLayer == NAudio.Wave.MpegLayer.Layer1 ? NLayer.MpegLayer.LayerI
                : _frame.MpegLayer == NAudio.Wave.MpegLayer.Layer2 ? NLayer.MpegLayer.LayerII : NLayer.MpegLayer.LayerIII;
            public NLayer.MpegChannelMode ChannelMode => (NLayer.MpegChannelMode)Enum.Parse(typeof(NLayer.MpegChannelMode), _frame.ChannelMode.ToString());
            public int ChannelModeExtension => _frame.ChannelExtension;
            public int SampleCount => _frame.SampleCount;
            public int BitRateIndex => _frame.BitRateIndex;
            public bool IsCopyrighted => _frame.Copyright;
            public bool HasCrc => _frame.CrcPresent;
            public bool IsCorrupted => false;

            public void Reset() { _bit = 0; }

            public int ReadBits(int bitCount)
            {
                var start = HasCrc ? 6 : 4;
                var value = 0;
                for (var i = 0; i < bitCount; i++, _bit++)
                {
                    var index = start + _bit / 8;
                    if (index >= _frame.RawData.Length) throw new ArgumentOutOfRangeException(nameof(bitCount));
                    value = (value << 1) | ((_frame.RawData[index] >> (7 - _bit % 8)) & 1);
                }

                return value;
            }
        }
    }
}
