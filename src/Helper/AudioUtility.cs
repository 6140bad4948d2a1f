/*
 * Edits audio files on disk with NAudio: trimming leading silence, joining WAV files and fading in
 * the start. Each method opens its own reader, writes a randomly named .wav beside the source,
 * then either replaces the source with it or returns its path. A sample counts as sound when its
 * absolute float value exceeds 0.02, and byte offsets assume the four bytes per float sample that
 * AudioFileReader delivers.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Collections.Generic;
using System.IO;

namespace MusicApp.Helper
{
    public static class AudioUtility
    {
        /// <summary>
        /// Returns true only after rewriting the file to begin at the first loud sample; a missing
        /// file, an all-silent file, or one whose very first sample is loud returns false and is
        /// left as it was.
        /// </summary>
        public static bool TrimSilenceFromStart(string filePath)
        {
            if (!File.Exists(filePath)) return false;

            string tempPath = Path.Combine(Path.GetDirectoryName(filePath), Guid.NewGuid() + ".wav");
            float silenceThreshold = 0.02f;

            using (var reader = new AudioFileReader(filePath))
            {
                float[] buffer = new float[reader.WaveFormat.SampleRate];
                int samplesRead;
                long skipOffset = -1;
                bool found = false;

                while (!found && (samplesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < samplesRead; i++)
                    {
                        if (Math.Abs(buffer[i]) > silenceThreshold)
                        {
                            // Position is past the whole read, so stepping back (samplesRead - i)
                            // floats lands on sample i; at 44100 Hz a first read of 44100 samples
                            // ends at byte 176400, and i = 1000 gives 176400 - 43100 * 4 = 4000.
                            skipOffset = reader.Position - ((samplesRead - i) * 4);
                            found = true;
                            break;
                        }
                    }
                }

                if (skipOffset > 0)
                {
                    reader.Position = skipOffset;

                    using (var writer = new WaveFileWriter(tempPath, reader.WaveFormat))
                    {
                        byte[] remainingBuffer = new byte[reader.WaveFormat.AverageBytesPerSecond];
                        while ((samplesRead = reader.Read(remainingBuffer, 0, remainingBuffer.Length)) > 0)
                        {
                            writer.Write(remainingBuffer, 0, samplesRead);
                        }
                    }
                }
                else
                {
                    return false; // No trimming needed or possible
                }
            }

            File.Delete(filePath);
            File.Move(tempPath, filePath);

            return true;
        }



        /// <summary>
        /// Leaves the source untouched and returns the path of a new trimmed WAV, or sourceFilePath
        /// itself when the file is missing, is silent, or its first loud sample rounds to offset 0;
        /// comparing the result with the input tells callers whether a temp file exists.
        /// </summary>
        public static string CreateTrimmedVersion(string sourceFilePath)
        {
            if (!File.Exists(sourceFilePath)) return sourceFilePath;

            var sourceDir = Path.GetDirectoryName(sourceFilePath);
            var tempFilePath = Path.Combine(sourceDir, Guid.NewGuid() + ".wav");

            using (var audioFile = new AudioFileReader(sourceFilePath))
            {
                float[] initialBuffer = new float[audioFile.WaveFormat.SampleRate]; // 1 second of audio
                long trimSampleOffset = -1;
                bool found = false;
                int samplesRead;

                while (!found && (samplesRead = audioFile.Read(initialBuffer, 0, initialBuffer.Length)) > 0)
                {
                    for (int i = 0; i < samplesRead; i++)
                    {
                        if (Math.Abs(initialBuffer[i]) > 0.02f) // Detect non-silence threshold
                        {
                            // Byte start of this read plus i floats: with stereo float audio and a
                            // loud sample at i = 1001 in the first read, this is 4004.
                            trimSampleOffset = audioFile.Position - (samplesRead * 4L) + (i * 4);
                            // Rounding down to a whole frame keeps the channels in order after the
                            // seek; with BlockAlign 8, 4004 becomes 4000.
                            trimSampleOffset -= trimSampleOffset % audioFile.WaveFormat.BlockAlign; // Align to block boundary
                            found = true;
                            break;
                        }
                    }
                }

                if (trimSampleOffset <= 0) // No significant audio found
                {
                    File.Delete(tempFilePath); // Cleanup temp file if no audio found
                    return sourceFilePath;
                }

                audioFile.Position = trimSampleOffset;

                WaveFileWriter.CreateWaveFile(tempFilePath, audioFile);
            }

            return tempFilePath;
        }
        /// <summary>
        /// Appends each existing WAV file's data in order. The first existing file fixes the output
        /// format; missing paths and files whose WaveFormat differs are skipped, and if none exist
        /// no destination file is created.
        /// </summary>
        public static void MergeAudioFiles(IEnumerable<string> sourceFiles, string destinationFile)
        {
            byte[] buffer = new byte[1024 * 16];
            WaveFileWriter waveFileWriter = null;

            try
            {
                foreach (string sourceFile in sourceFiles)
                {
                    if (!File.Exists(sourceFile)) continue;

                    using (var reader = new WaveFileReader(sourceFile))
                    {
                        if (waveFileWriter == null)
                        {
                            waveFileWriter = new WaveFileWriter(destinationFile, reader.WaveFormat);
                        }
                        else if (!reader.WaveFormat.Equals(waveFileWriter.WaveFormat))
                        {
                            continue;
                        }

                        int bytesRead;
                        while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.Write(buffer, 0, bytesRead);
                        }
                    }
                }
            }
            finally
            {
                // Disposing finalizes the WAV header with the written length, and runs even if a
                // read throws partway.
                waveFileWriter?.Dispose();
            }
        }

        /// <summary>
        /// To remove Naudio clipping sound need to use this fade In 
        /// </summary>
        public static void ApplyFadeIn(string filePath, int fadeInDurationMs)
        {
            if (!File.Exists(filePath) || fadeInDurationMs <= 0) return;

            string tempFile = Path.Combine(Path.GetDirectoryName(filePath), Guid.NewGuid() + ".wav");

            using (var audioFile = new AudioFileReader(filePath))
            {
                // Passing true starts the provider silent, and BeginFadeIn then ramps the gain up
                // from zero over fadeInDurationMs.
                var fadeInProvider = new FadeInOutSampleProvider(audioFile, true);
                fadeInProvider.BeginFadeIn(fadeInDurationMs);
                // CreateWaveFile16 converts the float samples to 16-bit PCM, so the replaced file
                // is 16-bit whatever its source format was.
                WaveFileWriter.CreateWaveFile16(tempFile, fadeInProvider);
            }

            File.Delete(filePath);
            File.Move(tempFile, filePath);
        }
    }
}
