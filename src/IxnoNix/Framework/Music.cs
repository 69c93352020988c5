/*
 * Asset that wraps a music object created by App.Audio when loaded and forwards playback control
 * and its properties to it.
 */
using System;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Framework {
    public class Music : Asset, IMusic {
        IMusic mBaseMusic;
        string mPath = "";

        public Music(String aPath) {
            mPath = aPath;
            Info = "Created from Path: \"" + mPath + "\"";
        }

        /// <summary>
        /// New music loops by default; callers can turn that off through Loop.
        /// </summary>
        protected override void OnLoad() {
            mBaseMusic = App.Audio.CreateMusic(mPath);
            mBaseMusic.Loop = true;
        }

        /// <summary>
        /// Clears the reference after disposing, so any member used afterwards, like one used
        /// before load, fails on the null field.
        /// </summary>
        protected override void OnDispose() {
            mBaseMusic.Dispose();
            mBaseMusic = null;
        }

        public void Play() {
            mBaseMusic.Play();
        }

        public void Stop() {
            mBaseMusic.Stop();
        }
        public void Pause() {
            mBaseMusic.Pause();
        }

        public void Resume() {
            mBaseMusic.Resume();
        }

        public float Pan {
            get { return mBaseMusic.Pan; }
            set { mBaseMusic.Pan = value; }
        }

        public float Volume {
            get { return mBaseMusic.Volume; }
            set { mBaseMusic.Volume = value; }
        }

        public float Pitch {
            get { return mBaseMusic.Pitch; }
            set { mBaseMusic.Pitch = value; }
        }

        public bool Loop {
            get { return mBaseMusic.Loop; }
            set { mBaseMusic.Loop = value; }
        }

        public bool IsPlaying {
            get { return mBaseMusic.IsPlaying; }
        }

        public IMusic GetBaseMusic() {
            return mBaseMusic;
        }
    }
}
