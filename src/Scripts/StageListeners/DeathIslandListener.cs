/*
 * Scripts the coast and path zones of one stage: Initialize runs a zone-specific setup that sets
 * camera limits, the floor effect provider and a StormController2, then builds an intro cutscene
 * on a Helper. Update ticks the storm controller and fades background group 1 in while mRain is
 * set and out otherwise, so rain appears gradually. PerformEvent maps stage event indices to
 * actions: 0 toggles rain, 1 builds the zone's exit (coast) or boss sequence (path), and 2 runs a
 * path-only section change. BossFight chains into EndScene through a Helper Do step. PATH_STRETCH
 * gets no setup or event handling here.
 */
using IxnoNix.Core;
using BeatEmUpGame.Data;
using DorteRia;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;

namespace BeatEmUpGame.Scripts.StageListeners
{
	class DeathIslandListener : StagePlayer.Listener
	{
        public enum ZONE
        {
            COAST,
            PATH,
            PATH_STRETCH,
        }

		public DeathIslandListener(ZONE zone)
		{
            mZone = zone;
		}

        ZONE mZone;
        Utils.StormController2 mStormController;
        bool mRain;

		public override void Initialize()
		{
            switch (mZone)
            {
                case ZONE.COAST:
                    CoastInitialize();
                    break;

                case ZONE.PATH:
                    PathInitialize();
                    break;
            }
		}

		public override void Update(float aDelta)
		{
            if (mStormController != null)
                mStormController.Update(aDelta);

            // The alpha steps toward 1 when raining or 0 when not, by at most aDelta * 0.5 per
            // frame; with aDelta 0.02 each step is 0.01, so a full fade takes about two seconds.
            GameField.Inst.Background.GroupControls[1].Alpha = 
                MathBasics.MoveValue(GameField.Inst.Background.GroupControls[1].Alpha, mRain ? 1f : 0f, aDelta * 0.5f);
		}

		public override void PerformEvent(int aIndex)
		{
            if (0 == aIndex)
            {
                // Each index-0 event flips the rain state; only turning rain on plays the
                // "rain_start" musical event, and stopping it is silent apart from the background
                // fade.
                mRain = !mRain;

                if (mRain) Commands.PerformMusicalEventByCurrentStage("rain_start");
                return;
            }

            if (1 == aIndex)
            {
                switch (mZone)
                {
                    case ZONE.COAST:
                        {
                            Helper h = new Helper();

                            // The destination and its fade transition are set before the waits, so
                            // the EndStage step at the end of this sequence leads to
                            // death_island_path.
                            h.SetFinalDestination("death_island_path", Commands.TransitionFade);

                            h.WaitUntilNoEnemies();
                            h.WaitBeforeEnterPassiveMode();

                            h.WaitUntilAllPlayersReady();

                            h.MakePlayersLeaveScreen();

                            h.Wait(2);

                            h.MusicalEvent("leave");

                            h.FadeOut();
                            h.EndStage();
                        }
                        break;

                    case ZONE.PATH:
                        {
                            Helper h = new Helper();

                            // Entries stay locked from here until BossFight unlocks them to let
                            // the boss in.
                            h.NewEntriesLock();

                            h.WaitUntilNoEnemies();

                            h.WaitBeforeEnterPassiveMode();

                            // BossFight runs when this Do step is reached and builds its own
                            // Helper sequence.
                            h.Do(BossFight);

                            h.End();
                        }
                        break;
                }
                return;
            }

            // Index 2 only acts in the path zone; in the coast it falls through and does nothing.
            if (2 == aIndex &&
                ZONE.PATH == mZone)
            {
                Helper h = new Helper();

                // Bounds stay locked until the current enemies are cleared, then open again before
                // waiting for a "rat" to be bound to the name "excuse".
                h.BoundsLock();
                h.WaitUntilNoEnemies();
                h.MusicalEvent("pre_change_section");

                h.BoundsUnlock();
                h.WaitUntilAssignEnemyByType("excuse", "rat");
                h.MusicalEvent("change_section");

                h.End();
                return;
            }
		}

        #region Boss fight

        void BossFight()
        {
            #region Helper pointers

            // All steps reference the boss by the name "boss", which WaitUntilAssignEnemyByType
            // later binds to the first "colonel" enemy.
            Helper h = new Helper();

            string boss = "boss";

            #endregion

            h.CameraModeSetLead();

            h.MusicalEvent("pre_boss");

            // The three players are lined up around custom spot 1 at staggered offsets before the
            // boss appears.
            h.PlayerWalkToCustomSpot(h.P1, 1, -64, 00, 1);
            h.PlayerWalkToCustomSpot(h.P2, 1, -96, -32, 1);
            h.PlayerWalkToCustomSpot(h.P3, 1, -128, 32, 1);

            h.WaitUntilAllPlayersReady();

            h.Wait(1);

            h.PlayerWalkRelative(h.P1, 96, 0, 0);
            h.WaitUntilPlayerReady(h.P1);

            StagePlayer.Inst.GetFirstCustomSpot(1);

            // Entries open just long enough for the colonel to be assigned as the boss, then lock
            // again so nothing else joins during the dialogue.
            h.NewEntriesUnlock();

            h.WaitUntilAssignEnemyByType(boss, "colonel");

            h.NewEntriesLock();

            h.SoundPlay(Assets.VOICE_HE_HE_HE_1);
            h.SoundPlay(Assets.SND_WATER_SPLASH_OUT);

            h.MusicalEvent("boss_appear");

            h.PlayerFaceAnother(h.P1, boss);

            h.PlayerTalk(h.P1, "^!?", true, false);

            h.Wait(0.2f);
            h.PlayerFaceAnother(h.P2, boss);

            h.Wait(0.2f);
            h.PlayerFaceAnother(h.P3, boss);

            h.WaitUntilActorReady(boss);

            h.ActorAct(boss, Constants.ACT_ANIM.CHALLENGE);

            // MoreThanOnePlayer picks the plural or singular wording of each boss line.
            if (h.MoreThanOnePlayer)
                h.ActorTalk(boss, "¡Ha llegado su hora!");
            else
                h.ActorTalk(boss, "¡Ha llegado tu hora!");

            h.ActorAct(boss, Constants.ACT_ANIM.NORMAL);

            if (GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD))
                h.PlayerTalk(h.P1, "¿¡Tú otra vez!?");

            // The extended exchange only plays if the FIRST_GIRL_TRAGIC_DEAD story event happened;
            // otherwise the boss goes from its challenge pose straight into the fight.
            if (GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD))
            {
                if (h.MoreThanOnePlayer)
                    h.ActorTalk(boss, "Es sorprendente que hayan derrotado a mis dos hermanos...");
                else
                    h.ActorTalk(boss, "Es sorprendente que hayas derrotado a mis dos hermanos...");

                h.ActorTalk(boss, "Aún así...");

                h.ActorAct(boss, Constants.ACT_ANIM.CHALLENGE);

                if (h.MoreThanOnePlayer)
                    h.ActorTalk(boss, "¡Jamás pasarán de este punto!");
                else
                    h.ActorTalk(boss, "¡Jamás pasarás de este punto!");

                h.ActorAct(boss, Constants.ACT_ANIM.NORMAL);
            }

            if (GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD))
            {
                // The reply comes from Gal if present, else Minotaur, else Master; if none is
                // present no player answers but the boss still challenges.
                if (h.IsGalThere)
                {
                    if (h.IsGalOnly)
                    {
                        h.PlayerTalk(h.GAL, "Tienes razón... al menos...");

                        h.PlayerAct(h.GAL, Constants.ACT_ANIM.CHALLENGE);
                        h.PlayerTalk(h.GAL, "¡No lo haré antes de hacerte pedazos!");
                    }
                    else
                        h.PlayerTalk(h.GAL, "Eso lo veremos.");
                }
                else
                    if (h.IsMinotaurThere)
                        h.PlayerTalk(h.MINOTAUR, "Ríndete si no quieres terminar como ellos.");
                    else
                        if (h.IsMasterThere)
                            h.PlayerTalk(h.MASTER, "Te envairé junto con ellos en un instante.");

                h.ActorAct(boss, Constants.ACT_ANIM.CHALLENGE);
                h.MusicalEvent("boss_challenge");

                h.ActorTalk(boss, "¡Cállate y muere!");
            }

            h.PlayerRequestState(h.GAL, "stand");

            h.CameraModeSetNormal();

            h.ActorIncrementLifeByCharacterAmount(boss, 100);
            h.ActorFlagEnable(boss, "_keep_corpse");
            h.ActorRegisterAsBoss(boss);

            h.MusicalEvent("boss_fight");

            h.PassiveModeDisable();
            // New entries reopen only once the 0.75 energy condition on the boss is met, so other
            // enemies can join for the rest of the fight.
            h.WaitUntilActorLoseEnergy(boss, 0.75f);

            h.NewEntriesUnlock();
            h.WaitUntilActorDead(boss);

            // Clearing is shown only after the boss dies, and EndScene then queues the walk-off.
            h.WinBossBattle(false);

            h.ShowStageClear(false);

            h.Do(EndScene);
            h.End();
        }

        void EndScene()
        {
            Helper h = new Helper();

            // No transition argument is passed here, unlike the coast exit.
            h.SetFinalDestination("fortress_entrance");

            h.WaitUntilAllPlayersReady();

            h.PlayerWalkToCustomSpot(h.P1, 1, -64, 00, -1);
            h.PlayerWalkToCustomSpot(h.P2, 1, -96, -16, 1);
            h.PlayerWalkToCustomSpot(h.P3, 1, -128, 16, 1);

            h.WaitUntilAllPlayersReady();

            h.Wait(1);

            h.MakePlayersLeaveScreen();
            h.MusicalEvent("leave");

            h.FadeOutSlow();
            // Storm sound is turned off after the slow fade and before EndStage; this uses the
            // controller made by the zone setup.
            h.Do(() =>
            {
                mStormController.EnabledSound = false;
            });
            h.EndStage();
        }

        #endregion

        #region Coast Initialize

        void CoastInitialize()
        {
            // The coast uses the sand floor effect for every character, with no per-height choice
            // as in the path zone.
            GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnSand;

            StagePlayer.Inst.MinCameraY = -60;
            StagePlayer.Inst.MaxCameraY = 32;
            StagePlayer.Inst.CameraVerticalAligmentOffset = -16;

            // Back and front layer indices match the path zone; the coast storm plays at half the
            // path volume.
            mStormController = new Scripts.StageListeners.Utils.StormController2();
            mStormController.BackIndex = 3;
            mStormController.FrontIndex = 2;
            mStormController.Volume = 0.25f;

            Helper h = new Helper();

            h.MusicalEvent("start");

            // displace the camera to look to the left
            h.CameraOffsetDisplace(300, -60, 0, true);  // to left
            // The camera then pans back over 4 seconds before the title shows.
            h.CameraOffsetDisplace(0, 32, 4);

            h.Wait(1);
            h.ShowStageTitle(false);
            h.Wait(1);

            h.CameraOffsetRestore(4);
            h.Wait(3);

            h.PassiveModeDisable();

            h.End();

            // The rain layer starts invisible in the coast; it fades in only after an index-0
            // event sets mRain.
            GameField.Inst.Background.GroupControls[1].Alpha = 0;
        }

        #endregion

        #region Path Initialize

        void PathInitialize()
        {
            // The path allows the camera lower (-96) than the coast (-60).
            StagePlayer.Inst.MinCameraY = -96;
            StagePlayer.Inst.MaxCameraY = 32;
            StagePlayer.Inst.CameraVerticalAligmentOffset = -16;

            mStormController = new Scripts.StageListeners.Utils.StormController2();
            mStormController.BackIndex = 3;
            mStormController.FrontIndex = 2;
            mStormController.Volume = 0.5f;

            GameField.Inst.ExtraEffectProvider = PathMakeFloorEffect;
            GameField.Inst.WaterAlpha = 0.5f;

            // Custom spot 0 marks where the border is cut; without that spot no cut is made.
            StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(0);

            if (null != spot)
                GameField.Inst.SetBorderCut(spot.X, spot.Z, +1);

            // The path starts raining, so Update fades background group 1 toward full visibility
            // from the first frame.
            mRain = true;

            Helper h = new Helper();

            // The screen goes black at once so the far camera displacement (1024, -100) happens
            // unseen before the slow fade-in reveals it.
            h.FadeOutSuddenly();

            h.MusicalEvent("start");

            h.Wait(1);
            h.CameraOffsetDisplace(1024, -100, 0, true);
            h.FadeInSlow();

            h.Wait(1);

            h.CameraOffsetDisplace(-30, 120, 4, true);
            h.CameraOffsetRestore(4);

            h.Wait(3);
            h.PassiveModeDisable();
            h.End();
        }

        /// <summary>
        /// Picks the default floor effect when the character's IntY is more than 8 below the
        /// wall-free floor value at its position, and the water surface effect otherwise or when
        /// who is null; with a floor of 40, IntY 30 gives the default effect and IntY 35 gives
        /// water.
        /// </summary>
        bool PathMakeFloorEffect(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            if (null != who && who.IntY < GameField.Inst.GetFloorAtWithoutWalls(who.IntX, who.IntZ) - 8)
            {
                return Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
            }

            return Commands.MakeFloorEffectOnWaterSurface(effectType, who, x, y, z, direction);
        }
        #endregion
    }
}
