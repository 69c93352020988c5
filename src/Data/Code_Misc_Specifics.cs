/*
 * Holds per-character gameplay callbacks for states, AI rules, physics tweaks and scripted events,
 * each taking the character it acts on. Most of them read the character's flags, numbers, control
 * mode and CPU enemy, together with the stage-wide StagePlayer and GameField, and then set
 * velocities, request states or trigger effects. Conditions return bools for the state machine to
 * branch on. SetVelZAgainstEnemy instead returns a closure to be run later as a state action.
 * Several AI rules compare the character's position with the camera, the floor altitude clamped at
 * GameField.DangerAltitude, or the CPU enemy's position.
 */
using System;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using DorteRia;
using static DorteRia.Actions.Physic;
using static DorteRia.Actions.Gameplay;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;

namespace BeatEmUpGame.Data
{
    public static partial class Code
    {
        public static partial class Specifics //this static class is auto-generated. Use Edition > Create/Push Code
        {


            //This is custom code! Edit from here and beyond this comment (Section 30)************************************
            //Generals
           internal static void GeneralTigerKillGirlEffect(GameCharacter o)
            {
                // Both echo calls share their timing arguments and differ only in the final value,
                // giving the scream and the cut matching repeats.
                Commands.PlayEchoSound(Assets.VOICE_GIRL_SCREAM, 3, 0.25f, 0.4f, 1, 1);
                Commands.PlayEchoSound(Assets.SND_CUT, 3, 0.25f, 0.4f, 1, 0.75f);
                Commands.PlaySound(Assets.SND_CUT, 1, 1);
                Commands.PlaySound(Assets.SND_BONE_CRUSHED, 0.5f, 1.5f);
                Commands.PlaySound(Assets.SND_PUNCH_4, 0.5f, 0.75f);
                // A brief pause, slow motion, a world shake and white kinetic lines together make
                // the kill hit land hard.
                GameField.Inst.SetPauseTime(0.125f);
                GameField.Inst.SetSlowMotion(1, 0.125f);
                GameField.Inst.ShakeWorld(0.5f);
                GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.ADD, 1, 4, 0.06666667f);
            }
            //Generals
           internal static void GeneralTigerInitializeGirl(GameCharacter o)
           {
               // The girl spawns on o's own position as a neutral-team character. She faces right
               // when o faces left.
               var girl = Code.Utils.SpawnCharacter((int)o.X, (int)o.Y, (int)o.Z,
                   "slavegirl", o.Direction == FacingDirection.LEFT, Code.TEAM_NEUTRAL, "default");
               // The girl's id is bound to o under the "Enemy" key.
               o.BindCharacter((int)girl.Id, "Enemy");
               // Invincibility and kept corpse stop her from being killed early or removed. The
               // "dummy" AI key keeps her own AI from taking over.
               girl.SetFlag(FLAG_INVINCIBLE, true);
               girl.SetFlag(FLAG_KEEP_CORPSE, true);
               girl.SetProperty(P_AI_KEY_ACCESS, "dummy");
               // She is sent to a point 118 behind o on X (toward lower X) and 16 back in Z, using
               // the "afraid" and "escaping_2" settings.
               Code.Utils.SetFollowDestination(girl, (int)(o.X - 118), (int)(o.Z - 16), "afraid", 0, "escaping_2", 1, 1);
           }
            //Generals
            internal static bool GeneralTigerKillGirlCondition(GameCharacter o)
            {
                // In passive mode the kill never triggers. Instead, the AI of all three player
                // teams is frozen by 1.
                if (StagePlayer.Inst.PassiveMode)
                {
                    Code.Utils.FreezeTeamAI(1, TEAM_PLAYER_1);
                    Code.Utils.FreezeTeamAI(1, TEAM_PLAYER_2);
                    Code.Utils.FreezeTeamAI(1, TEAM_PLAYER_3);
                    return false;
                }
            

                // Only the X distance counts. Any of the three player slots within 96 units
                // triggers the kill, for example a player at X 250 against o at X 320.
                for (int i = 0; i < 3; ++i)
                {
                    var chr = StagePlayer.Inst.GetPlayerByIndex(i);
                    if (chr != null && Math.Abs(chr.X - o.X) < 96)
                    {
                        return true;
                    }
                }
                return false;
            }
            //User Functions
            internal static bool IsWeaponConsumed(GameCharacter o)
            {
                // In story and VS modes a weapon lasts until NUM_WEAPON_USES passes 2. In other
                // modes it is consumed unless the stage marks it as required.
                if(GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY ||
                    GameSession.Inst.GameMode == GameSession.GAME_MODE.VS)
                    return o.GetNum(NUM_WEAPON_USES) > 2; //More uses for story mode!
                return !StagePlayer.Inst.IsRequiredWeapon(); //In the era of modern arcades, you "wasted" an alired weapon try
            }

            //PhysicEffect
            internal static void PhysicEffectInitialize(GameCharacter o)
            {
                // The anim and the additive blend replace whatever the descriptor set up at
                // creation.
                o.SetAnim("red_dot");
                o.SetFlag(Code.FLAG_BLEND_ADD, true);
            }

            //Selfdesture
            //User Functions
            internal static bool CanUseWeapons(GameCharacter o)
            {
                // Only the character-level flag is checked, passed as FlagType.CHARACTER.
                return o.IsFlagEnabled(FLAG_CAN_USE_WEAPONS, GameCharacter.FlagType.CHARACTER);
            }

            //CommonCore
            internal static void AutoMakeStepEffects(GameCharacter o, GameField.GROUND_EFFECT_TYPE effectType, bool evenWithoutRectangles)
            {
                // Step effects are spawned once per frame change. Repeated calls on the same frame
                // do nothing.
                if (o.CurrentFrame == o.PreviousFrame)
                    return;
                // The current animation frame can carry "FloorEffects" rectangles that mark where
                // dust appears.
                var zones = o.CurrentFrame.GetRectangles("FloorEffects");
                if (zones == null)
                {
                    // When the frame has no rectangles, a default 8×2 zone is used only if
                    // evenWithoutRectangles is true. This gives a horizontal offset between -4 and
                    // 4 around the feet.
                    if (evenWithoutRectangles)
                        Code.Effects.MakeFloorEffect(o, new Rectangle(-4, -2, 8, 2), effectType);
                    return;
                }
                foreach (var zone1 in zones)
                {
                    // The rectangle is copied into a local and changed there. With Y and Height
                    // zeroed, the random vertical offset in MakeFloorEffect becomes 0, so only X
                    // spreads.
                    var zone = zone1;
                    zone.Y = 0;
                    zone.Height = 0;
                    Code.Effects.MakeFloorEffect(o, zone, effectType);
                }

            }
            //CommonCore
            internal static void HumanClampFloorBounceVel(GameCharacter o)
            {
                // Upward floor-bounce speed is kept between 90 and 160. A VelY of -40 becomes -90,
                // and -200 becomes -160.
                o.VelY = MathBasics.Clamp(o.VelY, -160f, -90f);
            }
            //TemplateCommon
            internal static void ItemUpdateBlink(GameCharacter item)
            {
                // Items flagged to ignore grabs never blink.
                if (item.IsFlagEnabled(Code.FLAG_IGNORE_GRABS))
                    return;
                // The blink is triggered only when PassedTimeLoop reports that the lifetime
                // crossed a 1-period step during this delta.
                if (MathBasics.PassedTimeLoop(item.TotalLifeTime, item.CurrentDelta, 1))
                {
                    var type = item.GetProperty(Code.P_TYPE, null);
                    if (type == TYPE_WEAPON)
                    {
                        Code.MakeSelfAnimEffect(item, ANIM_BLOW_CIRCLE, true, false, 0, Palette.WHITE);
                        Code.SetBlinkValues(item, Palette.ORANGE, Assets.SHADER_ADDITIVE_TINT, 0.1f);
                    }
                    else if (type == TYPE_FOOD)
                    {
                        Code.SetBlinkValues(item, Palette.DARK_GREEN, Assets.SHADER_ADDITIVE_TINT, 0.1f);
                    }
                    else
                    {
                        // Items that are neither weapons nor food leave without setting a blink
                        // time.
                        return;
                    }

                    item.SetBlinkTime(HALF_A_SECOND_TIME * 0.3f);
                }
            }

            //Biker
            //StatesSequence
            internal static void CrashOnBike(GameCharacter ch)
            {
                // X speed is zeroed before DAMAGE_AIR is requested. The actions then set it to -30
                // and throw the rider up at -120 with a rebound flag, a pause and hit damage.
                ch.VelX = 0;
                ch.RequestStateWithActions(Code.DAMAGE_AIR, new IAction<GameCharacter>[] {
                                new SetVelX(-30),
                            new SetVelY(-120),
                            new SetTempFlag(Code.FLAG_MUST_REBOUND, true),
                            new SetPauseTime(HALF_A_SECOND_TIME * 0.5f),
                            StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(Code.Utils.OnHitDamageBy(HitDef.DEFAULT, ch)) });
                // Explosions sit 16 and 2 ahead of the rider in facing direction, at chest and
                // foot height, with Z + 1 drawing them in front.
                Code.Effects.CreateParticleEffect(Code.SFX_EXPLOTION, ch.IntX + 16 * ch.DirectionValue, ch.IntY - 32, ch.IntZ+1,  -2, ch.DirectionValue);
                Code.Effects.CreateParticleEffect(Code.SFX_EXPLOTION, ch.IntX + 2 * ch.DirectionValue, ch.IntY, ch.IntZ+1,  -2, ch.DirectionValue);
                Code.Effects.ShakeScreenBombPower();
                GameField.Inst.MakeFlash(Palette.LIGHT_ORANGE, BLEND_MODE.ADD, HALF_A_SECOND_TIME, 1);
                Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1);
                Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1);
                Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 1);
                Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 0.5f);
            }

            //RangerAssaultss
           internal static void TakeBoomerangLogic(GameCharacter boomerang)
           {
               // Nothing happens while a state change is already queued, so a boomerang that is
               // being released or caught is not handled twice.
               if (boomerang.HasNextState())
               {
                   return;
               }

               // The thrower is the character memorized under ID_GUILTY. If they are gone or are
               // not a GameCharacter, nothing happens.
               var thrower = boomerang.CurrentManager.GetGameCharacterById(boomerang.GetMemorizedId(ID_GUILTY, 0)) as GameCharacter;
               if (thrower == null) return;
               // The catch box is ±8 on X and ±15 on Z.
               if (Math.Abs(thrower.X - boomerang.X) > 8) return;
               if (Math.Abs(thrower.Z - boomerang.Z) > 15) return;

               // The boomerang must lie between the thrower's head (Y - Tallness) and feet (Y).
               // With Y 200 and Tallness 60, it must be between 140 and 200.
               if (thrower.Y < boomerang.Y) return;
               if (thrower.Y - thrower.Tallness > boomerang.Y) return;
               if (!CanUseWeapons(thrower)) return; 
               if (ConditionIsPhysicFloor(thrower)) return; //Not when lying on the floor
               // Reaching this point means a catch was possible. A thrower who already holds a
               // weapon, or who is not allowed to attack and has no FLAG_BOOMERANG_TAKE_EXCEPTION
               // temp flag, bounces it instead.
               bool couldTake = true; //To avoid take twice
               if (HasWeapon(thrower)) couldTake = false; //When he already has
               else if (!thrower.IsTempFlagEnabled(FLAG_BOOMERANG_TAKE_EXCEPTION))
               {
                   if (!thrower.IsPermittedType(STATE_TYPE_ATTACK)) couldTake = false;
               }
               

               if (couldTake)
               {
                   // The boomerang stops moving on X before it is bound to the thrower as a
                   // weapon.
                   boomerang.SetVelX(0);
                   Code.BindWeapon(thrower, boomerang, false);
               }
               else
               {
                   Commands.PlaySound(Assets.SND_PUNCH, 1, 1);
                   // A failed catch keeps any longer pause and shakes the thrower. The boomerang
                   // turns around and goes to the "released" state.
                   thrower.PauseTime = Math.Max(thrower.PauseTime, 0.2f);
                   thrower.ShakeForce = 1;
                   thrower.ShakeTime = 0.2f;
                   boomerang.ReverseDirection(false);
                   boomerang.RequestState("released");
               }
           }

            //Human
            //Code.Physic
            //User Functions
            internal static void ApplyAutoEscapeJumpVel(GameCharacter o)
            {
                float max = 180;
                float velY = -120;
                // A player escape follows the d-pad. Each axis goes to ±max, so with max 180 a
                // straight input gives 180.
                if (o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER)
                {
                    float xx = 0;
                    float zz = 0;
                    if (o.IsDownDir(PAD_DPAD, PadDir.UP)) zz = -1;
                    else if (o.IsDownDir(PAD_DPAD, PadDir.DOWN)) zz = 1;
                    if (o.IsDownDir(PAD_DPAD, PadDir.BACK)) xx = -1;
                    else if (o.IsDownDir(PAD_DPAD, PadDir.FORWARD)) xx = 1;
                    // Diagonals are scaled to 0.75 on both axes: 135 on X and on Z.
                    if (xx != 0 && zz != 0)
                    {
                        xx *= 0.75f;
                        zz *= 0.75f;
                    }
                    o.SetVelX( xx * max);
                    o.SetVelZ( zz * max);
                }
                else
                {
                    //CPU OR AUTO
                    float value = 0;
                    // CPU characters that are more than 88 from the camera position get a sign
                    // toward it. For example, X 300 with the camera at 200 gives -1. Within that
                    // band the sign is random.
                    if (o.X > StagePlayer.Inst.CurrentCameraPos + 88)
                        value = -1;
                    else if (o.X < StagePlayer.Inst.CurrentCameraPos - 88)
                        value = 1;
                    else
                        value = o.Rnd.GetBool() ? -1 : 1;
                    // The sign is multiplied by DirectionValue before it becomes VelX. X and Z
                    // speeds are each 75–100% of max, and the Z sign is random.
                    value *= o.DirectionValue;
                    o.SetVelX(o.Rnd.GetFloatBetween(0.75f, 1f) * value * max);
                    o.SetVelZ(o.Rnd.GetFloatBetween(0.75f, 1f) * (o.Rnd.GetBool() ? -1 : 1) * max);
                }
                // Every escape jump uses the same -120 upward speed, whatever the control mode.
                o.SetVelY( velY);
            }
            //User Functions
            internal static void ApplyKeepOnScreenJumpVel(GameCharacter o)
            {
                float max = 180;
                float velY = -150;
                // turn is set only when the character is beyond the ±88 band around the camera. It
                // makes the character face back toward the camera after the jump.
                int turn = 0;
                float value = 0;
                if (o.X > StagePlayer.Inst.CurrentCameraPos + 88)
                {
                    value = -1;
                    turn = -1;
                }
                else if (o.X < StagePlayer.Inst.CurrentCameraPos - 88)
                {
                    value = 1;
                    turn = 1;
                }
                else
                    value = o.Rnd.GetBool() ? -1 : 1;
                // Apart from the stronger -150 jump and the facing change, the velocity is built
                // the same way as the CPU branch of ApplyAutoEscapeJumpVel.
                value *= o.DirectionValue;
                o.SetVelX(o.Rnd.GetFloatBetween(0.75f, 1f) * value * max);
                o.SetVelZ(o.Rnd.GetFloatBetween(0.75f, 1f) * (o.Rnd.GetBool() ? -1 : 1) * max);
                o.SetVelY(velY);
                if (turn != 0)
                    o.SetDirectionByValue(turn);
            }

            //Code.Physic
            //StuntManCodes
            internal static ActionCode<GameCharacter>.code SetVelZAgainstEnemy(float velZ, int tolerance = 22)
            {
                // Wraps a constant speed as a trigger variable so that both overloads share one
                // implementation.
                return SetVelZAgainstEnemy(GameCharacterStateComposer.Num(velZ), tolerance);
            }
            //StuntManCodes
            internal static ActionCode<GameCharacter>.code SetVelZAgainstEnemy(ITriggerVariable<float> velZ, int tolerance = 22)
            {
                // The returned action runs later, on whichever character executes it. The enemy
                // and the speed are read at that time.
                return (c) =>
                {
                    var c2 = c.GetCpuEnemy() as GameCharacter;
                    if (c2 == null) return;
                    var v = velZ.GetValue(c);
                    // With tolerance 22, an enemy at Z 100 and c at Z 130, c moves at -v. Within
                    // 78–122 on Z, or when v is 0, VelZ is left unchanged.
                    if (v != 0)
                    {
                        if (c.Z > c2.Z + tolerance)
                            c.SetVelZ(-v);
                        else if (c.Z < c2.Z - tolerance)
                            c.SetVelZ(v);
                    }
                };
            }
            //TemplateHuman
           internal static bool HumanHasReceivedTooMuchDamage(GameCharacter o)
           {
               // Broken bones always count. Otherwise the flag FLAG_HARD_TO_PUNISH is needed
               // together with more than 96 (12 × 8) of on-air damage.
               if (o.IsFlagEnabled(FLAG_BROKEN_BONES))
                   return true;
               if (o.IsFlagEnabled(FLAG_HARD_TO_PUNISH) && o.GetNum(NUM_ON_AIR_DAMAGE_COUNT) > 12*8)
                   return true;
               return false;
           }
            //TemplateHuman
           internal static void HumanDamageAirFinalProcess(GameCharacter o)
           {
               if (o == null) return;
               if (o.IsDead) return;
               // The altitude kill applies only to characters with FLAG_IGNORE_ALL_LIMITS.
               if (o.IsAnyFlagEnabled(FLAG_IGNORE_ALL_LIMITS))
               {
                   int limit;
                   // An explicit NUM_ALTITUDE_LIMIT takes precedence. Otherwise the limit is the
                   // camera bottom plus the camera Y offset plus the character's height.
                   if (o.HasNum(NUM_ALTITUDE_LIMIT))
                       limit = (int)o.GetNum(NUM_ALTITUDE_LIMIT);
                   else
                       limit = GameField.Inst.Camera.Bottom + GameField.Inst.CameraOffsetY + o.Tallness;
                   // A character whose Y is past the limit is killed through Code.Suicide.
                   if (o.IntY > limit)
                   {
                       Code.Suicide(o);
                   }
               }
           }

            //Code.Physic
            //TemplateHuman
            internal static bool CmdAirRecovery(GameCharacter o)
            {

                if (o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER)
                {
                    // Players recover only by pressing jump.
                    return o.IsPressedButton(BTN_JMP);
                }
                else
                {
                    // CPU recovery needs its AI flag and only applies while falling (VelY > 0). It
                    // then triggers on a very fast fall above 480, over a floor past the danger
                    // altitude, or when less than 8 above the floor.
                    if (!o.IsFlagEnabled(AI_FLAG_AUTO_AIR_RECOVERY)) return false;
                    if (o.VelY <= 0) return false;
                    if (o.VelY > 480) return true;
                    var floorAlt = GameField.Inst.GetFloorAt(o.Id, o.IntX, o.IntZ);
                    if (floorAlt > GameField.Inst.DangerAltitude) return true;
                    if (floorAlt - o.IntY < 8) return true;
                }
                return false;
            }


            //TemplateHuman
           internal static bool FlyFlyingAltitudeRule(GameCharacter o)
           {
               if (o == null) return false;
               GameCharacter enemy;
               if (o.ControlMode == GameCharacter.CONTROL_MODE.CPU)
               {
                   enemy = o.GetCpuEnemy() as GameCharacter;
                   if (enemy != null)
                   {
                       // The enemy's floor is clamped to the danger altitude, so that the fly
                       // height is measured against a reachable level.
                       int floorAltEnemy = GameField.Inst.GetFloorAt(enemy.IntX, enemy.IntZ);
                       if (floorAltEnemy > GameField.Inst.DangerAltitude) floorAltEnemy = GameField.Inst.DangerAltitude;
                       // A CPU flyer climbs while it is lower than 48 above its enemy's floor. For
                       // example, with the enemy's floor at 200, any IntY above 152 returns true.
                       if (o.IntY > floorAltEnemy - 48) return true; //Get higher than enemy
                   }
               }
               int floorAlt = GameField.Inst.GetFloorAt(o.Id, o.IntX, o.IntZ);

               if (floorAlt > GameField.Inst.DangerAltitude) floorAlt = GameField.Inst.DangerAltitude;
               // Returns true while less than 48 above its own floor, with that floor also clamped
               // to the danger altitude.
               return (floorAlt - o.IntY < 48);
           }

            //TemplateNinja

           internal static bool RuleForKeepOnScreen(GameCharacter o)
           {
               // Dying characters with a pending action are always kept on screen.
               if (o.IsFlagEnabled(FLAG_SOMETHING_TO_DO_BEFORE_DIE) && o.IsFlagEnabled(FLAG_ALMOST_DEAD))
               {
                   //bypass BORDER_BOUNCE
                   return true;
               }
               // Otherwise the rule applies only for a temporary border bounce, and never to
               // characters that ignore walls.
               return !o.IsFlagEnabled(FLAG_IGNORE_WALLS) && o.IsTempFlagEnabled(FLAG_BORDER_BOUNCE);
           }

            //TemplateNinja
            internal static void FlyPreDrillPunchPursuit(GameCharacter o)
            {
                if (o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER)
                {
                    // Near the floor the player is pushed up. Holding special dives at 120;
                    // otherwise the character hovers at 0.
                    if (Code.Utils.GetDistanceToFloor(o.IntX, o.IntY, o.IntZ) < 16)
                    {
                        o.VelY = -60; //Avoid bounce back
                    }
                    else if (o.IsDownButton(BTN_SPC))
                        o.VelY = 120;
                    else
                        o.VelY = 0;
                }
                else
                {
                    var enemy = o.GetCpuEnemy() as GameCharacter;
                    if (enemy == null)
                    {
                        o.VelY = 60;
                        return;
                    }
                    // The CPU closes twice the remaining Y and Z gap per unit of time. A gap of 40
                    // gives a speed of 80.
                    o.VelY = (enemy.Y - o.Y)*2;
                    // Only Y and Z are steered toward the enemy; X is left unchanged.
                    o.VelZ = (enemy.Z - o.Z)*2;
                }
            }

            //Code.Physic
            //TemplateNinja
            internal static void FlyCancelIntroDrill(GameCharacter o)
            {
                if (o.ControlMode != GameCharacter.CONTROL_MODE.CPU)
                    return ;
                var enemy = o.GetCpuEnemy() as GameCharacter;
                if(enemy == null)
                    return;
                // A CPU with an enemy switches to "ai_custom_attack" only when o.Rnd.GetBool() is
                // true.
                if (o.Rnd.GetBool())
                {
                     o.RequestState("ai_custom_attack");
                }
            }

            //Code.Physic
            //TemplateHuman
            internal static void FlyDrillPunchPursuit(GameCharacter o)
            {
                if (o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER)
                {
                    return;
                }
                var enemy = o.GetCpuEnemy() as GameCharacter;
                if (enemy == null)
                {
                    return;
                }
                // The Z force grows with the Z gap (×6). Players and CPUs without an enemy get no
                // steering.
                o.ApplyForce(0, 0, (enemy.Z - o.Z) * 6);
            }

            //TemplateFighter
            //Code.Physic
            internal static bool RuleForSecretAttackBeforeJumpBack(GameCharacter o)
            {
                // The secret attack needs up held, a "secret_attack" state, and a previous state
                // that was a backward jump.
                if (!o.IsDownDir(PAD_DPAD, PadDir.UP))
                    return false;
                if (!o.ContainsStateKey("secret_attack"))
                    return false;
                if (o.GetPreviousState() != "HUMAN_JUMP_BACKWARDS")
                {
                    // A jump up also counts when VelX opposes facing, that is, when the character
                    // is drifting backward.
                    if (o.GetPreviousState() == "HUMAN_JUMP_UP" && o.VelX * o.DirectionValue < 0)
                    {
                        //Great, you can jump back from a jump up
                    }
                    else
                        return false;
                }
                return true;
            }

            //Birdman
            //TemplateHuman
           internal static bool IsNoPigsRunning(GameCharacter o)
           {
               foreach (var _pig in o.CurrentManager.GetGameCharactersByTeam(TEAM_ENEMIES))
               {
                   GameCharacter pig = _pig as GameCharacter;
                   // The caller itself and null entries are skipped. Only other enemy-team
                   // characters in one of the two run states block this.
                   if (pig != null && pig != o) //Some pig can be null at certain moment
                   {
                       if (pig.CurrentState != null)
                       {
                           //each pig should do its own job, so, the sumopig doesn't wait fatpig run and kill the player before
                           if (pig.CurrentState.Name == "SUMOPIG_PRE_RUN_SILENT")
                               return false;
                           if (pig.CurrentState.Name == "SUMOPIG_CPU_RUN")
                               return false;
                           
                       }
                   }
               }
               return true;

           }
            //Fatpig
           internal static bool FatcatEndLongAttack(GameCharacter o)
           {
               // Ends the long attack once more than 0.5 has passed in the current state.
               return o.StateTime > 0.5f;
           }

            //Jimm
            //TemplateSlave
            internal static void ColonelTopWallMoveFix(GameCharacter o)
            {
                // Acts only while moving toward lower Z faster than 1.
                if(o.VelZ >= -1)
                    return;
                // Pressed against a Z wall within the -8 check, the character gets a fixed X speed
                // of 240 to slide along it.
                if (o.IsAgainstZWall(-8))
                {
                    o.SetVelX(120 * 2);
                }
            }
            
            //MiscCharacters
            internal static void BreakableDamageBlink(GameCharacter o)
            {
                // The blink lasts four times the blink-value interval (about 0.267 against about
                // 0.067).
                o.SetBlinkTime(0.26666668f);
                Code.SetBlinkValues(o, Palette.VERY_DARK_GRAY, Assets.SHADER_ADDITIVE_TINT, 0.06666667f);
            }
            //This is custom code! Edit upper this comment (Section 30)***************************************************			

        }
    }
}
