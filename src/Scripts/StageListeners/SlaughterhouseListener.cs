/*
 * Runs a stage in three sections: the section number given at construction picks the intro script,
 * the per-frame camera pan and whether the exit sequence runs. Initialize must run before Update.
 * It installs the ground-effect callback, hides background group L4, stops the lamp animations and
 * starts the intro. Update then advances mTime and drives the light flicker held in mLightState
 * and mLightStateDuration. Body slams, body falls and the back-door break restart the lamp
 * animations. In sections 0 and 1, PerformEvent scripts the exit, and in section 0 the minotaur's
 * back-door behaviors reveal group L4.
 */
using BeatEmUpGame.Data;
using IxnoNix.Core;
using IxnoNix.Framework;
using DorteRia;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using static BeatEmUpGame.Data.Code;

namespace BeatEmUpGame.Scripts.StageListeners
{
	internal class SlaughterhouseListener : StagePlayer.Listener
	{
		private const int LIGHT_STATE_OFF = 0;
		private const int LIGHT_STATE_BLINKING = 1;
		private const int LIGHT_STATE_ON = 2;

		/// <summary>
		/// 0 and 1 select the first two sections; any other value falls through to the kitchen
		/// branches in Initialize and Update.
		/// </summary>
		private int mSection;
		/// <summary>
		/// Seconds since the first Update; it feeds only the camera-pan portions and is never
		/// reset.
		/// </summary>
		private float mTime;
		private int mLightState;

		/// <summary>
		/// Countdown in seconds until the next light-state change; UpdateLights subtracts each
		/// frame's delta from it.
		/// </summary>
		private float mLightStateDuration;

		public SlaughterhouseListener(int aSection)
		{
			mSection = aSection;
		}

		//--------------
		override public void Initialize()
		{
			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;

			GameField.Inst.ExtraEffectProvider = OnFieldEffect;

			GameField.Inst.Background.GroupControls[GameData.L4].Visible = false;

			// The 2-second duration set next is always replaced, because each of the three intro
			// branches sets its own start delay.
			mLightState = LIGHT_STATE_OFF;
			mLightStateDuration = 2f;
			InitializeLamps();

			// Every value of mSection reaches exactly one intro; negative or large values get the
			// kitchen.
			if (mSection == 0) FirstSectionIntro();
			else if (mSection == 1) SecondSectionIntro();
			else KitchenIntro();
		}

		private void SecondSectionIntro()
		{
			mLightState = LIGHT_STATE_OFF;
			mLightStateDuration = 1.75f;
			//----
			var h = new Helper();
			h.MusicalEvent("start");
			h.Wait(4f);
			h.PassiveModeDisable();
			h.End();
		}

		private void KitchenIntro()
		{
			// mLightState stays OFF from Initialize, so only the delay before the first flicker
			// differs here.
			mLightStateDuration = 1.5f;

			GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.CONFRONT_FATCAT);

			var h = new Helper();
			h.SetFinalDestination("dark_forest_rainy");
			h.NewEntriesLock();
			//---
			h.MusicalEvent("start");
			h.CameraModeSetLead();
			h.MakePlayersEnterFromSide(false, false, 0.5f);
			//---
			h.PlayerTalk(h.GetFirstAvailable(h.P2, h.P1), "¿¡Pero qué!?");
			h.PlayerWalkRelative(h.P1, 120);
			h.PlayerWalkRelative(h.P2, 120);
			h.PlayerWalkRelative(h.P3, 120);
			h.WaitUntilPlayerReady(h.P1);
			//---
			h.PlayerTalk(h.P1, "Huele a... muerte...");
			//---
			var boss = "boss";
			// The boss id string is reused by every later Actor* and Wait* step, so it must match
			// exactly.
			h.SpawnBoss(boss, "FATCAT_NORMAL", "stand", false, 1.1f, 0f, 0.5f);
			h.ActorIncrementLifeByCharacterAmount(boss, 100);
			h.ActorFlagEnable(boss, "_keep_corpse"); // mantener el cuerpo
			h.ActorWalkToScreenZone(boss, 0.75f, 0.5f);
			h.WaitUntilActorReady(boss);
			//---
			h.MusicalEvent("boss_exclamation");
			h.ActorTalk(boss, "^!");
			//---
			if (h.IsOnlyOnePlayer)
			{
				h.ActorTalk(boss, "¿Así que fuiste tú quien causó todo el alboroto?");
				h.ActorAct(boss, Constants.ACT_ANIM.CHALLENGE);
				h.MusicalEvent("boss_challenge");
				h.ActorTalk(boss, "^¡Te haré picadillo!");
			}
			else
			{
				h.ActorTalk(boss, "¿Así que fueron ustedes quienes causaron todo el alboroto?");
				h.ActorAct(boss, Constants.ACT_ANIM.CHALLENGE);
				h.MusicalEvent("boss_challenge");
				h.ActorTalk(boss, "^¡Los haré picadillo!");
			}
			//---
			h.CameraModeSetNormal();
			h.PassiveModeDisable();
			h.ActorRegisterAsBoss(boss);
			h.MusicalEvent("boss_fight");
			// New entries were locked since the intro began and reopen only after this energy wait
			// with 0.75 returns.
			h.WaitUntilActorLoseEnergy(boss, 0.75f);
			h.NewEntriesUnlock();
			h.WaitUntilActorDead(boss);
			h.WinBossBattle();
			h.ShowStageClear();
			//---
			h.MusicalEvent("leave");
			// The three players get different offsets and facings so they do not overlap while
			// walking off.
			h.PlayerWalkToCustomSpot(h.P1, 0, 0, 0, -1);
			h.PlayerWalkToCustomSpot(h.P2, 0, -48, -16, 1);
			h.PlayerWalkToCustomSpot(h.P3, 0, -96, 16, 1);
			h.WaitUntilPlayerReady(h.P1);
			h.Wait(1f);
			h.WaitUntilAllPlayersReady();
			h.MakePlayersLeaveScreen();

			h.FadeOutSlow();
			h.EndStage();
		}

		private void KitchenUpdate(float aDelta)
		{
			// Camera X pans from 240 toward 0 over the first 4 seconds. EaseInOutQuad maps a
			// portion of 0.25 to 0.125 and 0.5 to 0.5, so the pan starts and ends slowly.
			GameField.Inst.CameraOffsetX = (int)MathBasics.Round(MathBasics.Median(
												240, 0,
												Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mTime, 0, 4))));
		}

		//-----------------
		private void FirstSectionIntro()
		{
			mLightState = LIGHT_STATE_OFF;
			mLightStateDuration = 1.25f;

			InitializeDoors();

			Commands.SetEchoSounds();

			// The custom spot can be absent; the border cut is set only when GetFirstCustomSpot
			// returns a spot.
			var cs = StagePlayer.Inst.GetFirstCustomSpot(1);

			if (cs != null)
				GameField.Inst.SetBorderCut(cs.X, cs.Z, -1);

			//----
			var h = new Helper();
			h.MusicalEvent("start");
			h.Wait(1f);
			h.ShowStageTitle();
			h.Wait(3f);
			h.PassiveModeDisable();
			h.End();
		}

		//---
		private void InitializeDoors()
		{
			// The neutral prison doors are taken by index 0, 1 and 2, and each gets its own open
			// handler, so index 0 triggers OnOpenDoor1.
			var h = new Helper();
			var t = "prision_door";
			var d1 = "door1";
			h.WaitUntilAssignNeutralByType(d1, t, 0);
			h.ActorSetBehavior(d1, "_door_open", OnOpenDoor1);

			var d2 = "door2";
			h.WaitUntilAssignNeutralByType(d2, t, 1);
			h.ActorSetBehavior(d2, "_door_open", OnOpenDoor2);

			var d3 = "door3";
			h.WaitUntilAssignNeutralByType(d3, t, 2);
			h.ActorSetBehavior(d3, "_door_open", OnOpenDoor3);

			h.End();
		}

		private void OnOpenDoor3(GameCharacter door)
		{
			var h = new Helper();
			h.Wait(0.5f);

			// The wave grows with the party: 4 Pugicats solo, 5 with two players, 6 with three.
			var factor = 4;

			if (h.IsOnlyTwoPlayers) factor += 1;
			else if (h.IsThreePlayers) factor += 2;

			for (int i = 0; i < factor; i++)
			{
				var goPugi = "a" + i;
				// pos spreads the spawns from 0 to 1 across the wave. Spawns with pos below 0.5
				// get the true facing flag, and the three velocity components come from pos. With
				// factor 4, i = 0..3 gives pos 0, 1/3, 2/3 and 1.
				var pos = MathBasics.GetValuePortion(i, 0, factor - 1);
				h.SpawnEnemyEntryAtFixedPos(goPugi, "PUGICAT_HARD",
										"entry:jump_from_point",
										pos < 0.5f,
										door.IntX, 16, door.IntZ, false);
				h.Wait(0);
				h.ActorSetVelXYZ(goPugi, MathBasics.Median(
												-120, 120,
												pos),
										 MathBasics.Median(
												-240, -120,
												pos),
										 MathBasics.Median(
												0, 120,
												pos));
				h.Wait(0.2f);
			}

			//--
			h.Wait(1f);
			// "a" differs from the loop ids "a0", "a1" and so on, so the Sumopig does not collide
			// with a Pugicat id.
			var goSumo = "a";
			h.SpawnEnemyEntryAtFixedPos(goSumo, "SUMOPIG_HARD", "entry:from_back_door", false, door.IntX, 0, door.IntZ, false);
			h.ActorSetProperty(goSumo, "_drop_item", "powerup_hyper");
			//----

			h.End();
		}

		private void OnOpenDoor2(GameCharacter door)
		{
			var h = new Helper();
			h.Wait(0.5f);

			var goWoman = "corpse";
			// The body starts 200 units above the door with life set to 0 and _keep_corpse on, so
			// it drops and stays as scenery.
			h.SpawnActorNonParticipativeAtFixedPos(goWoman, "man", "damage_air", false, door.IntX, 200, door.IntZ, "c2");
			h.ActorSetLife(goWoman, 0);
			h.ActorFlagEnable(goWoman, "_keep_corpse");
			h.Wait(0.25f);
			h.SoundPlay(Assets.VOICE_MAN_SCREAM_02);
			//--- luego FLIES
			h.SpawnEnemyEntryAtFixedPos(null, "FLY_NORMAL", "damage_air", true, door.IntX - 24, 200, door.IntZ, false);
			h.Wait(0.25f);
			h.SpawnEnemyEntryAtFixedPos(null, "FLY_NORMAL", "damage_air", false, door.IntX + 24, 200, door.IntZ, false);
			//---
			h.Wait(1f);
			h.SpawnEnemyEntryAtFixedPos(null, "SUMOPIG_HARD", "entry:from_back_door", false, door.IntX, 0, door.IntZ, false);
			//----
			h.End();
		}

		private void OnOpenDoor1(GameCharacter door)
		{
			// The story event is activated as soon as the door opens, before any girl is spawned.
			GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.SLAUGHTERHOUSE_GIRLS_SAVED);

			var h = new Helper();
			h.Wait(0.5f);

			//---
			var girlsToSpawn = 8;

			for (int i = 0; i < girlsToSpawn; i++)
			{
				var goID = "extra_" + i;
				// Only the eighth girl (i = 7) throws the food item and speaks; the others get a
				// random animation and a short random spacing delay.
				var isLast = i == (girlsToSpawn - 1);

				string fc = null;
				// Cycles through c3, c2, c3, c4, so girls 0 to 7 get c3, c2, c3, c4, c3, c2, c3,
				// c4.
				var fcIdx = i % 4;
				if (fcIdx == 0) fc = "c3";
				else if (fcIdx == 1) fc = "c2";
				else if (fcIdx == 2) fc = "c3";
				else if (fcIdx == 3) fc = "c4";

				h.SpawnActorNonParticipativeAtFixedPos(goID, "slavegirl",
													  "entry:from_back_door", false,
													  door.IntX, 0, door.IntZ + 8,
													   fc);
				h.ActorDoSomething(goID, Test);
				h.ActorSetCustomWalkSpeed(goID, Commands.GameRnd.GetFloatBetween(0.75f, 1.25f));
				h.ActorSetFlag(goID, "_want_leave_screen", true);
				// Each girl walks 800 units left with a random depth offset of 40 to 300 and is
				// flagged to leave the screen.
				h.ActorWalkRelative(goID, -800, Commands.GameRnd.GetIntBetween(40, 300));

				if (isLast)
				{
					h.ActorSetCustomAnim(goID, "escaping_2");
					h.Wait(1f);
					h.ActorThrowItem(goID, "food_big", 0, 0, 0, 0, -60, 0);
					h.ActorTalk(goID, "¡Gracias! <3");
				}
				else
				{
					// Case 0 leaves the default animation, so roughly a third of the girls keep
					// it.
					switch (Commands.GameRnd.Next(3))
					{
						case 0: break;
						case 1: h.ActorSetCustomAnim(goID, "escaping"); break;
						case 2: h.ActorSetCustomAnim(goID, "escaping_2"); break;
					}

					h.Wait(Commands.GameRnd.GetFloatBetween(0.2f, 0.35f));

					// Only the first two girls scream, which keeps the scream sounds from
					// stacking.
					if (i == 0)
						h.SoundPlay(Assets.VOICE_GIRL_SCREAM, 0.5f);
					else if (i == 1)
						h.SoundPlay(Assets.VOICE_WOMAN_SCREAM, 0.5f);
				}
			}

			//---
			for (int i = 0; i < girlsToSpawn; i++)
			{
				var goID = "extra_" + i;

				h.WaitUntilActorReady(goID);
				h.ActorDestroy(goID);
			}
			//--
			h.End();
		}

		private void Test(GameCharacter obj)
		{
			// Called per girl through ActorDoSomething; sets her state velocity scale to 4.
			obj.StateVelScale = 4;
		}

		//----------
		private void InitializeLamps()
		{
			// This list must stay identical to the one in MoveLamps, or some samples would be
			// stopped and never restarted.
			var animSamples = new string[]{
				"anim_top_lamp",
				"anim_top_lamp_light",
				"anim_kitchen_pan",
				"anim_kitchen_pan_full",
				};

			Commands.StopBackgroundSamples(animSamples);
		}

		private bool OnFieldEffect(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
		{
			// Only slams and falls shake the lamps; every effect type still gets the default floor
			// effect, whose result is returned.
			if (effectType == GameField.GROUND_EFFECT_TYPE.BODY_SLAM ||
				effectType == GameField.GROUND_EFFECT_TYPE.BODY_FALL)
			{
				MoveLamps();
			}

			return Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
		}

		override public void Update(float aDelta)
		{
			mTime += aDelta;

			if (mSection == 0)
			{
				// Section 0 blinks its shadows by visibility, while section 1 and the kitchen fade
				// them by alpha.
				UpdateLights(aDelta, GameData.L1, GameData.L2, true, false);

				// The pan runs from mTime 0 to 5 seconds with the same easing, X from 400 and Y
				// from -32, both toward 0.
				var v = MathBasics.GetValuePortion(mTime, 0, 5);
				v = Interpolation.EaseInOutQuad(v);
				GameField.Inst.CameraOffsetX = (int)MathBasics.Round(MathBasics.Median(
												400, 0,
												v));

				GameField.Inst.CameraOffsetY = (int)MathBasics.Round(MathBasics.Median(
												-32, 0,
												v));
			}
			else if (mSection == 1)
			{
				UpdateLights(aDelta, GameData.L1, GameData.L2, true, true);

				// Starting the portion at 0.75 holds the camera for the first 0.75 seconds before
				// it pans from (320, -40).
				var v = MathBasics.GetValuePortion(mTime, 0.75f, 5);
				v = Interpolation.EaseInOutQuad(v);
				GameField.Inst.CameraOffsetX = (int)MathBasics.Round(MathBasics.Median(
												320, 0,
												v));

				GameField.Inst.CameraOffsetY = (int)MathBasics.Round(MathBasics.Median(
												-40, 0,
												v));
			}
			else
			{
				//---
				UpdateLights(aDelta, GameData.L1, GameData.L2);
				KitchenUpdate(aDelta);
			}
		}

		/// <summary>
		/// Cycle: OFF leads to a short BLINKING phase; BLINKING leads to ON when the random check
		/// with 0.65 passes, else back to OFF; ON always returns to BLINKING, either briefly or for
		/// 0.45 to 0.65 seconds.
		/// </summary>
		private void UpdateLights(float aDelta,
									int lightGroup, int shadowGroup,
									bool aUseAlphaOnLights = true, bool aUseAlphaOnShadows = true)
		{
			var val = false;
			mLightStateDuration -= aDelta;

			// At most one transition happens per frame, and each one sets a positive duration, so
			// a long frame cannot skip a state.
			if (mLightStateDuration < 0)
			{
				switch (mLightState)
				{
					case LIGHT_STATE_OFF:
						mLightState = LIGHT_STATE_BLINKING;
						mLightStateDuration = Rnd.Inst.GetFloatBetween(.125f, .25f);
						break;

					case LIGHT_STATE_BLINKING:
						if (Rnd.Inst.GetBool(0.65f))
						{
							mLightState = LIGHT_STATE_ON;
							mLightStateDuration = Rnd.Inst.GetFloatBetween(.5f, 3f);
						}
						else
						{
							mLightState = LIGHT_STATE_OFF;
							mLightStateDuration = Rnd.Inst.GetFloatBetween(.5f, 4f);
						}
						break;

					case LIGHT_STATE_ON:
						mLightState = LIGHT_STATE_BLINKING;
						mLightStateDuration = Rnd.Inst.GetBool() ? Rnd.Inst.GetFloatBetween(.125f, .25f)
																 : Rnd.Inst.GetFloatBetween(.45f, .65f);
						break;
				}

			}

			//---
			switch (mLightState)
			{
				case LIGHT_STATE_OFF: val = false; break;
				// The remaining duration is cut into 1/15-second slices, and val is true for the
				// first 13/300 s of each one. That is about 65% of each slice, which makes the
				// flicker.
				case LIGHT_STATE_BLINKING: val = mLightStateDuration % (1 / 15f) < (13 / 300f); break;
				case LIGHT_STATE_ON: val = true; break;
			}

			if (mLightState == LIGHT_STATE_BLINKING)
			{
				if (aUseAlphaOnLights)
				{
					// Lights fade between 0.35 and 0.65 alpha and shadows between 0.50 and 0.25,
					// so both stay visible during the flicker.
					GameField.Inst.Background.GroupControls[lightGroup].Alpha = val ? 0.35f : 0.65f;
					GameField.Inst.Background.GroupControls[lightGroup].Visible = true;
				}
				else
				{
					GameField.Inst.Background.GroupControls[lightGroup].Visible = val;
				}


				if (aUseAlphaOnShadows)
				{
					GameField.Inst.Background.GroupControls[shadowGroup].Alpha = val ? 0.50f : 0.25f;
					GameField.Inst.Background.GroupControls[shadowGroup].Visible = true;
				}
				else
				{
					GameField.Inst.Background.GroupControls[shadowGroup].Visible = !val;
				}
			}
			else
			{
				//------
				GameField.Inst.Background.GroupControls[lightGroup].Alpha = 1;
				GameField.Inst.Background.GroupControls[lightGroup].Visible = val;
				GameField.Inst.Background.GroupControls[shadowGroup].Alpha = 1;
				GameField.Inst.Background.GroupControls[shadowGroup].Visible = !val;
			}
		}

		private void MoveLamps()
		{
			var anim = true;
			var animSamples = new string[]{
				"anim_top_lamp",
				"anim_top_lamp_light",
				"anim_kitchen_pan",
				"anim_kitchen_pan_full",
				};
			// Restarts the same four samples that InitializeLamps stopped.
			Commands.ReanimateBackgroundSamples(anim, animSamples);
		}

		//----------
		override public void PerformEvent(int aIndex)
		{
			// aIndex is ignored; any event in the first two sections starts the exit, and the
			// kitchen ends through its own script.
			if (mSection == 0 || mSection == 1)
			{
				//---
				LeaveArea();
			}
		}

		private void LeaveArea()
		{
			var h = new Helper();

			// The exit waits until no enemies remain.
			h.WaitUntilNoEnemies();

			if (mSection == 0)
			{
				h.SetFinalDestination("slaughterhouse_2");

				//-- el minotauro lanza su ataque de entrada...
				//-- antes de eso, detectar cuando el MINO está cerca de la puerta para hacer
				//-- algún tipo de sonido de anticipación
				h.PlayerSetBehavior(h.MINOTAUR, "_about_to_enter_to_back_door", CrackingBackDoor);
				// Two behaviors are set: the first plays the crack effects as the minotaur nears
				// the door, and the second breaks it on entry.
				h.PlayerSetBehavior(h.MINOTAUR, "_enter_to_back_door", BreakBackDoor);
			}
			else if (mSection == 1)
			{
				h.SetFinalDestination("slaughterhouse_3");
			}

			//--
			//--normal situation
			h.WaitBeforeEnterPassiveMode();

			//---
			h.WaitUntilAllPlayersReady();

			//----
			h.MusicalEvent("leave");

			// The final true argument is used only for this group walk; the one-by-one walks below
			// pass false.
			h.PlayerWalkToCustomSpot(h.P1, 0, 0, 0, 1, true);
			h.PlayerWalkToCustomSpot(h.P2, 0, -48, 16, 1, true);
			h.PlayerWalkToCustomSpot(h.P3, 0, 48, 32, -1, true);
			h.WaitUntilPlayerReady(h.P1);
			//---
			h.Wait(1);
			//--
			h.WaitUntilAllPlayersReady();

			//---
			//--ok this provoke the crack on back doors
			h.PlayerRequestStateLiteral(h.P1, "NPC_ENTER_TO_BACK_DOOR");
			// The extra pause when the minotaur enters gives the break effects time before the
			// next player moves.
			if (h.P1 == h.MINOTAUR) h.Wait(.5f);

			// Players enter one at a time: P2 only with more than one player, and P3 only with
			// three.
			if (h.MoreThanOnePlayer)
			{
				h.Wait(.5f);
				h.PlayerWalkToCustomSpot(h.P2, 0, 0, 0, 1, false);
				h.WaitUntilPlayerReady(h.P2);
				h.PlayerRequestStateLiteral(h.P2, "NPC_ENTER_TO_BACK_DOOR");
				if (h.P2 == h.MINOTAUR) h.Wait(.5f);

				if (h.IsThreePlayers)
				{
					h.Wait(.5f);
					h.PlayerWalkToCustomSpot(h.P3, 0, 0, 0, 1, false);
					h.WaitUntilPlayerReady(h.P3);
					h.PlayerRequestStateLiteral(h.P3, "NPC_ENTER_TO_BACK_DOOR");
					if (h.P3 == h.MINOTAUR) h.Wait(.75f);
				}
			}

			h.Wait(3);
			h.MusicalEvent("end");
			h.EndStage();
		}

		private void CrackingBackDoor(GameCharacter o)
		{
			// ShakeTime copies PauseTime, so PauseTime must be set first for both to last 0.5
			// seconds.
			o.PauseTime = 0.5f;
			o.ShakeForce = 1;
			o.ShakeTime = o.PauseTime;

			Commands.PlaySound(Assets.SND_BONE_CRUSHED);
			Effects.ShakeScreenTiny();
			GameField.Inst.MakeFlash(Palette.WHITE, IxnoNix.Framework.BLEND_MODE.ADD, .5f, 8);
			//---
			//--open the ground
			GameField.Inst.Background.GroupControls[GameData.L4].Visible = true;
		}

		private void BreakBackDoor(GameCharacter o)
		{
			o.PauseTime = 0.25f;
			o.ShakeForce = 1;
			o.ShakeTime = o.PauseTime;

			Effects.ShakeScreenBombPower();
			Commands.PlaySound(Assets.SND_BONE_CRUSHED);
			Commands.PlaySound(Assets.SND_CONCRETE_IMPACT);
			GameField.Inst.MakeFlash(Palette.WHITE, IxnoNix.Framework.BLEND_MODE.ADD, 1, 4);
			//---
			GameField.Inst.Background.GroupControls[GameData.L4].Visible = true;
			// Hiding L3 while showing L4 swaps the intact background layer for the broken one.
			GameField.Inst.Background.GroupControls[GameData.L3].Visible = false;

			//--destruimos la puerta
			for (int i = 0; i < 32; i++)
			{
				// One random n per rock sets both its sideways spread between -32 and 32 and its
				// vertical push through Interpolation.Jump, so the debris fans out from the door.
				var n = o.Rnd.GetFloat();

				var code = o.Rnd.GetBool() ? "rock_small_green" : "rock_mid_green";
				var effect = Effects.ThrowPhysicEffect(code,
												   o.IntX, o.IntY, o.IntZ + 16,
												   MathBasics.Round(MathBasics.Median(
												-32, 32,
												Interpolation.EaseInOutQuad(n))),
												   MathBasics.Round(Interpolation.Jump(n) * -80),
												   0,
												   o.Rnd.GetFloatBetween(-30, 30),
												   o.Rnd.GetFloatBetween(-30, 0),
												   o.Rnd.GetFloatBetween(0, 30),
												   FacingDirection.RIGHT);
				effect.PauseTime = 0.2f;
			}

			// The impact restarts the lamp animations, as a body slam does.
			MoveLamps();
		}
	}
}
