/*
 * Playback controls shared by music and sound instances: start, stop, volume, pitch, pan, looping,
 * playing state.
 */
using System;

namespace IxnoNix.Framework
{
    public interface IAudioPlayback : IDisposable
    {
        void Play();
        void Stop();

        float Volume { get; set; }
        float Pitch { get; set; }
        float Pan { get; set; }
        bool Loop { get; set; }

        bool IsPlaying { get; }
    }
}
