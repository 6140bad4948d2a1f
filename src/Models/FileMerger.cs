/*
 * Two static audio helpers, each returning false instead of throwing. ConcatenateMp3Files joins
 * MP3 files byte for byte into one output. ConvertWaveToMp3 decodes a file through CSCore and
 * encodes it to MP3 with Media Foundation, resampling first when no encoder media type matches the
 * source.
 */
using CSCore;
using CSCore.Codecs;
using CSCore.MediaFoundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MusicApp.Models
{
    class FileMerger
    {
        public static bool ConcatenateMp3Files(List<string> inputFilesToMerge, string outputFilePath)
        {
            Boolean res = false;
            try
            {
                // File.Create overwrites any existing output file.
                using (Stream output = File.Create(outputFilePath))
                {
                    // Files are appended in list order, and paths that do not exist are skipped
                    // without error.
                    foreach (string inputFilePath in inputFilesToMerge)
                        if (File.Exists(inputFilePath))
                        {
                            FileStream _FileStream = File.OpenRead(inputFilePath);
                            // The raw bytes are copied, so each file's headers and tags end up
                            // inside the output as they were.
                            _FileStream.CopyTo(output);
                            _FileStream.Flush();
                            _FileStream.Close();
                            _FileStream.Dispose();
                        }

                    output.Flush();
                    output.Close();
                    output.Dispose();

                    // True even when no input existed, in which case the output is an empty file.
                    res = true;
                }
            }
            catch (Exception e)
            {
            }

            return res;
        }

        public static bool ConvertWaveToMp3(string inputWaveFile, string outputFilePath)
        {
            try
            {
                // An empty list means no MP3 encoder is available through Media Foundation.
                var mp3SampleRates = MediaFoundationEncoder.GetEncoderMediaTypes(AudioSubTypes.MpegLayer3);
                if (!mp3SampleRates.Any())
                {
                    return false;
                }

                IWaveSource source;
                try
                {
                    source = CodecFactory.Instance.GetCodec(inputWaveFile);
                    // Resampling happens only when no offered type matches both the source's
                    // sample rate and its channel count.
                    if (mp3SampleRates.All(x => x.SampleRate != source.WaveFormat.SampleRate || x.Channels != source.WaveFormat.Channels))
                    {
                        // Takes the nearest rate among types with the same channel count; for a
                        // 22050 Hz source offered 32000, 44100 and 48000, the gaps are 9950, 22050
                        // and 25950, so 32000 wins. No type with the same channel count makes
                        // First throw, and false is returned.
                        var resamplingRate = mp3SampleRates.OrderBy(x => Math.Abs(source.WaveFormat.SampleRate - x.SampleRate)).First(x => x.Channels == source.WaveFormat.Channels).SampleRate;
                        source = source.ChangeSampleRate(resamplingRate);
                    }
                }
                catch (Exception e)
                {
                    return false;
                }

                using (source)
                using (var encoder = MediaFoundationEncoder.CreateMP3Encoder(source.WaveFormat, outputFilePath, 192000))
                {
                    // The buffer holds one second of source audio per read.
                    byte[] buffer = new byte[source.WaveFormat.BytesPerSecond];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        encoder.Write(buffer, 0, read);
                }
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }
}
