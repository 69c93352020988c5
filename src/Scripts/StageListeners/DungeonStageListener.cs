/*
 * Scripts a dungeon stage where the players escort a neutral "slavegirl" actor named "girl".
 * Update is a small state machine gated by mUseGuide: when enemies appear it enters danger and
 * runs PerformDanger, and after the room stays clear for a second it plays "safe", runs
 * PerformContinue and counts the repeat. Each of those cutscenes, like the intro, sets mUseGuide
 * back to true as its last step, so Update stays paused while a cutscene plays. Any stage event
 * runs EndZone, which sets mFinalCutscene so later danger and continue scenes skip dialogue, then
 * leads everyone out to dungeon_2.
 */
using System;
using DorteRia;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using static DorteRia.Conditions.Animation;

namespace BeatEmUpGame.Scripts.StageListeners
{
	class DungeonStageListener : StagePlayer.Listener
	{
        /// <summary>
        /// Set once enemies first appear and cleared only when the "safe" music plays, so "danger"
        /// music starts once per encounter.
        /// </summary>
        bool mDangerMusic;
        bool mDanger;

        bool mUseGuide;

        bool mFinalCutscene;

        /// <summary>
        /// Enemy-free countdown in seconds, refilled to 1 on entering danger.
        /// </summary>
        float mWaitTime;

        /// <summary>
        /// Number of cleared encounters; PerformDanger and PerformContinue choose their dialogue by
        /// it.
        /// </summary>
        int mRepeatCount;

		public override void Initialize()
		{
			StagePlayer.Inst.MinCameraY = -16;
			StagePlayer.Inst.MaxCameraY = 30;

            Commands.SetEchoSounds();

            PerformIntro();
		}

		public override void Update(float aDelta)
		{
            // I will use a guide 
            if (!mUseGuide) return;

            int enemyCount = StagePlayer.Inst.GetEnemyCount();

            // This runs before the danger branch, so on the frame enemies first appear both the
            // music and PerformDanger start.
            if (false == mDangerMusic && enemyCount > 0)
            {
                mDangerMusic = true;
                Commands.PerformMusicalEventByCurrentStage("danger");
            }

            if (mDanger)
            {
                if( 0 == enemyCount)
                {
                    // The countdown is not refilled when enemies come back, so the one second is
                    // total enemy-free time; with aDelta 0.25 it reaches 0 after four frames and,
                    // as the test is strictly below zero, finishes on the fifth.
                    mWaitTime -= aDelta;
                    if (mWaitTime < 0)
                    {
                        Commands.PerformMusicalEventByCurrentStage("safe");
                        mDangerMusic = false;
                        mWaitTime = 0;
                        mUseGuide = false;
                        mDanger = false;
                        // PerformContinue reads mRepeatCount when it builds its steps, so it sees
                        // the count before this increment; the first clearing uses the 0 lines.
                        PerformContinue();
                        mRepeatCount++;
                        return;
                    }
                }
            }
            else 
            {
                if (enemyCount > 0)
                {
                    mUseGuide = false;
                    mWaitTime = 1;
                    mDanger = true;
                    PerformDanger();
                    return;
                }
            }
		}

		public override void PerformEvent(int aIndex)
		{
			// The index is ignored; every stage event starts the zone exit.
			EndZone();
		}

        void PerformDanger()
        {
            // After EndZone has started, danger only hands control back to Update without
            // dialogue.
            if (mFinalCutscene)
            {
                mUseGuide = true;
                return;
            }

            Helper h = new Helper();

            String actor = "girl";

            // preguntar si el personaje girl está asignado
            h.WaitUntilAssignNeutralByType(actor, "slavegirl");

			// Lines vary by encounter number: 0, 1 and 2 have their own, and every later encounter
			// uses the same one.
			if (0 == mRepeatCount)
			{
				h.Wait(0.5f);
				h.PlayerTalk(h.P1, "^¡Lo sabía!", false, false);
				h.Wait(0.5f);
				h.PlayerTalk(h.P1, "^¡Cuidado!", false, false);
			}
			else if(1 == mRepeatCount)
				h.PlayerTalk(h.P1, "¿No se cansan eh?", false, false);
			else if (2 == mRepeatCount)
				h.PlayerTalk(h.P1, "^¡Abajo!", false, false);
			else
				h.PlayerTalk(h.P1, "^¿¡Más!?", false, false);


			h.Wait(0.5f);
			// The girl stops following and plays "afraid" until PerformContinue makes her rise.
			h.ActorRequestStateLiteral(actor, "NPC_DO_NOTHING");
			h.ActorAnimate(actor, "afraid");

			h.Wait(1f);

			if (0 == mRepeatCount)
				h.ActorTalk(actor, "¡Ten cuidado por favor!");

			h.Do(() => 
			{
				mUseGuide = true;
			});

			h.End();
        }

        void PerformContinue()
        {
            Helper h = new Helper();

            String actor = "girl";

            // preguntar si el personaje girl está asignado
            h.WaitUntilAssignNeutralByType(actor, "slavegirl");

            // During the final cutscene the girl just rises and resumes following, with no
            // dialogue.
            if (mFinalCutscene)
            {
                h.ActorAnimate(actor, "rise_from_afraid");

                h.WaitUntilActorCondition(actor, new IsAnimEnd());

                h.ActorRequestStateLiteral(actor, "NPC_FOLLOW_SCROLL");
                h.Do(() => 
                {
                    mUseGuide = true;
                });

                h.End();

                return;
            }

            // From the fourth clearing on no branch matches, so only the rise and follow steps
            // play.
            if (0 == mRepeatCount)
                h.PlayerTalk(h.P1, "Camino despejado.", false, false);
            else if (1 == mRepeatCount)
            {
                h.ActorTalk(actor, "¿Ya estamos a salvo?", false, false);

                if (h.IsGalMainPlayer)
                    h.PlayerTalk(h.P1, "Eso parece...", true, false);
                else
                    if (h.IsMasterMainPlayer)
                        h.PlayerTalk(h.P1, "Aquí dentro nunca lo estaremos... vamos.", true, false);
                    else
                        h.PlayerTalk(h.P1, "Sí... sigamos adelante.", true, false);
            }
            else if (2 == mRepeatCount)
            {
                if (h.IsMasterMainPlayer)
                {
                    h.PlayerTalk(h.MASTER, "Buena manera de mantenerse en forma, ¿eh?.", false, false);
                    h.ActorTalk(actor, "...", true, false);
                }
                else
                    h.PlayerTalk(h.P1, "Ya puedes levantarte.", true, false);
            }

            h.Wait(0.75f);

            h.ActorAnimate(actor, "rise_from_afraid");

            h.WaitUntilActorCondition(actor, new IsAnimEnd());

            h.ActorRequestStateLiteral(actor, "NPC_FOLLOW_SCROLL");
            h.Wait(1f);

            // This extra exchange plays only on the second clearing with a single player.
            if (1 == mRepeatCount && h.IsOnlyOnePlayer)
            {
                h.ActorTalk(actor, "¿Tú estás bien?");

                if (h.IsGalMainPlayer)
                    h.PlayerTalk(h.P1, "He estado peor.");
                else 
                    if (h.IsMinotaurMainPlayer)
                        h.PlayerTalk(h.P1, "Sí, no te preocupes.");
                    else
                        h.PlayerTalk(h.P1, "Mejor que nunca.");
            }

            h.Do(() =>
            {
                mUseGuide = true;
            });

            h.End();
        }

		/// <summary>
		/// Performs the intro.
		/// </summary>
		void PerformIntro()
		{
            // One minute is added to the stage timer before the intro.
            StagePlayer.Inst.AddTimerMinutes(1);

			Helper h = new Helper();
            

                String actor = "girl";

                // All players start hidden and are shown one by one, each displaced 200 back on Z
                // as it enters.
                h.PlayerSetVisible(h.P1, false);
                h.PlayerSetVisible(h.P2, false);
                h.PlayerSetVisible(h.P3, false);

                int spawmDistance = 200;

                h.SpawnActorNonParticipative(
                    actor,
                    "slavegirl",
                    "stand",
                    true,
                    0.1f,
                    0,
                    0.2f);

                h.MusicalEvent("start");

                // players enter the scene
                h.Wait(0.5f);

                h.PlayerDisplace(h.P1, 0, 0, -spawmDistance);
                h.PlayerSetVisible(h.P1, true);

                // P2 and P3 enter only when the player count reaches 2 and 3.
                if (h.PlayerCount > 1)
                {
                    h.Wait(0.5f);

                    h.PlayerDisplace(h.P2, 0, 0, -spawmDistance);
                    h.PlayerSetVisible(h.P2, true);

                    if (h.PlayerCount > 2)
                    {
                        h.Wait(0.5f);

                        h.PlayerDisplace(h.P3, 0, 0, -spawmDistance);
                        h.PlayerSetVisible(h.P3, true);
                    }
                }

                h.Wait(1f);
                h.WaitUntilAllPlayersReady();

                #region Slave girl talks

                h.Wait(0.5f);

                h.Wait(0.5f);

                if (h.IsGalMainPlayer)
                {
                    h.PlayerTalk(h.P1, "¿Sabes a dónde nos llevará este camino?");
                    h.ActorTalk(actor, "No... Pero tiene que ser mejor que el infierno del que venimos.");
                    h.PlayerTalk(h.P1, "Heh, me gusta tu optimismo.");
                }
                else
                    if (h.IsMasterMainPlayer)
                    {
                        h.PlayerTalk(h.P1, "No conocía este lugar... ¿Sabes a dónde nos lleva?");
                        h.ActorTalk(actor, "No, supongo que será una ruta de escape(?).");
                        h.PlayerTalk(h.P1, "Tal vez sea una conexión con otra de sus bases.");
                        if(h.IsMinotaurThere)
                        {
                            h.PlayerTalk(h.MINOTAUR, "Pero no puede ser, la base más cercana está a cientos de kilómetros de aquí.");
                            h.PlayerTalk(h.MASTER, "Habrá que averiguarlo.");
                            h.PlayerFaceAnother(h.P1, actor);
                            h.PlayerTalk(h.MASTER, "Hey tú.");
                            h.ActorTalk(actor, "?");
                            h.PlayerTalk(h.MASTER, "Esto podría ser muy peligroso.");
                        }
                    }
                    else
                    {
                        h.PlayerTalk(h.P1, "¿Sábes a dónde nos lleva este camino?");
                        h.ActorTalk(actor, "No, supongo que será una ruta de escape.");
                        h.PlayerTalk(h.P1, "Bueno... Pronto lo sabremos.");
                    }

                // facing to the actor
                h.PlayerFaceAnother(h.P1, actor);

                if (h.MoreThanOnePlayer)
                    h.PlayerTalk(h.P1, "Quédate cerca nuestro.");
                else
                    h.PlayerTalk(h.P1, "No te alejes de mí.");

                h.PlayerTalk(h.P1, "Si hay peligro agáchate hasta que yo te avise.");

                h.PlayerFaceRight(h.P1);
                h.ActorTalk(actor, "Ok...");
                h.PlayerTalk(h.P1, "¡Vamos!");

                #endregion

                h.PassiveModeDisable();

                h.ActorRequestStateLiteral(actor, "NPC_FOLLOW_SCROLL");

                h.MusicalEvent("title_start");
                h.ShowStageTitle(true);

                // Tips are earned after the title so they follow the intro.
                h.EarnTips(
                    Constants.TIP.GRAB_ESCAPES,
                    Constants.TIP.LONG_RANGE_SLOW_ENEMIES,
                    Constants.TIP.DEFENSE_ENEMIES,
                    Constants.TIP.TARGET_THROW);

                // Update only starts reacting to enemies after this final intro step.
                h.Do(() => 
                {
                    mUseGuide = true;
                });

            h.End();
		}

        void EndZone()
        {
            Helper h = new Helper();

            // Set when EndZone is called, before any step runs, so danger or continue scenes built
            // from now on take their short path.
            mFinalCutscene = true;

			h.SetFinalDestination("dungeon_2", Commands.TransitionPaperQuads);
			String actor = "girl";

            h.ConsoleWriteLine("Waiting for girl actor assignation.");
            h.WaitUntilAssignNeutralByType(actor, "slavegirl");

            h.WaitUntilNoEnemies();

            h.ConsoleWriteLine("Waiting for use guide flag.");
			// Waiting for mUseGuide keeps the exit from starting while a danger or continue
			// cutscene is still in progress.
			h.WaitForCondition(()=> { return mUseGuide; });
            h.WaitBeforeEnterPassiveMode();
				
			h.WaitUntilAllActorsReady();

			// Players move to different fractions of the screen so they stand apart before the
			// girl walks up.
			h.PlayerWalkToScreenZone(h.P1, 0.75f, 0.5f, 0, false);
			h.PlayerWalkToScreenZone(h.P2, 0.7f, 0.3f, 0, false);
			h.PlayerWalkToScreenZone(h.P3, 0.4f, 0.6f, 0, false);

			h.WaitUntilAllPlayersReady();

			h.ActorFaceToPlayer(actor, h.P1, true);
			h.PlayerFaceAnother(h.P1, actor, true);

            if(h.MoreThanOnePlayer)
			    h.PlayerTalk(h.P1, "Por aquí, síguenos.");
            else
                h.PlayerTalk(h.P1, "Por aquí, sígueme.");

			h.ActorWalkToScreenZone(actor, 0.6f, 0.5f, 0, false);

			h.WaitUntilActorReady(actor);

			h.ActorTalk(actor, "Ok", true, true, 16);

            h.MusicalEvent("leave");

            // All three players and the girl leave before the fade; EndStage then goes to
            // dungeon_2 with the paper-quad transition set above.
            h.PlayerLeaveScreen(h.P1);
            h.PlayerLeaveScreen(h.P2);
            h.PlayerLeaveScreen(h.P3);
            h.ActorLeaveScreen(actor);

			h.FadeOut();

            h.MusicalEvent("end");
			h.EndStage();
        }
	}
}
