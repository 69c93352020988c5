/*
 * An action whose Apply does nothing; ToString prints NONE.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Acción nula.
	/// </summary>
	public class ActionNone<T> : IAction<T> {
		public void Apply (T aObject) {
		}

		public override string ToString () {
			return "NONE";
		}
	}
}
