using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils
{
	public class MusicPlayer : IUpdateable, IDisposable
	{
		#region Attributes

		private float mVolume = 1.0f;
		private float mDesiredInstantVolume = 1.0f;
		private float mDesiredVolume = 1.0f; // It's used to fadeTo the suposed volume and give a better experience
		private float mFadeVel;
		private bool mWrapMode;
		private float mForcedMusicVolume;
		private IAudioPlayback mGagSound;
		private bool mUseFade;
		private bool mAutoRequestedSilence;
		private bool mRequestedNewMusic;
		private string mCurrentMusic;
		private string mCurrentPlayingMusic;
		public event Action<string> OnChangeMusic;
		private class MusicAndMaxVolume
		{
			public IAudioPlayback music;
			public float maxVolume;
			public float volume;
			public bool dependent; // If is true will be disposed, is is false won't be dispose
		}
		private readonly Dictionary<string, MusicAndMaxVolume> mMusics =
			new Dictionary<string, MusicAndMaxVolume>();


		private static MusicPlayer mInstance;

		#endregion

		#region Propierties

		public float FadeVel
		{
			get
			{
				return mFadeVel;
			}
			set
			{
				mFadeVel = value;
			}
		}

		// If repeat is true, never stops the player
		public bool WrapMode
		{
			get
			{
				return mWrapMode;
			}
			set
			{
				mWrapMode = value;
			}
		}

		public float Volume
		{
			get
			{
				return mVolume;
			}
			set { mVolume = value; }
		}

		public bool FakeMode { get; set; }

		private float MusicFinalVolume
		{
			get
			{
				// This value takes in count the volume gag sound, if exist
				return mForcedMusicVolume * Volume;
			}
		}
		public string CurrentMusic
		{
			get
			{
				return mCurrentMusic;
			}
		}
		public string CurrentPlayingMusic
		{
			get
			{
				return mCurrentPlayingMusic;
			}
			private set
			{
				// Handlers run before the field is stored, so reading CurrentPlayingMusic inside
				// them gives the previous value.
				if (OnChangeMusic != null)
					OnChangeMusic.Invoke(value);
				mCurrentPlayingMusic = value;
			}
		}

		#endregion

		public MusicPlayer()
		{
			ResetValues();
		}

		public void AddMusic(string aKeyName, string aFile, float aMaxVolume = 1.0f, bool aLoop = true, float aPitch = 1.0f)
		{
			if (aKeyName == null)
				throw new ArgumentNullException("aKeyName");
			// The empty string marks "no current music" in Stop and ResetValues.
			if (aKeyName == "")
				throw new ArgumentException("The argument can't be a void string.", "aKeyName");

			Music music = new Music(aFile);
			var musicAndMaxVolume = new MusicAndMaxVolume
			{
				music = music,
				maxVolume = aMaxVolume,
				dependent = true
			};

			music.Load();
			// Update raises the volume from here, so the track never begins at full level.
			music.Volume = 0; // To start silent
			music.Loop = aLoop;
			music.Pitch = aPitch;
			// Dictionary.Add throws on a duplicate key. The player creates this Music and owns it,
			// so Dispose disposes it. With the IMusic overload, disposal is left to the caller.
			mMusics.Add(aKeyName, musicAndMaxVolume);
		}
		public void AddMusic(string aKeyName, IMusic aMusic, float aMaxVolume = 1.0f, bool aLoop = true, float aPitch = 1.0f)
		{
			if (aKeyName == null)
				throw new ArgumentNullException("aKeyName");
			if (aKeyName == "")
				throw new ArgumentException("The argument can't be a void string.", "aKeyName");

			var musicAndMaxVolume = new MusicAndMaxVolume
			{
				music = aMusic,
				maxVolume = aMaxVolume,
				dependent = false
			};

			aMusic.Volume = 0; // To start silent
			aMusic.Loop = aLoop;
			aMusic.Pitch = aPitch;
			mMusics.Add(aKeyName, musicAndMaxVolume);
		}

		public void Play(string aMusic, bool aFadeIn)
		{
			if (FakeMode)
				return;

			mRequestedNewMusic = true;

			mCurrentMusic = aMusic;
			// Clearing it makes the next Update assign the key again and raise OnChangeMusic, even
			// for a track that is already playing.
			mCurrentPlayingMusic = "";
			mUseFade = aFadeIn;
		}

		public void Stop(bool aFadeOut)
		{
			if (FakeMode)
				return;

			if (!aFadeOut)
			{
				foreach (KeyValuePair<string, MusicAndMaxVolume> keyValuePair in mMusics)
				{
					if (keyValuePair.Value.music.IsPlaying)
					{
						keyValuePair.Value.music.Stop();
					}
				}
			}
			else
				mUseFade = true;

			// AddMusic rejects the empty string, so no key matches after this and Update fades
			// every track out when aFadeOut is set.
			mCurrentMusic = "";
		}

		public void PlayGagSound(Sound aGagSound, float aForceMusicVolume = 0)
		{
			PlayGagSound(aGagSound.Inst, aForceMusicVolume);
		}
		public void PlayGagSound(IAudioPlayback aGagSound, float aForcedMusicVolume = 0)
		{
			if (FakeMode)
				return;

			if (mGagSound != null && mGagSound.IsPlaying)
				mGagSound.Stop();

			mGagSound = aGagSound;
			mGagSound.Volume = Volume * mDesiredVolume;
			mGagSound.Loop = false;
			mGagSound.Pitch = 1.0f;
			mGagSound.Pan = 0f;
			mGagSound.Play();
			// With the default of 0, the music stays muted until the gag sound ends.
			mForcedMusicVolume = aForcedMusicVolume;
		}

		public bool IsPlayingGagSound
		{
			get
			{
				return mGagSound != null && mGagSound.IsPlaying;
			}
		}

		public void RequestSilence(float aDesiredInstantVolume = 0, bool aInstant = false)
		{
			if (FakeMode)
				return;

			// This can only lower the target: with mDesiredVolume at 0.6, a request for 0.8 gives
			// 0.6.
			mDesiredInstantVolume = Math.Min(aDesiredInstantVolume, mDesiredVolume);
			if (aInstant)
				mDesiredVolume = mDesiredInstantVolume;
		}

		public void RequestSilenceUntilNextMusic(float aDesiredInstantVolume = 0, bool aInstant = false)
		{
			if (FakeMode)
				return;

			mAutoRequestedSilence = true;
			RequestSilence(aDesiredInstantVolume, aInstant);
		}

		/// <summary>
		/// Play and Stop only record a request; tracks are started, faded and stopped here. Tracks
		/// that are not current fade out at FadeVel per second while the current one fades in. Each
		/// Music volume is its own fade times mForcedMusicVolume, Volume and mDesiredVolume, e.g.
		/// 0.8 × 0.5 × 1 × 1 = 0.4.
		/// </summary>
		public void Update(float aDelta)
		{
			mDesiredVolume = MathBasics.MoveValue(mDesiredVolume, mDesiredInstantVolume, aDelta);
			// The target snaps back to full after every step, so RequestSilence has to be called
			// on each update to keep the music down, unless RequestSilenceUntilNextMusic set the
			// flag.
			if (!mAutoRequestedSilence)
				mDesiredInstantVolume = 1.0f;

			bool isPlayingGagSound = IsPlayingGagSound;
			if (isPlayingGagSound)
				mGagSound.Volume = Volume * mDesiredVolume;
			else
			{
				mGagSound = null;
				// Music recovers from the gag sound's forced volume at one unit per second,
				// clamped to 1. ResetValues starts it at 0, so music also rises from silence over
				// the first second.
				mForcedMusicVolume += aDelta;
				if (mForcedMusicVolume > 1)
					mForcedMusicVolume = 1;
			}

			int playingMusicCount = 0;
			MusicAndMaxVolume musicToWatch = null;

			foreach (KeyValuePair<string, MusicAndMaxVolume> keyValuePair in mMusics)
			{
				if (keyValuePair.Key == mCurrentMusic)
				{
					musicToWatch = keyValuePair.Value;
					if (mCurrentPlayingMusic != keyValuePair.Key) CurrentPlayingMusic = keyValuePair.Key;
				}
				else
				{
					MusicAndMaxVolume musicAndMaxVolume = keyValuePair.Value;

					if (musicAndMaxVolume.volume > 0f)
					{
						if (musicAndMaxVolume.music.IsPlaying)
						{
							if (mUseFade)
								musicAndMaxVolume.volume -= aDelta * mFadeVel;
							else
								musicAndMaxVolume.volume = 0f;

							if (musicAndMaxVolume.volume <= 0f)
							{
								musicAndMaxVolume.volume = 0f;
								musicAndMaxVolume.music.Stop();
							}
							else
								playingMusicCount++;
						}
						else
						{
							musicAndMaxVolume.volume = 0f;
						}
					}

					musicAndMaxVolume.music.Volume = musicAndMaxVolume.volume * MusicFinalVolume * mDesiredVolume;
				}
			}

			// Without WrapMode the current track waits until every other track has faded out and
			// stopped; with it the tracks cross-fade.
			if (musicToWatch != null && (WrapMode || playingMusicCount == 0))
			{
				MusicAndMaxVolume musicAndMaxVolume = musicToWatch;

				if (!musicAndMaxVolume.music.IsPlaying)
				{
					// Reached when the current track has to be (re)started, which ends a silence
					// held by RequestSilenceUntilNextMusic.
					mAutoRequestedSilence = false;
					// A finished track that does not loop is started again only after Play asked
					// for a new one.
					if (mRequestedNewMusic || musicAndMaxVolume.music.Loop)
					{
						// Only plays it again when has requested a new song. This fixes double play calling and files loaded continuously
						musicAndMaxVolume.music.Play();
					}
					mRequestedNewMusic = false;
				}

				float volume = musicAndMaxVolume.volume;
				if (mUseFade)
					volume += aDelta * mFadeVel;
				else
					volume = musicAndMaxVolume.maxVolume;
				if (volume >= musicAndMaxVolume.maxVolume)
					volume = musicAndMaxVolume.maxVolume;

				musicAndMaxVolume.volume = volume;
				musicAndMaxVolume.music.Volume = volume * MusicFinalVolume * mDesiredVolume;
			}

			if (ScreenConsole.Inst != null)
			{
				ScreenConsole.Inst.WatchField("CurrentMusic", CurrentPlayingMusic);
				ScreenConsole.Inst.WatchField("MusicPlayingCount", playingMusicCount);
			}
		}

		public void Dispose()
		{
			foreach (KeyValuePair<string, MusicAndMaxVolume> keyValuePair in mMusics)
			{
				if (keyValuePair.Value.music.IsPlaying)
					keyValuePair.Value.music.Stop();
				if (keyValuePair.Value.dependent)
					keyValuePair.Value.music.Dispose();
			}
			mMusics.Clear();
		}
		public void Reset()
		{
			Dispose();
			ResetValues();
		}
		private void ResetValues()
		{
			mCurrentMusic = "";
			mCurrentPlayingMusic = "";
			mFadeVel = 1.0f;
			mWrapMode = false;
			mGagSound = null;
			mForcedMusicVolume = 0;
		}

		#region Static

		public static MusicPlayer Inst { get { return mInstance; } }

		public static void Initialize()
		{
			if (mInstance != null)
				throw new Exception("The MusicPlayer already has been Initialized.");
			mInstance = new MusicPlayer();
		}
		public static void Deinitialize()
		{
			mInstance.Dispose();
			mInstance = null;
		}

		#endregion

		public bool HasMusic(string aMusicName)
		{
			return mMusics.ContainsKey(aMusicName);
		}
	}
}
