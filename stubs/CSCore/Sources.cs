// Stand-in for CSCore's wave and sample sources (CSCore is not served): formats, sources and the
// conversion chain MusicApp calls, written on NAudio 1.10.0.
using System;
using NAudio.Wave;

namespace CSCore
{
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels) : this(sampleRate, bits, channels, false) { }

        internal WaveFormat(int sampleRate, int bits, int channels, bool isFloat)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
            IsFloat = isFloat;
        }

        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
        internal bool IsFloat { get; }
        public int BlockAlign => Channels * BitsPerSample / 8;
        public int BytesPerSecond => SampleRate * BlockAlign;

        internal NAudio.Wave.WaveFormat ToNAudio() => IsFloat
            ? NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, Channels)
            : new NAudio.Wave.WaveFormat(SampleRate, BitsPerSample, Channels);

        internal static WaveFormat FromNAudio(NAudio.Wave.WaveFormat format)
        {
            bool isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat
                || (format.Encoding == WaveFormatEncoding.Extensible && format.BitsPerSample == 32);
            return new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels, isFloat);
        }
    }

    public interface IAudioSource : IDisposable
    {
        WaveFormat WaveFormat { get; }
        long Position { get; set; }
        long Length { get; }
    }

    public interface IWaveSource : IAudioSource
    {
        int Read(byte[] buffer, int offset, int count);
    }

    public interface ISampleSource : IAudioSource
    {
        int Read(float[] buffer, int offset, int count);
    }

    public static class AudioSubTypes
    {
        public static readonly Guid MpegLayer3 = NAudio.MediaFoundation.AudioSubtypes.MFAudioFormat_MP3;
    }

    public static class FluentExtensions
    {
        public static IWaveSource ChangeSampleRate(this IWaveSource source, int sampleRate)
        {
            if (source.WaveFormat.SampleRate == sampleRate)
                return source;
            return new ResampledSource(source.ToSampleSource(), sampleRate).ToWaveSource(source.WaveFormat.IsFloat ? 32 : 16);
        }

        public static ISampleSource ToSampleSource(this IWaveSource source) => new WaveToSampleSource(source);

        public static IWaveSource ToWaveSource(this ISampleSource source, int bits) => new SampleToWaveSource(source, bits);

        public static IWaveSource ToStereo(this IWaveSource source) =>
            source.WaveFormat.Channels == 1 ? new MonoToStereoSource(source) : source;
    }

    /// <summary>An NAudio stream seen as a wave source; reads go through <paramref name="output"/>.</summary>
    internal class NAudioSource : IWaveSource
    {
        private readonly WaveStream _stream;
        private readonly IWaveProvider _output;

        public NAudioSource(WaveStream stream, IWaveProvider output)
        {
            _stream = stream;
            _output = output;
            WaveFormat = WaveFormat.FromNAudio(output.WaveFormat);
        }

        public WaveFormat WaveFormat { get; }
        private double Ratio => (double)_stream.WaveFormat.AverageBytesPerSecond / WaveFormat.BytesPerSecond;
        public long Position
        {
            get { return (long)(_stream.Position / Ratio) / WaveFormat.BlockAlign * WaveFormat.BlockAlign; }
            set { _stream.Position = (long)(value * Ratio) / _stream.BlockAlign * _stream.BlockAlign; }
        }
        public long Length => (long)(_stream.Length / Ratio);
        public int Read(byte[] buffer, int offset, int count) => _output.Read(buffer, offset, count);
        public void Dispose() => _stream.Dispose();
    }

    /// <summary>A wave source seen as an NAudio provider, for NAudio's outputs and encoders.</summary>
    internal class WaveSourceProvider : IWaveProvider
    {
        private readonly IWaveSource _source;
        public WaveSourceProvider(IWaveSource source) { _source = source; WaveFormat = source.WaveFormat.ToNAudio(); }
        public NAudio.Wave.WaveFormat WaveFormat { get; }
        public int Read(byte[] buffer, int offset, int count) => _source.Read(buffer, offset, count);
    }

    internal class WaveToSampleSource : ISampleSource
    {
        private readonly IWaveSource _source;
        private byte[] _bytes = new byte[0];

        public WaveToSampleSource(IWaveSource source)
        {
            _source = source;
            WaveFormat = new WaveFormat(source.WaveFormat.SampleRate, 32, source.WaveFormat.Channels, true);
        }

        private int BytesPerSample => _source.WaveFormat.BitsPerSample / 8;
        public WaveFormat WaveFormat { get; }
        public long Position { get { return _source.Position / BytesPerSample; } set { _source.Position = value * BytesPerSample; } }
        public long Length => _source.Length / BytesPerSample;

        public int Read(float[] buffer, int offset, int count)
        {
            int size = count * BytesPerSample;
            if (_bytes.Length < size)
                _bytes = new byte[size];
            int read = _source.Read(_bytes, 0, size) / BytesPerSample;
            for (int i = 0; i < read; i++)
                buffer[offset + i] = _source.WaveFormat.IsFloat
                    ? BitConverter.ToSingle(_bytes, i * 4)
                    : BitConverter.ToInt16(_bytes, i * 2) / 32768f;
            return read;
        }

        public void Dispose() => _source.Dispose();
    }

    internal class SampleToWaveSource : IWaveSource
    {
        private readonly ISampleSource _source;
        private float[] _samples = new float[0];

        public SampleToWaveSource(ISampleSource source, int bits)
        {
            _source = source;
            WaveFormat = new WaveFormat(source.WaveFormat.SampleRate, bits, source.WaveFormat.Channels, bits == 32);
        }

        private int BytesPerSample => WaveFormat.BitsPerSample / 8;
        public WaveFormat WaveFormat { get; }
        public long Position { get { return _source.Position * BytesPerSample; } set { _source.Position = value / BytesPerSample; } }
        public long Length => _source.Length * BytesPerSample;

        public int Read(byte[] buffer, int offset, int count)
        {
            int samples = count / BytesPerSample;
            if (_samples.Length < samples)
                _samples = new float[samples];
            int read = _source.Read(_samples, 0, samples);
            for (int i = 0; i < read; i++)
            {
                byte[] value = WaveFormat.IsFloat
                    ? BitConverter.GetBytes(_samples[i])
                    : BitConverter.GetBytes((short)(Math.Max(-1f, Math.Min(1f, _samples[i])) * short.MaxValue));
                Buffer.BlockCopy(value, 0, buffer, offset + i * BytesPerSample, BytesPerSample);
            }
            return read * BytesPerSample;
        }

        public void Dispose() => _source.Dispose();
    }

    internal class MonoToStereoSource : IWaveSource
    {
        private readonly IWaveSource _source;
        private byte[] _bytes = new byte[0];

        public MonoToStereoSource(IWaveSource source)
        {
            _source = source;
            WaveFormat = new WaveFormat(source.WaveFormat.SampleRate, source.WaveFormat.BitsPerSample, 2, source.WaveFormat.IsFloat);
        }

        public WaveFormat WaveFormat { get; }
        public long Position { get { return _source.Position * 2; } set { _source.Position = value / 2; } }
        public long Length => _source.Length * 2;

        public int Read(byte[] buffer, int offset, int count)
        {
            int sampleBytes = WaveFormat.BitsPerSample / 8;
            int size = count / 2 / sampleBytes * sampleBytes;
            if (_bytes.Length < size)
                _bytes = new byte[size];
            int read = _source.Read(_bytes, 0, size);
            for (int i = 0; i < read; i += sampleBytes)
            {
                Buffer.BlockCopy(_bytes, i, buffer, offset + i * 2, sampleBytes);
                Buffer.BlockCopy(_bytes, i, buffer, offset + i * 2 + sampleBytes, sampleBytes);
            }
            return read * 2;
        }

        public void Dispose() => _source.Dispose();
    }

    /// <summary>Linear-interpolation resampler that keeps unused input between reads, so it works on a live capture.</summary>
    internal class ResampledSource : ISampleSource
    {
        private readonly ISampleSource _source;
        private readonly double _step;
        private readonly int _channels;
        private float[] _pending = new float[0];
        private int _pendingFrames;
        private double _offset;

        public ResampledSource(ISampleSource source, int sampleRate)
        {
            _source = source;
            _channels = source.WaveFormat.Channels;
            _step = (double)source.WaveFormat.SampleRate / sampleRate;
            WaveFormat = new WaveFormat(sampleRate, 32, _channels, true);
        }

        public WaveFormat WaveFormat { get; }
        public long Position
        {
            get { return (long)(_source.Position / _step); }
            set { _source.Position = (long)(value * _step) / _channels * _channels; _pendingFrames = 0; _offset = 0; }
        }
        public long Length => (long)(_source.Length / _step);

        public int Read(float[] buffer, int offset, int count)
        {
            int frames = count / _channels;
            int wanted = (int)Math.Ceiling(frames * _step) + 2;
            if (_pending.Length < (_pendingFrames + wanted) * _channels)
                Array.Resize(ref _pending, (_pendingFrames + wanted) * _channels);
            _pendingFrames += _source.Read(_pending, _pendingFrames * _channels, wanted * _channels) / _channels;
            int written = 0;
            while (written < frames && (int)_offset + 1 < _pendingFrames)
            {
                int index = (int)_offset;
                double fraction = _offset - index;
                for (int c = 0; c < _channels; c++)
                {
                    float a = _pending[index * _channels + c];
                    float b = _pending[(index + 1) * _channels + c];
                    buffer[offset + written * _channels + c] = (float)(a + (b - a) * fraction);
                }
                written++;
                _offset += _step;
            }
            int used = Math.Min((int)_offset, _pendingFrames);
            Array.Copy(_pending, used * _channels, _pending, 0, (_pendingFrames - used) * _channels);
            _pendingFrames -= used;
            _offset -= used;
            return written * _channels;
        }

        public void Dispose() => _source.Dispose();
    }
}

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        public static CodecFactory Instance { get; } = new CodecFactory();

        /// <summary>Decodes any file NAudio reads (wav, mp3, m4a …) to 16-bit PCM.</summary>
        public IWaveSource GetCodec(string filename)
        {
            AudioFileReader reader = new AudioFileReader(filename);
            return new NAudioSource(reader, new NAudio.Wave.SampleProviders.SampleToWaveProvider16(reader));
        }
    }
}

namespace CSCore.Codecs.WAV
{
    public class WaveWriter : IDisposable
    {
        private readonly WaveFileWriter _writer;

        public WaveWriter(string fileName, CSCore.WaveFormat waveFormat)
        {
            _writer = new WaveFileWriter(fileName, waveFormat.ToNAudio());
        }

        public void Write(byte[] buffer, int offset, int count) => _writer.Write(buffer, offset, count);

        public void Dispose() => _writer.Dispose();
    }
}
