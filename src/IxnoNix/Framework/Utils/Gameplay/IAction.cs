namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Acción que se aplica sobre un objeto.
	/// </summary>
	public interface IAction<T> {
		/// <summary>
		/// Applies the effect to the given object; implementations may ignore it.
		/// </summary>
		void Apply (T aObject);
	}
}
