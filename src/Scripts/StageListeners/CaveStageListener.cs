/*
 * Runs the scripted behaviour of one cave stage zone, fixed when the listener is built.
 * Initialize, Update, PerformEvent, GetAnswer, GetNum and DrawCustomSample each switch on that
 * zone and forward to a private per-zone method; zones without a case either do nothing or fall
 * back to the base listener. Initializers and event handlers build cutscene sequences on a Helper
 * and close them with End or EndStage. The raft zone holds the most state: a progress value in
 * m3DValuePos.X grows every update and drives background fades, play-area borders and a
 * perspective tunnel drawn by Draw3DTest. The trap-start zone shares one flag with its cutscene,
 * so a step in the sequence can stop a per-frame player pause.
 */
using System;
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using DorteRia;
using static DorteRia.Actions;
using static DorteRia.Conditions;
using static DorteRia.Conditions.Gameplay;

using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
	/// <summary>
	/// Listener for stage scripting
	/// </summary>
	internal class CaveStageListener : StagePlayer.Listener
	{
		/// <summary>
		/// List of zones from CaveMain
		/// </summary>
		public enum ZONE
		{
			ENTRANCE,
			INTERIOR,
			/// <summary>
			/// RAFT is the only zone that uses the tunnel fields below; TRAP_START is the only
			/// other zone with custom sample drawing.
			/// </summary>
			RAFT,
			INTERIOR_2,
			FAST_TUNNEL,
			TRAP_START
		}
		
		
		/// <summary>
		/// Zone where this listener is attached to
		/// </summary>
		private ZONE mZone;


		// Timers and data shared between all zone types
		private float mTime;
		
		// Zone "Raft"
		private bool mRaftPathEnd;
		
		
		/// <summary>
		/// Only X is read or written. It is the raft's progress along the tunnel: it starts at -8
		/// in InitializeRaft and grows each frame. Negative values drive the fog, moon and border
		/// effects, and positive values scroll the tunnel slices.
		/// </summary>
		private Vector3D m3DValuePos = Vector3D.Zero;
		/// <summary>
		/// Both images are fetched on the first Draw3DTest call rather than in the constructor.
		/// </summary>
		private Image m3DObjectImage;
		private Image m3DObjectFloorImage;
		private Vector2D m3DCameraPos = new Vector2D(0, 12);
		/// <summary>
		/// Angle of the whole tunnel transform; Update3DTest keeps it within plus or minus 0.01π
		/// radians.
		/// </summary>
		private float m3DRotation = 0;
		/// <summary>
		/// Passed to Draw3DObject as the perspective value and changed per frame from keyboard
		/// input in Update3DTest.
		/// </summary>
		private float m3DViewDistance = 1;
		
		/// <summary>
		/// InitializeRaft fills this list with sixteen frames. Draw3DTest indexes it from 0 to
		/// Count - 1, so it needs at least one frame before any drawing.
		/// </summary>
		private List<Image> mFireImages = new List<Image>();
		/// <summary>
		/// Depth beyond which Draw3DObject skips objects. Slices sit 0.5 apart, so about six of the
		/// nine slices fall inside this range.
		/// </summary>
		private float mRaftFogDistance = 3;
		/// <summary>
		/// Progress value where the tunnel ends: the progress at the path-end event plus 4. It
		/// stays zero until that event.
		/// </summary>
		private float mEndCoverPos = 0;
		/// <summary>
		/// Smoothed camera Y offset for Interior_2. It is kept as a float so the eased motion
		/// survives the rounding applied when it is written to the field.
		/// </summary>
		private float mCameraOffsetY = 0;
		
		// Zone "Trap_Start"
		private bool mFirstFallStart = false;

		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="zone"></param>
		public CaveStageListener(ZONE zone)
		{
			// The zone is fixed for the listener's lifetime, and every override dispatches on it.
			mZone = zone;
		}
		
		
		/// <summary>
		/// Zone initializer
		/// </summary>
		public override void Initialize()
		{
			// Runs before the zone switch so each zone starts out of passive mode; zones with an
			// intro then set PassiveMode back to true themselves.
			StagePlayer.Inst.DisablePassiveMode();
			
			switch(mZone)
			{
				
				// Entrance
				case ZONE.ENTRANCE:

					InitializeEntrance();
					break;
				
				// Interior
				case ZONE.INTERIOR:

					InitializeInterior();
					break;
				
				// Raft
				case ZONE.RAFT:
					
					InitializeRaft();
					break;
				
				// Interior_2
				
				case ZONE.INTERIOR_2:
					
					InitializeInterior2();
					break;
				
				// Fast tunnel
				
				case ZONE.FAST_TUNNEL:
					
					InitializeFastTunnel();
					break;
				
				// Trap start
				
				case ZONE.TRAP_START:
					
					InitializeTrapStart();
					break;
						
			}
		}
                
		/// <summary>
		/// Zone updater
		/// </summary>
		/// <param name="aDelta"></param>
		public override void Update(float aDelta)
		{
			// Count time
			mTime += aDelta;
			
			
			// Zone ?
			switch(mZone)
			{
				
				// Entrance
				case ZONE.ENTRANCE:

					UpdateEntrance(aDelta);
					break;
				
				// Interior
				case ZONE.INTERIOR:

					UpdateInterior(aDelta);
					break;
				
				// Raft
				case ZONE.RAFT:
					
					UpdateRaft(aDelta);
					break;
				
				// Interior_2
				
				case ZONE.INTERIOR_2:
					
					UpdateInterior2(aDelta);
					break;
				
				// Fast tunnel
				
				case ZONE.FAST_TUNNEL:
					
					UpdateFastTunnel(aDelta);
					break;
				
				// Trap start
				
				case ZONE.TRAP_START:
					
					UpdateTrapStart(aDelta);
					break;
						
			}
		}
		
		
		/// <summary>
		/// Event performer
		/// </summary>
		/// <param name="aIndex"></param>
		public override void PerformEvent(int aIndex)
		{
			// Only three zones handle events; any index sent to the other zones is ignored.
			switch(mZone)
			{
			case ZONE.INTERIOR:
					
				PerformInteriorEvent(aIndex);
				break;
				
			case ZONE.RAFT:
			
				PerformRaftEvent(aIndex);
				break;
			
			case ZONE.INTERIOR_2:
			
				PerformInterior2Event(aIndex);
				break;
			}
		}
		
		
		/// <summary>
		/// Custom sample drawer
		/// </summary>
		/// <param name="g"></param>
		/// <param name="id"></param>
		/// <param name="pos"></param>
		/// <param name="c"></param>
		/// <param name="a"></param>
		public override void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a, CollageBackground.ObjectInstance aInstance)
		{
			// Base drawing runs first and zone drawing goes on top; only TRAP_START and RAFT add
			// anything.
			base.DrawCustomSample(g, id, pos, c, a, aInstance);
			
			// Trap start ?
			
			if(mZone == ZONE.TRAP_START)
			{
				
				// Corpse draw handler
				
				DrawCorpse(g, id, pos, c, a, aInstance);
				
				
				
			}else
			
			// Zone raft: draw 3D test ?
			if(mZone == ZONE.RAFT)
			{
				Draw3DTest(g, id, pos, c, a);
			}
		}
		
		
		/// <summary>
		/// Question request handler
		/// </summary>
		/// <param name="aQuestion"></param>
		public override bool GetAnswer(object aQuestion)
		{
			// Zone ?
			
			switch(mZone)
			{
			
			// Zones without a case here, such as ENTRANCE, get the base answer.
			case ZONE.INTERIOR:
				
				return GetAnswerInterior(aQuestion);
			
			case ZONE.INTERIOR_2:
				
				return GetAnswerInterior2(aQuestion);
				
			case ZONE.RAFT:
				
				return GetAnswerRaft(aQuestion);
			}
			
			// Return base
			
			return base.GetAnswer(aQuestion);
		}
		
		/// <summary>
		/// Number request handler
		/// </summary>
		/// <param name="aRequest"></param>
		public override float GetNum(object aRequest)
		{
			// Zone ?
			
			switch(mZone)
			{
			
			// Only Interior and Raft supply numbers; all other zones fall through to the base.
			case ZONE.INTERIOR:
				
				return GetNumInterior(aRequest);
				
			case ZONE.RAFT:
				
				return GetNumRaft(aRequest);
			}
			
			// Return base
			return base.GetNum(aRequest);
		}
		
		
		/// <summary>
		/// Do something extra before drawing the screen
		/// </summary>
		/// <param name="g"></param>
		public override void CustomDraw(Painter g)
		{
			base.CustomDraw(g);
		}
		
		
		
		/// <summary>
		/// Initializes Zone "Entrance"
		/// </summary>
		private void InitializeEntrance()
		{
		}
		
		
		/// <summary>
		/// Updates Zone "Entrance"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateEntrance(float aDelta)
		{
		}
		
		
		
		/// <summary>
		/// Initializes Zone "Interior"
		/// </summary>
		private void InitializeInterior()
		{
			StagePlayer.Inst.CameraVerticalAligmentOffset = -28;
			StagePlayer.Inst.MinCameraY = -44;
			StagePlayer.Inst.MaxCameraY = 32;
			// PassiveMode stays on until the PassiveModeDisable step near the end of the sequence
			// below, so the whole intro runs before players get control.
			StagePlayer.Inst.PassiveMode = true;
			
			StagePlayer.Inst.AddTimerMinutes(2);
			
			Helper h = new Helper();
			
			
			h.MusicalEvent("start");
			// The camera starts displaced by (354, -40) and is restored with an ease-out over 6
			// while the players enter.
			h.CameraOffsetDisplace(354, -40);
			h.CameraOffsetRestore(6, Interpolation.EaseOutQuad);
			
			// The stage title is shown from the callback handed to the entrance step, not as a
			// separate step.
			h.MakePlayersEnterFromSide(false, false, 2, delegate {
				
				h.ShowStageTitle(false);
				
			});
			
			h.PassiveModeDisable();
			
			h.End();
		}
		
		
		/// <summary>
		/// Updates Zone "Interior"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateInterior(float aDelta)
		{
			// Update group "Water" and leave ligth a bit pulsing
			
			GameField.Inst.Background.GroupControls[1].Alpha = 0.85f + MathBasics.Sin(Commands.GetLoopRad(mTime, 1)) * 0.15f;
			// Both groups pulse around a base alpha driven by the shared mTime. Group 1 swings
			// between 0.70 and 1.00 and group 2 between 0.80 and 1.00, with loop lengths 1 and 4
			// passed to GetLoopRad.
			GameField.Inst.Background.GroupControls[2].Alpha = 0.90f + MathBasics.Sin(Commands.GetLoopRad(mTime, 4)) * 0.10f;
		}
		
		
		/// <summary>
		/// Performs event from Zone "Interior"
		/// </summary>
		/// <param name="aIndex"></param>
		private void PerformInteriorEvent(int aIndex)
		{
			// Event 0 ends the zone: it waits for the area to be cleared, walks the players out
			// and leaves for cave_interior_2. Event 1 starts the gold wolf sub-boss fight.
			if(aIndex == 0)
			{
				Helper h = new Helper();
				
				h.SetFinalDestination("cave_interior_2");
				
				h.Wait(1);
				
				h.WaitUntilNoEnemies();
				
				h.WaitBeforeEnterPassiveMode();
				
				h.MakePlayersLeaveScreen(false, false);
				
				h.Wait(1);
				
				h.MusicalEvent("fade_out");
				h.FadeOutSlow();
				h.EndStage();
				
			}else
			if(aIndex == 1)
			{
				Helper h = new Helper();
				
				// Custom musical event.
				
				h.MusicalEvent("gold_wolf_enter");
				
				// Make gold wolf enter fighting.
				string aBossName = "subboss";
				
				// Spawns the wolf under the script name "subboss", which every later Actor and
				// WaitUntil step uses to find it.
				h.SpawnEnemyEntry(aBossName, "WOLF_GOLD", "entry:jump_from_back", false, 0.65f, 0, 0.1f);
				
				
				// New entries stay locked until the wolf has lost half its energy, so it fights
				// alone for its first half.
				h.NewEntriesLock();
				
				
				h.ActorIncrementLifeByCharacterAmount(aBossName, 100);
				
				// Register him like boss
				h.ActorRegisterAsBoss(aBossName);
				
				h.WaitUntilActorLoseEnergy(aBossName, 0.5f);
				
				h.NewEntriesUnlock();
				
				
				// The sub-boss effect and closing music wait for the wolf's death, not for the
				// half-energy unlock.
				h.WaitUntilActorDead(aBossName);
				
				// Boss is dead
				
				// Invoke boss dead effect
				
				h.MakeEffectSubBossDead();
				
				
				// Custom musical event.
				
				h.MusicalEvent("gold_wolf_defeated");
				
				h.End();
			}
		}
		
		
		/// <summary>
		/// Question request handler from Interior
		/// </summary>
		/// <param name="aQuestion"></param>
		private bool GetAnswerInterior(object aQuestion)
		{
			// Incomming question is jumpable ?
			
			if(aQuestion.ToString() == "q_water_at_back")
			{
				// Only the exact string q_water_at_back gets true; every other question gets
				// false.
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Number request handler from Interior
		/// </summary>
		/// <param name="aRequest"></param>
		private float GetNumInterior(object aRequest)
		{
			// Incomming question wants jump offset ?
			
			if(aRequest.ToString() == "rn_water_jump_offset")
			{
				// Interior's water jump offset is -32, against -8 in the raft zone; other requests
				// get 0.
				return -32;
			}
			
			
			return 0;
		}
		
		
		
		/// <summary>
		/// Initializes Zone "Raft"
		/// </summary>
		private void InitializeRaft()
		{
			// Falls matter in this zone. DangerAltitude is the floor altitude at x 177 plus 8, and
			// AbyssAltitude below is the floor at x 72 minus 1; UpdateRaft passes AbyssAltitude
			// plus 96 to ProcessAbyssDeath.
			StagePlayer.Inst.MustCareAboutFalls = true;
			
			GameField.Inst.DangerAltitude = GameField.Inst.GetCellAt(177).FloorAltitude + 8;
			
			// At -8 the nearest slice has depth 8, past the fog distance of 3. The tunnel
			// therefore draws nothing until progress passes -3, while the fog and moon groups
			// start fully shown.
			m3DValuePos.X = -8;
			
			GameField.Inst.UseEffectReflection = true;
			GameField.Inst.UseFixedReflection = true;
			
			
			// Water
			GameField.Inst.UseWater = true;
			// The water surface is the floor at the centre depth of column 177 plus 2, and fixed
			// reflections are pinned to that same level.
			GameField.Inst.WaterLevel = GameField.Inst.GetFloorAt(177, GameField.Inst.GetCenterZ(177)) + 2;
			GameField.Inst.WaterCover = true;
			GameField.Inst.WaterTint = Palette.Nes.SKY_BLUE_LV3;
			GameField.Inst.FixedReflectionAltitude = GameField.Inst.WaterLevel;
			
			// Hide groups outside
			GameField.Inst.Background.GroupControls[1].Visible = false;
			// Groups 1 and 2 start hidden; Update3DTest shows them again once the path-end event
			// fires.
			GameField.Inst.Background.GroupControls[2].Visible = false;
			
			// Group 1 keeps this alpha, while Update3DTest rewrites the alphas of groups 2 and 3
			// every frame.
			GameField.Inst.Background.GroupControls[1].Alpha = 1;
			GameField.Inst.Background.GroupControls[2].Alpha = 1;
			GameField.Inst.Background.GroupControls[3].Alpha = 1;
			
			
			// Camera oscillation
			GameField.Inst.CameraOscilationValueY = 4;
			GameField.Inst.CameraOscilationVelY = 4;
			
			
			
			// Echo sounds
			Commands.SetEchoSounds();
			
			
			GameField.Inst.AbyssAltitude = GameField.Inst.GetCellAt(72).FloorAltitude - 1;
			
			
			
			ImageLibrary lib = ImageLibraryCollections.Inst.Get("effects");
			
			// Loads frames flame_anim_01 to flame_anim_16; the "00" format pads the index to two
			// digits.
			for(int i = 1; i <= 16; i++)
			{
				mFireImages.Add(lib.GetImage("flame_anim_" + i.ToString("00")));
			}
			
			
			StagePlayer.Inst.PassiveMode = true;
			
			Helper h = new Helper();
			
			// Players staggered rise
			
			h.P1.SetDirectionByValue(-1);
			
			// Players get staggered pause times of 1, 1.2 and 1.4, and P3 is only checked when P2
			// exists.
			h.P1.PauseTime = 1;
			if(h.P2 != null)
			{
				h.P2.PauseTime = 1.2f;
				h.P2.SetDirectionByValue(-1);
				if(h.P3 != null)
				{
					h.P3.PauseTime = 1.4f;
					h.P3.SetDirectionByValue(-1);
				}
			}
			
			h.NewEntriesLock();
			
			h.PlayerFaceLeft(h.P1);
			h.PlayerFaceLeft(h.P2);
			h.PlayerFaceLeft(h.P3);
			
			
			h.MusicalEvent("start");
			
			
			
			// Control returns only once P1 is ready. The 2-unit waits that follow space out the
			// entry unlock and the two path music cues.
			h.WaitUntilPlayerReady(h.P1);
			
			
			h.MusicalEvent("player_rise");
			
			h.PassiveModeDisable();
			
			
			h.Wait(2);
			
			h.NewEntriesUnlock();
			
			h.Wait(2);
			
			h.MusicalEvent("pre_path_start");
			
			
			h.Wait(2);
			
			
			h.MusicalEvent("path_start");
			
			
			
			
			h.End();
		}
		
		
		/// <summary>
		/// Performs event from Zone "Raft"
		/// </summary>
		/// <param name="aIndex"></param>
		private void PerformRaftEvent(int aIndex)
		{
			// Path end ?
			
			if(aIndex == 0)
			{
				// Aready done ?
				
				if(mRaftPathEnd)
				{
					// Repeated calls, including the E key shortcut in UpdateRaft, are ignored
					// after the first.
					return;
				}
				
				mRaftPathEnd = true;
				
				// The end point lies 4 progress units ahead. For example, an event at X = 10 gives
				// mEndCoverPos 14. The music changes once X passes 13, and the bat appears once X
				// passes 14, the point where Draw3DTest stops drawing the tunnel.
				mEndCoverPos = m3DValuePos.X + 4;
				
				// Change AI key access
				
				for(int i = 0; i < 3; i++)
				{
					// Player slots 0 to 2 switch their AI key to the descriptor name with
					// _watchful appended; empty slots are skipped.
					GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(i);
					
					if(player != null)
					{
						// Change AI key
						
						player.SetProperty("_ai_key_access", player.CurrentDescriptor.Name + "_watchful");
					}
				}
				
				
				
				
				Helper h = new Helper();
				
				// Wait until arrive to end
				
				h.WaitForCondition(() => { return m3DValuePos.X > mEndCoverPos - 1; } );
				
				// Musical event: normal
				
				h.MusicalEvent("path_end");
				
				
				h.WaitForCondition(() => { return m3DValuePos.X > mEndCoverPos; } );
				
				
				// Start bat boss fight
				
				h.Do(Commands.DisableEchoSounds);
				
				string aBossName = "bat";
				
				// The bat spawns at Y 170, at the midpoint between the left and right walls
				// (Median with 0.5).
				h.SpawnEnemyEntryAtFixedPos(aBossName, "BAT_NORMAL", "entry:custom1", false, (int)MathBasics.Median(StagePlayer.Inst.LeftWall, StagePlayer.Inst.RightWall, 0.5f), 170, 0);
				
				h.ActorIncrementLifeByCharacterAmount(aBossName, 100);
				
				// Musical event: normal
				
				h.MusicalEvent("boss_appear");
				
				h.Wait(4);
				
				// Register him like boss
				
				h.ActorRegisterAsBoss(aBossName);
				
				
				// Musical event: normal
				
				h.MusicalEvent("boss_fight");
				
				
				h.WaitUntilActorDead(aBossName);
				
				h.WinBossBattle(false);
				
				h.ShowStageClear(false);
				
				
				h.WaitUntilAllPlayersReady();
				
				h.SetFinalDestination("death_island_coast");
				
				
				// As the music fades, the camera pans away by (-354, -48) with an ease-in over 4.
				h.CameraOffsetDisplace(-354, -48, 4, false, Interpolation.EaseInQuad);
				
				
				h.MusicalEvent("fade_out");
				
				h.FadeOutSlow();
				
				h.EndStage();
			}
		}
		
		
		/// <summary>
		/// Updates Zone "Raft"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateRaft(float aDelta)
		{
			// Camera Y limits widen to plus or minus 64 only once passive mode is off, so the
			// intro keeps the limits set before it.
			if( ! StagePlayer.Inst.PassiveMode)
			{
				StagePlayer.Inst.MinCameraY = -64;
				StagePlayer.Inst.MaxCameraY = 64;
			}
			
			Update3DTest(aDelta);
			
			// Shortcut: the E key fires the path-end event while it has not yet happened.
			if( ! mRaftPathEnd)
			if(Commands.IsDebugKeyPressed(Key.E))
			{
				PerformEvent(0);
			}
			
			
			
			// Updates fog, animated moon, stars
			
			GameField.Inst.Background.GroupControls[7].Alpha = MathBasics.GetValuePortion(m3DValuePos.X, -1, -8).EaseInSin();
			
			// Fog group 7 fades from 1 at X = -8 to 0 at X = -1, and groups 7 and 8 are hidden
			// from X = -1 onward.
			GameField.Inst.Background.GroupControls[7].Visible =
				GameField.Inst.Background.GroupControls[8].Visible = m3DValuePos.X < -1;
				
				// Group 8 slides from offset 0 at X = -8 to -354 at X = -2. For example, X = -5
				// gives portion 0.5, eased to 0.25, so the offset is -354 + 354 * 0.25 = -265.5.
				GameField.Inst.Background.GroupControls[8].AbsoluteOffsetX = MathBasics.Median(-354, 0, MathBasics.GetValuePortion(m3DValuePos.X, -2, -8).EaseInQuad());
			
			// Almost at end ?
			
			if(mRaftPathEnd
				&& mEndCoverPos - 1 < m3DValuePos.X)
			{
				// Near the end, the altitude clamps sit 96 in from each wall; the forced borders
				// keep whatever values the previous branch last set.
				GameField.Inst.ClampAltitudeLeft = 96;
				GameField.Inst.ClampAltitudeRight = StagePlayer.Inst.RightWall - 96;
			}else
			// Almost at sin maximum ?
			
			if(m3DValuePos.X < -0.5f)
			{
				GameField.Inst.ClampAltitudeLeft = 96;
				GameField.Inst.ClampAltitudeRight = StagePlayer.Inst.RightWall - 96;
				
				
				
				// The borders close in as X rises toward -0.5: X = -4 gives 0 and X = -0.5 gives
				// 72. At X = -2.25 the portion is 0.5, so each border sits round(0.5 * 72) = 36 in
				// from its wall.
				int newborder = MathBasics.Round((MathBasics.GetValuePortion(m3DValuePos.X, -4, -0.5f)) * 72);
				
				GameField.Inst.ForceBorderLeft = newborder;
				GameField.Inst.ForceBorderRight = StagePlayer.Inst.RightWall - newborder;
			}else
			{
				// Outside both cases the clamps go back to -1 and the borders to the int extremes.
				GameField.Inst.ClampAltitudeLeft = -1;
				GameField.Inst.ClampAltitudeRight = -1;
				
				GameField.Inst.ForceBorderLeft = int.MinValue;
				GameField.Inst.ForceBorderRight = int.MaxValue;
			}
			
			// Slow characters in water
			
			foreach(GameCharacter c in StagePlayer.Inst.Manager.GetGameCharacters())
			{
				// Any character whose Y exceeds WaterLevel loses 10% of its horizontal speed per
				// update; the factor is applied per call and is not scaled by aDelta.
				if(c != null)
				if(c.Y > GameField.Inst.WaterLevel)
				{
					c.VelX *= 0.9f;
				}
			}
			
			
			// Check death by abyss
			
			ProcessAbyssDeath(GameField.Inst.AbyssAltitude + 64 + 32);
			
		}
		
		
		/// <summary>
		/// Handles characters that reach the given altitude. Players linked to another character
		/// are skipped. Other players are moved to (177, -200), freed from any Enemy binding, lose
		/// a third of their max life and enter outside_death. Fighter enemies take heavy damage
		/// credited to their last aggressor and are then removed. Anything that is not a fighter is
		/// removed outright.
		/// </summary>
		private void ProcessAbyssDeath(int altitude)
		{
			foreach(IGameCharacter npc in StagePlayer.Inst.Manager.GetGameCharacters())
			{
				GameCharacter c = npc as GameCharacter;
				
				if(c == null) continue;
				
				// The test uses the character's top (Y minus Tallness). With altitude 300, a
				// character at Y 330 with tallness 40 has top 290 and is left alone; at Y 350 its
				// top of 310 counts as fallen.
				if(c.Y - c.Tallness < altitude) continue;
				
				
				// Player
				
				if(c.IsLinkedToOther)
				{
					continue;
				}
				
				// Fighter
				
				if(c.IsPropertyEquals("_type", "fighter"))
				{
					// Is player ?
					
					if(Code.IsPlayer(c))
					{
						// Release enemy (Base model dependence)
						
						GameCharacter enemy = c.GetBindingCharacter("Enemy");
						
						if(enemy != null)
						{
							Code.ReleaseCharacter(c, "Enemy", "air_recovery", Vector3D.Zero, -1, false);
						}
						
						// Do player safe-outside-death;
						
						c.Position = new Vector3D(177, -200, c.Z);
						
						// Velocity is cleared after the move, so the player does not carry its
						// fall speed to the new position.
						c.SetVelX(0);
						c.SetVelY(0);
						c.SetVelZ(0);
						
						
						if(Code.ConditionHasLife(c))
						{
							// Damage is a third of _max_life, truncated: a max life of 100 gives
							// 33. The death voice plays only when this hit did not kill.
							bool killed = CharacterMethods.ProcessDamage(null, c, (int)(c.GetNum("_max_life") / 3f), true, false, false, 0, true);
							
							if( ! killed)
							{
								Code.PlayDeathVoice(c);
							}
						}
						
						c.RequestState("outside_death");
						
					}else // Enemy or NPC ?
					{
						if(Code.ConditionHasLife(c))
						{
							// The kill is credited to the memorized last aggressor, with 0 as the
							// default id when none was stored.
							uint aggressor_id = c.GetMemorizedId("_id_last_aggressor", 0);
							
							GameCharacter aggressor = StagePlayer.Inst.Manager.GetGameCharacterById(aggressor_id) as GameCharacter;
							
							// Suicide runs whether or not the enemy had life, so it is removed
							// either way.
							CharacterMethods.ProcessDamage(aggressor, c, 99999, true, false, false, 0, false);
						}
						
						Code.Specifics.Suicide(c);
					}
					
				}else // Item
				{
					Code.Specifics.Suicide(c);
				}
				
			}
		}
		
		
		
		
		/// <summary>
		/// Updates the raft 3D tunnel
		/// </summary>
		private void Update3DTest(float aDelta)
		{
			// Updates values
			
			m3DValuePos.X += aDelta * (0.75f + MathBasics.Cos(m3DValuePos.X * 0.2f + (float)Math.PI / 4) * 0.25f) * 0.5f;

			// The cosine term keeps the progress rate between 0.25 and 0.5 per time unit. At X = 0
			// it is 0.5 * (0.75 + cos(π/4) * 0.25), about 0.46. The rotation then sways with X.
			m3DRotation = MathBasics.Cos(m3DValuePos.X * 1.0f) * (float)Math.PI * 2 * 0.005f;
			
			// Updates view distance
			
			m3DViewDistance += Keyboard.GetPosByKeys(Key.N, Key.M, Key.Up, Key.Down).X * aDelta;
			
			// Updates view camera
			
			m3DCameraPos += Keyboard.GetPosByKeys(Key.Q, Key.E, Key.W, Key.S) * aDelta * 10;
			
			
			// Enable groups if end
			
			if(mRaftPathEnd)
			{
				// After the path end, groups 1 and 2 are shown again every frame, undoing the
				// hiding done in InitializeRaft.
				GameField.Inst.Background.GroupControls[1].Visible = true;
				GameField.Inst.Background.GroupControls[2].Visible = true;
			}
			
			
			// Fog over 3D
			
			GameField.Inst.Background.GroupControls[4].Alpha = mRaftPathEnd ? MathBasics.GetValuePortion(mEndCoverPos + 2 - m3DValuePos.X, mRaftFogDistance, mRaftFogDistance - 0.5f) : 0;
			
			// Lights
			
			GameField.Inst.Background.GroupControls[3].Alpha = (1 - GameField.Inst.Background.GroupControls[4].Alpha);
				
			// Fog group 4 rises from 0 to 1 as X moves from mEndCoverPos - 1 to mEndCoverPos -
			// 0.5; with the end at 14, that is from 13 to 13.5. Group 3 is its complement and
			// group 2 copies group 3. Group 9 additionally fades in between X = -3 and X = -1.
			GameField.Inst.Background.GroupControls[9].Alpha = GameField.Inst.Background.GroupControls[3].Alpha * MathBasics.GetValuePortion(m3DValuePos.X, -3, -1);
			GameField.Inst.Background.GroupControls[2].Alpha = GameField.Inst.Background.GroupControls[3].Alpha;
		}
		
		
		/// <summary>
		/// Draws the raft 3D tunnel
		/// </summary>
		private void Draw3DTest(Painter g, int id, Vector2D pos, Color c, float a)
		{
			// Images are fetched once and reused on later frames.
			if(m3DObjectImage == null)
			{
				m3DObjectImage = Assets.IMGLIB_BG_PROPS.GetImage("brick_wall_n");
				m3DObjectFloorImage = Assets.IMGLIB_BG_PROPS.GetImage("light_circle_128x128");
			}
			
			// Surrounds the end ?
			if(mRaftPathEnd
				&& m3DValuePos.X > mEndCoverPos)
			{
				// Past the end point the tunnel is not drawn at all.
				return; // Leave
			}
			
			
			// Values
			
			Vector3D _3dShift = new Vector3D((-64 + GameField.Inst.Camera.X) * 0.5f, GameField.Inst.Camera.Y * 0.5f, m3DValuePos.X > 0 ? m3DValuePos.X % 0.5f : m3DValuePos.X);
			
			// _3dShift follows half the camera movement in X and Y. Its Z equals X while X is
			// negative and X mod 0.5 once X is positive, so slices 0.5 apart scroll and wrap. For
			// example, X = 3.7 gives a Z shift of 0.2. remaining is only read after the path end.
			float remaining = mEndCoverPos - m3DValuePos.X;
			
			// This curving offset is applied in proportion to fogPortion, so far slices bend more
			// than near ones.
			Vector2D offset1 = new Vector2D(MathBasics.Cos(m3DValuePos.X * 0.39f) * 100, MathBasics.Sin(m3DValuePos.X * 0.2f) * 50);
			
			Vector2D objScale = Vector2D.One;
			
			float objAngle = 0;
			
			float fogDistance = mRaftFogDistance;
			
			
			// Fire values
			
			float fireAnimTime = mFireImages.Count * 1 / 30f;
			
			// Sixteen frames at 30 per time unit make a loop of about 0.533. A time 0.3 into the
			// loop gives portion 0.5625, which selects frame 9.
			int fireFrame = MathBasics.Clamp((int)(MathBasics.GetValuePortion(StagePlayer.Inst.Time % fireAnimTime, 0, fireAnimTime) * mFireImages.Count), 0, mFireImages.Count - 1);
			
			Image curFireImage = mFireImages[fireFrame];
			
			float fireFogLenght = 1;
			
			
			// When the end is within fog range, slices beyond it are skipped. The first slice at
			// or nearer than the end gets the black covers and clears the flag, so nearer slices
			// draw normally.
			bool killOthers = (mRaftPathEnd && remaining < mRaftFogDistance);
			
			if(mRaftPathEnd)
			{
				// This full-screen black has alpha 0 at the end point, rising to 1 at 3 units
				// before it.
				g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, MathBasics.GetValuePortion(remaining, 0, mRaftFogDistance));
			}
			
			
			// Every slice is drawn relative to pos and rotated by m3DRotation;
			// RestoreTransformation after the loop undoes this transform.
			g.ApplyTransformation(Transformation.Create(pos.X, pos.Y, 1, 1, m3DRotation));
			
			
			// Slices go from far (i = 8) to near, so nearer slices paint over farther ones.
			for(int i = 8; i >= 0; i--)
			{
				// Both fog values are reset for each slice because fireFogLenght is set to 1
				// partway through the previous one.
				fogDistance = mRaftFogDistance;
				fireFogLenght = mRaftFogDistance;
				
				Vector3D objPos = new Vector3D(0, -20, (i) * .5f);
				objPos -= _3dShift;
				
				
				// Fog portion
				
				float fogPortion = MathBasics.GetValuePortion(objPos.Z, 0, mRaftFogDistance).EaseInQuad();
				
				// fogPortion is the squared fraction of depth over the fog distance: depth 1.5 of
				// 3 gives 0.25, so that slice takes a quarter of offset1.
				objPos.X += offset1.X * fogPortion;
				objPos.Y += offset1.Y * fogPortion;
				
				
				objScale.Set(2, 2);
				
				
				
				// Has effect
				
				
				if(killOthers)
				{
					if(objPos.Z > remaining)
					{
						continue;
					}
					
					killOthers = false;
					
					// Black covers
					
					Vector3D temp = objPos + new Vector3D(-64, -320, 0);
					
					Draw3DObject(g, Assets.IMGLIB_BG_PROPS.GetImage("rect_64x64"), temp, new Vector2D(-10, 10), 0, m3DViewDistance, fogDistance, fireFogLenght, Palette.BLACK, 1);
					
					temp.X += 128;
					
					Draw3DObject(g, Assets.IMGLIB_BG_PROPS.GetImage("rect_64x64"), temp, new Vector2D(10, 10), 0, m3DViewDistance, fogDistance, fireFogLenght, Palette.BLACK, 1);
				}
				
				
				// Object 1
				
				Draw3DObject(g, m3DObjectImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.Nes.GREEN_LV4, 1);
				
				// Object 2
				
				objPos.Y += 108;
				
				// The second wall is flipped vertically, scaled to 0.75 and drawn 108 further
				// along Y.
				objScale.Y = -objScale.Y * 0.75f;
				
				Draw3DObject(g, m3DObjectImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.Nes.CYAN_LV1, 1);
				
				
				// Object 3 (Light)
				
				objPos.Y -= 24 + 20;
				
				// The light's Y scale grows with depth from 0.2 to 0.95. Additive blending stays
				// on from here until the NORMAL change at the end of the slice.
				objScale.Y = 0.2f + fogPortion * 0.75f;
				g.AddBlendModeChange(BLEND_MODE.ADD);
				Draw3DObject(g, m3DObjectFloorImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.Nes.CYAN_LV3, 0.25f);
				
				fireFogLenght = 1;
				
				int xaxiscorrection;
				
				// The flames sit at -64 and +64 from the slice centre: the position shifts by -64,
				// then +128, then back.
				xaxiscorrection = 64;
				
				// Fire corpses
				
				objPos.X -= xaxiscorrection;
				
				objPos.Y -= 64;
				objPos.Y += 8;
				
				objScale.Set(1 / 2f, 1 / 2f);
				
				xaxiscorrection *= 2;
				
				Draw3DObject(g, curFireImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.WHITE, 1);
				
				objPos.X += xaxiscorrection;
				
				Draw3DObject(g, curFireImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.WHITE, 1);
				
				objPos.X -= xaxiscorrection;
				
				// Fire lights
				
				objPos.Y -= 4;
				
				// The light scale is 0.5 / 5 * (1 - fogPortion) * 8, which is 0.8 at fogPortion 0.
				// The alpha is 0 at fogPortion 0 and reaches 0.5 at 0.1, overwriting the a
				// parameter.
				objScale *= 1 / 5f;
				
				objScale *= (1 - fogPortion) * 8;
				
				a = 0.5f * MathBasics.GetValuePortion(fogPortion, 0, 0.1f);
				
				Draw3DObject(g, m3DObjectFloorImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.Nes.YELLOWISH_GREEN_LV1, a);
				
				objPos.X += xaxiscorrection;
				
				Draw3DObject(g, m3DObjectFloorImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.Nes.YELLOWISH_GREEN_LV1, a);
				
				
				// Fire corpuses 2
				
				objScale.X = 1;
				
				// The second flame pair keeps an X scale of 1, flips and stretches Y by -1.5 and
				// is drawn 78 further along Y at half alpha. The copies end up at +64 and -72 from
				// the slice centre.
				objScale.Y *= -1.5f;
				
				objPos.Y += 24 + 38;
				
				objPos.Y += 16;
				
				Draw3DObject(g, curFireImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.WHITE, 0.5f);
				
				objPos.X -= 136;
				
				Draw3DObject(g, curFireImage, objPos, objScale, objAngle, m3DViewDistance, fogDistance, fireFogLenght, Palette.WHITE, 0.5f);
				
				g.AddBlendModeChange(BLEND_MODE.NORMAL);
			}
			
			g.RestoreTransformation();
		}
		
		
		/// <summary>
		/// Projects one object. Objects at depth 0 or less, or past fogDistance, are skipped.
		/// Position and scale are multiplied by the proportion GetProportionAt returns for the view
		/// value and depth. The tint darkens toward black over the last fogLenght units before
		/// fogDistance: with 3 and 1, depth 2.5 is half tinted. Walls and lights pass 3 as the
		/// length, and flames pass 1.
		/// </summary>
		private void Draw3DObject(Painter g, Image objImage, Vector3D objPos, Vector2D objScale, float objAngle, float perspectiveValue, float fogDistance, float fogLenght, Color c, float alpha)
		{
			// Falses min Z ?
			
			if(objPos.Z <= 0)
			{
				return;
			}
			
			if(objPos.Z > fogDistance)
			{
				return;
			}
			
			
			// Get size proportion
			float prop = MathBasics.GetProportionAt(perspectiveValue, 0, objPos.Z);
			
			// Fog additional
			float fogpropo = MathBasics.GetValuePortion(objPos.Z, fogDistance - fogLenght, fogDistance);
			
			
			// Scale objects
			objPos *= prop;
			objScale *= prop;
			
			// Draw it
			g.DrawImage(objImage, objPos.X, objPos.Y, objScale.X, objScale.Y, objAngle, Color.BlendTint(c, Palette.BLACK, fogpropo), alpha);
		}
		
		
		
		/// <summary>
		/// Question request handler from Raft
		/// </summary>
		/// <param name="aQuestion"></param>
		private bool GetAnswerRaft(object aQuestion)
		{
			// Incomming question is jumpable ?
			
			if(aQuestion.ToString() == "q_water_at_back")
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Number request handler from Raft
		/// </summary>
		/// <param name="aRequest"></param>
		private float GetNumRaft(object aRequest)
		{
			// Incomming question wants jump offset ?
			
			if(aRequest.ToString() == "rn_water_jump_offset")
			{
				// The raft's offset is -8, compared with -32 in Interior.
				return -8;
			}
			
			
			return 0;
		}
		
		
		
		
		
		
		/// <summary>
		/// Initializes Zone "Interior_2"
		/// </summary>
		private void InitializeInterior2()
		{
			StagePlayer.Inst.CameraVerticalAligmentOffset = -24;
			// The -400 lower limit only lasts through the intro, because UpdateInterior2 sets both
			// limits to 0 every frame and moves the view through CameraOffsetY instead.
			StagePlayer.Inst.MinCameraY = -400;
			StagePlayer.Inst.MaxCameraY = 32;
			StagePlayer.Inst.PassiveMode = true;
			
			Helper h = new Helper();
			
			
			h.MusicalEvent("start");
			
			h.MakePlayersEnterFromSide(false, false);
			
			h.PassiveModeDisable();
			
			h.End();
		}
		
		
		/// <summary>
		/// Updates Zone "Interior_2"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateInterior2(float aDelta)
		{
			// Regenerate camera
			StagePlayer.Inst.MinCameraY = 0;
			StagePlayer.Inst.MaxCameraY = 0;
			StagePlayer.Inst.CameraVerticalAligmentOffset = -24;
			
			// The target offset is the floor altitude under the camera minus 128, with the lookup
			// capped at x 1832.
			int mycellaltitude = GameField.Inst.GetCellAt(Math.Min((int)StagePlayer.Inst.CurrentCameraPos, 1832)).FloorAltitude - 128;
			
			
			// The offset moves toward the target at a speed between 15 and 120 that scales with a
			// gap of up to 48; a gap of 24 gives a speed of 67.5.
			mCameraOffsetY = MathBasics.MoveValue(mCameraOffsetY, mycellaltitude, aDelta *
				MathBasics.Median(15, 120, MathBasics.GetValuePortion(Math.Abs(mCameraOffsetY - mycellaltitude), 0, 48)));
			
			
			GameField.Inst.CameraOffsetY = MathBasics.Round(mCameraOffsetY);
			
			
			GameField.Inst.Background.GroupControls[2].Visible = true;
			
			// Groups 1 and 2 run the same 10-unit cycle half a period apart. The offset slides
			// from 0 to -354 while the alpha follows the eased Jump curve; at mTime 12.5, group 1
			// is at portion 0.25 (offset about -88) and group 2 at 0.75.
			float periodDivider = 10;
			
			float val = MathBasics.GetValuePortion(mTime % periodDivider, 0, periodDivider);
			
			float facing = val.EaseInOutQuad().Jump();
			
			int outspace = Commands.GetInterpolatedValue(val, 0, 1, Interpolation.Linear, 0, 354);
			
			
			GameField.Inst.Background.GroupControls[1].AbsoluteOffsetX = -outspace;
			
			GameField.Inst.Background.GroupControls[1].SlopeH = outspace;
			
			GameField.Inst.Background.GroupControls[1].Alpha = facing;
			
			
			
			
			val = MathBasics.GetValuePortion((mTime + (periodDivider / 2)) % periodDivider, 0, periodDivider);
			
			outspace = Commands.GetInterpolatedValue(val, 0, 1, Interpolation.Linear, 0, 354);
			
			
			facing = val.EaseInOutQuad().Jump();
			
			GameField.Inst.Background.GroupControls[2].AbsoluteOffsetX = -outspace;
			GameField.Inst.Background.GroupControls[2].SlopeH = outspace;
			GameField.Inst.Background.GroupControls[2].Alpha = facing;
		}
		
		
		/// <summary>
		/// Performs event from Zone "Interior_2"
		/// </summary>
		/// <param name="aIndex"></param>
		private void PerformInterior2Event(int aIndex)
		{
			// The first custom spot returned for 0 anchors the scene; when there is none, the
			// event does nothing.
			StageData.CustomSpot currentSpot = StagePlayer.Inst.GetFirstCustomSpot(0);
			
			if(currentSpot == null) return;
			
			
			int zx = currentSpot.X;
			
			int zy = GameField.Inst.GetCellAt(zx).FloorAltitude;
			
			int zz = currentSpot.Z;
			
			Helper h = new Helper();
			
			h.SetFinalDestination("cave_raft");
			
			
			
			// Bounds stay locked while waiting for enemies to be cleared and are unlocked once the
			// camera has switched to lead mode for the walk.
			h.BoundsLock();
			
			h.Wait(1);
			
			h.WaitUntilNoEnemies();
			
			h.WaitBeforeEnterPassiveMode();
			
			h.WaitUntilAllPlayersReady();
			
			h.ForceFreeCameraEnable();
			h.CameraModeSetLead();
			
			h.BoundsUnlock();
			
			h.PlayerWalkToCustomSpot(h.P1, 0, 0, 0, 1, false);
			
			// P2 and P3 stand at (16, -24) and (-16, 24) relative to P1's spot.
			h.PlayerWalkToCustomSpot(h.P2, 0, 32 / 2, -24, 1, false);
			
			h.PlayerWalkToCustomSpot(h.P3, 0, -32 / 2, 24, 1, false);
			
			h.WaitUntilAllPlayersReady();
			
			
			// Spawn bat
			
			h.MusicalEvent("bat_appear");
			
			string aBossName = "bat";
			
			// The bat spawns 209 (177 + 32) to the right of the spot, at zy - 58, in the spot's Z.
			h.SpawnEnemyEntryAtFixedPos(aBossName, "BAT_NORMAL", "first_intro", false, zx + 177 + 32, zy - 58, zz, true);
			
			h.Do(delegate
			{
				// Allow hits
				
				StagePlayer.Inst.AllowHitsOnPassiveMode = true;
				
				// Both settings sit inside Do, so they take effect only when the sequence reaches
				// this step, not when the event is set up.
				GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnVoid;
			});
			
			h.SoundPlay(Assets.VOICE_BAT_LAUGH, 1, 1);
			
			h.Wait(1);
			
			
			
			h.PlayerFaceLeft(h.P1);
			h.PlayerTalk(h.P1, "?");
			h.Wait(0.1f);
			h.PlayerFaceLeft(h.P2);
			h.Wait(0.1f);
			h.PlayerFaceLeft(h.P3);
			
			
			
			// The sequence holds until P1 is in state damage_air, and slow motion starts 0.1
			// later.
			h.WaitUntilPlayerCondition(h.P1, new IsStateEquals("damage_air"));
			
			h.Wait(0.1f);
			
			
			h.Do(delegate { GameField.Inst.SetSlowMotion(1f, 0.5f, false); });
			
			h.Wait(15f/12f);
			
			
			
			h.CameraOffsetDisplace(0, -32, 2);
			
			
			h.Wait(0.25f);

			
			h.SoundPlay(Assets.VOICE_BAT_LAUGH, 1, 1);
			
			// The bat's line uses the plural form when more than one player is present.
			if(h.MoreThanOnePlayer)
			{
				h.ActorTalk(aBossName, "¡Buen viaje idiotas!");
			}else
			{
				h.ActorTalk(aBossName, "¡Buen viaje idiota!");
			}
			
			
			h.MusicalEvent("fade_out");
			
			// This exit uses FadeOut rather than FadeOutSlow before EndStage moves on to
			// cave_raft.
			h.FadeOut();
			
			
			
			h.EndStage();
		}
		
		
		
		/// <summary>
		/// Question request handler from Interior_2
		/// </summary>
		/// <param name="aQuestion"></param>
		private bool GetAnswerInterior2(object aQuestion)
		{
			
			
			// Interior_2 answers false to every question, including q_water_at_back.
			return false;
		}
		
		
		
		/// <summary>
		/// Initializes Zone "Fast_Tunnel"
		/// </summary>
		private void InitializeFastTunnel()
		{
		}
		
		
		/// <summary>
		/// Updates Zone "Fast_Tunnel"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateFastTunnel(float aDelta)
		{
		}
		
		
		
		/// <summary>
		/// Initializes Zone "Trap_Start"
		/// </summary>
		private void InitializeTrapStart()
		{
			int i = 0;
			
			
			StagePlayer.Inst.PassiveMode = true;
			
			
			// The story event is activated immediately, before any step of the sequence runs.
			GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.SPY_DEAD);
			
			
			Helper h = new Helper();
			
			
			h.SetFinalDestination("cave_interior_2");
			
			
			// Start music
			h.MusicalEvent("start");
			
			
			// Place corpses
			
			i = 0;
			
			// Corpses follow spot order: the i-th custom spot gets the i-th type and subtype
			// below. Spots after the twentieth keep the defaults, GAL with subtype 0.
			foreach(StageData.CustomSpot spot in StagePlayer.Inst.Data.CustomSpots)
			{
				Constants.CHARACTER_TYPE normal = Constants.CHARACTER_TYPE.GAL;
				int subtype = 0;
				bool special = false;
				
				switch(i)
				{
					case 0: normal = Constants.CHARACTER_TYPE.MAN; subtype = 1; break;
					case 1: normal = Constants.CHARACTER_TYPE.SLAVEGIRL; subtype = 0; break;
					case 2: normal = Constants.CHARACTER_TYPE.PUGICAT; subtype = 2; break;
					case 3: normal = Constants.CHARACTER_TYPE.LEADGIRL; subtype = 3; break;
					case 4: normal = Constants.CHARACTER_TYPE.MASTER; subtype = 7; break;
					case 5: normal = Constants.CHARACTER_TYPE.MINOTAUR; subtype = 3; break;
					case 6: normal = Constants.CHARACTER_TYPE.GAL; subtype = 5; break;
					case 7: normal = Constants.CHARACTER_TYPE.WOMAN; subtype = 0; break;
					case 8: normal = Constants.CHARACTER_TYPE.WOMAN; subtype = 2; break;
					case 9: normal = Constants.CHARACTER_TYPE.ELDER; subtype = 0; break;
					// Only indexes 10, 17 and 19 create special corpses.
					case 10: normal = Constants.CHARACTER_TYPE.BISON; subtype = 1; special = true; break;
					case 11: normal = Constants.CHARACTER_TYPE.FATCAT; subtype = 0; break;
					case 12: normal = Constants.CHARACTER_TYPE.FLY; subtype = 0; break;
					case 13: normal = Constants.CHARACTER_TYPE.SLAVEGIRL; subtype = 3; break;
					case 14: normal = Constants.CHARACTER_TYPE.WOLF; subtype = 0; break;
					case 15: normal = Constants.CHARACTER_TYPE.NINJADOVE; subtype = 0; break;
					case 16: normal = Constants.CHARACTER_TYPE.GENERALTIGER; subtype = 2; break;
					case 17: normal = Constants.CHARACTER_TYPE.MAN; subtype = 4; special = true; break;
					case 18: normal = Constants.CHARACTER_TYPE.MAN; subtype = 2; break;
					case 19: normal = Constants.CHARACTER_TYPE.SLAVEGIRL; subtype = 2; special = true; break;
				}
				
				h.CreateCorpse(normal, subtype, spot, special);
				
				// Create flies
				
				
				if(MathBasics.IsPair(i))
				{
					// Flies are added where IsPair(i) holds, and the sixth argument alternates
					// with IsPair(i / 2).
					h.EffectCreateAnimEffect("flyes", spot, 0, -64 / 4, 0, MathBasics.IsPair(i/2), false, Palette.WHITE, 0.75f);
				}
				
				i++;
				Console.WriteLine(i);
			}
			
			
			string RATA = "rat1";
			string RATB = "rat2";
			string RATC = "rat3";
			
			// Rat script names bind in reverse order: rat3 to rat index 0, rat2 to 1 and rat1 to
			// 2.
			h.WaitUntilAssignEnemyByType(RATC, "rat", 0);
			h.WaitUntilAssignEnemyByType(RATB, "rat", 1);
			h.WaitUntilAssignEnemyByType(RATA, "rat", 2);
			
			
			// Start rats
			
			
			
			h.ActorAct(RATA, Constants.ACT_ANIM.WAITING);
			h.ActorAct(RATB, Constants.ACT_ANIM.WAITING);
			h.ActorAct(RATC, Constants.ACT_ANIM.WAITING);
			
			
			h.ActorSetFlag(RATA, "_keep_corpse", true);
			h.ActorSetFlag(RATB, "_keep_corpse", true);
			h.ActorSetFlag(RATC, "_keep_corpse", true);
			
			
			// Rats talking
			
			
			
			h.Wait(1);
			
			h.ActorTalk(RATA, "Siempre lo diré colega...#No existe nada como el olor a podrido...");
			
			h.ActorTalk(RATC, "Ni lo digas... ya me dió hambre de nuevo...");
			
			h.ActorTalk(RATB, "Si... pero cómo desearía comer carne FRESCA...");
			
			
			// This is a sequence step, so UpdateTrapStart keeps refreshing the player pauses
			// through the rats' dialogue and stops only from this point.
			h.Do(delegate { mFirstFallStart = true; });
			
			
			
			h.PlayerSetFlag(h.P1, "_play_dead", true);
			h.PlayerSetFlag(h.P2, "_play_dead", true);
			h.PlayerSetFlag(h.P3, "_play_dead", true);
			
			string GLRNM = "deadGirl";
			
			h.SpawnActorNonParticipativeAtFixedPos(GLRNM, "slavegirl", "damage_air", false, 208, 200, -24 * 2, "c2");
			h.ActorSetLife(GLRNM, 0);
			
			
			h.ActorSetFlag(GLRNM, "_almost_dead", true);
			
			h.ActorSetFlag(GLRNM, "_keep_corpse", true);
			
			h.Wait(1);
			
			
			// Wake up
			
			h.ActorAct(RATA, Constants.ACT_ANIM.NORMAL);
			h.Wait(0.1f);
			h.ActorAct(RATB, Constants.ACT_ANIM.NORMAL);
			h.Wait(0.1f);
			h.ActorAct(RATC, Constants.ACT_ANIM.NORMAL);
			
			
			// Add forces
			
			h.ActorSetVelX(RATA, -8 * 60 / 4);
			
			h.ActorTalk(RATA, "^!");
			
			h.ActorFaceAnother(RATA, RATB);
			
			h.ActorTalk(RATA, "¿Cómo hiciste eso?", true, false);
			
			h.Wait(0.1f);
			h.ActorFaceAnother(RATC, RATB);
			
			// -8 * 60 / 4 is integer math giving -120; RATC later gets +120.
			h.ActorSetVelX(RATB, -8 * 60 / 4);
			
			h.ActorTalk(RATB, "No sé...#¡Creo que fue ley de atracción!");
			
			
			// Rat is surprised
			
			h.ActorTalk(RATA, "...");
			
			h.ActorFaceLeft(RATA);
			h.Wait(0.1f);
			h.ActorFaceLeft(RATC);
			
			
			
			// Shake and animation
			
			h.PlayerDoSomething(h.P1, delegate(GameCharacter c) { Code.Effects.CharacterShake(c); });
			
			h.Wait(0.5f);
			
			// Each player wakes in turn: a shake, a 0.5 wait, NPC_ACTING with the tired animation,
			// then _play_dead cleared. P2 wakes only with more than one player, and P3 only with
			// three.
			h.PlayerRequestStateLiteral(h.P1, "NPC_ACTING");
			
			
			h.PlayerAct(h.P1, Constants.ACT_ANIM.TIRED);
			
			h.PlayerSetFlag(h.P1, "_play_dead", false);
			
			h.Wait(0.2f);
			
			
			if(h.MoreThanOnePlayer)
			{
				h.PlayerDoSomething(h.P2, delegate(GameCharacter c) { Code.Effects.CharacterShake(c); });
				
				h.Wait(0.5f);
				
				h.PlayerRequestStateLiteral(h.P2, "NPC_ACTING");
				
				h.PlayerAct(h.P2, Constants.ACT_ANIM.TIRED);
				
				h.PlayerSetFlag(h.P2, "_play_dead", false);
				
				h.Wait(0.2f);
				
				if(h.IsThreePlayers)
				{
					h.PlayerDoSomething(h.P3, delegate(GameCharacter c) { Code.Effects.CharacterShake(c); });
					
					h.Wait(0.5f);
					
					h.PlayerRequestStateLiteral(h.P3, "NPC_ACTING");
					
					h.PlayerAct(h.P3, Constants.ACT_ANIM.TIRED);
					
					h.PlayerSetFlag(h.P3, "_play_dead", false);
				}
			}
			
			
			// Shout
			
			h.Wait(0.25f);
			
			h.ActorSetVelX(RATC, 8 * 60 / 4);
			
			
			
			h.ActorTalk(RATC, "^¡A comer!");
			
			
			// The players stand up together after RATC's shout, then control returns and the stage
			// title shows.
			h.PlayerRequestState(h.P1, "stand");
			
			h.PlayerRequestState(h.P2, "stand");
			
			h.PlayerRequestState(h.P3, "stand");
			
			
			h.PassiveModeDisable();
			
			h.ShowStageTitle(false);
			
			
			// Once the rats are cleared, the same walk-out runs as in Interior, toward
			// cave_interior_2 set at the top.
			h.WaitUntilNoEnemies();
			
			h.WaitBeforeEnterPassiveMode();
			
			h.WaitUntilAllPlayersReady();
			
			
			h.MakePlayersLeaveScreen(false, false);
			
			
			// Soft fade and jump cutscene
			
			h.MusicalEvent("fade_out");
			
			h.FadeOutSlow();
			
			
			h.EndStage();
		}
		
		
		/// <summary>
		/// Updates Zone "Trap_Start"
		/// </summary>
		/// <param name="aDelta"></param>
		private void UpdateTrapStart(float aDelta)
		{
			// Until the cutscene sets mFirstFallStart, every frame resets the pauses of player
			// slots 0 to 2 to 1, 1.2 and 1.4; afterwards the pauses are no longer refreshed.
			if( ! mFirstFallStart)
			{
				
				for(int i = 0; i < 3; i++)
				{
					GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(i);
					
					if(player != null)
					{
						player.PauseTime = 1 + 0.2f * i;
					}
				}
			}
		}
		
		
		/// <summary>
		/// Custom sample drawer for Zone "Trap_Start"
		/// </summary>
		/// <param name="g"></param>
		/// <param name="id"></param>
		/// <param name="pos"></param>
		/// <param name="c"></param>
		/// <param name="a"></param>
		private void DrawCorpse(Painter g, int id, Vector2D pos, Color c, float a, CollageBackground.ObjectInstance aInstance)
		{
			string objimg = null;
			
			// Sample ids 0 to 4 map to bone images; any other id draws nothing.
			switch(id)
			{
			case 0: objimg = "bone_head"; break;
			case 1: objimg = "bone_head_type_2"; break;
			case 2: objimg = "bone_head_type_3"; break;
			case 3: objimg = "bone_0"; break;
			case 4: objimg = "bone_rib"; break;
			}
			
			if(objimg == null) return;
			
			
			Image img = ImageLibraryCollections.Inst.Get("effects").GetImage(objimg);
			
			// Instance scale is multiplied by 0.01, so an instance ScaleX of 100 draws at scale 1.
			g.DrawImage(img, pos.X, pos.Y, aInstance.ScaleX * 0.01f, aInstance.ScaleY * 0.01f, 0, c, a);
		}
	}
}
