/*
 * Undoable command that appends one item to a list and calls a required refresh callback from
 * RefreshChanges. It never merges with another history state, so each add is undone separately.
 */
using System;
using System.Collections.Generic;

namespace IxnoNix.Services.HistoryStateSystem
{
    public class AddToList<T> : IHistoryState
    {
        private List<T> mWhere;
        private T mItem;
        private Action mRefreshMethod;

        public AddToList(T aItem, List<T> aWhere, Action aRefreshMethod)
        {
            if (aWhere == null) { throw new ArgumentNullException("aWhere"); }
            if (aRefreshMethod == null) { throw new ArgumentNullException("aRefreshMethod"); }

            this.mWhere = aWhere;
            this.mItem = aItem;
            this.mRefreshMethod = aRefreshMethod;
        }

        public void Apply()
        {
            this.mWhere.Add(this.mItem);
        }

        public void Revert()
        {
            // Removes the last element rather than searching for mItem. It therefore depends on
            // reverts running in reverse order of applies, as HistoryStateManager and
            // HistoryStateBucket do.
            this.mWhere.RemoveAt(this.mWhere.Count - 1);
        }

        public bool CanReplace(IHistoryState aOther)
        {
            return false;
        }

        public void RefreshChanges()
        {
            this.mRefreshMethod();
        }

        public override string ToString()
        {
            return "Add " + this.mItem
                + " to " + this.mWhere + ".";
        }
    }
}
