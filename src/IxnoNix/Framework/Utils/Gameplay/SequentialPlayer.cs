namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Reproduce un SequentialScript sobre un objeto.
	/// </summary>
	public class SequentialPlayer<T> {
		private T mOwner;
		private SequentialScript<T> mScript;
		private int mStepIndex = 0;
		private float mStepTime = 0;
		private bool mMultiActionsPerUpdate = false;

		public SequentialPlayer (T aOwner, SequentialScript<T> aScript) {
			mOwner = aOwner;
			mScript = aScript;
		}

		/// <summary>
		/// Si es verdadero, cada Update avanza por todos los pasos que pueda; si no, un paso por Update.
		/// </summary>
		public bool MultiActionsPerUpdate {
			get { return mMultiActionsPerUpdate; }
			set { mMultiActionsPerUpdate = value; }
		}

		public bool HasEnded {
			// Recomputed from the script on each call, so adding steps to an open script extends
			// playback.
			get { return mStepIndex >= mScript.Steps.Count; }
		}

		public void Update (float aDelta) {
			if (HasEnded)
				return;

			// Time is added once per Update, before the loop, so steps reached later in the same
			// Update start from zero.
			mStepTime += aDelta;
			do {
				if (!ProcessStep (mScript.Steps [mStepIndex]))
					return;

				mStepIndex++;
				// Leftover time is dropped: with AddWait(1) and deltas of 0.6, the step ends at
				// 1.2 and the next starts at 0, not 0.2.
				mStepTime = 0;
			} while (mMultiActionsPerUpdate && !HasEnded);
		}

		/// <summary>
		/// Procesa el paso actual. Devuelve verdadero si el paso terminó.
		/// </summary>
		bool ProcessStep (SequentialScript<T>.Step aStep) {
			switch (aStep.Type) {
			case SequentialScript<T>.STEP_TYPE.ACTIONS:
				foreach (IAction<T> lAction in aStep.Actions)
					lAction.Apply (mOwner);
				return true;
			case SequentialScript<T>.STEP_TYPE.CONDITIONS:
				// All conditions must hold in the same Update; an empty list passes at once.
				foreach (ICondition<T> lCondition in aStep.Conditions) {
					if (!lCondition.IsTrue (mOwner))
						return false;
				}
				return true;
			default:
				// Requiring positive time means a wait reached inside the multi-step loop, even a
				// zero wait, ends no earlier than the next Update.
				return mStepTime > 0 && mStepTime >= aStep.Time;
			}
		}
	}
}
