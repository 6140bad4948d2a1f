// Stand-in for NAudio.Lame's LameMP3FileWriter (package not served): the PCM written to it is kept in a
// temporary WAV file and encoded to MP3 by NAudio's MediaFoundationEncoder when it is disposed.
using System;
using System.IO;
using NAudio.Wave;

namespace NAudio.Lame
{
    public enum LAMEPreset { V1 = 1 }

    public class LameMP3FileWriter : Stream
    {
        private readonly string _outFileName;
        private readonly string _tempFile = Path.GetTempFileName();
        private WaveFileWriter _writer;

        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality)
        {
            _outFileName = outFileName;
            _writer = new WaveFileWriter(_tempFile, format);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _writer?.Length ?? 0;
        public override long Position { get { return Length; } set { throw new NotSupportedException(); } }
        public override void Flush() => _writer?.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => _writer.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing && _writer != null)
            {
                _writer.Dispose();
                _writer = null;
                using (WaveFileReader reader = new WaveFileReader(_tempFile))
                    MediaFoundationEncoder.EncodeToMp3(reader, _outFileName);
                File.Delete(_tempFile);
            }
            base.Dispose(disposing);
        }
    }
}
