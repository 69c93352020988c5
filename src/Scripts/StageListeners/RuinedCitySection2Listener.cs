/*
 * Scripts a stage with an entrance cutscene on start. Event BOSS, at index 0, runs a boss fight
 * and then the exit toward slaughterhouse. Every Helper call addresses the boss by the tag in
 * BOSS, so all of those calls must use the same string.
 */
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class RuinedCitySection2Listener : StagePlayer.Listener
    {
        const int EV_BOSS = 0;

        const string BOSS = "boss";

        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;

            DoEntrance();
        }

        public override string GetEventName(int aIndex)
        {
            if (aIndex == EV_BOSS)
                return "BOSS";

            return base.GetEventName(aIndex);
        }

        /// <summary>
        /// Any index but EV_BOSS is ignored.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {
            if (aIndex == EV_BOSS)
            {
                DoBoss();
            }
        }

        private void DoEntrance()
        {
            Helper h = new Helper();
            h.PassiveModeEnable();
            h.MusicalEvent("start");
            h.MakePlayersEnterFromSide(false, false);
            h.WaitUntilAllPlayersReady();
            h.PassiveModeDisable();
            h.End();
        }

        private void DoBoss()
        {
            Helper h = new Helper();

            h.BoundsLock();
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.MusicalEvent("pre_boss");
            h.WaitUntilAllActorsReady();

            // Players are placed at screen zones (0.4, 0.5), (0.3, 0.3) and (0.3, 0.7). The boss
            // spawns only after all actors are ready again.
            h.PlayerWalkToScreenZone(h.P1, 0.4f, 0.5f);
            h.PlayerWalkToScreenZone(h.P2, 0.3f, 0.3f);
            h.PlayerWalkToScreenZone(h.P3, 0.3f, 0.7f);
            h.WaitUntilAllActorsReady();

            h.SpawnBoss(BOSS, "PUGICAT_BOSS", "stand", false, 1.1f, 0f, 0.5f);
            h.ActorWalkRelative(BOSS, -90, 0, 0);
            // The players turn to face right while the boss walks in by -90.
            h.PlayerFaceRight(h.P1);
            h.PlayerFaceRight(h.P2);
            h.PlayerFaceRight(h.P3);
            h.WaitUntilActorReady(BOSS);

            h.MusicalEvent("boss_fight");
            h.ActorIncrementLifeByCharacterAmount(BOSS, 100);
            h.ActorRegisterAsBoss(BOSS);
            // Passive mode is turned off only after the boss is registered, so the fight begins
            // with it in place.
            h.PassiveModeDisable();

            h.WaitUntilActorDead(BOSS);
            h.WinBossBattle(false);
            h.ShowStageClear(false);

            // After the boss dies and the win is shown, the exit passes through two transitions.
            h.SetFinalDestination("slaughterhouse", Commands.TransitionScreenCard, Commands.TransitionPaperQuads);
            h.MusicalEvent("leave");
            h.MakePlayersLeaveScreen();
            h.WaitUntilAllPlayersLeaveScreen();
            h.MusicalEvent("end");

            h.FadeOut();
            h.EndStage();
        }
    }
}
