/*
 * Asset wrapping a sound created through App.Audio on load; most members check IsLoaded first and
 * throw NullReferenceException while the sound is not loaded.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework {
    public class Sound : Asset,ISound {
        ISound mBaseSound;
        String mPath = "";

        public Sound(string aFilePath) {
            mPath = aFilePath;
            Info = "CreatedFromFile: " + mPath;
        }

        public ISoundInstance CreateInstance() {
            AssertLoaded();
            return mBaseSound.CreateInstance();
        }

        /// <summary>
        /// The Play overloads fill missing arguments with volume 1, second argument 0, pitch 1 and
        /// no looping.
        /// </summary>
        public void Play() {
            AssertLoaded();
            mBaseSound.Play(1, 0, 1, false);
        }

        public void Play(float aVolume) {
            AssertLoaded();
            mBaseSound.Play(aVolume, 0, 1, false);
        }
        
        public void Play(float aVolume, float aPosition) {
            AssertLoaded();
            mBaseSound.Play(aVolume, aPosition, 1, false);
        }

        public void Play(float aVolume, float aPosition, float aPitch) {
            AssertLoaded();
            mBaseSound.Play(aVolume, aPosition, aPitch, false);
        }

        public void Play(float aVolume, float aPosition, float aPitch, bool aLoop) {
            AssertLoaded();
            mBaseSound.Play(aVolume, aPosition, aPitch, aLoop);
        }

        public void Stop() {
            AssertLoaded();
            mBaseSound.Stop();
        }

        public ISound GetBaseSound() {
            AssertLoaded();
            return mBaseSound;
        }

        protected override void OnLoad() {
            mBaseSound = App.Audio.CreateSound(mPath);
        }
        /// <summary>
        /// Disposes the wrapped sound but keeps the reference.
        /// </summary>
        protected override void OnDispose() {
            mBaseSound.Dispose();
        }

        /// <summary>
        /// Relies on the IsLoaded state kept by Asset, not on the field itself.
        /// </summary>
        private void AssertLoaded() {
            if(!IsLoaded)
                throw new NullReferenceException(
                    "The current sound hasn't be loaded."
                    );
        }

        /// <summary>
        /// Unlike the other members, this reads the wrapped sound without checking IsLoaded.
        /// </summary>
        public IAudioPlayback Inst {
            get { return mBaseSound.Inst; }
        }
    }
}
