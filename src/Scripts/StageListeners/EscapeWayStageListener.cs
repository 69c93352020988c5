/*
 * Runs one stage's camera and background animation together with its two scripted cutscenes, the
 * intro and the pre-boss fight. Initialize sets the vertical camera range, starts the sky fully
 * shown and builds the intro script. Update advances a timer that cycles the tint of background
 * group 1, fades that group by camera position, and eases mShowSkyValue toward 1 or 0 before
 * mapping it to rounded camera offsets. The scripts reach Update only through mShowSky and
 * mShowSkyHorizontalMove, which they flip inside Do callbacks. GetEventName and PerformEvent
 * expose the two scripts as events 0 and 1.
 */
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using static BeatEmUpGame.Data.Code;

using IxnoNix.Core;

namespace BeatEmUpGame.Scripts.StageListeners
{
	class EscapeWayStageListener: StagePlayer.Listener
	{
		/// <summary>
		/// Seconds accumulated from aDelta since Initialize; it only drives the tint cycle in
		/// Update.
		/// </summary>
		float mTime;
		/// <summary>
		/// Eased progress kept in 0..1 by the clamps in Update; it feeds both camera offsets.
		/// </summary>
		float mShowSkyValue;
		/// <summary>
		/// Direction for mShowSkyValue: true raises it by 0.25 per unit of aDelta (4 units from 0
		/// to 1), false lowers it by 0.5 (2 units from 1 to 0).
		/// </summary>
		bool mShowSky;
		/// <summary>
		/// While false, Update stops writing CameraOffsetX, so the horizontal offset keeps whatever
		/// value it last had.
		/// </summary>
		bool mShowSkyHorizontalMove;

		/// <summary>
		/// Runs before any Update, so the timer, camera range and sky state are set before the
		/// first frame reads them.
		/// </summary>
		public override void Initialize()
		{
			mTime = 0;
			StagePlayer.Inst.MinCameraY = -48;
			StagePlayer.Inst.MaxCameraY = 48;

			mShowSky = true;
			mShowSkyHorizontalMove = true;
			// The starting value matches mShowSky, so Update's first frames make no eased
			// transition.
			if (mShowSky)
			{
				mShowSkyValue = 1;
			}
			else
			{
				mShowSkyValue = 0;
			}

			// The intro script is built here at stage start, and it can also be run again through
			// event 0.
			PerformIntro();
		}

		public override void Update(float aDelta)
		{
			mTime += aDelta;

			// The first colour argument is (mTime mod 2π)·4, which repeats every ~6.28 units; for
			// example mTime = 7 gives 0.7168·4 ≈ 2.87. Alpha follows the camera position's portion
			// across 180..380.
			GameField.Inst.Background.GroupControls[1].Tint = Palette.CreateColor((mTime % 6.2831855f) * 4, 1, 1);
			GameField.Inst.Background.GroupControls[1].Alpha = MathBasics.GetValuePortion(StagePlayer.Inst.CurrentCameraPos, 180, 380);

			if (mShowSky)
			{
				// Without these clamps, easing would receive values outside 0..1 once the value
				// overshoots in a frame.
				mShowSkyValue += 0.25f * aDelta;
				if (mShowSkyValue > 1)
				{
					mShowSkyValue = 1;
				}
			}
			else
			{
				mShowSkyValue -= 0.5f * aDelta;
				if (mShowSkyValue < 0)
				{
					mShowSkyValue = 0;
				}
			}

			if (mShowSkyHorizontalMove)
			{
				// Only the 0..0.75 part of mShowSkyValue drives X, and it passes through two
				// easings before Median with 0 and -320. Round keeps the offset on whole pixels.
				GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(0, -320, Interpolation.EaseInOutQuad(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mShowSkyValue, 0, 0.75f)))));
			}

			// Vertical uses the whole 0..1 range and runs even when horizontal movement is off,
			// which is how the closing scene moves only Y.
			GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(0, -110, Interpolation.EaseInOutQuad(mShowSkyValue)));
		}

		/// <summary>
		/// Names for the two events PerformEvent accepts; any other index falls back to the base
		/// name.
		/// </summary>
		public override string GetEventName(int aIndex)
		{
			switch (aIndex)
			{
				case 0: return "Intro";
				case 1: return "Pre Boss";
			}

			return base.GetEventName(aIndex);
		}

		/// <summary>
		/// Indices other than 0 and 1 do nothing.
		/// </summary>
		public override void PerformEvent(int aIndex)
		{
			switch (aIndex)
			{
				case 0:
					PerformIntro();
					break;

				case 1:
					PerformBossIntro();
					break;
			}
		}

		private void PerformIntro()
		{
			Helper cutScene = new Helper();
			// Spawning of new entries stays blocked until both intro enemies are dead; it is
			// unlocked near the end of the script.
			cutScene.NewEntriesLock();

			string corpseName1 = "deadGirl1";
			string corpseName2 = "deadGirl2";
			string corpseName3 = "deadBoy1";
			string entryName1 = "en1";
			string entryName2 = "en2";

			// Limits are ignored so the displacement and walk below can move players past the
			// stage limits. PlayerActiveLimits restores them once all players are ready.
			cutScene.PlayerIgnoreLimits(cutScene.P1);
			cutScene.PlayerIgnoreLimits(cutScene.P2);
			cutScene.PlayerIgnoreLimits(cutScene.P3);
			cutScene.Wait(0);
			cutScene.PlayerDisplace(cutScene.P1, -354, 0, 0);
			cutScene.PlayerDisplace(cutScene.P2, -354, 0, 0);
			cutScene.PlayerDisplace(cutScene.P3, -354, 0, 0);

			cutScene.Wait(0.1f);

			// Counts only spots whose Id is 0, so the type and variant depend on the order of
			// those spots.
			int aux = 0;
			foreach (StageData.CustomSpot spot in StagePlayer.Inst.Data.CustomSpots)
			{
				if (spot.Id == 0)
				{
					Constants.CHARACTER_TYPE charType = Constants.CHARACTER_TYPE.SLAVEGIRL;
					// Over aux % 8, values 0, 4 and 5 keep SLAVEGIRL and the rest become MAN. For
					// example, aux = 3 gives MAN with variant 3 and flag false, and aux = 5 gives
					// SLAVEGIRL with variant 0 and flag true.
					switch (aux % 8)
					{
						case 1:
						case 2:
						case 3:
						case 6:
						case 7:
							charType = Constants.CHARACTER_TYPE.MAN;
							break;
					}

					cutScene.CreateCorpse(charType, aux % 5, spot, (aux % 5) < 2);
					aux++;
				}
			}

			cutScene.Wait(0.5f);
			// Switching the sky off makes Update ease the camera offsets back toward their
			// zero-progress values over about 2 units of aDelta.
			cutScene.Do(() =>
			{
				mShowSky = false;
			});

			cutScene.Wait(1);
			// Advance a bit
			cutScene.PlayerWalkRelative(cutScene.P1, -354, 0, 0, true);
			cutScene.PlayerWalkRelative(cutScene.P2, -354, 0, 0, true);
			cutScene.PlayerWalkRelative(cutScene.P3, -354, 0, 0, true);
			cutScene.MusicalEvent("start");

			cutScene.Wait(2);
			cutScene.SoundPlay(Assets.SND_CUT, 1, 1);
			cutScene.SoundPlay(Assets.SND_BONE_CRUSHED, 1, 1);
			cutScene.Do(Effects.ShakeScreenTiny);
			cutScene.Wait(0.5f);
			// Each thrown body gets zero life and _keep_corpse, so it lands and stays as a corpse
			// instead of fighting. Its velocities set the arc.
			cutScene.SpawnNpc(corpseName1, "slavegirl", "damage_air", true, 1, 16, 0.2f, "c2");
			cutScene.ActorSetLife(corpseName1, 0);
			cutScene.ActorFlagEnable(corpseName1, "_keep_corpse");
			cutScene.ActorSetVelX(corpseName1, -190);
			cutScene.ActorSetVelY(corpseName1, -60);
			cutScene.SoundPlay(Assets.VOICE_HURT5_FEMALE3, 1, 1.1f);

			cutScene.WaitUntilAllPlayersReady();
			cutScene.PlayerActiveLimits(cutScene.P1);
			cutScene.PlayerActiveLimits(cutScene.P2);
			cutScene.PlayerActiveLimits(cutScene.P3);

			cutScene.Wait(0.5f);
			cutScene.PlayerFaceRight(cutScene.P1);
			cutScene.PlayerFaceRight(cutScene.P2);
			cutScene.PlayerFaceRight(cutScene.P3);
			
			cutScene.Wait(1);
			// This enemy gets custom speed 4 after the walk order, so it rushes in for its short
			// walk.
			cutScene.SpawnEnemyEntry(entryName1, "RAT_NORMAL", "stand", false, 1.1f, 0, 0.2f);
			cutScene.ActorWalkRelative(entryName1, -96, 0, 0, false);
			cutScene.ActorSetCustomSpeed(entryName1, 4);
			cutScene.SoundPlay(Assets.SND_PUNCH_3, 1, 1);
			cutScene.SoundPlay(Assets.SND_BONE_CRUSHED, 1, 1);
			cutScene.Do(Effects.ShakeScreenPower);
			cutScene.Wait(0.5f);
			cutScene.SpawnNpc(corpseName2, "slavegirl", "damage_air", false, 1, 16, 0.5f, "c4");
			cutScene.ActorSetLife(corpseName2, 0);
			cutScene.ActorFlagEnable(corpseName2, "_keep_corpse");
			cutScene.ActorSetVelX(corpseName2, 220);
			cutScene.ActorSetVelY(corpseName2, -70);
			cutScene.SoundPlay(Assets.VOICE_HURT6_FEMALE3, 1, 1.1f);
			cutScene.Wait(0.5f);
			cutScene.SoundPlay(Assets.VOICE_MAN_SCREAM_08, 1, 1);
			cutScene.Wait(0.5f);
			cutScene.SoundPlay(Assets.SND_FINAL_KICK_2, 1, 1);
			cutScene.SoundPlay(Assets.SND_BONE_CRUSHED, 1, 1);
			cutScene.Do(Effects.ShakeScreenMaxPower);
			cutScene.Wait(0.25f);
			cutScene.SpawnNpc(corpseName3, "man", "damage_air", true, 1, 16, 0.7f, "c2");
			cutScene.ActorSetLife(corpseName3, 0);
			cutScene.ActorFlagEnable(corpseName3, "_keep_corpse");
			cutScene.ActorSetVelX(corpseName3, -160);
			cutScene.ActorSetVelY(corpseName3, -60);
			cutScene.SoundPlay(Assets.VOICE_MAN_SCREAM_02, 1, 0.85f);

			cutScene.Wait(0.8f);
			cutScene.SpawnEnemyEntry(entryName2, "PUGICAT_FAST", "stand", false, 1.1f, 0, 0.6f);
			cutScene.ActorWalkRelative(entryName2, -128, 0, 0, false);
			cutScene.WaitUntilActorReady(entryName2);
			cutScene.MusicalEvent("enemy_first_talk");

			cutScene.ActorTalk(entryName2, "Es inútil huir.", true, true);
			// The reply line depends on player count and, for a single player, on who the main
			// character is.
			if (cutScene.IsOnlyOnePlayer)
			{
				if (cutScene.IsMinotaurMainPlayer)
				{
					cutScene.ActorTalk(entryName1, "^¡Ríndete traidor!", true, true);
				}
				else if (cutScene.IsGalMainPlayer)
				{
					cutScene.ActorTalk(entryName1, "Jejeje... Ven con nosotros chica, no te haremos daño.", true, true);
				}
				else
				{
					cutScene.ActorTalk(entryName1, "^¡Ríndete cobarde!", true, true);
				}
			}
			else
			{
				cutScene.ActorTalk(entryName1, "^¡Ríndanse cobardes!", true, true);
			}

			// Passive mode ends only after the dialogue, so the fight starts once the talking is
			// done.
			cutScene.PassiveModeDisable();
			cutScene.MusicalEvent("fight_starts");

			cutScene.EarnTips(Constants.TIP.LONG_RANGE_SLOW_ENEMIES);
			// The script blocks until both named enemies are dead, then unlocks entries and ends.
			cutScene.WaitUntilActorDead(entryName1);
			cutScene.WaitUntilActorDead(entryName2);

			cutScene.NewEntriesUnlock();

			cutScene.End();
		}

		private void PerformBossIntro()
		{
			string entryName1 = "girl";
			string bossName1 = "boss1";
			string bossName2 = "boss2";
			string bossName3 = "boss3";

			Helper cutScene = new Helper();
			// The destination and transition are set before any step, so they are in place for
			// EndStage at the end.
			cutScene.SetFinalDestination("arid_lands", Commands.TransitionScreenCard);

			// Camera locked while leftover enemies are cleared. New entries are then locked so
			// none spawn during the scene, and the camera unlocks only once all players are ready.
			cutScene.CameraLock();
			// Wait until no more enemies are present
			cutScene.WaitUntilNoEnemies();
			cutScene.NewEntriesLock();
			// Wait until players get more health and pick up the fallen ones
			cutScene.WaitBeforeEnterPassiveMode();
			// Wait all players ready
			cutScene.WaitUntilAllPlayersReady();
			cutScene.CameraUnlock();

			// Music
			cutScene.MusicalEvent("pre_boss_walk");
			// Players walk a little bit
			cutScene.PlayerAdvanceToNextLimit(cutScene.P1, 0.6f, 0.50f, false);
			cutScene.PlayerAdvanceToNextLimit(cutScene.P2, 0.7f, 0.35f, false);
			cutScene.PlayerAdvanceToNextLimit(cutScene.P3, 0.8f, 0.75f, false);
			cutScene.CameraModeSetLead();

			cutScene.WaitUntilAllPlayersReady();
			// The crouch lasts through the dialogue and is reset to stand before the girl appears.
			cutScene.PlayerAnimate(cutScene.MINOTAUR, "acting_crouch");

			cutScene.PlayerTalk(cutScene.P1, "^!", true, true);

			// Lines branch on the main player and then on who else is present; a missing
			// character's line is skipped.
			if (cutScene.IsGalMainPlayer)
			{
				cutScene.PlayerTalk(cutScene.GAL, "Todos muertos... ¿solo por intentar escapar?", true, true);

				if (cutScene.IsMinotaurThere)
				{
					cutScene.PlayerTalk(cutScene.MINOTAUR, "Esto no debería estar pasando.", true, true);
				}
				else if (cutScene.IsMasterThere)
				{
					cutScene.PlayerTalk(cutScene.MASTER, "Escapar es una muerte asegurada...", true, true);
				}
			}
			else if (cutScene.IsMinotaurMainPlayer)
			{
				cutScene.PlayerFaceAnother(cutScene.GAL, cutScene.MINOTAUR);
				cutScene.PlayerTalk(cutScene.MINOTAUR, "Esto no debería estar pasando.", true, true);

				cutScene.PlayerFaceAnother(cutScene.MASTER, cutScene.MINOTAUR);
				cutScene.PlayerTalk(cutScene.MASTER, "?", true, true);
				cutScene.PlayerTalk(cutScene.MASTER, "Cuando las cosas se calmen tendré que preguntarte algunas cosas.", true, true);
			}
			else if (cutScene.IsMasterMainPlayer)
			{
				cutScene.PlayerTalk(cutScene.MASTER, "Parece que se lo toman muy en serio.", true, true);

				if (cutScene.IsMinotaurThere)
				{
					cutScene.PlayerTalk(cutScene.MINOTAUR, "Esto no debería estar pasando.", true, true);
					cutScene.PlayerFaceAnother(cutScene.MASTER, cutScene.MINOTAUR);
					cutScene.PlayerTalk(cutScene.MASTER, "?", true, true);
				}
				else if (cutScene.IsGalThere)
				{
					cutScene.PlayerTalk(cutScene.GAL, "Todos están muertos. Pero, ¿quién pudo?...", true, true);
				}
			}

			cutScene.PlayerAnimate(cutScene.MINOTAUR, "stand");
			cutScene.Wait(0.25f);
			cutScene.SpawnNpc(entryName1, "slavegirl", "stand", false, 1.1f, 0, 0.15f, "c3");
			cutScene.PlayerFaceRight(cutScene.P1);
			cutScene.PlayerFaceRight(cutScene.P2);
			cutScene.PlayerFaceRight(cutScene.P3);

			// A third boss is spawned only when UseEntriesForPlayer2 is true, and it is walked in
			// and awaited only in that case.
			cutScene.SpawnBoss(bossName1, "PUGICAT_BOSS", "stand", true, -0.2f, 0, 0.15f);
			cutScene.ActorFlagEnable(bossName1, "_keep_corpse");
			cutScene.SpawnBoss(bossName2, "PUGICAT_BOSS", "stand", true, 1.2f, 0, 0.15f);
			cutScene.ActorFlagEnable(bossName2, "_keep_corpse");
			if (cutScene.UseEntriesForPlayer2)
			{
				cutScene.SpawnBoss(bossName3, "PUGICAT_BOSS", "stand", true, -0.2f, 0, 0.75f);
				cutScene.ActorFlagEnable(bossName3, "_keep_corpse");
			}

			// Cross the entire screen
			cutScene.ActorWalkToScreenZone(entryName1, -0.1f, 0.15f, 0, false);
			cutScene.ActorSetCustomAnim(entryName1, "escaping_2");
			cutScene.ActorSetCustomSpeed(entryName1, 1.25f);

			cutScene.Wait(0.5f);
			cutScene.ActorTalk(entryName1, "^¡Nooo, por favor ayuda!", false, false);
			cutScene.SoundPlay(Assets.VOICE_WOMAN_SCREAM, 1, 1.05f);
			cutScene.MusicalEvent("running_girl_scream");
			cutScene.Wait(0.85f);
			cutScene.ActorWalkRelative(bossName2, -110, 0, 0, false);
			cutScene.ActorSetCustomSpeed(bossName2, 1.5f);

			cutScene.Wait(0.25f);
			cutScene.PlayerWalkToScreenZone(cutScene.P1, 0.7f, 0.15f, 1, true);
			cutScene.PlayerWalkToScreenZone(cutScene.P2, 0.5f, 0.25f, 1, false);
			cutScene.PlayerWalkToScreenZone(cutScene.P3, 0.6f, 0.65f, 1, false);

			// Player 1's challenge waits for P1 to arrive, and bossName2's velocity is set before
			// that line.
			cutScene.WaitUntilPlayerReady(cutScene.P1);
			cutScene.ActorSetVelX(bossName2, -120);
			cutScene.PlayerTalk(cutScene.P1, "Alto ahí bro.", false, true);
			cutScene.ActorTalk(bossName2, "Jejeje... como quieras.", true, true);

			cutScene.WaitUntilActorReady(entryName1);
			cutScene.MusicalEvent("running_girl_killed");
			cutScene.SoundPlay(Assets.VOICE_GIRL_SCREAM, 1, 1);
			cutScene.Wait(0.1f);
			cutScene.PlayerFaceLeft(cutScene.P1);
			cutScene.PlayerFaceLeft(cutScene.P2);
			cutScene.PlayerFaceLeft(cutScene.P3);

			cutScene.PlayerTalk(cutScene.P1, "^!!!", true, false);
			cutScene.Wait(0.8f);
			cutScene.SoundPlay(Assets.SND_PUNCH, 1, 1);
			cutScene.Do(Effects.ShakeScreenPower);
			cutScene.Wait(0.1f);
			cutScene.SoundPlay(Assets.SND_PUNCH_2, 1, 1);
			cutScene.Do(Effects.ShakeScreenTiny);
			cutScene.Wait(0.1f);
			cutScene.SoundPlay(Assets.SND_PUNCH_3, 1, 1);
			cutScene.Wait(0.2f);
			cutScene.SoundPlay(Assets.SND_FINAL_PUNCH_2, 1, 1);
			cutScene.Wait(0.2f);
			// The girl dies as a rebounding kept corpse by setting zero life, then forcing
			// damage_air with a velocity up and back.
			cutScene.ActorSetLife(entryName1, 0);
			cutScene.ActorFlagEnable(entryName1, "_keep_corpse");
			cutScene.ActorFlagEnable(entryName1, "_rebound");
			cutScene.ActorRequestState(entryName1, "damage_air");
			cutScene.ActorSetVelX(entryName1, -180);
			cutScene.ActorSetVelY(entryName1, -200);

			cutScene.Wait(1.5f);
			cutScene.ActorWalkRelative(bossName1, 128, 0, 0, false);
			if (cutScene.UseEntriesForPlayer2)
			{
				cutScene.Wait(0.25f);
				cutScene.ActorWalkRelative(bossName3, 80, 0, 0, false);
			}

			cutScene.WaitUntilAllActorsReady();
			cutScene.ActorTalk(bossName1, "^¡Ningún humano saldrá vivo de aquí!", true, true);
			if (cutScene.IsMinotaurMainPlayer && cutScene.IsOnlyOnePlayer)
			{
				cutScene.ActorTalk(bossName1, "Por cierto... ¿Y este grandote quién es?", true, true);
				cutScene.ActorTalk(bossName2, "No sé, pero la estaba ayudando a escapar.", true, true);
				cutScene.ActorAnimate(bossName1, "parry");
				cutScene.ActorTalk(bossName1, "^!?", true, true);
				cutScene.ActorTalk(bossName1, "^¡Debe ser el traidor!", true, true);
			}

			cutScene.MusicalEvent("boss_fight");

			cutScene.ActorRegisterAsBoss(bossName1);
			cutScene.ActorRegisterAsBoss(bossName2);
			cutScene.ActorRegisterAsBoss(bossName3);

			// Finish scene
			cutScene.PassiveModeDisable();
			cutScene.CameraModeSetNormal();
			cutScene.NewEntriesUnlock();

			cutScene.EarnTips(Constants.TIP.GET_UP_ATTACKS_ENEMIES);
			// The boss win, stage clear and exit follow only after every spawned boss is dead.
			cutScene.WaitUntilActorDead(bossName1);
			cutScene.WaitUntilActorDead(bossName2);
			if (cutScene.UseEntriesForPlayer2)
			{
				cutScene.WaitUntilActorDead(bossName3);
			}

			cutScene.MusicalEvent("boss_defeat");
			cutScene.WinBossBattle(false);
			cutScene.ShowStageClear();
			cutScene.PassiveModeEnable();

			cutScene.MusicalEvent("leave");
			cutScene.PlayerLeaveScreen(cutScene.P1, true, false);
			cutScene.PlayerLeaveScreen(cutScene.P2, true, false);
			cutScene.PlayerLeaveScreen(cutScene.P3, true, false);
			cutScene.Wait(0.5f);

			// The sky returns while X is frozen: Y eases back over about 4 units, which the
			// following Wait(4) matches before the fade.
			cutScene.Do(() =>
			{
				mShowSky = true;
				mShowSkyHorizontalMove = false;
			});

			cutScene.Wait(4);
			cutScene.WaitUntilAllPlayersLeaveScreen();
			cutScene.MusicalEvent("end");
			cutScene.FadeOut();
			cutScene.EndStage();
		}
	}
}
