/*
 * Evaluates every condition without stopping early and flips the result for each true one, so the
 * result is true for an odd count. For example, true, true, false gives false, and an empty set
 * gives false.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Verdadera si es impar la cantidad de condiciones verdaderas.
	/// </summary>
	public class ConditionXOr<T> : ICondition<T> {
		private ICondition<T> [] mConditions;

		public ConditionXOr (params ICondition<T> [] aConditions) {
			mConditions = aConditions;
		}

		public bool IsTrue (T aObject) {
			bool lResult = false;
			foreach (ICondition<T> lCondition in mConditions)
				lResult ^= lCondition.IsTrue (aObject);
			return lResult;
		}

		public override string ToString () {
			return "(" + string.Join (" XOR ", (object []) mConditions) + ")";
		}
	}
}
