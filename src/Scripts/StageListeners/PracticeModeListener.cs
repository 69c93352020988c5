using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI.Gadgets;

namespace BeatEmUpGame.Scripts.StageListeners
{
    /// <summary>
    /// Training: the combo challenges of the chosen grade, run by the ComboPracticeGadget, in the bloody cage.
    /// </summary>
    class PracticeModeListener : StagePlayer.Listener
    {
        ComboPracticeGadget mComboPracticeGadget;

        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;

            // Training has no time limit
            StagePlayer.Inst.SetTimerMinutes(999999);

            StagePlayer.Inst.VisibleTitleThumbnail = false;
            StagePlayer.Inst.DisabledSkipControls = true;
            StagePlayer.Inst.UseCutsceneBars = false;
            GameField.Inst.UseCameraLimitsAsBounds = true;

            mComboPracticeGadget = new ComboPracticeGadget();
            StagePlayer.Inst.AddGadjet(mComboPracticeGadget);

            StagePlayer.Inst.DisablePassiveMode();
        }
    }
}
