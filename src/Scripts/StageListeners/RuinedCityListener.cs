/*
 * Scripts a stage. Initialize sets the camera's vertical range and runs the entrance cutscene,
 * which Helper builds step by step. The stage data can refer to one custom spot, EXIT, and one
 * event, LEAVE, both at index 0. Performing LEAVE runs the exit cutscene, which leads to
 * abandoned_city_2.
 */
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class RuinedCityListener : StagePlayer.Listener
    {
        const int SPOT_EXIT = 0;

        const int EV_LEAVE = 0;

        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;

            DoEntrance();
        }

        public override string GetCustomSpotName(int aId)
        {
            if (aId == SPOT_EXIT)
                return "EXIT";

            return base.GetCustomSpotName(aId);
        }

        public override string GetEventName(int aIndex)
        {
            if (aIndex == EV_LEAVE)
                return "LEAVE";

            return base.GetEventName(aIndex);
        }

        /// <summary>
        /// Any index but EV_LEAVE is ignored.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {
            if (aIndex == EV_LEAVE)
            {
                DoLeave();
            }
        }

        private void DoEntrance()
        {
            Helper h = new Helper();
            h.PassiveModeEnable();
            h.MusicalEvent("start");
            h.ShowStageTitle(false);
            h.MakePlayersEnterFromSide(false, false);
            h.WaitUntilAllPlayersReady();
            h.PassiveModeDisable();
            h.End();
        }

        private void DoLeave()
        {
            Helper h = new Helper();

            h.SetFinalDestination("abandoned_city_2", Commands.TransitionPaperQuads);

            h.Wait(0.5f);
            // The exit starts only once the remaining enemies are gone and all players are ready.
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.WaitUntilAllPlayersReady();

            // P2 and P3 aim at offsets of (-48, -16) and (-96, 16) from the exit spot, so the
            // three players line up behind P1 instead of stacking on one point.
            h.PlayerWalkToCustomSpot(h.P1, SPOT_EXIT, 0, 0, 1, false);
            h.PlayerWalkToCustomSpot(h.P2, SPOT_EXIT, -48, -16, 1, false);
            h.PlayerWalkToCustomSpot(h.P3, SPOT_EXIT, -96, 16, 1, false);
            h.CameraModeSetLead();
            h.WaitUntilAllActorsReady();

            h.MusicalEvent("leave");
            h.MakePlayersLeaveScreen();
            h.WaitUntilAllPlayersLeaveScreen();

            h.FadeOut();
            h.EndStage();
        }
    }
}
