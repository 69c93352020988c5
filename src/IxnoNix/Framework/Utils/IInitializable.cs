namespace IxnoNix.Framework.Utils {
	/// <summary>
	/// Objeto que debe inicializarse antes de ser usado.
	/// </summary>
	public interface IInitializable {
		void Initialize ();
	}
}
