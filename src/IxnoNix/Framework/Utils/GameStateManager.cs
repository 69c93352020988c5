/*
 * Runs one game state at a time and switches to a queued state through a fade whose progress is
 * exposed as a 0 to 1 value. The constructor queues the first state and sets the initialize flag,
 * so the first Update makes the swap: it disposes the old state, initializes the queued one and
 * raises OnInitializeState. While nothing is queued, Update ramps the fade up and updates the
 * current state. After SetNextState, the fade ramps down, and reaching zero makes the next Update
 * do the swap.
 */
using System;
using IxnoNix.Framework.Utils.Gameplay;

namespace IxnoNix.Framework.Utils {
	public class GameStateManager : IUpdateable, IRendereable, IDisposable {
		IGameState mCurrState;
		IGameState mNextState;

		float mTransitionDuration;
		float mTransitionTime;
		float mTransitionValue;
		bool mStartingTransition;
		bool mMustInitialize;
		bool mRendering;

		public IGameState CurrentState {
			get { return mCurrState; }
		}

		public float TransitionDuration {
			get { return mTransitionDuration; }
			set { mTransitionDuration = value; }
		}

		public float TransitionValue {
			get { return mTransitionValue; }
		}

		public bool WaitForTransitions {
			get;
			set;
		}

		public bool IsStartingState {
			get { 
				// True while nothing is queued and the fade up has not yet reached 1.
				return mNextState == null && mTransitionValue < 1;
			}
		}

		public GameStateManager (IGameState aFirstState, float aTransitionDuration) {
			mNextState = aFirstState;
			mMustInitialize = true;
			mTransitionDuration = aTransitionDuration;
			WaitForTransitions = false;
			//transición inicial.
			mStartingTransition = true;
		}

		#region IDisposable implementation

		public void Dispose () {
			if (mCurrState != null)
				mCurrState.Dispose ();
			mCurrState = null;
			mNextState = null;
		}

		#endregion
		
		System.Action mOnInitializeState;
		public event System.Action OnInitializeState {
			add {
				System.Action prevHandler, newHandler;
				// This compare-exchange loop retries whenever another thread replaced the handler
				// between the read and the write, so no subscription is lost.
				do {
					prevHandler = this.mOnInitializeState;
					newHandler = (System.Action)System.Delegate.Combine (prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange (ref this.mOnInitializeState, newHandler, prevHandler) != prevHandler);
			}
			remove {
				System.Action prevHandler, newHandler;
				do {
					prevHandler = this.mOnInitializeState;
					newHandler = (System.Action)System.Delegate.Remove (prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange (ref this.mOnInitializeState, newHandler, prevHandler) != prevHandler);
			}
		}

		#region IUpdateable implementation

		public void Update (float aDelta) {
			if (mMustInitialize) {
				mMustInitialize = false;
				mStartingTransition = true;
				// Zeroing the delta means the swap frame neither advances the fade nor passes
				// elapsed time to the new state's first Update.
				aDelta = 0;

				if (mCurrState != null)
					mCurrState.Dispose ();

				mCurrState = mNextState;
				mNextState = null;
				// The state passed to the constructor must be non-null, because it is initialized
				// here without a check.
				mCurrState.Initialize ();
				if (mOnInitializeState != null)
					mOnInitializeState ();
				App.Inst.IgnoreCurrentFrameSkip = true;
			}

			if (mNextState == null) { //Actualizar transicion UP / (DOWN al salir)).
				UpdateTransitionValue (aDelta);
				mCurrState.Update (aDelta);
			} else { //Actualizar transicion DOWN.
				// When WaitForTransitions is set, a state queued during the opening fade waits
				// until the fade up finishes, and only then does the fade run down.
				if (mStartingTransition && WaitForTransitions) {
					if (UpdateTransitionValue (aDelta))
						mStartingTransition = false;
				} else if (UpdateTransitionValue (-aDelta))
					mMustInitialize = true;
			}
		}
		
		/// <summary>
		/// Adds the delta, clamps the time to 0..duration and returns true when it clamps. Example:
		/// with duration 0.5 and time 0.4, adding 0.2 clamps to 0.5, the value becomes 1 and the
		/// call returns true. A duration of zero or less forces the value to 1 and ends each ramp
		/// at once.
		/// </summary>
		bool UpdateTransitionValue (float aValue) {
			mTransitionTime += aValue;
			bool lEnded = false;
			if (mTransitionTime > mTransitionDuration) {
				mTransitionTime = mTransitionDuration;
				lEnded = true;
			} else if (mTransitionTime < 0) {
				mTransitionTime = 0;
				lEnded = true;
			}
			if (mTransitionDuration > 0)
				mTransitionValue = mTransitionTime / mTransitionDuration;
			else
				mTransitionValue = 1;
			return lEnded;
		}

		#endregion
		
		#region IRendereable implementation

		public void Render (float aDeltaTime) {
			mRendering = true;
			if (mCurrState != null)
				mCurrState.Render (aDeltaTime);
			mRendering = false;
		}

		#endregion

		public void SetNextState (IGameState aNextState) {
			mNextState = aNextState;
		}

		public bool HasNextState () {
			return mNextState != null;
		}

		public bool IsInTransition () {
			// True while a state is queued, or while the opening fade has not reached 1.
			return (mNextState != null) || (mStartingTransition && mTransitionValue < 1);
		}

		public bool IsStartingTransition () {
			return mStartingTransition;
		}
	}
}
