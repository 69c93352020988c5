using System.Collections.Generic;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using IxnoNix.Framework.Utils.Gameplay;

namespace IxnoNix.Framework.Utils {
	/// <summary>
	/// Generic pool.
	/// </summary>
	/// <typeparam name="T">Generics object that will be pooled.</typeparam>
	public class GenericPool<T, INIT_PARAMS> where T : class, IGenericPoolObject<INIT_PARAMS>, new() where INIT_PARAMS : struct {
		T [] mObjectPool;
		List<int> mActiveIndexs;
		List<int> mInactiveIndexs;

		/// <summary>
		/// Every object is created up front and the pool never grows. Add and Insert return null
		/// when no index is free.
		/// </summary>
		public GenericPool (int aCapacity) {
			mObjectPool = new T[aCapacity];

			mActiveIndexs = new List<int> (aCapacity);
			mInactiveIndexs = new List<int> (aCapacity);
			for (int lC = 0; lC < aCapacity; lC++) {
				mObjectPool [lC] = new T ();
				mObjectPool [lC].SetPoolId (lC);
				mInactiveIndexs.Add (lC);
			}
		}

		/// <summary>
		/// Release all open references.
		/// </summary>
		public void Dispose () {
			for (int lC = 0; lC < mObjectPool.Length; lC++) {
				mObjectPool [lC] = null;
			}
			mObjectPool = null;
			mActiveIndexs.Clear ();
			mActiveIndexs = null;
			mInactiveIndexs.Clear ();
			mInactiveIndexs = null;
		}

		/// <summary>
		/// Clears the Pool. WARNING: If an object is "add" it will be overwritten.
		/// </summary>
		public void Clear () {
			// Indices are reset without resetting the objects. References already handed out stay
			// live and are reinitialized when reused.
			mActiveIndexs.Clear ();
			mInactiveIndexs.Clear ();
			for (int lIndex = 0; lIndex < Capacity; lIndex++)
				mInactiveIndexs.Add (lIndex);
		}

		/// <summary>
		/// Returns -1 after Dispose.
		/// </summary>
		public int Capacity {
			get {
				if (mObjectPool == null)
					return -1;
				return mObjectPool.Length;
			}
		}

		/// <summary>
		/// Enumerable object by updating the active object, if active object finished release a inactive Id
		/// </summary>
		public IEnumerable<T> UpdateAndGetActiveObjects () {
			T lTmpObj;
			int lIndex;
			// Walks backwards so RemoveAt never shifts entries not yet visited. Recycling is lazy
			// and happens only as the caller consumes the enumeration.
			for (int lC = mActiveIndexs.Count - 1; lC >= 0; lC--) {
				lIndex = mActiveIndexs [lC];
				lTmpObj = mObjectPool [lIndex];
				if (!lTmpObj.IsActiveObject) {
					mInactiveIndexs.Add (lIndex);
					mActiveIndexs.RemoveAt (lC);
				} else
					yield return lTmpObj;
			}
		}

		/// <summary>
		/// Skips inactive objects but does not recycle their indices.
		/// </summary>
		public IEnumerable<T> GetAllActiveObjects () {
			T lTmpObj;
			foreach (int lIndex in mActiveIndexs) {
				lTmpObj = mObjectPool [lIndex];
				if (lTmpObj.IsActiveObject)
					yield return lTmpObj;
			}
		}

		/// <summary>
		/// Adds the next inactive object to the pool
		/// </summary>
		/// <param name="aInitParams">Parameters for initialize the object</param>
		public T Add (INIT_PARAMS aInitParams) {
			if (mInactiveIndexs.Count == 0)
				return null;
			// Add puts the index at the front of the active list; since updates walk from the end,
			// it is updated last. Example: active [2,5], Add takes 7, giving [7,2,5] and update
			// order 5,2,7.
			int lIndex = mInactiveIndexs [0];
			mObjectPool [lIndex].Initialize (aInitParams);
			mActiveIndexs.Insert (0, lIndex);
			mInactiveIndexs.RemoveAt (0);
			return mObjectPool [lIndex];
		}

		/// <summary>
		///  Inserts the next inactive object to the pool, this object must be updated first, than this one
		/// </summary>
		/// <param name="aInitParams">Parameters for initialize the object</param>
		public T Insert (INIT_PARAMS aInitParams) {
			if (mInactiveIndexs.Count == 0)
				return null;
			int lIndex = mInactiveIndexs [0];
			mObjectPool [lIndex].Initialize (aInitParams);
			// Appending puts the index at the end, so this object is updated first.
			mActiveIndexs.Add (lIndex);
			mInactiveIndexs.RemoveAt (0);
			return mObjectPool [lIndex];
		}

		public int FreeObjects {
			get {
				if (mInactiveIndexs == null)
					return -1;
				return mInactiveIndexs.Count;
			}
		}
	}
}
