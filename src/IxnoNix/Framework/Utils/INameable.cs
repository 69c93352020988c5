namespace IxnoNix.Framework.Utils {
	/// <summary>
	/// Objeto con nombre.
	/// </summary>
	public interface INameable {
		string Name { get; set; }
	}
}
