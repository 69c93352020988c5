/*
 * Scripts one fortress area, chosen by the ZONE passed to the constructor. Initialize runs that
 * area's opening Helper sequence. Update animates background state every frame. PerformEvent maps
 * stage event indexes to exit sequences, elevator trips, a wall burst or the hall's boss fight. In
 * the elevator, ElevatorUpLevel raises mNextFloor. Update then scrolls the layers until
 * mFloorIndex catches up and sets mElevatorReady, and the queued sequence waits on that flag
 * through WaitUntilReachFloor. The hall runs its pre-boss walk, two-cheeta sub-boss fight and
 * leader fight as one long sequence.
 */
using System;

using IxnoNix.Core;
using DorteRia;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.Code;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using BeatEmUpGame.Scripts.StageListeners.Utils;
using static BeatEmUpGame.Data.CollageBackground;

namespace BeatEmUpGame.Scripts.StageListeners
{

	/// <summary>
	/// Every override branches on mZone; a zone with no branch in a callback does nothing there.
	/// </summary>
	class FortressStageListener :
		StagePlayer.Listener
	{

		#region InnerTypes

		/// <summary>
		/// Selects which fortress area this listener scripts; ENTRANCE is fixed at 0 and the rest
		/// follow in order.
		/// </summary>
		public enum ZONE
		{
			ENTRANCE = 0,
			ELEVATOR,
			HALL,
			PASSAGE,
			PARTY_ROOM,
		}

		#endregion

		#region Values

		ZONE mZone;
		/// <summary>
		/// Created only for ENTRANCE and HALL. Update ticks it only when it is non-null, so the
		/// other zones get no storm updates.
		/// </summary>
		StormController2 mStormController;

		/// <summary>
		/// Floor the elevator has scrolled to. Update increments it each time layer 0 wraps, and
		/// InitializeFloorElements reads it to pick the art.
		/// </summary>
		int mFloorIndex;
		/// <summary>
		/// Floor the elevator is heading for, raised by one per ElevatorUpLevel trip. Update keeps
		/// moving while it exceeds mFloorIndex.
		/// </summary>
		int mNextFloor;
		/// <summary>
		/// False from the first moving frame until the landing frame. WaitUntilReachFloor needs it
		/// together with matching floors.
		/// </summary>
		bool mElevatorReady = true;
		/// <summary>
		/// Gear rotation read by DrawCustomSample; it grows only while the elevator moves.
		/// </summary>
		float mGearAngle;
		/// <summary>
		/// Accumulator for the gear click sound; it wraps by 6.2831855 each time it passes that
		/// value.
		/// </summary>
		float mGearSoundValue;
		/// <summary>
		/// Passage light blend, kept within 0.1..1 by InitializePassage and Update; it drives the
		/// alphas of groups 1 and 2.
		/// </summary>
		float mPassageLightValue;
		bool mPassageLightOn;

		#endregion

		#region Methods

		public FortressStageListener(ZONE aZone)
		{
			this.mZone = aZone;
		}

		public override void Initialize()
		{
			// The start musical event is performed before any zone setup, then exactly one
			// initializer matching mZone runs.
			Commands.PerformMusicalEventByCurrentStage("start");

			if (mZone == ZONE.ENTRANCE)
			{
				InitializeEntrance();
			}
			else if (mZone == ZONE.ELEVATOR)
			{
				InitializeElevator();
			}
			else if (mZone == ZONE.PASSAGE)
			{
				InitializePassage();
			}
			else if (mZone == ZONE.PARTY_ROOM)
			{
				InitializePartyRoom();
			}
			else if (mZone == ZONE.HALL)
			{
				InitializeHall();
			}
		}

		/// <summary>
		/// Sets the vertical camera range to -32..32 and turns on effect reflection. It then builds
		/// two sequences: the camera tour and the side entry that turns passive mode off.
		/// </summary>
		void InitializePartyRoom()
		{
			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;
			GameField.Inst.UseEffectReflection = true;
			PartyRoomFirstCamera();

			Helper H = new Helper();
			H.MakePlayersEnterFromSide(false, false, 4f, null);
			H.PassiveModeDisable();

			H.End();
		}

		/// <summary>
		/// Moves the camera offset through (300, 34), (-150, 0) and (0, -96), with waits between
		/// the moves, then restores it.
		/// </summary>
		void PartyRoomFirstCamera()
		{
			Helper H = new Helper();

			H.CameraOffsetDisplace(300, 34, 0f, true, null);
			H.Wait(0.5f);
			H.CameraOffsetDisplace(-150, 0, 3, false, null);
			H.Wait(0.5f);
			H.CameraOffsetDisplace(0, -96, 4f, false, null);
			H.Wait(4.5f);
			H.CameraOffsetRestore(2f, null, false);
			H.Wait(1f);

			H.End();
		}

		void InitializePassage()
		{
			// The light starts dim at 0.1 and switched off; only the Do step after the players'
			// entry turns it on, so Update starts the fade from then.
			Commands.SetEchoSoundsLow();
			mPassageLightValue = 0.1f;
			mPassageLightOn = false;

			// Min and max camera Y are both 0, so the camera cannot move vertically in the
			// passage.
			StagePlayer.Inst.MinCameraY = 0;
			StagePlayer.Inst.MaxCameraY = 0;

			var H = new Helper();
			// Custom spot 0 gives the X and Z used for the border cut.
			var CS = StagePlayer.Inst.GetFirstCustomSpot(0);
			GameField.Inst.SetBorderCut(CS.X, CS.Z, 1);

			H.CameraOffsetDisplace(300, 0, 0f, true, null);
			H.CameraOffsetRestore(4f, null, false);
			H.MakePlayersEnterFromSide(false, false, 0f, null);

			H.Do(() => { mPassageLightOn = true; });

			H.PassiveModeDisable();
			H.End();
		}

		void InitializeHall()
		{
			// Same storm setup as the entrance: back index 1, front index 2, light duration
			// doubled and volume 0.10.
			mStormController = new StormController2();
			mStormController.BackIndex = 1;
			mStormController.FrontIndex = 2;
			mStormController.LightDuration *= 2f;
			mStormController.Volume = 0.10f;

			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;

			Helper H = new Helper();

			H.MusicalEvent("start");
			H.CameraOffsetDisplace(64, -150, 0f, true, null);
			H.Wait(0.5f);
			H.CameraOffsetRestore(4, null, false);
			H.MakePlayersEnterFromSide(false, false, 1f, null);
			// Passive mode stays on until every player reports ready after the entry.
			H.WaitUntilAllPlayersReady();
			H.PassiveModeDisable();
			H.End();
		}

		void InitializeEntrance()
		{
			// Passive mode is switched on at once, and only the last step of the sequence switches
			// it off.
			StagePlayer.Inst.PassiveMode = true;

			mStormController = new StormController2();
			mStormController.BackIndex = 1;
			mStormController.FrontIndex = 2;
			mStormController.LightDuration *= 2f;
			mStormController.Volume = 0.10f;

			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;

			Helper H = new Helper();

			H.CameraOffsetDisplace(320, -32, 0f, true, null);
			H.Wait(0.5f);
			H.CameraOffsetRestore(4f, null, false);
			// The stage title is shown from the entry's callback rather than as its own step.
			H.MakePlayersEnterFromSide(false, false, 1f, delegate { H.ShowStageTitle(false); });
			H.WaitUntilAllPlayersReady();
			H.PassiveModeDisable();

			H.End();
		}

		/// <summary>
		/// Runs on entrance event 0. Once no enemies remain it enters passive mode, walks the
		/// players off, plays the leave cue and fades, ending with fortress_elevator as the
		/// destination.
		/// </summary>
		void FinalizeEntrance()
		{
			Helper H = new Helper();

			H.SetFinalDestination("fortress_elevator");
			H.WaitUntilNoEnemies();
			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.WaitUntilAllPlayersReady();
			H.MakePlayersLeaveScreen(false, true);
			H.MusicalEvent("leave");
			H.Wait(1f);
			H.FadeOut();
			H.EndStage();
		}

		void InitializeElevator()
		{
			// Hooks ElevatorEffectProvider into the field and resets layers 0 and 5 and every
			// elevator counter. Update therefore starts idle, with floors equal and ready true.
			StagePlayer.Inst.PassiveMode = true;

			GameField.Inst.ExtraEffectProvider = ElevatorEffectProvider;
			GameField.Inst.CameraOffsetY = 4;
			GameField.Inst.LayerOffset[0].Y = 0f;
			GameField.Inst.LayerOffset[5].Y = 0f;

			mFloorIndex = 0;
			mNextFloor = 0;
			mGearAngle = 0f;
			mGearSoundValue = 0f;
			mElevatorReady = true;

			// Names background groups 1 to 12. InitializeFloorElements later toggles groups 1–8
			// per floor. Groups 11 and 12 start hidden, and group 12 is shown only by event 2.
			GameField.Inst.Background.GroupControls[1].Name = "BACK DESIGN A";
			GameField.Inst.Background.GroupControls[2].Name = "BACK DESIGN B";
			GameField.Inst.Background.GroupControls[3].Name = "BACK DESIGN C";
			GameField.Inst.Background.GroupControls[4].Name = "BACK DESIGN D";
			GameField.Inst.Background.GroupControls[5].Name = "WALL DESIGN A";
			GameField.Inst.Background.GroupControls[6].Name = "WALL DESIGN B";
			GameField.Inst.Background.GroupControls[7].Name = "WALL DESIGN C";
			GameField.Inst.Background.GroupControls[8].Name = "WALL DESIGN D";
			GameField.Inst.Background.GroupControls[9].Name = "UNDER_COVER";
			GameField.Inst.Background.GroupControls[10].Name = "CLOUDS";
			GameField.Inst.Background.GroupControls[11].Name = "ALT_CLOUDS";
			GameField.Inst.Background.GroupControls[11].Visible = false;
			GameField.Inst.Background.GroupControls[12].Name = "BROKEN_WALL_LEFT_SIDE";
			GameField.Inst.Background.GroupControls[12].Visible = false;


			// Floor 0 gets wall value a and back value e, which makes groups 1 and 5 visible.
			InitializeFloorElements();

			Helper H = new Helper();
			H.CameraOffsetDisplace(0, -300, 0f, true, null);
			H.Wait(0.5f);
			H.CameraOffsetDisplace(0, 304, 3f, true, null);
			H.PassiveModeDisable();
			H.End();
		}



		/// <summary>
		/// Heavy impacts restart the top lamp background animations. These are body falls, slams,
		/// wall hits and heavy landings. Every effect type, including those four, still goes to the
		/// default floor effect, and its result is returned.
		/// </summary>
		bool ElevatorEffectProvider(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
		{
			switch (effectType)
			{
				case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
				case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
				case GameField.GROUND_EFFECT_TYPE.BODY_WALL:
				case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
					{
						Commands.ReanimateBackgroundSamples(true, "anim_top_lamp", "anim_top_lamp_light");
					}
					break;
			}

			bool result = Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);

			return result;
		}

		public override void Update(float aDelta)
		{
			if (mStormController != null)
				mStormController.Update(aDelta);

			if (mZone == ZONE.ENTRANCE)
			{
				// Group 3 is shown while group 1 is more than half opaque and group 4 otherwise,
				// so exactly one of the two is visible each frame. The hall branch repeats this.
				GameField.Inst.Background.GroupControls[3].Visible = GameField.Inst.Background.GroupControls[1].Alpha > 0.5f;
				GameField.Inst.Background.GroupControls[4].Visible = !GameField.Inst.Background.GroupControls[3].Visible;
			}
			else if (mZone == ZONE.HALL)
			{
				GameField.Inst.Background.GroupControls[3].Visible = GameField.Inst.Background.GroupControls[1].Alpha > 0.5f;
				GameField.Inst.Background.GroupControls[4].Visible = !GameField.Inst.Background.GroupControls[3].Visible;
			}
			else if (mZone == ZONE.ELEVATOR)
			{
				// Runs while a floor is pending or the last move has not landed. After a landing,
				// floors are equal and ready is true, so the whole block is skipped.
				if (mNextFloor > mFloorIndex || !mElevatorReady)
				{
					float maxSpeed = 3f;
					float minSpeed = 0.5f;
					// Speed is a full 3 while the floors differ. Once the target floor is counted,
					// the speed comes from the 0.5..3 range through an eased portion of layer 0's
					// Y between 32 and 200, so the pace depends on how far the layer still has to
					// fall.
					float speed = mFloorIndex == mNextFloor ?
					IxnoNix.Core.MathBasics.Median(minSpeed, maxSpeed, Interpolation.EaseOutQuad(GameField.Inst.LayerOffset[0].Y.GetValuePortion(32, 200))) :
					maxSpeed;

					// Landing happens after the wrap: floors match, and the first frame layer 0
					// goes below 0 it snaps to 0, shakes the screen, plays two impact sounds,
					// restarts the lamps and marks ready.
					if (mFloorIndex == mNextFloor && GameField.Inst.LayerOffset[0].Y < 0)
					{
						GameField.Inst.LayerOffset[0].Y = 0f;
						Effects.ShakeScreenPower();
						Commands.PlaySound(Assets.SND_SLAP, 2f, 0.125f, "elevator");
						Commands.PlaySound(Assets.SND_SLAP, 1f, 0.25f, "elevator_2");
						Commands.ReanimateBackgroundSamples(true, "anim_top_lamp", "anim_top_lamp_light");
						mElevatorReady = true;
					}
					else
					{
						mElevatorReady = false;

						// At speed 3 and an aDelta of about 1/60, the layer drops about 3 units
						// per frame.
						GameField.Inst.LayerOffset[0].Y -= aDelta * speed * 60f;

						// Passing -229 adds 640, counts one floor and swaps the floor art.
						// Example: from 0 the layer falls 229 units, wraps to 411, then falls 411
						// more to land, so one trip covers 640 units.
						if (GameField.Inst.LayerOffset[0].Y <= -229)
						{
							GameField.Inst.LayerOffset[0].Y += 640;
							mFloorIndex++;
							InitializeFloorElements();
						}

						// Layer 5 moves at the same rate but wraps every 128 units, which keeps it
						// within 0..128.
						GameField.Inst.LayerOffset[5].Y -= aDelta * speed * 60f;

						if (GameField.Inst.LayerOffset[5].Y < 0)
							GameField.Inst.LayerOffset[5].Y += 128;

						mGearAngle += aDelta * speed * 2f;

						// At full speed 3 this adds 48 per second, about 7.6 clicks per second;
						// slower landing speeds space the clicks out.
						mGearSoundValue += aDelta * speed * 16f;

						if (mGearSoundValue > 6.2831855f)
						{
							mGearSoundValue -= 6.2831855f;
							Commands.PlaySound(Assets.SND_TAKE, 1f, 0.25f, "elevator");
						}
					}
				}
			}
			else if (mZone == ZONE.PASSAGE)
			{
				// Once on, the value rises 0.25 per second and is capped at 1, so going from 0.1
				// takes 3.6 s. While off it holds its value. The two groups always cross-fade,
				// with alphas summing to 1.
				float val = mPassageLightValue;

				if (mPassageLightOn)
				{
					val += aDelta * 0.25f;

					if (val > 1)
						val = 1;

					mPassageLightValue = val;
				}

				GameField.Inst.Background.GroupControls[2].Alpha = val;
				GameField.Inst.Background.GroupControls[1].Alpha = 1f - val;
			}
		}

		/// <summary>
		/// Maps mFloorIndex to one wall value (shows one of groups 1–4) and one back value (shows
		/// one of groups 5–8). a..d are 0–3 and e, f are 0–1. Floors above 6, or below 0, keep the
		/// defaults d and e. Example: floor 6 picks c and f, so groups 3 and 6 are visible. Group
		/// 12 is hidden on every call.
		/// </summary>
		void InitializeFloorElements()
		{
			int a = 0;
			int b = 1;
			int c = 2;
			int d = 3;
			int e = 0;
			int f = 1;
			int wall = d;
			int back = e;

			switch (mFloorIndex)
			{
				case 0:
					wall = a;
					back = e;
					break;
				case 1:
					wall = b;
					back = e;
					break;
				case 2:
					wall = d;
					back = e;
					break;
				case 3:
					wall = a;
					back = e;
					break;
				case 4:
					wall = b;
					back = e;
					break;
				case 5:
					wall = a;
					back = e;
					break;
				case 6:
					wall = c;
					back = f;
					break;
			}

			GameField.Inst.Background.GroupControls[1].Visible = wall == 0;
			GameField.Inst.Background.GroupControls[2].Visible = wall == 1;
			GameField.Inst.Background.GroupControls[3].Visible = wall == 2;
			GameField.Inst.Background.GroupControls[4].Visible = wall == 3;
			GameField.Inst.Background.GroupControls[5].Visible = back == 0;
			GameField.Inst.Background.GroupControls[6].Visible = back == 1;
			GameField.Inst.Background.GroupControls[7].Visible = back == 2;
			GameField.Inst.Background.GroupControls[8].Visible = back == 3;
			GameField.Inst.Background.GroupControls[12].Visible = false;
		}

		/// <summary>
		/// Event indexes are per zone. Index 0 finishes the entrance, passage and party room. The
		/// elevator uses 0 to climb one floor, 1 to finish and 2 for the wall burst. The hall
		/// passes the index to PerformHallEvent. Other indexes do nothing.
		/// </summary>
		public override void PerformEvent(int aIndex)
		{
			if (mZone == ZONE.ENTRANCE)
			{
				if (aIndex == 0)
					FinalizeEntrance();
			}
			else if (mZone == ZONE.ELEVATOR)
			{
				if (aIndex == 0)
				{
					ElevatorUpLevel();
				}
				else if (aIndex == 1)
				{
					FinalizeElevator();
				}
				else if (aIndex == 2)
				{
					// Shows group 12, flashes white, shakes the screen, then throws 32 rocks from
					// x = 140 at that cell's floor altitude and top Z.
					GameField.Inst.Background.GroupControls[12].Visible = true;
					GameField.Inst.MakeFlash(Palette.WHITE, BLEND_MODE.ADD, 1f, 1.5f);
					Effects.ShakeScreenBombPower();
					Commands.PlaySound(Assets.SND_CONCRETE_IMPACT, 1f, 1f, null);

					int xi = 140;
					GameField.CollisionMap.OptimizationCell C = GameField.Inst.GetCellAt(xi);
					int yi = C.FloorAltitude;
					int zi = C.GetTopLimitZ(yi);

					for (int n = 0; n < 32; n++)
					{
						// One random fi per rock drives the eased spread of the first offset
						// within -48..48 and the lower bound, down to -80, of the second. The
						// remaining three values are random within ±240, ±240 and 0..120.
						float fi = StagePlayer.Inst.Manager.Rnd.GetFloat();
						GameCharacter GC;
						GC = Effects.ThrowPhysicEffect(
							StagePlayer.Inst.Manager.Rnd.GetBool() ? "rock_small_green" : "rock_mid_green",
							xi,
							yi,
							zi,
							MathBasics.Round(MathBasics.Median(-48, 48, Interpolation.EaseInOutQuad(fi))),
							StagePlayer.Inst.Manager.Rnd.GetIntBetween(MathBasics.Round(Interpolation.Jump(fi) * -80), 0),
							0,
							StagePlayer.Inst.Manager.Rnd.GetFloatBetween(-1f, 1f) * 240f,
							StagePlayer.Inst.Manager.Rnd.GetFloatBetween(-1f, 1f) * 240f,
							StagePlayer.Inst.Manager.Rnd.GetFloatBetween(0f, 120f),
							FacingDirection.RIGHT);

						// Blink values and blink time are both set to 9999 on each rock.
						GC.PauseTime = 0.2f;
						GC.SetBlinkValues(Palette.Nes.SKY_BLUE_LV4, Assets.SHADER_COLORIZED, 9999f);
						GC.SetBlinkTime(9999f);
					}
				}
			}
			else if (mZone == ZONE.HALL)
			{
				PerformHallEvent(aIndex);
			}
			else if (mZone == ZONE.PASSAGE)
			{
				if (aIndex == 0)
					FinalizePassage();
			}
			else if (mZone == ZONE.PARTY_ROOM)
			{
				if (aIndex == 0)
					FinalizePartyRoom();
			}
		}

		/// <summary>
		/// After enemies are gone and passive mode is on, walks P1 to custom spot 1, and P2 and P3
		/// to it with offsets (-48, -32) and (-96, 32). It then walks everyone off with 0.25 s
		/// staggers and fades out, with fortress_boss_hall as the destination.
		/// </summary>
		void FinalizePartyRoom()
		{
			Helper H = new Helper();
			H.SetFinalDestination("fortress_boss_hall");
			H.WaitUntilNoEnemies();
			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.WaitUntilAllPlayersReady();

			H.PlayerWalkToCustomSpot(H.P1, 1, 0, 0, -1);
			H.PlayerWalkToCustomSpot(H.P2, 1, -48, -32, 1);
			H.PlayerWalkToCustomSpot(H.P3, 1, -96, 32, 1);
			H.WaitUntilPlayerReady(H.P1);
			H.MusicalEvent("leave");
			H.Wait(1f);

			H.WaitUntilAllPlayersReady();
			// Limits are lifted only after every player has reached their spot.
			H.PlayerIgnoreLimits(H.P1);
			H.PlayerIgnoreLimits(H.P2);
			H.PlayerIgnoreLimits(H.P3);

			H.PlayerLeaveScreen(H.P1, true, false);
			H.Wait(0.25f);
			H.PlayerLeaveScreen(H.P2, true, false);
			H.PlayerLeaveScreen(H.P3, true, false);
			H.Wait(0.25f);
			H.FadeOut();
			H.EndStage();
		}

		/// <summary>
		/// Same exit as the party room, with Z offsets of ±8 and the leave cue after a 1 s wait.
		/// Before the players leave it also sets ClampAltitudeRight to 177, the value OpenRightWall
		/// uses.
		/// </summary>
		void FinalizePassage()
		{
			Helper H = new Helper();
			H.SetFinalDestination("fortress_boss_hall");
			H.WaitUntilNoEnemies();
			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.WaitUntilAllPlayersReady();

			H.PlayerWalkToCustomSpot(H.P1, 1, 0, 0, -1);
			H.PlayerWalkToCustomSpot(H.P2, 1, -48, -8, 1);
			H.PlayerWalkToCustomSpot(H.P3, 1, -96, 8, 1);
			H.WaitUntilPlayerReady(H.P1);
			H.Wait(1f);
			H.MusicalEvent("leave");
			H.WaitUntilAllPlayersReady();
			H.Do(() => { GameField.Inst.ClampAltitudeRight = 177; });
			H.PlayerIgnoreLimits(H.P1);
			H.PlayerIgnoreLimits(H.P2);
			H.PlayerIgnoreLimits(H.P3);

			H.PlayerLeaveScreen(H.P1, true, false);
			H.Wait(0.25f);
			H.PlayerLeaveScreen(H.P2, true, false);
			H.PlayerLeaveScreen(H.P3, true, false);
			H.Wait(0.25f);
			H.FadeOut();
			H.EndStage();
		}

		/// <summary>
		/// Elevator event 1 sets fortress_passage as the destination. Unlike the entrance, it waits
		/// until every player has left the screen before fading.
		/// </summary>
		void FinalizeElevator()
		{
			Helper H = new Helper();
			H.SetFinalDestination("fortress_passage");
			H.WaitUntilNoEnemies();
			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.WaitUntilAllPlayersReady();

			H.MakePlayersLeaveScreen(false, false);
			H.MusicalEvent("leave");
			H.Wait(1f);
			H.WaitUntilAllPlayersLeaveScreen();
			H.FadeOut();
			H.EndStage();
		}

		void ElevatorUpLevel()
		{
			// New entries stay locked for the whole trip and reopen only after arrival.
			StagePlayer.Inst.NewEntriesLock();

			Helper H = new Helper();
			H.Wait(2f);
			H.WaitUntilNoEnemies();
			H.Do(Effects.ShakeGround);
			H.SoundPlay(Assets.SND_PUNCH, 1f, 0.25f);
			H.Wait(0.75f);
			// Raising mNextFloor inside a Do step is what starts Update moving.
			H.Do(IncreaseFloorValue);

			// mFloorIndex is read when this method runs, not when the steps play. So these checks
			// test the floor the trip starts from: a knife and medium food for floor 2, and a hard
			// sumo pig with 10 life that drops big food for floor 4.
			if (mFloorIndex == 2)
			{
				string keyKnife = "item1";
				H.Wait(1.5f);
				H.SpawnItem(keyKnife, "knife", "default", true, 0.33f, 200f, 0.2f);
				H.Wait(0.25f);
				string keyFood = "item2";
				H.SpawnItem(keyFood, "food_medium", "default", true, 0.7f, 200f, 0.2f);
			}
			else if (mFloorIndex == 4)
			{
				H.Wait(0.75f);
				H.SoundPlay(Assets.VOICE_PIG_3);
				H.Wait(0.25f);
				string keyPig = "pig";
				H.SpawnEnemyEntry(keyPig, "SUMOPIG_HARD", "damage_air", true, 0.25f, 400f, 0.1f);
				H.ActorSetProperty(keyPig, "_drop_item", "food_big");
				H.ActorSetNum(keyPig, "_life", 10f);
			}
			
			// Holds the rest of the sequence until Update has counted the new floor and landed.
			H.WaitForCondition(WaitUntilReachFloor);

			// OpenRightWall is queued only for trips that start on floor 5, and it runs after
			// arrival.
			if (mFloorIndex == 5)
				H.Do(OpenRightWall);
			
			H.NewEntriesUnlock();
			H.End();
		}

		void OpenRightWall()
		{
			GameField.Inst.ClampAltitudeRight = 177;
		}

		bool WaitUntilReachFloor()
		{
			return mFloorIndex == mNextFloor && mElevatorReady;
		}

		void IncreaseFloorValue()
		{
			mNextFloor++;
		}

		public override void CustomDraw(Painter g)
		{
			base.CustomDraw(g);
		}

		/// <summary>
		/// In the elevator, draws four gears around pos. The inner pair sits 80 units left and
		/// right, with 0.5 passed twice, and turns in opposite directions. The outer pair sits 100
		/// units out, with 1 passed twice and the angle offset by 1.2566371, and each turns
		/// opposite to its inner neighbour.
		/// </summary>
		public override void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a, ObjectInstance aInstance)
		{
			base.DrawCustomSample(g, id, pos, c, a, aInstance);

			if (mZone == ZONE.ELEVATOR)
			{
				float angle = mGearAngle;
				Image gear = Assets.IMGLIB_BG_PROPS.GetImage("generic_gear_32x32");
				float offX = 80f;
				float offsetY = 0.5f;
				g.DrawImage(gear, pos.X - offX, pos.Y, offsetY, offsetY, angle);
				g.DrawImage(gear, pos.X + offX, pos.Y, offsetY, offsetY, -angle);
				angle += 1.2566371f;
				offX += 20f;
				offsetY = 1f;
				g.DrawImage(gear, pos.X - offX, pos.Y, offsetY, offsetY, -angle);
				g.DrawImage(gear, pos.X + offX, pos.Y, offsetY, offsetY, angle);
			}
		}

		void PerformHallEvent(int aIndex)
		{
			// Only index 0 does anything in the hall.
			switch (aIndex)
			{
				case 0:
					DoPreBossWalk();
					break;
			}
		}

		void DoPreBossWalk()
		{
			// Entries and bounds are locked before the sequence. Its steps reopen entries only
			// long enough to bind the leader, then the cheetas, and finally once the leader is
			// worn down.
			StagePlayer.Inst.NewEntriesLock();
			StagePlayer.Inst.BoundsLock();

			Helper H = new Helper();
			H.WaitUntilNoEnemies();
			H.MusicalEvent("last_cutscene_about_to_start");
			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.NewEntriesUnlock();

			string key = "boss";
			// The leader enemy is bound to key "boss" here; entries close again right after.
			H.WaitUntilAssignEnemyByType(key, "leader", 0);
			H.NewEntriesLock();
			H.Wait(0f);
			H.CameraModeSetLead();
			H.ActorSetFlag(key, "_something_to_do", true);
			H.ActorSetFlag(key, "_keep_corpse", true);
			H.WaitUntilAllPlayersReady();
			H.BoundsUnlock();
			H.MusicalEvent("pre_boss_walk");

			// With the minotaur present, the minotaur, gal and master advance. Otherwise only P1
			// and P2 advance, using the same first two screen fractions.
			if (H.IsMinotaurThere)
			{
				H.PlayerAdvanceToNextLimit(H.MINOTAUR, 0.35f, 0.25f, true);
				H.PlayerAdvanceToNextLimit(H.GAL, 0.2f, 0.45f, true);
				H.PlayerAdvanceToNextLimit(H.MASTER, 0.3f, 0.75f, true);
			}
			else
			{
				H.PlayerAdvanceToNextLimit(H.P1, 0.35f, 0.25f, true);
				H.PlayerAdvanceToNextLimit(H.P2, 0.2f, 0.45f, true);
			}

			H.WaitUntilAllPlayersReady();
			H.MusicalEvent("reach_to_boss");

			H.Wait(1f);
			string stateWaiting = "LEADER_SIT_DOWN_WAITING";
			string stateLaugh = "LEADER_SIT_DOWN_LAUGH";
			string stateThink = "LEADER_SIT_DOWN_THINKING";
			string stateStandup = "LEADER_SIT_DOWN_RISE";

			// Dialogue depends on the party. With several players it splits on whether the
			// minotaur is there. A solo player splits on gal main player, master only or minotaur
			// only, and one matching none of these goes straight to the laugh.
			if (H.MoreThanOnePlayer)
			{
				if (H.IsMinotaurThere)
				{
					H.PlayerTalk(H.MINOTAUR, "¿Eres tú el lider?", true, true, 0, 0, -1);
					H.ActorTalk(key, "Un mutante ayudando a los humanos...#Parece que no fuimos lo suficientemente claros.", true, true, 0, 0, 1);
					H.PlayerTalk(H.MINOTAUR, "Toda esta guerra no tiene sentido...#Mutantes y humanos pueden vivir en paz.", true, true, 0, 0, -1);
					H.ActorTalk(key, "Mírate... das vergüenza...#Un mutante como tú... hablando como ellos.", true, true, 0, 0, 1);
					H.PlayerTalk(H.MINOTAUR, "En el fondo, tú también lo sabes.#¡Seguir con esto no nos llevará a nada bueno!", true, true, 0, 0, -1);
					H.ActorTalk(key, "...#Un verdadero mutante no necesita argumentar con palabras...", true, true, 0, 0, 1);
					H.MusicalEvent("boss_challenge");
					H.ActorTalk(key, "¡Respónde con tu fuerza!", true, true, 0, 0, 1);
				}
				else
				{
					if (H.IsMasterThere)
						H.PlayerTalk(H.MASTER, "Ha llegado tu hora.", true, true, 0, 0, 1);
					else
						H.PlayerTalk(H.P1, "Así que... ¿Tú eres el lider?", true, true, 0, 0, 1);

					H.ActorTalk(key, "Dos ilusos humanos llegan con vida ante mí presencia...#Tal parece que mis subordinados son todavía más inútiles de lo que pensaba.", true, true, 0, 0, 1);
					H.ActorTalk(key, "Esto va a ser muy divertido...", true, true, 0, 0, 1);
					H.MusicalEvent("boss_challenge");
					H.ActorTalk(key, "^¡Que comience la masacre!", true, true, 0, 0, 1);
				}
			}
			else
			{
				if (H.IsGalMainPlayer)
				{
					H.PlayerTalk(H.GAL, "Así que... ¿Tú eres el lider?", true, true, 0, 0, 1);
					H.ActorTalk(key, "Je je je... Finalmente estás donde deberías estar.", true, true, 0, 0, 1);
					H.PlayerTalk(H.GAL, "?", true, true, 0, 0, 1);
					H.ActorTalk(key, "La mascota que se me iba a entregar...#Resultó ser más indomable de lo que pensaba.", true, true, 0, 0, 1);
					H.MusicalEvent("boss_challenge");
					H.ActorTalk(key, "¡Parece que tendré que enseñarte algunos trucos!", true, true, 0, 0, 1);
				}
				else if (H.IsMasterOnly)
				{
					H.PlayerTalk(H.MASTER, "Ha llegado tu hora.", true, true, 0, 0, 1);
					H.ActorTalk(key, "Desertor de la antigüa order...#Un gran potencial como espía y asesino...#Pero ahora, seducido por los ideales de los débiles.", true, true, 0, 0, 1);
					H.PlayerTalk(H.MASTER, "¿Conoces bien la historia eh?...#Veamos si adivinas el final.", true, true, 0, 0, 1);
					H.ActorTalk(key, "¿Te crees muy fuerte solo por haber llegado hasta aquí?", true, true, 0, 0, 1);
					H.MusicalEvent("boss_challenge");
					H.ActorTalk(key, "¡Te mostraré lo débil que eres!", true, true, 0, 0, 1);
				}
				else if (H.IsMinotaurOnly)
				{
					H.PlayerTalk(H.MINOTAUR, "¿Eres tú el lider?", true, true, 0, 0, -1);
					H.ActorTalk(key, "...", true, true, 0, 0, 1);
					H.PlayerTalk(H.MINOTAUR, "Esta revolución ha llegado demasiado lejos...", true, true, 0, 0, -1);
					H.PlayerTalk(H.MINOTAUR, "La humanidad no se merece todo esto...#Necesitamos vivir en paz... humanos y mutantes, otra vez.", true, true, 0, 0, -1);
					H.ActorTalk(key, "Un mutante como tú... hablando como ellos...#Es algo que no puedo tolerar.", true, true, 0, 0, 1);
					H.PlayerTalk(H.MINOTAUR, "¡Entiéndelo por favor!...#¡Esta revolución no nos llevará a nada bueno!...", true, true, 0, 0, -1);
					H.ActorTalk(key, "Un verdadero mutante no necesita persuadir con palabras...#Un verdadero mutante...", true, true, 0, 0, 1);
					H.MusicalEvent("boss_challenge");
					H.ActorTalk(key, "¡Domina por la fuerza!", true, true, 0, 0, 1);
				}
			}

			H.ActorRequestStateLiteral(key, stateLaugh);

			// The "^!?" reaction is skipped only for a lone minotaur main player. It goes to the
			// first available of the minotaur and P1.
			if (H.MoreThanOnePlayer || !H.IsMinotaurMainPlayer)
			{
				H.PlayerTalk(H.GetFirstAvailable(H.MINOTAUR, H.P1), "^!?", true, false, 0, 0, 1);
			}

			H.NewEntriesUnlock();
			H.CameraModeSetNormal();

			string keyCheetaLeft = "boss1";
			string keyCheetaRight = "boss2";

			// Entries reopen until cheetas 0 and 1 bind as boss1 and boss2. Each gets 100 life per
			// character amount and is registered as a boss before the fight.
			H.WaitUntilAssignEnemyByType(keyCheetaLeft, "cheeta", 0);
			H.WaitUntilAssignEnemyByType(keyCheetaRight, "cheeta", 1);
			H.NewEntriesLock();
			H.ActorIncrementLifeByCharacterAmount(keyCheetaLeft, 100);
			H.ActorIncrementLifeByCharacterAmount(keyCheetaRight, 100);
			H.ActorRegisterAsBoss(keyCheetaLeft);
			H.ActorRegisterAsBoss(keyCheetaRight);
			H.PassiveModeDisable();
			H.MusicalEvent("sub_boss_fight");
			// Builds one extra sequence per cheeta that puts the leader in the surprised state
			// when that cheeta dies.
			H.Do(delegate
			{
				RegisterCheeta(0);
				RegisterCheeta(1);
			});

			H.WaitUntilActorDead(keyCheetaLeft);
			H.WaitUntilActorDead(keyCheetaRight);
			H.MusicalEvent("sub_boss_dead");
			H.WaitUntilActorDeadLiedown(keyCheetaLeft);
			H.WaitUntilActorDeadLiedown(keyCheetaRight);

			H.WaitBeforeEnterPassiveMode();
			H.PassiveModeEnable();
			H.WaitUntilAllPlayersReady();
			H.PlayerWalkToScreenZone(H.P1, 0.3f, 0.25f, 1, true);
			H.PlayerWalkToScreenZone(H.P2, 0.6f, 0.5f, -1, true);
			H.PlayerWalkToScreenZone(H.P3, 0.5f, 0.75f, 1, true);
			H.WaitUntilAllPlayersReady();

			if (H.IsMinotaurThere)
				H.PlayerTalk(H.MINOTAUR, "¿No puedes verlo aún?#No tiene sentido seguir con esto.#Será mejor que te rindas ahora.", true, true, 0, 0, -1);
			else
				H.PlayerTalk(H.P1, "¡Ríndete... estás acabado!", true, true, 0, 0, 1);

			H.ActorRequestStateLiteral(key, stateThink);
			H.ActorTalk(key, "...", true, true, 0, 0, 1);
			H.ActorRequestStateLiteral(key, stateLaugh);
			H.Wait(1f);
			H.ActorRequestStateLiteral(key, stateWaiting);
			H.Wait(0.5f);
			H.MusicalEvent("boss_last_talk");

			if (H.MoreThanOnePlayer)
				H.ActorTalk(key, "Parece que tendré que ocuparme de ustedes personalmente...", true, true, 0, 0, 1);
			else
				H.ActorTalk(key, "Parece que tendré que ocuparme de ti personalmente...", true, true, 0, 0, 1);

			// Boss registration moves from the cheetas to the leader, which gets the same life
			// boost and stands up to fight.
			H.ActorUnregisterAsBoss(keyCheetaLeft);
			H.ActorUnregisterAsBoss(keyCheetaRight);
			H.ActorIncrementLifeByCharacterAmount(key, 100);
			H.ActorRegisterAsBoss(key);

			H.PassiveModeDisable();
			H.ActorRequestStateLiteral(key, stateStandup);
			H.MusicalEvent("boss_fight");
			// Entries reopen only after the step waiting on the leader's 0.75 energy loss. The win
			// and clear results follow its death.
			H.WaitUntilActorLoseEnergy(key, 0.75f);
			H.NewEntriesUnlock();
			H.WaitUntilActorDead(key);
			H.WinBossBattle(true);
			H.ShowStageClear(true);
			H.MusicalEvent("end_results");
			H.Do(EndingCutscene);
			H.End();
		}

		/// <summary>
		/// Stops the music over 1 s, waits 1 s and ends the stage.
		/// </summary>
		void EndingCutscene()
		{
			var H = new Helper();
			H.MusicStop(1f);
			H.Wait(1f);
			H.EndStage();
		}

		/// <summary>
		/// Binds the leader and cheeta i in a new Helper and waits for that cheeta's death. It then
		/// plays the sub-boss death effect and sets the leader to the surprised sit-down state.
		/// Both calls use the same "subBoss" key with different indexes.
		/// </summary>
		void RegisterCheeta(int i)
		{
			string key = "boss";
			string keyCheeta = "subBoss";
			Helper H = new Helper();
			H.WaitUntilAssignEnemyByType(key, "leader", 0);
			H.WaitUntilAssignEnemyByType(keyCheeta, "cheeta", i);
			H.WaitUntilActorDead(keyCheeta);
			H.MakeEffectSubBossDead();
			H.ActorRequestStateLiteral(key, "LEADER_SIT_DOWN_SURPRISED");
			H.End();
		}

		#endregion

	}

}
