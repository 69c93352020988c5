using System.Collections.Generic;

namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Descriptor de un estado: datos, categoría, acciones de inicio, triggers, categorías permitidas y flags.
	/// </summary>
	public class StateDescriptor<T, TD> : INameable where TD : struct {
		private string mName;
		private TD mData;
		private string mCategory = "";
		private List<IAction<T>> mStartActions = new List<IAction<T>> ();
		private List<Trigger<T>> mTriggers = new List<Trigger<T>> ();
		private HashSet<string> mPermittedCategories = new HashSet<string> ();
		private HashSet<string> mFlags = new HashSet<string> ();
		private IAction<T> [] mClosedStartActions = new IAction<T> [0];
		private Trigger<T> [] mClosedTriggers = new Trigger<T> [0];

		public StateDescriptor () {
		}

		/// <summary>
		/// Crea un estado que hereda todo de su padre.
		/// </summary>
		public StateDescriptor (StateDescriptor<T, TD> aParent) {
			// Copies the parent's working lists as they are now; later changes to the parent are
			// not propagated.
			InheritAll (aParent);
		}

		#region INameable implementation

		public string Name {
			get { return mName; }
			set { mName = value; }
		}

		#endregion

		public TD Data {
			// TD is a struct, so this returns a copy; change the stored data through SetData.
			get { return mData; }
		}

		public void SetData (TD aData) {
			mData = aData;
		}

		public void SetCategory (string aCategory) {
			mCategory = aCategory;
		}

		public string GetCategory () {
			return mCategory;
		}

		/// <summary>
		/// Acciones aplicadas al comenzar el estado (disponibles luego de Close).
		/// </summary>
		public IAction<T> [] StartActions {
			// Snapshot taken by Close: empty before the first Close, and actions added afterwards
			// stay hidden until Close runs again.
			get { return mClosedStartActions; }
		}

		/// <summary>
		/// Triggers del estado en orden de definición (disponibles luego de Close).
		/// </summary>
		public Trigger<T> [] Triggers {
			get { return mClosedTriggers; }
		}

		/// <summary>
		/// Categorías de los estados a los que se puede pasar desde este.
		/// </summary>
		public ICollection<string> PermittedCategories {
			// Returns the live set, so callers adding here change this descriptor.
			get { return mPermittedCategories; }
		}

		public ICollection<string> Flags {
			get { return mFlags; }
		}

		public void AddStartActions (params IAction<T> [] aActions) {
			mStartActions.AddRange (aActions);
		}

		public void AddTrigger (Trigger<T> aTrigger) {
			mTriggers.Add (aTrigger);
		}

		public void AddPermittedCategories (params string [] aCategories) {
			mPermittedCategories.UnionWith (aCategories);
		}

		public void AddFlags (params string [] aFlags) {
			mFlags.UnionWith (aFlags);
		}

		public bool HasFlag (string aFlag) {
			return mFlags.Contains (aFlag);
		}

		/// <summary>
		/// Verdadero si el estado tiene todas las flags.
		/// </summary>
		public bool HasFlags (params string [] aFlags) {
			// With no arguments this is true, since every set is a superset of the empty set.
			return mFlags.IsSupersetOf (aFlags);
		}

		/// <summary>
		/// Hereda acciones de inicio, triggers, categorías permitidas y flags de otro estado.
		/// </summary>
		public void InheritAll (StateDescriptor<T, TD> aState) {
			// Appended after actions already added; reads the source's lists, not its closed
			// arrays, so the source need not be closed.
			mStartActions.AddRange (aState.mStartActions);
			InheritTriggers (aState);
			mPermittedCategories.UnionWith (aState.mPermittedCategories);
			mFlags.UnionWith (aState.mFlags);
		}

		public void InheritTriggers (StateDescriptor<T, TD> aState) {
			// List append, so inheriting from the same source twice duplicates its triggers.
			mTriggers.AddRange (aState.mTriggers);
		}

		/// <summary>
		/// Cierra la definición del estado.
		/// </summary>
		public void Close () {
			mClosedStartActions = mStartActions.ToArray ();
			mClosedTriggers = mTriggers.ToArray ();
		}
	}
}
