namespace IxnoNix.Services.HistoryStateSystem
{
    /// <summary>
    /// A change that the HistoryStateManager can apply, revert and merge into the previous one.
    /// </summary>
    public interface IHistoryState
    {
        void Apply();
        void Revert();
        /// <summary>
        /// Decides whether this state and aOther may be merged into one.
        /// </summary>
        bool CanReplace(IHistoryState aOther);
        void RefreshChanges();
    }
}
