/*
 * Applies every stored action to the same object in array order; an empty group does nothing, and
 * ToString joins the actions inside braces.
 */
namespace IxnoNix.Framework.Utils.Gameplay.Actions {
	/// <summary>
	/// Grupo de acciones aplicadas en orden.
	/// </summary>
	public class ActionGroup<T> : IAction<T> {
		private IAction<T> [] mActions;

		public ActionGroup (params IAction<T> [] aActions) {
			mActions = aActions;
		}

		public void Apply (T aObject) {
			foreach (IAction<T> lAction in mActions)
				lAction.Apply (aObject);
		}

		public override string ToString () {
			return "{" + string.Join ("; ", (object []) mActions) + "}";
		}
	}
}
