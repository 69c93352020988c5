namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Condición que se evalúa sobre un objeto.
	/// </summary>
	public interface ICondition<T> {
		/// <summary>
		/// Evaluated each time it is queried; implementations may ignore the object.
		/// </summary>
		bool IsTrue (T aObject);
	}
}
