/*
 * Inverts one wrapped condition for the same object and prints it as NOT followed by the inner
 * condition's text.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Negación de una condición.
	/// </summary>
	public class ConditionNot<T> : ICondition<T> {
		private ICondition<T> mCondition;

		public ConditionNot (ICondition<T> aCondition) {
			mCondition = aCondition;
		}

		public bool IsTrue (T aObject) {
			return !mCondition.IsTrue (aObject);
		}

		public override string ToString () {
			return "NOT " + mCondition.ToString ();
		}
	}
}
