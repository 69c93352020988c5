/*
 * Owns the OpenAL context and the master volume, and loads music and sounds from files. Musics
 * keep their stream open and stay in a list that Update and Dispose walk; sounds are read whole
 * from a stream that is closed right away. Files go through PathIndexer, and compressed ones are
 * unpacked with GZip into memory first.
 */
using System.Collections.Generic;
using System.IO;
using IxnoNix.Core;
using IxnoNix.Framework;
using OpenTK.Audio;
using OpenTK.Audio.OpenAL;
using OpenTK_Implementation.otkTypes;

namespace OpenTK_Implementation
{
    public class OTKAudioEngine : IAudioEngine
    {
        private AudioContext mContext;
        private float mMasterVolume = 1f;
        /// <summary>
        /// Musics alive now; each one is added on creation, and RemoveMusic takes one out.
        /// </summary>
        private readonly List<OTKMusic> mMusics = new List<OTKMusic>();

        internal OTKAudioEngine()
        {
            mContext = new AudioContext();
            // The listener gain scales every source, so it acts as the master volume.
            AL.Listener(ALListenerf.Gain, mMasterVolume);
        }

        public float MasterVolume
        {
            get { return mMasterVolume; }
            set
            {
                mMasterVolume = value;
                AL.Listener(ALListenerf.Gain, mMasterVolume);
            }
        }

        public IMusic CreateMusic(string aPath)
        {
            // The stream stays open here because the music keeps reading from it.
            OTKMusic lMusic = new OTKMusic(this, OpenFile(aPath));
            mMusics.Add(lMusic);
            return lMusic;
        }

        public ISound CreateSound(string aPath)
        {
            // The stream is disposed when FromStream returns, so FromStream must finish reading
            // before then.
            using (Stream lStream = OpenFile(aPath))
            {
                return OTKSound.FromStream(lStream);
            }
        }

        public void Update()
        {
            // Going backwards means a music that removes itself during its Update does not shift
            // the entries still to visit.
            for (int i = mMusics.Count - 1; i >= 0; i--)
            {
                mMusics[i].Update();
            }
        }

        internal void RemoveMusic(OTKMusic aMusic)
        {
            mMusics.Remove(aMusic);
        }

        private static Stream OpenFile(string aPath)
        {
            aPath = PathIndexer.GetPath(aPath, true);

            if (PathIndexer.IsCompressed(aPath))
            {
                // The whole file is unpacked into memory, so the returned stream is seekable and
                // does not depend on the file handle.
                MemoryStream lStream = new MemoryStream();
                using (var lCompressedStream = File.OpenRead(aPath))
                {
                    using (var lUncompressedStream = new System.IO.Compression.GZipStream(lCompressedStream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        lUncompressedStream.CopyTo(lStream);
                    }
                }
                // Rewound so that readers start at the first decompressed byte.
                lStream.Position = 0;
                return lStream;
            }
            return File.OpenRead(aPath);
        }

        internal void Dispose()
        {
            // Backwards for the same reason as Update: disposing a music may remove it from the
            // list.
            for (int i = mMusics.Count - 1; i >= 0; i--)
            {
                mMusics[i].Dispose();
            }
            // The context goes last, after the musics that use it.
            mContext.Dispose();
        }
    }
}
