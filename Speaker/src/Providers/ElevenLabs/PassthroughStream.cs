using System;
using System.IO;

public class ForwardOnlyStream : Stream
{
    private readonly Stream _inputStream;
    private long _position = 0;
    private readonly byte[] _tempBuffer;
    private int _tempBufferPos = 0;
    private int _tempBufferLen = 0;

    public ForwardOnlyStream(Stream input)
    {
        _inputStream = input;
        _tempBuffer = new byte[4096];
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override void Flush() => throw new InvalidOperationException();
    public override long Length => _position;
    public override long Position
    {
        get => _position;
        set => throw new InvalidOperationException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int totalRead = 0;
        while (totalRead < count)
        {
            int available = _tempBufferLen - _tempBufferPos;
            if (available <= 0)
            {
                _tempBufferPos = 0;
                _tempBufferLen = _inputStream.Read(_tempBuffer, 0, _tempBuffer.Length);
                if (_tempBufferLen == 0)
                    break;
            }

            int toCopy = Math.Min(_tempBufferLen - _tempBufferPos, count - totalRead);
            Array.Copy(_tempBuffer, _tempBufferPos, buffer, offset + totalRead, toCopy);
            _tempBufferPos += toCopy;
            totalRead += toCopy;
        }
        _position += totalRead;
        return totalRead;
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new InvalidOperationException();
    public override void SetLength(long value) => throw new InvalidOperationException();
    public override void Write(byte[] buffer, int offset, int count) => throw new InvalidOperationException();
}
