// Stand-in for Android's AudioTrack (a sound device), which can't be had here: Play() starts the
// file audio.pcm in the current folder afresh and Write appends the samples to it as raw 16-bit
// little-endian mono PCM, at once, with no pacing to real time; Release() closes it. Not Android
// itself.
using System;
using System.IO;

namespace Android.Media
{
    public enum ChannelOut
    {
        Mono = 4,
    }

    public enum ChannelConfiguration
    {
        Mono = 2,
    }

    public enum Encoding
    {
        Pcm16bit = 2,
    }

    public enum Stream
    {
        Music = 3,
    }

    public enum AudioTrackMode
    {
        Stream = 1,
    }

    public class AudioTrack
    {
        private const string OutputFile = "audio.pcm";

        private const int ErrorInvalidOperation = -3;

        private readonly object gate = new object();
        private FileStream output;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelConfiguration channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
        }

        // A tenth of a second of sound in bytes: mono 16-bit is the only format here.
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 10 * sizeof(short);
        }

        // A fresh file each time: a track that is still writing keeps its own, now unlinked one.
        public void Play()
        {
            lock (gate)
            {
                File.Delete(OutputFile);
                output = new FileStream(OutputFile, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            }
        }

        // Closes the file; a later Write, as from a render thread that has not yet seen its
        // cancellation, gets an error code.
        public void Release()
        {
            lock (gate)
            {
                output?.Dispose();
                output = null;
            }
        }

        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            var bytes = new byte[sizeInShorts * sizeof(short)];
            for (int i = 0; i < sizeInShorts; i++)
            {
                short sample = audioData[offsetInShorts + i];
                bytes[2 * i] = (byte)sample;
                bytes[2 * i + 1] = (byte)(sample >> 8);
            }
            lock (gate)
            {
                if (output == null)
                {
                    return ErrorInvalidOperation;
                }
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
            return sizeInShorts;
        }
    }
}
