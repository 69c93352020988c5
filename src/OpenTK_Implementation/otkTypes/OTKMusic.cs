/*
 * Streams an Ogg Vorbis track through one OpenAL source, decoding it a quarter second at a time
 * into a ring of four buffers instead of holding the whole track. Play rewinds, fills and queues
 * every buffer and starts the source. Update must keep being called while playing: it unqueues the
 * buffers OpenAL has finished, refills and requeues them, and restarts the source after an
 * underrun. Fill is the only place that reads the decoder and the only place the Loop setting
 * takes effect. Dispose frees the OpenAL objects and the reader and calls mEngine.RemoveMusic.
 */
using System.IO;
using IxnoNix.Framework;
using NVorbis;
using OpenTK.Audio.OpenAL;

namespace OpenTK_Implementation.otkTypes
{
    public class OTKMusic : IMusic
    {
        private const int BUFFER_COUNT = 4;

        private readonly OTKAudioEngine mEngine;
        private VorbisReader mReader;
        private readonly ALFormat mFormat;
        private readonly float[] mReadBuffer;
        private int mSourceId;
        private int[] mBufferIds;

        private bool mPlaying = false;
        private bool mPaused = false;
        private bool mEndOfStream = false;

        private float mVolume = 1f;
        private float mPitch = 1f;
        private float mPan = 0f;
        private bool mLoop = false;

        internal OTKMusic(OTKAudioEngine aEngine, Stream aStream)
        {
            mEngine = aEngine;
            // With the true flag the reader closes aStream when it is disposed.
            mReader = new VorbisReader(aStream, true);
            mFormat = mReader.Channels == 1 ? ALFormat.Mono16 : ALFormat.Stereo16;
            // A quarter of a second per buffer
            mReadBuffer = new float[mReader.SampleRate / 4 * mReader.Channels];

            mSourceId = AL.GenSource();
            // For 44100 Hz stereo each buffer holds 11025 * 2 = 22050 interleaved samples, so the
            // four buffers queue about one second of sound.
            mBufferIds = AL.GenBuffers(BUFFER_COUNT);
            // A listener-relative source does not depend on where the listener is.
            AL.Source(mSourceId, ALSourceb.SourceRelative, true);
            OTKSoundInstance.SetPan(mSourceId, mPan);
        }

        #region Streaming
        internal void Update()
        {
            if (!mPlaying || mPaused)
                return;

            int lProcessed;
            AL.GetSource(mSourceId, ALGetSourcei.BuffersProcessed, out lProcessed);
            // Each processed buffer is refilled and requeued; one that gets no samples at the end
            // of the stream is left off the queue.
            while (lProcessed-- > 0)
            {
                int lBufferId = AL.SourceUnqueueBuffer(mSourceId);
                if (Fill(lBufferId))
                {
                    AL.SourceQueueBuffer(mSourceId, lBufferId);
                }
            }

            // The source stops by itself once every queued buffer has played; with buffers still
            // queued this was an underrun, with none left the track has ended.
            if (AL.GetSourceState(mSourceId) != ALSourceState.Playing)
            {
                int lQueued;
                AL.GetSource(mSourceId, ALGetSourcei.BuffersQueued, out lQueued);
                if (lQueued > 0)
                {
                    // Ran out of queued data before this update: go on
                    AL.SourcePlay(mSourceId);
                }
                else
                {
                    mPlaying = false;
                }
            }
        }

        private bool Fill(int aBufferId)
        {
            int lCount = 0;
            bool lRewound = false;
            // Reads until the buffer is full or the stream ends; when looping it rewinds to sample
            // 0 and keeps filling the same buffer, so the seam falls inside one buffer.
            while (!mEndOfStream && lCount < mReadBuffer.Length)
            {
                int lRead = mReader.ReadSamples(mReadBuffer, lCount, mReadBuffer.Length - lCount);
                if (lRead > 0)
                {
                    lCount += lRead;
                    lRewound = false;
                }
                else if (mLoop && !lRewound)
                {
                    // lRewound stops endless rewinding when a read straight after a rewind still
                    // returns nothing, as for a track with no samples.
                    mReader.SamplePosition = 0;
                    lRewound = true;
                }
                else
                {
                    mEndOfStream = true;
                }
            }

            // False tells callers not to queue this buffer.
            if (lCount == 0)
                return false;

            AL.BufferData(aBufferId, mFormat, OTKSound.ToPcm16(mReadBuffer, lCount), lCount * sizeof(short), mReader.SampleRate);
            return true;
        }
        #endregion

        #region IMusic
        public void Play()
        {
            // Stop detaches all queued buffers from the source so they can be filled again from
            // the start.
            Stop();

            if (mReader.SamplePosition != 0)
            {
                mReader.SamplePosition = 0;
            }
            mEndOfStream = false;
            foreach (int lBufferId in mBufferIds)
            {
                if (Fill(lBufferId))
                {
                    AL.SourceQueueBuffer(mSourceId, lBufferId);
                }
            }
            AL.SourcePlay(mSourceId);
            mPlaying = true;
        }

        public void Stop()
        {
            AL.SourceStop(mSourceId);
            // Setting the buffer to 0 on the stopped source empties its queue.
            AL.Source(mSourceId, ALSourcei.Buffer, 0);
            mPlaying = false;
            mPaused = false;
        }

        public void Pause()
        {
            if (mPlaying && !mPaused)
            {
                AL.SourcePause(mSourceId);
                mPaused = true;
            }
        }

        public void Resume()
        {
            if (mPaused)
            {
                AL.SourcePlay(mSourceId);
                mPaused = false;
            }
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
                OTKSoundInstance.SetPan(mSourceId, mPan);
            }
        }

        public bool Loop
        {
            get { return mLoop; }
            // Only read inside Fill, so a change applies to the next buffer filled.
            set { mLoop = value; }
        }

        public bool IsPlaying
        {
            get { return mPlaying && !mPaused; }
        }

        public IMusic GetBaseMusic()
        {
            return this;
        }

        public void Dispose()
        {
            // A null reader marks the music as already disposed, so a second call does nothing.
            if (mReader == null)
                return;

            Stop();
            AL.DeleteSource(mSourceId);
            AL.DeleteBuffers(mBufferIds);
            mReader.Dispose();
            mReader = null;
            mEngine.RemoveMusic(this);
        }
        #endregion
    }
}
