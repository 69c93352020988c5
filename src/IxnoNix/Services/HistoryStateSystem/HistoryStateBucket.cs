/*
 * Groups several history states into one undo step. Apply and RefreshChanges run the members in
 * insertion order and Revert runs them in reverse, so later members are undone first. It never
 * merges with another state.
 */
using System.Collections.Generic;

namespace IxnoNix.Services.HistoryStateSystem
{
    public class HistoryStateBucket : IHistoryState
    {
        private readonly List<IHistoryState> states = new List<IHistoryState>();

        public HistoryStateBucket()
        {
        }

        public HistoryStateBucket(params IHistoryState[] aState)
        {
            this.AddState(aState);
        }

        public void AddState(params IHistoryState[] aState)
        {
            this.states.AddRange(aState);
        }

        public void Apply()
        {
            for (int i = 0; i < this.states.Count; ++i)
            {
                this.states[i].Apply();
            }
        }

        public void Revert()
        {
            // Reverse order restores the state each member saw when it was applied; an AddToList
            // member, for instance, needs its item to still be last.
            for (int i = this.states.Count - 1; i >= 0; --i)
            {
                this.states[i].Revert();
            }
        }

        public bool CanReplace(IHistoryState aOtherState)
        {
            return false;
        }

        public void RefreshChanges()
        {
            for (int i = 0; i < this.states.Count; ++i)
            {
                this.states[i].RefreshChanges();
            }
        }
    }
}
