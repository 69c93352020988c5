/*
 * Turns a delegate into a condition: IsTrue returns the delegate's result for the object, and
 * ToString shows the delegate's method name.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Conditions {
	/// <summary>
	/// Condición resuelta mediante código.
	/// </summary>
	public class ConditionCode<T> : ICondition<T> {
		public delegate bool expression (T aObject);

		private expression mExpression;

		public ConditionCode (expression aExpression) {
			mExpression = aExpression;
		}

		public bool IsTrue (T aObject) {
			return mExpression (aObject);
		}

		public override string ToString () {
			return "CODE " + mExpression.Method.Name;
		}
	}
}
