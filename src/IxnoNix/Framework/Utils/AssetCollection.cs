/*
 * Holds assets by name for lookup, plus a list in insertion order that loading walks one asset per
 * InitializePartial call, so a caller can show LoadingProgress between calls. Load repeats that
 * call until every listed asset has been visited.
 */
using System;
using System.Collections.Generic;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// Assets by name, loaded all at once or one by one (InitializePartial) behind a loading screen.
    /// </summary>
    public class AssetCollection<T> : IDisposable where T : Asset
    {
        private readonly Dictionary<string, T> mAssets = new Dictionary<string, T>();
        private readonly List<T> mLoadOrder = new List<T>();
        private int mLoadedCount;

        public void Add(string aName, T aAsset)
        {
            // Dictionary.Add throws on a duplicate name before the list changes, so both
            // collections keep the same size.
            mAssets.Add(aName, aAsset);
            mLoadOrder.Add(aAsset);
        }

        public T Get(string aName)
        {
            return mAssets[aName];
        }

        public IEnumerable<KeyValuePair<string, T>> GetAll()
        {
            return mAssets;
        }

        public bool Contains(string aName)
        {
            return mAssets.ContainsKey(aName);
        }

        public bool IsLoaded
        {
            get { return mLoadedCount == mLoadOrder.Count; }
        }

        public float LoadingProgress
        {
            // An empty collection counts as done; 1 of 4 loaded gives 0.25.
            get { return mLoadOrder.Count == 0 ? 1f : (float)mLoadedCount / mLoadOrder.Count; }
        }

        public void Load()
        {
            while (!IsLoaded)
            {
                InitializePartial();
            }
        }

        /// <summary>
        /// Loads the next asset not loaded yet.
        /// </summary>
        public void InitializePartial()
        {
            if (IsLoaded)
                return;

            T lAsset = mLoadOrder[mLoadedCount];
            if (!lAsset.IsLoaded)
                lAsset.Load();
            mLoadedCount++;
        }

        public void Dispose()
        {
            foreach (T lAsset in mLoadOrder)
            {
                lAsset.Dispose();
            }
            // Resetting the count lets Load walk the assets again after Dispose.
            mLoadedCount = 0;
        }
    }
}
