using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    /// <summary>
    /// The listener of the stages without one of their own (test stages, the title's attract demo): the stage's waves
    /// are played as they are; the LOOP event plays them again from the first one, and once the stage is won the
    /// players leave and the stage ends.
    /// </summary>
    class TestListener : StagePlayer.Listener
    {
        const int EV_LOOP = 0;

        bool mLeaving;

        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;

            StagePlayer.Inst.UseDefaultHud = Globals.GetGlobalBool("hud_visible", true);

            mLeaving = false;

            Helper h = new Helper();
            h.MusicalEvent("start");
            h.PassiveModeDisable();
            h.End();
        }

        public override void Update(float aDelta)
        {
            if (!mLeaving && StagePlayer.Inst.State == StagePlayer.STATE.WIN)
            {
                mLeaving = true;
                DoLeave();
            }
        }

        public override string GetEventName(int aIndex)
        {
            if (aIndex == EV_LOOP)
                return "LOOP";

            return base.GetEventName(aIndex);
        }

        public override void PerformEvent(int aIndex)
        {
            if (aIndex == EV_LOOP)
            {
                StagePlayer.Inst.LoopWavePlayer(0);
            }
        }

        private void DoLeave()
        {
            Helper h = new Helper();
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.WaitUntilAllPlayersReady();
            h.MusicalEvent("leave");
            h.MakePlayersLeaveScreen();
            h.WaitUntilAllPlayersLeaveScreen();
            h.FadeOut();
            h.EndStage();
        }
    }
}
