using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameUI.Gadgets
{
    /// <summary>
    /// The stage results under the STAGE CLEAR title; clearing the last stage wins the game.
    /// </summary>
    class StageClearGadget : StageResultsGadget
    {
        private readonly bool mFake;
        private readonly bool mLastLevel;

        /// <summary>
        /// The fake flag goes to the base constructor as well, so a fake clear also takes the
        /// base's fake path.
        /// </summary>
        public StageClearGadget(bool aFake, bool aLastLevel = false) : base(aFake)
        {
            mFake = aFake;
            mLastLevel = aLastLevel;
            // Replaces the "RESULTS" title the base constructor set.
            mStageClearText = Assets.TEXT_MANAGER.GetText("STAGE_CLEAR");
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Only a real clear of the last stage wins the game.
            if (mLastLevel && !mFake)
            {
                Commands.PerformWinGame();
            }
        }
    }
}
