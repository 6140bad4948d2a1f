// Stand-in for CSCore's CoreAudioAPI, SoundIn, SoundOut, Streams and MediaFoundation members that
// MusicApp calls (CSCore is not served), handed on to NAudio 1.10.0's WASAPI and Media Foundation
// classes on Windows. Where no Windows audio stack exists, no device is found.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CSCore.CoreAudioAPI;
using NAudio.Wave;
using NAudioCore = NAudio.CoreAudioApi;

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow { Render, Capture, All }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, UnPlugged = 8, All = 15 }

    public enum AudioClientShareMode { Shared, Exclusive }

    public class MMDevice : IDisposable
    {
        internal MMDevice(NAudioCore.MMDevice device) { Native = device; }

        internal NAudioCore.MMDevice Native { get; }
        public string DeviceID => Native.ID;
        public string FriendlyName => Native.FriendlyName;
        public DataFlow DataFlow => Native.DataFlow == NAudioCore.DataFlow.Capture ? DataFlow.Capture : DataFlow.Render;
        public override string ToString() => FriendlyName;
        public void Dispose() { }
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>, IDisposable
    {
        private readonly List<MMDevice> _devices;
        internal MMDeviceCollection(IEnumerable<MMDevice> devices) { _devices = devices.ToList(); }

        public int Count => _devices.Count;
        public MMDevice this[int index] => _devices[index];
        public IEnumerator<MMDevice> GetEnumerator() => _devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public static MMDeviceCollection EnumerateDevices(DataFlow dataFlow, DeviceState stateMask)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                return enumerator.EnumAudioEndpoints(dataFlow, stateMask);
        }

        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            try
            {
                return new MMDeviceCollection(new NAudioCore.MMDeviceEnumerator()
                    .EnumerateAudioEndPoints((NAudioCore.DataFlow)(int)dataFlow, (NAudioCore.DeviceState)(int)stateMask)
                    .Select(d => new MMDevice(d)));
            }
            catch (Exception)
            {
                // No Windows audio stack: no device.
                return new MMDeviceCollection(Enumerable.Empty<MMDevice>());
            }
        }

        public MMDevice GetDevice(string id)
        {
            return new MMDevice(new NAudioCore.MMDeviceEnumerator().GetDevice(id));
        }

        public void Dispose() { }
    }

    public class AudioMeterInformation
    {
        private readonly NAudioCore.AudioMeterInformation _meter;
        private AudioMeterInformation(NAudioCore.AudioMeterInformation meter) { _meter = meter; }

        public static AudioMeterInformation FromDevice(MMDevice device) => new AudioMeterInformation(device.Native.AudioMeterInformation);
        public float PeakValue => _meter.MasterPeakValue;
        public int MeteringChannelCount => _meter.PeakValues.Count;
        public float[] GetChannelsPeakValues() => Enumerable.Range(0, _meter.PeakValues.Count).Select(i => _meter.PeakValues[i]).ToArray();
    }
}

namespace CSCore.SoundIn
{
    public class DataAvailableEventArgs : EventArgs
    {
        public DataAvailableEventArgs(byte[] data, int offset, int byteCount, WaveFormat format)
        {
            Data = data;
            Offset = offset;
            ByteCount = byteCount;
            Format = format;
        }

        public byte[] Data { get; }
        public int Offset { get; }
        public int ByteCount { get; }
        public WaveFormat Format { get; }
    }

    public interface ISoundIn : IDisposable
    {
        WaveFormat WaveFormat { get; }
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        void Initialize();
        void Start();
        void Stop();
    }

    public class WasapiCapture : ISoundIn
    {
        private readonly int _latency;
        private NAudioCore.WasapiCapture _capture;

        public WasapiCapture() : this(true, AudioClientShareMode.Shared, 100) { }

        public WasapiCapture(bool eventSync, AudioClientShareMode shareMode, int latency) { _latency = latency; }

        public MMDevice Device { get; set; }
        public WaveFormat WaveFormat { get; private set; }
        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        public void Initialize()
        {
            NAudioCore.MMDevice device = Device?.Native
                ?? new NAudioCore.MMDeviceEnumerator().GetDefaultAudioEndpoint(NAudioCore.DataFlow.Capture, NAudioCore.Role.Console);
            _capture = new NAudioCore.WasapiCapture(device, false, _latency);
            WaveFormat = WaveFormat.FromNAudio(_capture.WaveFormat);
            _capture.DataAvailable += (s, e) => DataAvailable?.Invoke(this, new DataAvailableEventArgs(e.Buffer, 0, e.BytesRecorded, WaveFormat));
        }

        public void Start() => _capture.StartRecording();
        public void Stop() => _capture?.StopRecording();
        public void Dispose() { _capture?.Dispose(); _capture = null; }
    }
}

namespace CSCore.Streams
{
    using CSCore.SoundIn;

    /// <summary>Buffers what a capture delivers; reads return what has arrived (or zeros, with FillWithZeros).</summary>
    public class SoundInSource : IWaveSource
    {
        private readonly ISoundIn _soundIn;
        private readonly Queue<byte> _buffer = new Queue<byte>();

        public SoundInSource(ISoundIn soundIn)
        {
            _soundIn = soundIn;
            _soundIn.DataAvailable += (s, e) =>
            {
                lock (_buffer)
                    for (int i = 0; i < e.ByteCount; i++)
                        _buffer.Enqueue(e.Data[e.Offset + i]);
                DataAvailable?.Invoke(this, e);
            };
        }

        public bool FillWithZeros { get; set; }
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public WaveFormat WaveFormat => _soundIn.WaveFormat;
        public long Position { get { return 0; } set { } }
        public long Length => 0;

        public int Read(byte[] buffer, int offset, int count)
        {
            count -= count % WaveFormat.BlockAlign;
            lock (_buffer)
            {
                int read = Math.Min(count, _buffer.Count - _buffer.Count % WaveFormat.BlockAlign);
                for (int i = 0; i < read; i++)
                    buffer[offset + i] = _buffer.Dequeue();
                if (!FillWithZeros)
                    return read;
                Array.Clear(buffer, offset + read, count - read);
                return count;
            }
        }

        public void Dispose() { }
    }
}

namespace CSCore.SoundOut
{
    public enum PlaybackState { Stopped, Playing, Paused }

    public class PlaybackStoppedEventArgs : EventArgs
    {
        public PlaybackStoppedEventArgs(Exception exception = null) { Exception = exception; }
        public Exception Exception { get; }
        public bool HasError => Exception != null;
    }

    public interface ISoundOut : IDisposable
    {
        PlaybackState PlaybackState { get; }
        float Volume { get; set; }
        event EventHandler<PlaybackStoppedEventArgs> Stopped;
        void Initialize(IWaveSource source);
        void Play();
        void Pause();
        void Resume();
        void Stop();
    }

    public class WasapiOut : ISoundOut
    {
        private NAudio.Wave.WasapiOut _player;

        public MMDevice Device { get; set; }
        public event EventHandler<PlaybackStoppedEventArgs> Stopped;

        public PlaybackState PlaybackState => _player == null ? PlaybackState.Stopped : (PlaybackState)(int)_player.PlaybackState;
        // The stream's volume (as CSCore's), not the device's master volume (NAudio's WasapiOut.Volume).
        public float Volume
        {
            get { return _player?.AudioStreamVolume.GetChannelVolume(0) ?? 1f; }
            set { if (_player != null) _player.AudioStreamVolume.SetAllVolumes(Enumerable.Repeat(value, _player.AudioStreamVolume.ChannelCount).ToArray()); }
        }

        public void Initialize(IWaveSource source)
        {
            _player = Device == null
                ? new NAudio.Wave.WasapiOut()
                : new NAudio.Wave.WasapiOut(Device.Native, NAudioCore.AudioClientShareMode.Shared, true, 100);
            _player.PlaybackStopped += (s, e) => Stopped?.Invoke(this, new PlaybackStoppedEventArgs(e.Exception));
            _player.Init(new WaveSourceProvider(source));
        }

        public void Play() => _player.Play();
        public void Pause() => _player.Pause();
        public void Resume() => _player.Play();
        public void Stop() => _player?.Stop();
        public void Dispose() { _player?.Dispose(); _player = null; }
    }
}

namespace CSCore.MediaFoundation
{
    public class MFMediaType
    {
        public int SampleRate { get; internal set; }
        public int Channels { get; internal set; }
    }

    /// <summary>Collects the written PCM in a temporary WAV file and encodes it with Media Foundation on Dispose.</summary>
    public class MediaFoundationEncoder : IDisposable
    {
        private readonly string _targetFilename;
        private readonly int _bitRate;
        private readonly string _tempFile = Path.GetTempFileName();
        private WaveFileWriter _writer;

        private MediaFoundationEncoder(WaveFormat format, string targetFilename, int bitRate)
        {
            _targetFilename = targetFilename;
            _bitRate = bitRate;
            _writer = new WaveFileWriter(_tempFile, format.ToNAudio());
        }

        public static MFMediaType[] GetEncoderMediaTypes(Guid audioSubType)
        {
            NAudio.MediaFoundation.MediaFoundationApi.Startup();
            return NAudio.Wave.MediaFoundationEncoder.GetOutputMediaTypes(audioSubType)
                .Select(t => new MFMediaType { SampleRate = t.SampleRate, Channels = t.ChannelCount }).ToArray();
        }

        public static MediaFoundationEncoder CreateMP3Encoder(WaveFormat sourceFormat, string targetFilename, int bitRate) =>
            new MediaFoundationEncoder(sourceFormat, targetFilename, bitRate);

        public void Write(byte[] buffer, int offset, int count) => _writer.Write(buffer, offset, count);

        public void Dispose()
        {
            if (_writer == null)
                return;
            _writer.Dispose();
            _writer = null;
            using (WaveFileReader reader = new WaveFileReader(_tempFile))
                NAudio.Wave.MediaFoundationEncoder.EncodeToMp3(reader, _targetFilename, _bitRate);
            File.Delete(_tempFile);
        }
    }
}
