/*
 * Wraps a delegate as an action: Apply passes the object straight to it, and ToString names the
 * delegate's method.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Acción realizada mediante código.
	/// </summary>
	public class ActionCode<T> : IAction<T> {
		public delegate void code (T aObject);

		private code mCode;

		public ActionCode (code aCode) {
			mCode = aCode;
		}

		public void Apply (T aObject) {
			mCode (aObject);
		}

		public override string ToString () {
			return "CODE " + mCode.Method.Name;
		}
	}
}
