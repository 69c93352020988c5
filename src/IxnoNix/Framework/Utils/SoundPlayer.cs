/*
 * Plays sound effects on a bounded set of instances, either right away or from a queue of delayed
 * play and stop requests, and scales each one by a global volume. Update drives everything: it
 * frees finished instances, counts down the queued requests and fires them, then reapplies the
 * volume. Play and PlaySingle share mStartedThisUpdate, so a sound starts only once per update.
 * Tags group instances so they can be stopped or replaced together. One shared player lives behind
 * Initialize, Inst and Deinitialize.
 */
using System;
using System.Collections.Generic;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// Plays sound effects on a limited number of instances: now or after a delay, under a tag that can stop
    /// them, scaled by a global volume. In fake mode every request is ignored.
    /// </summary>
    public class SoundPlayer : IUpdateable, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Keeps the caller's volume before global scaling, so Update can reapply it when Volume
        /// changes; a null tag marks an untagged sound.
        /// </summary>
        private class PlayingSound
        {
            public ISoundInstance instance;
            public float volume;
            public string tag;
        }

        /// <summary>
        /// A stop request fills in only delay, tag and stop; the sound and its settings are left
        /// unset.
        /// </summary>
        private class Request
        {
            public float delay;
            public Sound sound;
            public float volume;
            public float pitch;
            public float pan;
            public string tag;
            public bool stop;
        }

        private readonly int mMaxInstances;
        private readonly List<PlayingSound> mPlaying = new List<PlayingSound>();
        private readonly List<Request> mRequests = new List<Request>();
        /// <summary>
        /// Sounds started since the last Update; it is emptied at the start of each Update.
        /// </summary>
        private readonly List<Sound> mStartedThisUpdate = new List<Sound>();
        private float mVolume = 1.0f;

        private static SoundPlayer mInstance;

        #endregion

        public SoundPlayer(int aMaxInstances)
        {
            mMaxInstances = aMaxInstances;
        }

        #region Properties

        public bool FakeMode { get; set; }

        public float Volume
        {
            get { return mVolume; }
            // Sounds already playing get the new value at the next Update; sounds started later
            // get it at once.
            set { mVolume = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Plays a sound now, once per update however many times it is asked for; a tagged sound replaces the
        /// one playing under the same tag.
        /// </summary>
        public void PlaySingle(Sound aSound, float aVolume, float aPitch, float aPan, string aTag)
        {
            // Contains uses the sound's own equality, and sounds started from the request queue
            // count too.
            if (FakeMode || mStartedThisUpdate.Contains(aSound))
                return;

            // A null tag stops nothing here, so untagged sounds are never replaced.
            if (aTag != null)
                StopPlaying(aTag);

            Play(aSound, aVolume, aPitch, aPan, aTag);
        }

        public void RequestPlay(float aDelay, Sound aSound, float aVolume, float aPitch, float aPan, string aTag)
        {
            if (FakeMode)
                return;

            // Update counts the delay down, so a delay of 0 or less plays at the next Update; the
            // once-per-update filter is not applied to queued plays.
            mRequests.Add(new Request() { delay = aDelay, sound = aSound, volume = aVolume, pitch = aPitch, pan = aPan, tag = aTag });
        }

        public void RequestStop(float aDelay, string aTag)
        {
            // Unlike RequestPlay, this is queued even in fake mode.
            mRequests.Add(new Request() { delay = aDelay, tag = aTag, stop = true });
        }

        /// <summary>
        /// Stops the sounds playing under a tag and drops the requests to play more of them.
        /// </summary>
        public void StopTag(string aTag)
        {
            StopPlaying(aTag);
            // Pending stop requests for the tag are kept.
            mRequests.RemoveAll(r => !r.stop && r.tag == aTag);
        }

        public void Update(float aDeltaTime)
        {
            // Clearing first limits the duplicate filter to a single update.
            mStartedThisUpdate.Clear();

            // Going backwards lets RemoveAt run without skipping the entry that slides into the
            // freed index.
            for (int i = mPlaying.Count - 1; i >= 0; i--)
            {
                if (!mPlaying[i].instance.IsPlaying)
                {
                    mPlaying[i].instance.Dispose();
                    mPlaying.RemoveAt(i);
                }
            }

            for (int i = 0; i < mRequests.Count; i++)
            {
                Request lRequest = mRequests[i];
                // With a delay of 0.5 and deltas of 0.3, 0.2 remains after the first Update and
                // -0.1 after the second, so the request fires then; any overshoot is dropped.
                lRequest.delay -= aDeltaTime;
                if (lRequest.delay > 0)
                    continue;

                // The decrement keeps i on the element that moves into this slot.
                mRequests.RemoveAt(i--);
                // A stop request with a null tag stops every untagged sound, because null equals
                // null in the tag test.
                if (lRequest.stop)
                    StopPlaying(lRequest.tag);
                else if (!FakeMode)
                    Play(lRequest.sound, lRequest.volume, lRequest.pitch, lRequest.pan, lRequest.tag);
            }

            foreach (PlayingSound lPlaying in mPlaying)
            {
                lPlaying.instance.Volume = lPlaying.volume * mVolume;
            }
        }

        private void Play(Sound aSound, float aVolume, float aPitch, float aPan, string aTag)
        {
            // When full, the oldest entry is stopped and evicted; it is at index 0 because Add
            // appends.
            if (mPlaying.Count >= mMaxInstances)
            {
                mPlaying[0].instance.Stop();
                mPlaying[0].instance.Dispose();
                mPlaying.RemoveAt(0);
            }

            ISoundInstance lInstance = aSound.CreateInstance();
            lInstance.Volume = aVolume * mVolume;
            lInstance.Pitch = aPitch;
            lInstance.Pan = aPan;
            // Instances never loop, so each one ends by itself and Update can free it.
            lInstance.Loop = false;
            lInstance.Play();

            mPlaying.Add(new PlayingSound() { instance = lInstance, volume = aVolume, tag = aTag });
            mStartedThisUpdate.Add(aSound);
        }

        private void StopPlaying(string aTag)
        {
            // String == matches tags by value, and a null tag matches every untagged entry.
            for (int i = mPlaying.Count - 1; i >= 0; i--)
            {
                if (mPlaying[i].tag != aTag)
                    continue;

                mPlaying[i].instance.Stop();
                mPlaying[i].instance.Dispose();
                mPlaying.RemoveAt(i);
            }
        }

        public void Dispose()
        {
            // Pending requests are dropped along with the playing instances.
            foreach (PlayingSound lPlaying in mPlaying)
            {
                lPlaying.instance.Stop();
                lPlaying.instance.Dispose();
            }
            mPlaying.Clear();
            mRequests.Clear();
        }

        #endregion

        #region Static

        /// <summary>
        /// Null before Initialize and after Deinitialize.
        /// </summary>
        public static SoundPlayer Inst { get { return mInstance; } }

        public static void Initialize(int aMaxInstances)
        {
            if (mInstance != null)
                throw new Exception("The SoundPlayer already has been Initialized.");
            mInstance = new SoundPlayer(aMaxInstances);
        }

        public static void Deinitialize()
        {
            mInstance.Dispose();
            mInstance = null;
        }

        #endregion
    }
}
