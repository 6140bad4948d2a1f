using System;
using CSCore;
using CSCore.Codecs;
using CSCore.CoreAudioAPI;
using CSCore.SoundOut;

namespace MusicApp.Models
{
    /// <summary>
    /// Plays one audio file on an output device. A null device plays on the default one.
    /// </summary>
    public class MusicPlayer : IDisposable
    {
        private ISoundOut _soundOut;
        private IWaveSource _waveSource;

        /// <summary>
        /// Raised when playback stops, whether the file ended, Stop was called or playback failed.
        /// It is the player's own event, so a handler added after Open is called too.
        /// </summary>
        public event EventHandler<PlaybackStoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState => _soundOut != null ? _soundOut.PlaybackState : PlaybackState.Stopped;

        public bool IsOpen => _soundOut != null && _waveSource != null;

        public TimeSpan Position
        {
            get { return _waveSource != null ? TimeSpan.FromSeconds((double)_waveSource.Position / _waveSource.WaveFormat.BytesPerSecond) : TimeSpan.Zero; }
            set
            {
                if (_waveSource == null)
                    return;
                long bytes = (long)(value.TotalSeconds * _waveSource.WaveFormat.BytesPerSecond);
                _waveSource.Position = bytes - bytes % _waveSource.WaveFormat.BlockAlign;
            }
        }

        public TimeSpan Length => _waveSource != null ? TimeSpan.FromSeconds((double)_waveSource.Length / _waveSource.WaveFormat.BytesPerSecond) : TimeSpan.Zero;

        /// <summary>
        /// Volume from 0 to 100.
        /// </summary>
        public int Volume
        {
            get { return _soundOut != null ? (int)Math.Round(_soundOut.Volume * 100) : 100; }
            set
            {
                if (_soundOut != null)
                    _soundOut.Volume = Math.Min(100, Math.Max(0, value)) / 100f;
            }
        }

        public void Open(string filename, MMDevice device)
        {
            CleanupPlayback();

            _waveSource = CodecFactory.Instance.GetCodec(filename);
            _soundOut = new WasapiOut { Device = device };
            _soundOut.Stopped += (s, e) => PlaybackStopped?.Invoke(this, e);
            _soundOut.Initialize(_waveSource);
        }

        public void Play()
        {
            if (_soundOut != null)
                _soundOut.Play();
        }

        public void Pause()
        {
            if (_soundOut != null)
                _soundOut.Pause();
        }

        public void Resume()
        {
            if (_soundOut != null)
                _soundOut.Resume();
        }

        public void Stop()
        {
            if (_soundOut != null)
                _soundOut.Stop();
        }

        public void CleanupPlayback()
        {
            if (_soundOut != null)
            {
                _soundOut.Dispose();
                _soundOut = null;
            }
            if (_waveSource != null)
            {
                _waveSource.Dispose();
                _waveSource = null;
            }
        }

        public void Dispose()
        {
            CleanupPlayback();
        }
    }
}
