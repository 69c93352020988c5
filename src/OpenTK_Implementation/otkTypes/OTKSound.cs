/*
 * Loads a whole sound effect, Ogg Vorbis or WAV, into one OpenAL buffer and plays it through
 * instances that share that buffer. FromStream picks the decoder from the first four bytes and
 * then creates a default instance used by Play and Stop. CreateInstance makes further instances,
 * which the sound tracks and disposes along with itself. ToPcm16 turns decoded float samples into
 * 16-bit PCM and is also used by the streaming music.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxnoNix.Framework;
using NVorbis;
using OpenTK.Audio.OpenAL;

namespace OpenTK_Implementation.otkTypes
{
    public class OTKSound : ISound
    {
        private int mBufferId;
        private OTKSoundInstance mInstance;
        private readonly List<OTKSoundInstance> mInstances = new List<OTKSoundInstance>();

        #region Loading
        internal static OTKSound FromStream(Stream aStream)
        {
            byte[] lMagic = new byte[4];
            aStream.Read(lMagic, 0, 4);
            // The stream must be seekable: the four bytes are read only to pick the format, and
            // each loader reads from the start again.
            aStream.Position = 0;

            OTKSound lSound = new OTKSound();
            lSound.mBufferId = AL.GenBuffer();
            if (Encoding.ASCII.GetString(lMagic) == "OggS")
            {
                lSound.LoadOgg(aStream);
            }
            else
            {
                lSound.LoadWav(aStream);
            }
            lSound.mInstance = new OTKSoundInstance(lSound.mBufferId);
            return lSound;
        }

        private void LoadOgg(Stream aStream)
        {
            using (VorbisReader lReader = new VorbisReader(aStream, false))
            {
                List<short> lSamples = new List<short>();
                // Decoding goes one second of interleaved samples at a time, all appended to one
                // list before a single upload.
                float[] lBuffer = new float[lReader.SampleRate * lReader.Channels];
                int lCount;
                while ((lCount = lReader.ReadSamples(lBuffer, 0, lBuffer.Length)) > 0)
                {
                    lSamples.AddRange(ToPcm16(lBuffer, lCount));
                }

                short[] lData = lSamples.ToArray();
                AL.BufferData(mBufferId, lReader.Channels == 1 ? ALFormat.Mono16 : ALFormat.Stereo16,
                    lData, lData.Length * sizeof(short), lReader.SampleRate);
            }
        }

        private void LoadWav(Stream aStream)
        {
            // The true flag leaves aStream open when the BinaryReader is disposed.
            using (BinaryReader lReader = new BinaryReader(aStream, Encoding.ASCII, true))
            {
                if (new string(lReader.ReadChars(4)) != "RIFF")
                {
                    throw new InvalidDataException("The sound is neither a .wav nor an .ogg file.");
                }
                // Skips the RIFF size field.
                lReader.ReadInt32();
                if (new string(lReader.ReadChars(4)) != "WAVE")
                {
                    throw new InvalidDataException("The .wav file has no WAVE header.");
                }

                int lChannels = 0, lSampleRate = 0, lBits = 0;
                while (true)
                {
                    string lChunk = new string(lReader.ReadChars(4));
                    int lSize = lReader.ReadInt32();
                    if (lChunk == "fmt ")
                    {
                        // Skips the format tag; after channels and sample rate it skips byte rate
                        // and block align, then reads bits per sample, and lSize - 16 drops any
                        // extension bytes.
                        lReader.ReadInt16();
                        lChannels = lReader.ReadInt16();
                        lSampleRate = lReader.ReadInt32();
                        lReader.ReadInt32();
                        lReader.ReadInt16();
                        lBits = lReader.ReadInt16();
                        lReader.ReadBytes(lSize - 16);
                    }
                    else if (lChunk == "data")
                    {
                        byte[] lData = lReader.ReadBytes(lSize);
                        // Eight-bit data gets an 8-bit format and any other bit depth a 16-bit
                        // one; the bytes are uploaded unchanged.
                        ALFormat lFormat = lBits == 8
                            ? (lChannels == 1 ? ALFormat.Mono8 : ALFormat.Stereo8)
                            : (lChannels == 1 ? ALFormat.Mono16 : ALFormat.Stereo16);
                        AL.BufferData(mBufferId, lFormat, lData, lData.Length, lSampleRate);
                        return;
                    }
                    else
                    {
                        // RIFF chunks are padded to an even length, so an odd size skips one extra
                        // byte, for example 7 + 1 = 8.
                        lReader.ReadBytes(lSize + (lSize & 1));
                    }
                }
            }
        }

        internal static short[] ToPcm16(float[] aSamples, int aCount)
        {
            short[] lData = new short[aCount];
            for (int i = 0; i < aCount; i++)
            {
                // Samples are clamped to -1..1 and scaled by 32767 with truncation: 0.5 gives
                // 16383, 1.5 gives 32767 and -1 gives -32767.
                lData[i] = (short)(Math.Max(-1f, Math.Min(1f, aSamples[i])) * short.MaxValue);
            }
            return lData;
        }
        #endregion

        #region ISound
        public ISoundInstance CreateInstance()
        {
            OTKSoundInstance lInstance = new OTKSoundInstance(mBufferId);
            mInstances.Add(lInstance);
            return lInstance;
        }

        /// <summary>
        /// Play and Stop only reconfigure and drive the default instance, never those made by
        /// CreateInstance.
        /// </summary>
        public void Play(float aVolume, float aPan, float aPitch, bool aLoop)
        {
            mInstance.Volume = aVolume;
            mInstance.Pan = aPan;
            mInstance.Pitch = aPitch;
            mInstance.Loop = aLoop;
            mInstance.Play();
        }

        public void Stop()
        {
            mInstance.Stop();
        }

        public ISound GetBaseSound()
        {
            return this;
        }

        public IAudioPlayback Inst
        {
            get { return mInstance; }
        }

        public void Dispose()
        {
            // Instances are disposed before the buffer they all reference is deleted.
            foreach (OTKSoundInstance lInstance in mInstances)
            {
                lInstance.Dispose();
            }
            mInstances.Clear();
            mInstance.Dispose();
            AL.DeleteBuffer(mBufferId);
        }
        #endregion
    }
}
