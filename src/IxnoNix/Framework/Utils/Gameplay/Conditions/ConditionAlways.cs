/*
 * A condition that is true for any object, printed as ALWAYS.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Condición siempre verdadera.
	/// </summary>
	public class ConditionAlways<T> : ICondition<T> {
		public bool IsTrue (T aObject) {
			return true;
		}

		public override string ToString () {
			return "ALWAYS";
		}
	}
}
