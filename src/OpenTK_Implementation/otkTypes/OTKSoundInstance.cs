/*
 * Wraps one OpenAL source bound to the given buffer. Setters store each value and push it to the
 * source at once, while IsPlaying asks OpenAL each time it is read. Pan places the source around
 * the listener, and Dispose stops and deletes the source.
 */
using System;
using IxnoNix.Framework;
using OpenTK.Audio.OpenAL;

namespace OpenTK_Implementation.otkTypes
{
    public class OTKSoundInstance : ISoundInstance
    {
        private int mSourceId;
        private float mVolume = 1f;
        private float mPitch = 1f;
        private float mPan = 0f;
        private bool mLoop = false;

        internal OTKSoundInstance(int aBufferId)
        {
            mSourceId = AL.GenSource();
            AL.Source(mSourceId, ALSourcei.Buffer, aBufferId);
            // The source is positioned relative to the listener, so the position set by SetPan
            // stays the same however the listener moves.
            AL.Source(mSourceId, ALSourceb.SourceRelative, true);
            Pan = 0f;
        }

        /// <summary>
        /// Puts the source on a unit half circle: pan 0 gives (0, 0, -1), straight ahead, and pan
        /// -0.6 gives (-0.6, 0, -0.8); the distance stays 1, so panning never changes attenuation.
        /// </summary>
        internal static void SetPan(int aSourceId, float aPan)
        {
            // A mono source placed on a half circle in front of the listener
            aPan = Math.Max(-1f, Math.Min(1f, aPan));
            // The clamp keeps 1 - aPan² from going negative, so Sqrt never returns NaN.
            AL.Source(aSourceId, ALSource3f.Position, aPan, 0f, -(float)Math.Sqrt(1f - aPan * aPan));
        }

        public void Play()
        {
            AL.SourcePlay(mSourceId);
        }

        public void Stop()
        {
            AL.SourceStop(mSourceId);
        }

        public float Volume
        {
            get { return mVolume; }
            set
            {
                mVolume = value;
                AL.Source(mSourceId, ALSourcef.Gain, mVolume);
            }
        }

        public float Pitch
        {
            get { return mPitch; }
            set
            {
                mPitch = value;
                AL.Source(mSourceId, ALSourcef.Pitch, mPitch);
            }
        }

        public float Pan
        {
            get { return mPan; }
            set
            {
                mPan = value;
                SetPan(mSourceId, mPan);
            }
        }

        public bool Loop
        {
            get { return mLoop; }
            set
            {
                mLoop = value;
                AL.Source(mSourceId, ALSourceb.Looping, mLoop);
            }
        }

        public bool IsPlaying
        {
            get { return AL.GetSourceState(mSourceId) == ALSourceState.Playing; }
        }

        public void Dispose()
        {
            // Zeroing the id makes a repeated Dispose do nothing.
            if (mSourceId != 0)
            {
                AL.SourceStop(mSourceId);
                AL.DeleteSource(mSourceId);
                mSourceId = 0;
            }
        }
    }
}
