/*
 * True when any condition holds. Evaluation stops at the first true condition, so later ones are
 * not evaluated, and with no conditions the result is false.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Verdadera si alguna de las condiciones lo es.
	/// </summary>
	public class ConditionOr<T> : ICondition<T> {
		private ICondition<T> [] mConditions;

		public ConditionOr (params ICondition<T> [] aConditions) {
			mConditions = aConditions;
		}

		public bool IsTrue (T aObject) {
			foreach (ICondition<T> lCondition in mConditions) {
				if (lCondition.IsTrue (aObject))
					return true;
			}
			return false;
		}

		public override string ToString () {
			return "(" + string.Join (" OR ", (object []) mConditions) + ")";
		}
	}
}
