// Stand-in for the irrKlang sound library: a silent sound device with the members the game's
// sound player calls. It plays nothing, but counts how often each source was played and keeps
// each sound's state: paused, stopped, and finished once a sound that does not loop has played
// its length (read from the WAV header).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IrrKlang
{
    public class ISoundEngine
    {
        readonly Dictionary<string, ISoundSource> sources = new Dictionary<string, ISoundSource>();

        /// <summary>
        /// Gives the same source for a file already added, and none for a missing file.
        /// </summary>
        public ISoundSource AddSoundSourceFromFile(string fileName)
        {
            ISoundSource source;
            if (!sources.TryGetValue(fileName, out source))
            {
                if (!File.Exists(fileName)) return null;
                source = new ISoundSource(ReadLength(fileName));
                sources.Add(fileName, source);
            }
            return source;
        }

        public ISound Play2D(ISoundSource source, bool playLooped, bool startPaused, bool enableSoundEffects)
        {
            source.Plays++;
            return new ISound(source.Length, playLooped) { Paused = startPaused };
        }

        /// <summary>
        /// The data chunk's size divided by the format chunk's bytes per second.
        /// </summary>
        static TimeSpan ReadLength(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                reader.ReadBytes(12); // "RIFF", size, "WAVE"
                int bytesPerSecond = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (id == "data")
                        return TimeSpan.FromSeconds((double)size / bytesPerSecond);
                    byte[] chunk = reader.ReadBytes(size + size % 2);
                    if (id == "fmt ")
                        bytesPerSecond = BitConverter.ToInt32(chunk, 8);
                }
                throw new InvalidDataException(fileName + " holds no sound data.");
            }
        }
    }

    public class ISoundSource
    {
        internal readonly TimeSpan Length;
        internal int Plays;

        internal ISoundSource(TimeSpan length) { Length = length; }

        public float DefaultVolume { get; set; }
    }

    public class ISound
    {
        readonly Stopwatch played = new Stopwatch();
        readonly TimeSpan length;
        readonly bool looped;
        bool stopped;

        internal ISound(TimeSpan length, bool looped)
        {
            this.length = length;
            this.looped = looped;
            PlaybackSpeed = 1;
        }

        public float Pan { get; set; }
        public float PlaybackSpeed { get; set; }

        /// <summary>
        /// Only unpaused time counts toward the sound's length.
        /// </summary>
        public bool Paused
        {
            get { return !played.IsRunning; }
            set { if (value) played.Stop(); else if (!stopped) played.Start(); }
        }

        public bool Finished { get { return stopped || (!looped && played.Elapsed >= length); } }

        public void Stop()
        {
            stopped = true;
            played.Stop();
        }
    }
}
