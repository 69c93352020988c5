/*
 * Evaluates the condition once per Apply and runs exactly one of the two actions on the same
 * object, the true action or the false one. ToString renders the whole branch as IF ... THEN ...
 * ELSE ... text.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Aplica una acción u otra según la condición.
	/// </summary>
	public class ActionConditionIfElse<T> : IAction<T> {
		private ICondition<T> mCondition;
		private IAction<T> mTrueAction;
		private IAction<T> mFalseAction;

		public ActionConditionIfElse (ICondition<T> aCondition, IAction<T> aTrueAction, IAction<T> aFalseAction) {
			mCondition = aCondition;
			mTrueAction = aTrueAction;
			mFalseAction = aFalseAction;
		}

		public void Apply (T aObject) {
			if (mCondition.IsTrue (aObject))
				mTrueAction.Apply (aObject);
			else
				mFalseAction.Apply (aObject);
		}

		public override string ToString () {
			return "IF " + mCondition.ToString () + " THEN " + mTrueAction.ToString () + " ELSE " + mFalseAction.ToString ();
		}
	}
}
