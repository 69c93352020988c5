using System;

namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Acción que imprime un texto en consola.
	/// </summary>
	public class ActionWriteLine<T> : IAction<T> {
		private string mText;

		public ActionWriteLine (string aText) {
			mText = aText;
		}

		/// <summary>
		/// Writes the fixed text only; the object passed in is ignored.
		/// </summary>
		public void Apply (T aObject) {
			Console.WriteLine (mText);
		}

		public override string ToString () {
			return "WRITE_LINE \"" + mText + "\"";
		}
	}
}
