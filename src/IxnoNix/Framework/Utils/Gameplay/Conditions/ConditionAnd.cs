/*
 * True only when every condition holds. Evaluation stops at the first false condition, so later
 * ones are not evaluated, and with no conditions the result is true.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Verdadera si todas las condiciones lo son.
	/// </summary>
	public class ConditionAnd<T> : ICondition<T> {
		private ICondition<T> [] mConditions;

		public ConditionAnd (params ICondition<T> [] aConditions) {
			mConditions = aConditions;
		}

		public bool IsTrue (T aObject) {
			foreach (ICondition<T> lCondition in mConditions) {
				if (!lCondition.IsTrue (aObject))
					return false;
			}
			return true;
		}

		public override string ToString () {
			return "(" + string.Join (" AND ", (object []) mConditions) + ")";
		}
	}
}
