// Stand-in for Plugin.SimpleAudioPlayer: only the members TrainingProgramPRO calls; it loads the clip but makes no sound.
using System;
using System.Diagnostics;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        /// <summary>One player shared by every page.</summary>
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }

    /// <summary>
    /// Keeps the loaded clip's bytes and plays it silently: IsPlaying stays true for the clip's
    /// length (read from its first MP3 frame), or until Pause/Stop when the length is unknown.
    /// </summary>
    public sealed class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        readonly object gate = new object();
        readonly Stopwatch clock = new Stopwatch();
        byte[] clip;
        TimeSpan duration;
        TimeSpan position;

        public bool IsLoaded
        {
            get { lock (gate) return clip != null; }
        }

        public bool IsPlaying
        {
            get
            {
                lock (gate)
                {
                    if (clock.IsRunning && duration > TimeSpan.Zero && position + clock.Elapsed >= duration)
                    {
                        clock.Reset();
                        position = TimeSpan.Zero;
                    }
                    return clock.IsRunning;
                }
            }
        }

        public bool Load(Stream audioStream)
        {
            byte[] bytes = null;
            if (audioStream != null)
            {
                using var copy = new MemoryStream();
                audioStream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            lock (gate)
            {
                clock.Reset();
                position = TimeSpan.Zero;
                clip = bytes != null && bytes.Length > 0 ? bytes : null;
                duration = clip != null ? Mp3Length.Of(clip) : TimeSpan.Zero;
                return clip != null;
            }
        }

        public void Play()
        {
            lock (gate)
            {
                if (clip == null || clock.IsRunning)
                    return;
                if (duration > TimeSpan.Zero && position >= duration)
                    position = TimeSpan.Zero;
                clock.Restart();
            }
        }

        public void Pause()
        {
            lock (gate)
            {
                if (!clock.IsRunning)
                    return;
                position += clock.Elapsed;
                clock.Reset();
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                clock.Reset();
                position = TimeSpan.Zero;
            }
        }
    }
}
