/*
 * Turns elapsed time into frame steps through an animation. SetAnim caches the animation's frame
 * rate, last index and loop start, and Play rewinds to frame 0. Each Update adds the time step and
 * moves forward or backward one frame per elapsed frame duration. Every move goes through
 * SetFrame, which refreshes the current frame and its duration and raises OnFrameChanged; passing
 * an end raises OnAnimLoopArrived or OnAnimEnd.
 */
using System;

namespace IxnoNix.Framework.Utils.Animation {
	public class Animator<T_ANIMATION,T_FRAME> : IUpdateable, IDisposable where T_ANIMATION : Animation<T_FRAME> where T_FRAME : IFrame {
		public delegate void FrameChanged(int aFrameIndex, T_FRAME aFrame);
		public event FrameChanged OnFrameChanged;

		public delegate void AnimEnd();
		public event AnimEnd OnAnimEnd;

		public delegate void AnimLoopArrived();
		public event AnimLoopArrived OnAnimLoopArrived;

		private bool mSkipFrames = true;
		public bool FrameSkipEnabled {
			get { return mSkipFrames; }
			set { mSkipFrames = value; }
		}

		/// <summary>
		/// Scales every Update step; nothing here changes it from 1.
		/// </summary>
		private float mTimeScale = 1;

		private T_ANIMATION mAnim;
		public T_ANIMATION Animation {
			get { return mAnim; }
		}
		private T_FRAME mCurrentFrame;
		public T_FRAME CurrentFrame {
			get { return mCurrentFrame; }
		}

		private int mPrevFrameIndex;
		private int mFrameIndex;
		public int FrameIndex {
			get { return mFrameIndex; }
		}
		private int mMaxFrame;

		private bool mLoop;
		private int mLoopIndex;

		private float mFrameRate;
		/// <summary>
		/// How long the current frame lasts: its Duration times 1/Fps. For example, Duration 3 at
		/// 12 fps gives 0.25.
		/// </summary>
		private float mFrameDuration;
		private float mTime;

		private float mTotalTime;

		private bool mPlaying;
		private bool mIsEnd;

		public void SetAnimAndPlay(T_ANIMATION aAnim) {
			SetAnim(aAnim);
			Play();
		}

		/// <summary>
		/// Needs an animation with at least one frame, since SetFrame reads Frames[0].
		/// </summary>
		public void Play() {
			mTime = 0;
			mTotalTime = 0;
			SetFrame(0);
			mPlaying = true;
		}

		public void Stop() {
			mPlaying = false;
		}

		/// <summary>
		/// Setting the index to -1 before SetFrame(0) makes OnFrameChanged fire for frame 0 and
		/// makes IsNewFrame report true until the next Update. With a null animation or no frames,
		/// no frame is selected.
		/// </summary>
		public void SetAnim(T_ANIMATION aAnim) {
			mAnim = aAnim;
			mPrevFrameIndex = -1;
			mFrameIndex = -1;
			mTime = 0;
			mTotalTime = 0;

			if (mAnim != null) {
				SetAnimProperties();

				if (mAnim.Frames.Length > 0) {
					SetFrame(0);
				}
			}
		}
		/// <summary>
		/// Keeps the elapsed times and the current index, clamped to the new last frame. For
		/// example, at frame 5, switching to a 4-frame animation lands on frame 3.
		/// </summary>
		public void ChangeAnim(T_ANIMATION aAnim) {
			if (mAnim == aAnim) { return; }
			mAnim = aAnim;

			int currentFrame = mFrameIndex;
			mPrevFrameIndex = -1;
			mFrameIndex = -1;

			SetAnimProperties();

			int newFrame = Math.Min(currentFrame, mMaxFrame);
			if (newFrame != currentFrame) {
				currentFrame = newFrame;
			}

			SetFrame(currentFrame);
		}

		public void SetFrameIndex(int aFrameIndex) {
			SetFrame(aFrameIndex);
		}

		private void SetFrameProperties() {
			this.mFrameDuration = this.mAnim.Frames[this.mFrameIndex].Duration * this.mFrameRate;
			this.mCurrentFrame = GetCurrentFrameByIndex();
		}
		private void SetAnimProperties() {
			this.mFrameRate = 1.0f / this.mAnim.Fps;
			this.mMaxFrame = this.mAnim.Frames.Length - 1;
			if (this.mAnim.LoopIndex >= 0) {
				this.mLoop = true;
				this.mLoopIndex = this.mAnim.LoopIndex;
			} else {
				this.mLoop = false;
				this.mLoopIndex = 0;
			}
		}

		public void Update(float aDt) {
			mPrevFrameIndex = mFrameIndex;

			// Idle calls report the end, and because mPrevFrameIndex was just synced, IsNewFrame
			// turns false.
			if (mAnim == null || !mPlaying) {
				mIsEnd = true;
				return;
			}

			float DELTA_TIME_SCALED = aDt * mTimeScale;

			mTotalTime += DELTA_TIME_SCALED;
			mTime += DELTA_TIME_SCALED;

			if (DELTA_TIME_SCALED > 0) {
				if (mSkipFrames) {
					// Skipping catches up several frames in one long step; without it, at most one
					// frame moves and the surplus stays in mTime. Each step re-reads
					// mFrameDuration, which SetFrame updates for the new frame.
					while (mTime > mFrameDuration) {
						mTime -= mFrameDuration;
						IncreaseFrame();
					}
				} else {
					if (mTime > mFrameDuration) {
						mTime -= mFrameDuration;
						IncreaseFrame();
					}
				}
			} else {
				if (mSkipFrames) {
					while (mTime < 0) {
						mTime += mFrameDuration;
						DecreaseFrame();
					}
				} else {
					if (mTime < 0) {
						mTime += mFrameDuration;
						DecreaseFrame();
					}
				}
			}
		}

		public virtual void Dispose() {
			this.OnFrameChanged = null;
			this.OnAnimEnd = null;
			this.OnAnimLoopArrived = null;
			this.mAnim = default(T_ANIMATION);
		}

		private void IncreaseFrame() {
			// mIsEnd is set after SetFrame because SetFrame clears it. While held on its last
			// frame, a non-looping animation raises OnAnimEnd again each time another frame
			// duration passes.
			if (mFrameIndex >= mMaxFrame) {
				if (mLoop) {
					SetFrame(mLoopIndex);
					if (OnAnimLoopArrived != null) {
						OnAnimLoopArrived();
					}
				} else {
					SetFrame(mMaxFrame);
					mIsEnd = true;
					if (OnAnimEnd != null) {
						OnAnimEnd();
					}
				}
			} else {
				SetFrame(mFrameIndex + 1);
			}
		}
		private void DecreaseFrame() {
			// Going backward, the loop section starts after LoopIndex. With LoopIndex 2, stepping
			// back from frame 2 or any lower frame wraps to the last frame.
			int minFrame = mLoop ? mLoopIndex + 1 : 1;
			if (mFrameIndex < minFrame) {
				if (mLoop) {
					SetFrame(mMaxFrame);
					if (OnAnimLoopArrived != null) {
						OnAnimLoopArrived();
					}
				} else {
					SetFrame(0);
					mIsEnd = true;
					if (OnAnimEnd != null) {
						OnAnimEnd();
					}
				}
			} else {
				SetFrame(mFrameIndex - 1);
			}
		}
		/// <summary>
		/// Setting the same index refreshes the duration and frame but raises no OnFrameChanged.
		/// </summary>
		private void SetFrame(int aFrameIndex) {
			mIsEnd = false;
			int lastIndex = mFrameIndex;
			mFrameIndex = aFrameIndex;
			SetFrameProperties();
			if (lastIndex != mFrameIndex) {
				GenerateNewFrameEvents();
			}
		}

		protected virtual void GenerateNewFrameEvents() {
			if (OnFrameChanged != null) {
				OnFrameChanged(mFrameIndex, GetCurrentFrameByIndex());
			}
		}

		public bool IsNewFrame() {
			return mAnim == null ? false : mPrevFrameIndex != mFrameIndex;
		}
		private T_FRAME GetCurrentFrameByIndex() {
			return mAnim == null ? default(T_FRAME) : mAnim.Frames[mFrameIndex];
		}
		public T_FRAME GetFrameByIndex(int aFrameIndex) {
			if (mAnim == null) {
				return default(T_FRAME);
			}
			if (mAnim.Frames.Length <= aFrameIndex) {
				return default(T_FRAME);
			}
			return mAnim.Frames[aFrameIndex];
		}

		public float GetTotalTime() {
			return mTotalTime;
		}

		public bool IsPlaying {
			get { return mPlaying; }
		}

		public bool IsEndOfPlaying {
			get { return mIsEnd; }
		}
	}
}
