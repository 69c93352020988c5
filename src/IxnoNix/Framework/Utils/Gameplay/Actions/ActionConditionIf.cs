/*
 * Runs the wrapped action only when the condition holds for the same object; otherwise Apply does
 * nothing. ToString prints both parts as IF ... THEN ... text.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Aplica la acción si se cumple la condición.
	/// </summary>
	public class ActionConditionIf<T> : IAction<T> {
		private ICondition<T> mCondition;
		private IAction<T> mTrueAction;

		public ActionConditionIf (ICondition<T> aCondition, IAction<T> aTrueAction) {
			mCondition = aCondition;
			mTrueAction = aTrueAction;
		}

		public void Apply (T aObject) {
			if (mCondition.IsTrue (aObject))
				mTrueAction.Apply (aObject);
		}

		public override string ToString () {
			return "IF " + mCondition.ToString () + " THEN " + mTrueAction.ToString ();
		}
	}
}
