/*
 * Gameplay helpers used by character state scripts: predicates over a GameCharacter, small
 * per-frame update routines, and factories that return ActionCode or ConditionCode delegates
 * capturing their arguments. Most read shared state from the GameField, StagePlayer and
 * GameSession singletons and keep per-character data in numbered slots, flags and memorized ids.
 * The projectile spawners register a new character with the owner's manager, fetch it by the
 * returned id, then position it and memorize the owner under ID_GUILTY. The water helpers treat a
 * Y greater than the field's water level as below the surface.
 */
using System;
using DorteRia;
using IxnoNix;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;

namespace BeatEmUpGame.Data
{
	public static partial class Code
	{
		internal static partial class Utils
		{
			/// <summary>
			/// Moves only along Z to put the character on its CPU enemy's depth lane; nothing
			/// happens when there is no enemy or it is not a GameCharacter.
			/// </summary>
			internal static void TryWarpToEnemyZ(GameCharacter o)
			{
				GameCharacter enemy;
				enemy = (o.GetCpuEnemy() as GameCharacter);
				if (enemy == null)
					return;
				o.MoveToRelative(0, 0, enemy.Z - o.Z);
			}
			internal static ActionCode<GameCharacter>.code OnHitDamageBy(HitDef hit, GameCharacter victim)
			{
				// The bike flag, vertical speed, facing and facing-relative forward speed are
				// captured at hit time, so the returned action uses these values even if the
				// victim changes before it runs.
				bool crush;
				crush = victim.IsStateFlagEnabled(FLAG_RIDE_ON_BIKE);
				float vvy;
				vvy = victim.VelY;
				int dir;
				dir = victim.DirectionValue;
				float rplus;
				rplus = victim.VelX * dir;
				return new ActionCode<GameCharacter>.code(delegate (GameCharacter ch)
				{
					if (crush)
					{
						// On the floor the bike slides out: forward speed 300 gives 300*0.85 =
						// 255, clamped to 200; speed 50 gives 42.5, raised to the 120 minimum in
						// the facing direction. It also gets a Y velocity of -120.
						if (ch.IsSupportedByFloor())
						{
							GameCharacter aproj;
							aproj = SpawnEmptyProjectile(ch, dir, ((16) * (int)(dir)), ((0)), ((1))
								, "bike_crashed", "bike_floor_release");
							aproj.VelX = rplus * 0.85f * dir;
							aproj.VelX = MathBasics.Clamp(aproj.VelX, -200, 200);
							if (Math.Abs(aproj.VelX) < 120f)
								aproj.VelX = 120f * dir;
							aproj.VelY = -120;
						}
						else
						{
							// In the air the bike keeps half the forward speed and the victim's
							// captured vertical velocity.
							GameCharacter aproj;
							aproj = SpawnEmptyProjectile(ch, dir, ((32) * (int)(dir)), ((0)), ((1))
								, "bike_release", "bike_air_release");
							aproj.VelX = rplus * 0.5f * dir;
							aproj.VelY = vvy;
						}
						// In both cases the rider is moved by -24 on Y after the bike is released.
						ch.MoveToRelative(0, -24, 0);
					}
				});
			}
			/// <summary>
			/// Does nothing while a state change is pending; otherwise switches to the following
			/// state once the character is more than 59 units from the camera's horizontal center.
			/// </summary>
			internal static void NpcFollowScreen(GameCharacter o)
			{
				if (o.HasNextState())
					return;
				float cx;
				cx = GameField.Inst.Camera.CenterX;
				if (Math.Abs((cx) - (o.X)) > 59)
					o.RequestStateLiteral("NPC_FOLLOWING_CENTER_X", false);
			}
			/// <summary>
			/// Turns around only when the first valid player is more than 16 units behind the
			/// character, leaving a dead zone around it.
			/// </summary>
			internal static void FaceToMainPlayer(GameCharacter o)
			{
				GameCharacter aplayer;
				aplayer = StagePlayer.Inst.GetFirstValidPlayer();
				if (o.Direction == FacingDirection.RIGHT)
				{
					if ((aplayer.X) < ((o.X) - 16))
						o.ReverseDirection();
				}
				else
				{
					if ((aplayer.X) > ((o.X) + 16))
						o.ReverseDirection();
				}
			}
			/// <summary>
			/// Walks toward the camera center at 90, doubled beyond 118 units. At 150 units away
			/// the speed is 180 and the current anim is kept, because walk is set only below 88 and
			/// escaping_2 only above 177. Within 8 units the character switches to the
			/// scroll-following state.
			/// </summary>
			internal static void NpcMoveToCenterUpdate(GameCharacter o)
			{
				if (o.HasNextState())
					return;
				float cx;
				cx = GameField.Inst.Camera.CenterX;
				float ax;
				ax = Math.Abs((cx) - (o.X));
				if (ax < 8)
				{
					o.RequestStateLiteral("NPC_FOLLOW_SCROLL", false);
					return;
				}
				o.VelX = Math.Sign((cx) - (o.X)) * 90;
				// The doubling below never changes the sign, so facing set here stays correct.
				o.SetDirectionByValue(Math.Sign(o.VelX));
				if (ax > 118)
					o.VelX *= 2;
				if (ax > 177)
				{
					o.ChangeAnim("escaping_2");
					return;
				}
				if (ax < 88)
					o.ChangeAnim("walk");
			}
			/// <summary>
			/// True when Y is less than the floor value at the character's X/Z plus 8.
			/// </summary>
			internal static bool IsInValidPos(GameCharacter o)
			{
				int afloor;
				afloor = GameField.Inst.GetFloorAt((o.IntX), (o.IntZ));
				return (afloor) > ((o.IntY) - 8);
			}
			internal static void MakeBlackCoverByStateTime(GameCharacter o)
			{
				// The gray level rises 0.75 per unit of state time and clamps at 1 once state time
				// reaches about 1.33.
				Code.SetBlinkValues(o, Palette.CreateGray(MathBasics.Clamp(o.StateTime * 0.75f, 0.0f, 1.0f)), null, 2.0f
					);
				o.SetBlinkTime(0.1f);
			}
			internal static void MakeReverseBlackCoverByStateTime(GameCharacter o)
			{
				// Mirror of the above: gray starts at 1 and reaches 0 after one unit of state
				// time; state time 0.25 gives 0.75.
				Code.SetBlinkValues(o, Palette.CreateGray(1.0f - (MathBasics.Clamp(o.StateTime, 0.0f, 1.0f))), null, 999f);
				o.SetBlinkTime(0.1f);
			}
			internal static void ApplyFirstOffset(GameCharacter o)
			{
				// Each call adds the offset again, so calling it twice moves the character twice.
				o.MoveToRelative(0, o.GetNum(NUM_START_OFFSET_Y), 0);
			}
			internal static void ApplyFirstOffsetAndVel(GameCharacter o)
			{
				ApplyFirstOffset(o);
				// Start X velocity is stored facing-relative and multiplied by DirectionValue; Y
				// and Z velocities are used as stored.
				o.SetVelX(o.GetNum(NUM_START_VEL_X) * o.DirectionValue);
				o.SetVelY(o.GetNum(NUM_START_VEL_Y));
				o.SetVelZ(o.GetNum(NUM_START_VEL_Z));
			}
			/// <summary>
			/// The condition tries the state only while the physic property equals aPhysicState,
			/// and is true only when that attempt succeeds.
			/// </summary>
			internal static ConditionCode<GameCharacter>.expression ConditionTryRequestStateLiteral(string aStateName, string aPhysicState)
			{
				return new ConditionCode<GameCharacter>.expression(delegate (GameCharacter c)
				{
					if (c.IsPropertyEquals(PROPERTY_PHYSIC, aPhysicState))
						return Code.AI.TryPerformStateLiteral(c, aStateName);
					return false;
				});
			}
			/// <summary>
			/// Same as ConditionTryRequestStateLiteral but uses TryPerformState for non-literal
			/// state names.
			/// </summary>
			internal static ConditionCode<GameCharacter>.expression ConditionTryRequestState(string aStateName, string aPhysicState)
			{
				return new ConditionCode<GameCharacter>.expression(delegate (GameCharacter c)
				{
					if (c.IsPropertyEquals(PROPERTY_PHYSIC, aPhysicState))
						return Code.AI.TryPerformState(c, aStateName);
					return false;
				});
			}
			internal static void FaceToVel(GameCharacter o)
			{
				// Direction is left unchanged when VelX is exactly zero.
				if ((o.VelX) < 0)
					o.Direction = FacingDirection.LEFT;
				else
					if ((o.VelX) > 0)
					o.Direction = FacingDirection.RIGHT;
			}
			/// <summary>
			/// Enforces a minimum horizontal speed while keeping the sign, with zero pushed to
			/// +minVel. For minVel 60: -20 becomes -60, 0 becomes 60, 90 is left alone.
			/// </summary>
			internal static ActionCode<GameCharacter>.code SetMinVelX(float minVel)
			{
				return new ActionCode<GameCharacter>.code(delegate (GameCharacter o)
				{
					if (Math.Abs(o.VelX) < minVel)
					{
						if (o.VelX < 0)
							o.VelX = -minVel;
						else
							o.VelX = minVel;
					}
				});
			}
			private static ActionCode<GameCharacter>.code qc;
			internal static ActionCode<GameCharacter>.code Trace(string str)
			{
				if (qc == null)
				{
					ActionCode<GameCharacter>.code pvm;
					pvm = delegate (GameCharacter o)
					{
					};
					qc = pvm;
				}
				return qc;
			}
			internal static bool ConditionPassiveMode(GameCharacter o)
			{
				return StagePlayer.Inst.PassiveMode;
			}
			/// <summary>
			/// Probes the floor one unit ahead in the facing direction; a floor value at or above
			/// DangerAltitude counts as a dangerous fall. A null character never counts.
			/// </summary>
			internal static bool IsInFrontOfDangerousFall(GameCharacter c)
			{
				if (c == null)
					return false;
				int afloor;
				afloor = GameField.Inst.GetFloorAt(c.IntX + c.DirectionValue, c.IntZ);
				return ((GameField.Inst.DangerAltitude) <= (afloor));
			}
			/// <summary>
			/// Same test, probing aDistance units ahead instead of one.
			/// </summary>
			internal static bool IsInFrontOfDangerousFall(GameCharacter c, int aDistance)
			{
				if (c == null)
					return false;
				int afloor;
				afloor = GameField.Inst.GetFloorAt(c.IntX + c.DirectionValue * aDistance, c.IntZ);
				return ((GameField.Inst.DangerAltitude) <= (afloor));
			}
			/// <summary>
			/// Uses the GetFloorAt overload that takes the character's id and probes one unit
			/// ahead. At Y 200, a floor of 150 passes and a floor of 90 does not.
			/// </summary>
			internal static bool IsReasonableTryClimb(GameCharacter c)
			{
				if (c == null)
					return false;
				int afloor;
				afloor = GameField.Inst.GetFloorAt((c.Id), (c.IntX + c.DirectionValue), (c.IntZ), false);
				return (afloor) > ((c.IntY) - 100);
			}
			internal static void SetCurrentAltitudeAsLimit(GameCharacter o)
			{
				if (o == null)
					return;
				o.SetNum(NUM_ALTITUDE_LIMIT, o.Y);
			}
			internal static void ResetHardToPunishValues(GameCharacter o)
			{
				// Both the in-air and on-floor damage counters are reset together.
				o.SetNum(NUM_ON_AIR_DAMAGE_COUNT, 0);
				o.SetNum(NUM_ON_FLOOR_DAMAGE_COUNT, 0);
			}
			/// <summary>
			/// Skips the probe unless the character moves forward or uses animation displacement.
			/// Otherwise it tests a move 24 units ahead at the same Y and Z and reports whether
			/// that move collides.
			/// </summary>
			internal static bool IsAgainstFarWall(GameCharacter o)
			{
				if ((o.VelX * o.DirectionValue) <= 0 && !o.UseAnimForwardDisplacement)
					return false;
				return GameField.Inst.SupposeMove(o, o.Position, new Vector3D(o.X + 24 * o.DirectionValue, o.Y, o.Z)).CollisionDetected;
			}
			internal static void DisableAnimForwardDisplacement(GameCharacter o)
			{
				o.UseAnimForwardDisplacement = false;
			}
			internal static void ControlWallDistance(GameCharacter o)
			{
				bool bckt;
				// The ignore-obstacles temp flag is saved, forced on for the wall probe, and then
				// restored, so the caller's setting survives.
				bckt = o.IsTempFlagEnabled(FLAG_IGNORE_OBSTACLES);
				o.SetTempFlag(FLAG_IGNORE_OBSTACLES, true);
				if (IsAgainstFarWall(o))
				{
					DisableAnimForwardDisplacement(o);
					// Only forward velocity is cancelled; a character already moving away keeps
					// its speed.
					if ((o.VelX * o.DirectionValue) > 0)
						o.SetVelX(0);
				}
				o.SetTempFlag(FLAG_IGNORE_OBSTACLES, bckt);
			}
			/// <summary>
			/// dir -1 faces the projectile left and any other value faces right. offsetX is
			/// mirrored by the owner's facing, not by dir. The owner's anim and image libraries are
			/// copied only when an anim is given.
			/// </summary>
			internal static GameCharacter SpawnEmptyProjectile(GameCharacter o, int dir, int offsetX, int offsetY, int offsetZ, string anim
				, string initialState)
			{
				uint aproj;
				GameCharacter.InitializationParameters ain;
				ain = new GameCharacter.InitializationParameters(TYPE_PROJECTILE, o.IntX, o.IntY, o.IntZ, dir == -1 ? FacingDirection.LEFT : FacingDirection.RIGHT, initialState
					, null, o.Team, TYPE_PROJECTILE, null, null);
				aproj = o.CurrentManager.AddGameCharacter(ain);
				GameCharacter proj;
				proj = (o.CurrentManager.GetGameCharacterById(aproj) as GameCharacter);
				proj.MoveToRelative(offsetX * o.DirectionValue, offsetY, offsetZ);
				if (anim != null)
				{
					proj.ChangeAnimLibrary(o.CurrentDescriptor.AnimLibraryKey);
					proj.ChangeImageLibrary(o.ImageLibraryKey);
					proj.SetAnim(anim);
				}
				proj.MemorizeId(ID_GUILTY, o.Id);
				return proj;
			}
			/// <summary>
			/// The projectile starts in its "default" state at the center of the current frame's
			/// first active collision rectangle, or at (16, -16) relative when there is none. Its
			/// anim, end anim, speed and hit come from globals keyed by the descriptor name. Speed
			/// defaults to 1 and is multiplied by 60, so a setting of 3 gives VelX 180.
			/// </summary>
			internal static void ThrowProjectile(GameCharacter o)
			{
				uint aproj;
				GameCharacter.InitializationParameters ain;
				ain = new GameCharacter.InitializationParameters(TYPE_PROJECTILE, o.IntX, o.IntY, o.IntZ, o.Direction, "default"
					, null, o.Team, TYPE_PROJECTILE, null, null);
				aproj = o.CurrentManager.AddGameCharacter(ain);
				GameCharacter proj;
				proj = (o.CurrentManager.GetGameCharacterById(aproj) as GameCharacter);
				Rectangle[] refr;
				refr = o.CurrentFrame.GetRectangles("ActiveCollisions");
				if (refr.Length > 0)
				{
					proj.MoveToRelative(refr[0].CenterX, refr[0].CenterY, 0);
				}
				else
				{
					proj.MoveToRelative(16, -16, 0);
				}
				string apdef;
				apdef = Globals.GetGlobalString(o.CurrentDescriptor.Name + "_projectile_anim", null);
				if (apdef != null)
				{
					proj.ChangeAnimLibrary(o.CurrentDescriptor.AnimLibraryKey);
					proj.ChangeImageLibrary(o.CurrentDescriptor.ImageLibraryKey);
					proj.SetAnim(apdef);
					string apdef2;
					apdef2 = Globals.GetGlobalString(o.CurrentDescriptor.Name + "_projectile_end_anim", "");
					if (apdef2 != "")
						proj.SetProperty(P_PROJECTILE_END_ANIM, apdef2);
				}
				proj.SetVelX(Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_projectile_vel", 1) * 60);
				proj.MemorizeId(ID_GUILTY, o.Id);
				// The projectile can hit every team, so the thrower ignores interactions with it;
				// its id is also memorized as the last projectile.
				proj.InteractionAccess = GameCharacter.INTERACTION_ACCESS.ALL_TEAMS;
				proj.RefreshInteractionRequest(HitDef.CreateByGlobalDefinition(o.CurrentDescriptor.Name + "_projectile", HitDef.DEFAULT
					));
				o.IgnoreGameCharacterInteractions(proj.Id);
				o.MemorizeId(ID_LAST_PROJECTILE, proj.Id);
			}
			internal static Action<GameCharacter> ThrowItemAction(string aItemType, int x, int y, int z, float velX, float velY, float velZ)
			{
				return delegate (GameCharacter o)
				{
					// Food items are dropped only while the enable_food global is true, which is
					// its default when unset.
					if (aItemType.StartsWith("food_") && (!Globals.GetGlobalBool("enable_food", true)))
						return;
					Code.DropItem(o, aItemType, x, y, z, velX, velY, velZ);
				};
			}
			internal static ConditionCode<GameCharacter>.expression PassedTimeAfterHitConnected(float time)
			{
				// True only after a hit has connected and more than time has passed since the
				// state time stored in NUM_LAST_HIT_STATE_TIME, which is 0 when unset.
				return new ConditionCode<GameCharacter>.expression(delegate (GameCharacter o)
				{
					if (o.IsTempFlagEnabled(FLAG_HIT_CONNECTED))
						return o.StateTime > o.GetNum(NUM_LAST_HIT_STATE_TIME, 0f) + time;
					return false;
				});
			}
			/// <summary>
			/// Acts only on the frame Y crosses the water level between the previous and current
			/// positions. Vertical speed above 60 plays a sound and a big splash, above 30 a mid
			/// splash without sound, and slower crossings do nothing. Splashes sit at the water
			/// level, one unit forward in Z, with the water tint and alpha.
			/// </summary>
			internal static void WaterInOutControl(GameCharacter o)
			{
				if (o == null)
					return;
				if (o.IsDead)
					return;
				if (o.IsLinkedToOther)
					return;
				if (GameField.Inst.UseWater)
				{
					Vector3D prevPos;
					prevPos = o.PreviousPosition;
					bool prevBelow;
					prevBelow = prevPos.Y > GameField.Inst.WaterLevel;
					bool currentBelow;
					currentBelow = o.Y > GameField.Inst.WaterLevel;
					if (prevBelow != currentBelow)
					{
						if (Math.Abs(o.VelY) > 60f)
						{
							Commands.PlaySound(Assets.SND_WATER_WAVE_STEP, 1f, 1f);
							Code.Effects.CreateAnimEffect("water_splash_big", o.IntX, GameField.Inst.WaterLevel, o.IntZ + 1, ((0))
								, ((o.DirectionValue)), GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
						}
						else
							if (Math.Abs(o.VelY) > 30f)
						{
							Code.Effects.CreateAnimEffect("water_splash_mid", o.IntX, GameField.Inst.WaterLevel, o.IntZ + 1, ((0))
								, ((o.DirectionValue)), GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
						}
					}
				}
			}
			internal static bool IsUnderWater(GameCharacter o)
			{
				if (o == null)
					return false;
				if (o.IsDead)
					return false;
				if (o.IsLinkedToOther)
					return false;
				// Y must be more than 8 past the water level, so a character just crossing the
				// surface is not yet underwater.
				return GameField.Inst.UseWater && o.Y > GameField.Inst.WaterLevel + 8;
			}
			internal static void ApplyUnderwaterVelScale(GameCharacter o)
			{
				if (IsUnderWater(o))
				{
					float ascale;
					ascale = GetCurrentWaterVelScale(o);
					// StateVelScale is recomputed from the state's SpeedScale on every call, so
					// the water factor does not compound across frames.
					o.StateVelScale = ascale * o.CurrentState.Data.SpeedScale;
				}
				else
				{
					o.StateVelScale = o.CurrentState.Data.SpeedScale;
				}
			}
			internal static float GetCurrentWaterVelScale(GameCharacter o)
			{
				return MathBasics.Median(1.0f, GameField.Inst.WaterLandEffect, o.GetNum(NUM_PLAYER_UNDERWATER_AFFECT, 1.0f));
			}
			internal static bool IsGameOver(GameCharacter o)
			{
				return StagePlayer.Inst.GameOver;
			}
			internal static bool IsLiteralState(string endState)
			{
				// A state name counts as literal when its first character is uppercase, as in
				// NPC_DO_NOTHING; an empty string throws IndexOutOfRangeException.
				return char.IsUpper((endState)[0]);
			}
			internal static bool IsAnyActiveRect(GameCharacter o)
			{
				Rectangle[] ar;
				ar = o.CurrentFrame.GetRectangles("ActiveCollisions");
				// True only when the frame has at least one active collision rectangle; a null
				// array gives false.
				return ar != null && (ar.Length > 0);
			}
			/// <summary>
			/// The hit definition is named after the lowercased descriptor name, "_" and keyName. A
			/// self hit clears the memorized guilty id; otherwise that id is copied into the hit.
			/// refreshHit chooses RefreshInteractionRequest over ChangeInteractionRequest.
			/// </summary>
			internal static void ApplyCustomHitByCharacterType(GameCharacter o, string keyName, bool selfHit, bool refreshHit)
			{
				if (selfHit)
					o.ClearMemorizedId(ID_GUILTY);
				HitDef ahit;
				ahit = HitDef.CreateByGlobalDefinition(o.CurrentDescriptor.Name.ToLowerInvariant() + "_" + keyName, HitDef.DEFAULT);
				if (!selfHit)
					ahit.GuiltyId = o.GetMemorizedId(ID_GUILTY);
				o.InteractionAccess = GetAppropiateInteraction(o);
				if (refreshHit)
					o.RefreshInteractionRequest(ahit);
				else
					o.ChangeInteractionRequest(ahit);
			}
			internal static void WakeFromDoNothingState(GameCharacter o)
			{
				if (o == null)
					return;
				// Only a character in NPC_DO_NOTHING is woken; it is sent to the standing physic
				// state.
				if ((o.CurrentState.Name) != "NPC_DO_NOTHING")
					return;
				o.RequestState(PHYSIC_STAND);
			}
			internal static ActionCode<GameCharacter>.code SetVelAgainstEnemyByTime(float aTime, float aMaxVel)
			{
				return new ActionCode<GameCharacter>.code(delegate (GameCharacter o)
				{
					if (o == null)
						return;
					// Only CPU-controlled characters with an enemy are steered.
					if (o.ControlMode != GameCharacter.CONTROL_MODE.CPU)
						return;
					IGameCharacter enemy;
					enemy = o.GetCpuEnemy();
					if (enemy == null)
						return;
					SetVelAgainstPointByTime(o, enemy.X, enemy.Z, aTime, aMaxVel);
				});
			}
			internal static void SetVelAgainstPointByTime(GameCharacter o, float x, float z, float aTime, float aMaxVel)
			{
				if (o == null)
					return;
				float vx;
				float vz;
				// Velocity that reaches the point in aTime, capped per axis. 300 units away with
				// aTime 2 gives 150, clamped to 100 when aMaxVel is 100. Because each axis is
				// clamped separately, the direction can bend and the combined speed can exceed
				// aMaxVel.
				vx = (x - o.X) / aTime;
				vz = (z - o.Z) / aTime;
				vx = MathBasics.Clamp(vx, -aMaxVel, aMaxVel);
				vz = MathBasics.Clamp(vz, -aMaxVel, aMaxVel);
				o.VelX = vx;
				o.VelZ = vz;
			}
			internal static void SetJumpVelByTime(GameCharacter o, float time)
			{
				if (o == null)
					return;
				// Reaching the apex takes half the airtime, so the speed is gravity times time/2,
				// negated to oppose gravity.
				o.SetVelY((time * 0.5f) * (-Constants.DEFAULT_GRAVITY));
			}
			internal static void CutBorderAtSpot(int spotId, int dir)
			{
				StageData.CustomSpot spot;
				spot = StagePlayer.Inst.GetFirstCustomSpot(spotId);
				// Nothing happens when the stage has no custom spot with this id.
				if (spot == null)
					return;
				GameField.Inst.SetBorderCut(spot.X, spot.Z, dir);
			}
			internal static void EnterWarp(GameCharacter p, int dir, bool fast, string destination, Commands.TransitionMethod enterTransition
				= null)
			{
				// Passive mode is set before the scripted sequence. The cutscene waits 0.5, then
				// either requests the north warp state (dir 0) or walks the player 354 units in
				// dir past the limits, then fades out and ends the stage. Paper quads are the
				// default enter transition and TransitionNone is the other one.
				StagePlayer.Inst.PassiveMode = true;
				Cutscene.Helper cut;
				cut = new Cutscene.Helper();
				cut.SetFinalDestination(destination, new Commands.TransitionMethod(Commands.TransitionNone), (enterTransition == null) ? (new Commands.TransitionMethod(Commands.TransitionPaperQuads))
					: (enterTransition));
				cut.Wait(0.5f);
				if (dir == 0)
				{
					cut.PlayerRequestStateLiteral(p, "NPC_ENTER_TO_NORTH_WARP");
				}
				else
				{
					cut.PlayerIgnoreLimits(p);
					cut.PlayerWalkRelative(p, 354 * dir, 0, dir, fast);
				}
				cut.FadeOut();
				cut.EndStage();
			}
			internal static bool IsPlayerInNonVsMode(GameCharacter o)
			{
				if (GameSession.Inst.IsVsMode)
					return false;
				return Code.IsPlayer(o);
			}
			internal static bool IsLastDownDown(GameCharacter o)
			{
				// True while down is held on the dpad or while the last-direction-is-up flag is
				// off.
				return o.IsDownDir("dpad", PadDir.DOWN) || (!o.IsFlagEnabled(FLAG_LAST_DIR_IS_UP));
			}
			internal static void MakeEffectWhenJumpFromBackPoint(GameCharacter o)
			{
				// Splashes only when Y is at or past the floor value and the stage answers yes to
				// the water-at-back question. The effect is shifted on Y by a stage number and
				// drawn on layer 0 when background objects sit behind the normal layer, otherwise
				// -1.
				if ((GameField.Inst.GetFloorAt(o.IntX, o.IntZ)) <= o.IntY && StagePlayer.Inst.GetAnswer(QUESTION_WATER_AT_BACK
					))
				{
					Commands.PlaySound(Assets.SND_WATER_SPLASH_OUT, 1f, 1f);
					SimpleAnimEffect aeff;
					aeff = Code.Effects.CreateAnimEffect("water_splash_big_out", o.IntX, o.IntY + (int)StagePlayer.Inst.GetNum(REQUEST_NUM_WATER_JUMP_OFFSET
						), o.IntZ + 1, ((0))
						, ((1)));
					int blayer;
					blayer = -1;
					if (GameField.Inst.BackgroundObjectsBehindNormalLayer)
						blayer = 0;
					aeff.DrawLayer = blayer;
					aeff.Color = GameField.Inst.WaterTint;
				}
			}
			internal static bool IsPlayAsDead(GameCharacter o)
			{
				// Characters play dead only in passive mode, and then only when FLAG_PLAY_DEAD is
				// enabled.
				if (!(StagePlayer.Inst.PassiveMode))
					return false;
				return o.IsAnyFlagEnabled(FLAG_PLAY_DEAD);
			}
			internal static bool IsOverDangerFloor(GameCharacter o)
			{
				if (o == null)
					return false;
				// Uses the id-taking GetFloorAt overload at the character's own X/Z.
				return (GameField.Inst.GetFloorAt(o.Id, o.IntX, o.IntZ, false)) >= (GameField.Inst.DangerAltitude);
			}
			internal static void MakeExplosion(GameCharacter o)
			{
				// Strongest screen shake, white additive back and front flashes, kinetic lines,
				// three layered sounds, a large particle burst at the character, and three more
				// bursts 16 units left, right and at Y minus 16.
				Code.Effects.ShakeScreenBombPower();
				GameField.Inst.MakeBackFlash(Palette.WHITE, BLEND_MODE.ADD, 0.5f, 1.5f);
				GameField.Inst.MakeFlash(Palette.WHITE, BLEND_MODE.ADD, 0.5f, 4);
				GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.ADD, 1.0f, 4, 1f / 15);
				Commands.PlaySound(Assets.SND_KICK_1, 1f, 0.5f, "bike_explosion_a");
				Commands.PlaySound(Assets.SND_PUNCH_4, 1f, 0.75f, "bike_explosion_b");
				Commands.PlaySound(Assets.SND_SHOTGUN_01, 1f, 0.45f, "bike_explosion_c");
				Code.Effects.CreateParticleEffect("explotion_dramatic", o.IntX, o.IntY, o.IntZ, -1, ((o.DirectionValue)));
				Code.Effects.CreateParticleEffect("explotion", o.IntX - 16, o.IntY, o.IntZ, -1, ((o.DirectionValue)));
				Code.Effects.CreateParticleEffect("explotion", o.IntX + 16, o.IntY, o.IntZ, -1, ((o.DirectionValue)));
				Code.Effects.CreateParticleEffect("explotion", o.IntX, o.IntY - 16, o.IntZ, -1, ((o.DirectionValue)));
			}
			/// <summary>
			/// Grid search for the spot farthest from a player. X covers 7 columns 44 apart, the
			/// first at camera position -177+22+44: a camera at 500 gives 389 up to 653. For each
			/// column, Z takes 4 points between the cell's limits, inset by 1. The search runs for
			/// up to 3 players and stops at the first missing one; the largest distance to any one
			/// player wins. With no players the character's own position is returned, and a null
			/// character yields (0, 0).
			/// </summary>
			internal static void GetSafestXZForEnemies(GameCharacter o, out int x, out int z)
			{
				x = 0;
				z = 0;
				if (o == null)
					return;
				int safex;
				safex = o.IntX;
				int safez;
				safez = o.IntZ;
				float safedist;
				safedist = 0;
				for (int p = 0;
					(p) < (((int)3));
					++p)
				{
					GameCharacter pc;
					pc = StagePlayer.Inst.GetPlayerByIndex(p);
					if (pc == null)
						break;
					Vector2D ction;
					ction = new Vector2D(pc.IntX, pc.IntZ);
					x = StagePlayer.Inst.CurrentCameraPosRounded - 177 + 22;
					for (int ox = 0;
						(ox) < (((int)7));
						++ox)
					{
						x = x + MathBasics.Round(44f);
						GameField.CollisionMap.OptimizationCell cell;
						cell = GameField.Inst.GetCellAt(x);
						for (int n = 0;
							(n) < (((int)4));
							++n)
						{
							z = MathBasics.Round(MathBasics.Median(cell.TopLimit + 1, cell.BottomLimit - 1, MathBasics.GetProportionAt(n, 0
								, ((4)))));
							float adst;
							adst = Vector2D.Distance(ction, new Vector2D(x, z));
							if (adst > safedist)
							{
								safex = x;
								safez = z;
								safedist = adst;
							}
						}
					}
				}
				x = safex;
				z = safez;
			}
			internal static float GetNumByDifficulty(GameCharacter o, float easyValue, float normalValue, float hardValue)
			{
				float difficult;
				// Players always use difficulty 1.0, the hard end.
				if (o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER || Code.IsPlayer(o))
					difficult = 1.0f;
				else
					difficult = GameSession.Inst.DifficultyValue;
				// Below 0.5 the easy/normal pair gets difficult*2, so 0.25 passes 0.5. From 0.5
				// on, the normal/hard pair gets the portion of difficult between 0.5 and 1.
				if (difficult < 0.5f)
					return MathBasics.Median(easyValue, normalValue, difficult * 2);
				return MathBasics.Median(normalValue, hardValue, MathBasics.GetValuePortion(difficult, 0.5f, 1f));
			}
			internal static bool CondTestKeyQ(GameCharacter o)
			{
				return Commands.IsDebugKeyPressed(Key.Q);
			}
			internal static bool CondTestKeyW(GameCharacter o)
			{
				return Commands.IsDebugKeyPressed(Key.W);
			}
			internal static bool CondTestKeyE(GameCharacter o)
			{
				return Commands.IsDebugKeyPressed(Key.E);
			}
			internal static bool CondTestKeyR(GameCharacter o)
			{
				return Commands.IsDebugKeyPressed(Key.R);
			}
			internal static bool CanJumpFreely(GameCharacter o)
			{
				return !StagePlayer.Inst.MustCareAboutFalls;
			}
			internal static bool IsPassiveMode(GameCharacter o)
			{
				return StagePlayer.Inst.PassiveMode;
			}
			internal static bool IsInFrontOfFarDangerousFall(GameCharacter o)
			{
				// Far probe distance defaults to 40+24 = 64 units unless set per descriptor.
				return IsInFrontOfDangerousFall(o, (int)Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_dangerous_fall_distance_far", 40 + 24));
			}
			internal static bool IsInFrontOfMidDangerousFall(GameCharacter o)
			{
				// Mid probe distance defaults to 40 units.
				return IsInFrontOfDangerousFall(o, (int)Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_dangerous_fall_distance_near", 40));
			}
			internal static bool IsInFrontOfNearDangerousFall(GameCharacter o)
			{
				return IsInFrontOfDangerousFall(o, (int)Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_dangerous_fall_distance_near", 20));
			}
			internal static bool IsVsMode(GameCharacter o)
			{
				return GameSession.Inst.IsVsMode;
			}
		}
	}
}
