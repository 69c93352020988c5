/*
 * Pairs a condition with a list of actions that run in order on an object when the condition
 * holds. Each trigger also carries a name and a repeat count. A count of 0 is stored as -1,
 * meaning unlimited, so IsFinite is true only for positive counts. Process only evaluates the
 * condition and applies the actions; it never reads or changes the count.
 */
using System;
using System.Linq;

namespace IxnoNix.Framework.Utils.Gameplay {
	public class Trigger<T> : INameable {
		private ICondition<T> mCondition;
		private IAction<T> [] mActions;
		private int mTimes;
		private string mName;
		public Trigger (int aTimes, ICondition<T> aCondition, params IAction<T> [] aReactions) {
			Init ("", aCondition, aReactions, aTimes);
		}
		public Trigger (int aTimes, Trigger<T> aCopy) {
			// The copy reuses the source's name, condition and action array, and only the count
			// differs.
			Init (aCopy.Name, aCopy.mCondition, aCopy.mActions, aTimes);
		}

		void Init (string aName, ICondition<T> aCondition, IAction<T> [] aActions, int aTimes) {
			mCondition = aCondition;
			mActions = aActions;
			Name = aName;
			// A negative count is rejected, and zero becomes -1, so Times reports -1 for an
			// unlimited trigger.
			if (aTimes < 0)
				throw new System.ArgumentException ("aTimes debe ser mayor o igual a cero.");
			else if (aTimes == 0)
				aTimes = -1;
			mTimes = aTimes;

		}

		public bool Process (T aObject) {
			if (!mCondition.IsTrue (aObject))
				return false;

			if (mActions != null) {
				foreach (IAction<T> lA in mActions)
					lA.Apply (aObject);
			}

			return true;
		}

		public int Times {
			get { return mTimes; }
		}

		public bool IsFinite {
			get { return mTimes > 0; }
		}

		#region INameable implementation

		public string Name {
			get { return mName; }
			set { mName = value; }
		}

		#endregion

		public override string ToString () {
			if (mActions.Count () > 0) {
				string lTimes = "";

				if (mTimes == -1)
					lTimes = "INFINITE";
				else if (mTimes == 1)
					lTimes = "ONCE";
				else
					lTimes = mTimes.ToString ();

				string lActions = "";
				foreach (IAction<T> lA in mActions) {
					lActions += (mActions.Count () > 1 ? "  " : "") + lA.ToString () + "\n";
				}
				// A count of -1 prints "TRIGGER(INFINITE)", 1 prints "TRIGGER(ONCE)", and 3 prints
				// "TRIGGER(3 TIMES)".
				return "TRIGGER(" + (mTimes <= 1 ? lTimes + ")" : lTimes + " TIMES)") + ": \"" + mName
				+ "\" \nIF: " + mCondition.ToString ()
				+ "\nDO:" + (mActions.Count () > 1 ? "\n" : " ") + lActions + "\n-----";

			} else
				return "NO ACTIONS TRIGGER: \"" + mName + "\"";
		}
	}
}
