/*
 * Sound effect contract: creates instances, plays with volume, position, pitch and loop, stops,
 * exposes a playback.
 */
using System;

namespace IxnoNix.Framework
{
    public interface ISound : IDisposable
    {
        ISoundInstance CreateInstance();

        void Play(float aVolume, float aPosition, float aPitch, bool aLoop);
        void Stop();

        ISound GetBaseSound();

        IAudioPlayback Inst { get; }
    }
}
