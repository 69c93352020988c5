/*
 * Keeps a linear undo/redo history: mCommandHistory holds states in order, and mUndoIndex points
 * at the last applied one, with later entries available for redo. Adding a state drops any redo
 * entries, then applies and refreshes it. It can also silently replace the current state when the
 * new one reports CanReplace. Undo, Redo and every add raise OnChange, and MustSave compares the
 * current position with the one recorded by NotifySave.
 */
using System;
using System.Collections.Generic;

namespace IxnoNix.Services.HistoryStateSystem
{
    public class HistoryStateManager
    {
        public event Action OnChange;

        /// <summary>
        /// History index at the last save. -1 means the empty history was saved. -2 means the saved
        /// position was discarded; it can never match again, since mUndoIndex never goes below -1.
        /// </summary>
        private int mLastSaveHistory = -1;

        /// <summary>
        /// -1 when nothing is applied; otherwise the index of the state Undo would revert next.
        /// </summary>
        private int mUndoIndex = -1;
        private List<IHistoryState> mCommandHistory = new List<IHistoryState>();

        public System.Collections.ObjectModel.ReadOnlyCollection<IHistoryState> HistoryStates
        {
            get { return mCommandHistory.AsReadOnly(); }
        }

        public int HistoryIndex
        {
            get { return mUndoIndex; }
        }

        public bool MustSave
        {
            get { return this.mUndoIndex != this.mLastSaveHistory; }
        }

        public void NotifySave()
        {
            this.mLastSaveHistory = this.mUndoIndex;
        }

        public int HistoryStateCount
        {
            get { return this.mCommandHistory.Count; }
        }

        public void ResetHistory()
        {
            this.mUndoIndex = -1;
            this.mLastSaveHistory = -1;
            this.mCommandHistory.Clear();
        }

        private void SilentUndo()
        {
            if (this.CanUndo)
            {
                this.mCommandHistory[mUndoIndex].Revert();
                this.mUndoIndex--;
            }
        }

        public void Undo()
        {
            if (this.CanUndo)
            {
                this.mCommandHistory[mUndoIndex].Revert();
                this.mCommandHistory[mUndoIndex].RefreshChanges();
                mUndoIndex--;
                NotifyChange();
            }
        }

        public bool CanUndo
        {
            get
            {
                return mUndoIndex >= 0;
            }
        }

        public void Redo()
        {
            if (this.CanRedo)
            {
                // The index advances before Apply because the entry to redo is the one just after
                // the current position.
                mUndoIndex++;
                this.mCommandHistory[mUndoIndex].Apply();
                this.mCommandHistory[mUndoIndex].RefreshChanges();

                NotifyChange();
            }
        }

        public bool CanRedo
        {
            get
            {
                return mUndoIndex < mCommandHistory.Count - 1;
            }
        }

        public void AddHistoryState(IHistoryState aState)
        {
            // The new state is asked whether it can replace the current one. If so, the current
            // one is reverted without refresh or notification, and the removal below then drops it
            // from the list.
            if (CanUndo && aState.CanReplace(mCommandHistory[mUndoIndex]))
            {
                SilentUndo();
            }
            if (CanRedo)
            {
                mCommandHistory.RemoveRange(mUndoIndex + 1, mCommandHistory.Count - mUndoIndex - 1);
                if (mLastSaveHistory > mUndoIndex)
                {
                    // The saved position was in the discarded tail, so MustSave stays true until
                    // the next NotifySave. Example: after saving at index 2 and undoing to 0,
                    // adding a state removes entries 1 and 2.
                    mLastSaveHistory = -2;
                }
            }
            mUndoIndex++;
            mCommandHistory.Add(aState);
            aState.Apply();
            aState.RefreshChanges();
            NotifyChange();
        }

        private void NotifyChange()
        {
            if (OnChange != null)
            {
                OnChange();
            }
        }
    }
}
