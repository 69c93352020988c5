/*
 * Gameplay hooks for a beat-'em-up that take a GameCharacter and read or set its flags, numbers,
 * properties, states and visual effects. Parry works in two steps: ProcessParryLogic decides
 * whether to raise TICK_FLAG_PARRY, and IsPerformParry requires that flag plus a usable parry
 * state, while PerformParryLogic applies the outcome. Hyper mode is started by
 * StartHyperModeTimer, which stores a duration in NUM_HYPER_MODE_TIME; UpdateHyperMode counts it
 * down and clears FLAG_HYPER_MODE at zero. After-images and blinks go through MakeAfterImage and
 * SetBlinkValues, so a field-wide forced shader replaces the shader passed in. Auto-walk actions
 * set a chase target and speed, and UpdateHumanCommandWalk ends the walk by requesting a final
 * state.
 */
namespace BeatEmUpGame.Data
{
    using System;

    using IxnoNix.Core;

    using IxnoNix.Framework;
    using IxnoNix.Framework.Utils;
    using IxnoNix.Framework.Utils.Gameplay;

    using DorteRia;
    using static DorteRia.Actions;
    using static DorteRia.Actions.Physic;
    using static DorteRia.Actions.Animation;

    using BeatEmUpGame.Scripts;

    public static partial class Code
    {
        #region ESCAPE ATTACK
		/// <summary>
		/// Divides maximum life by NUM_ESCAPE_ATTACK_SELF_DAMAGE_BY_TIMES (8 is passed as the
		/// fallback), truncates to int and floors at 1. For example, max life 100 over 8 gives
		/// 12.5, which becomes 12; max life 5 gives 0.625, which truncates to 0 and is raised to 1.
		/// </summary>
		private static float GetLifeRequiredForEscapeAttack(GameCharacter o)
		{
			return Math.Max(
				(int) ( o.GetNum(NUM_LIFE_MAX) / o.GetNum(NUM_ESCAPE_ATTACK_SELF_DAMAGE_BY_TIMES, 8.0f) ),
				1
			);
		}
        #endregion

        #region GRAB
        internal static bool ConditionGrabbed(GameCharacter o)
		{
            return o.IsLinkedToOther;
		}
        #endregion

        #region SP ATTACK
        internal static void MakeSpecialAfterImage(GameCharacter o)
        {
            // The second color is the same call with the first argument shifted by pi, so the two
            // colors change with TotalLifeTime but stay out of step with each other.
            var color = Palette.CreateColor(o.TotalLifeTime, 1f, 1f);
            var secondColor = Palette.CreateColor(o.TotalLifeTime + (float) Math.PI, 1f, 1f);

            // The blink is only set once the previous one has run out, so calling this every tick
            // does not restart it. The blink lasts one sixtieth of a second and uses a frequency
            // of four sixtieths.
            if (o.GetBlinkTime() <= 0f) {
                o.SetBlinkTime((1f / 60f) * 1f);
                SetBlinkValues(o, color.Blend(Palette.GRAY), Assets.SHADER_ADDITIVE_TINT, (1f / 60f) * 4f);
            }

            // Each additive after-image lives 24/60 = 0.4 s, and a new one is requested every 8/60
            // s.
            MakeAfterImage(
                o,
                (1f / 60f) * 24f,
                color,
                secondColor,
                true,
                1f,
                BLEND_MODE.ADD,
                1,
                (1f / 60f) * 8f,
                Interpolation.EaseOutQuad
            );
        }
        #endregion

        #region AFTER IMAGE WRAPPERS
        /// <summary>
        /// Forwards every argument to the character's own MakeAfterImage. The only change is the
        /// shader: when GameField's ObjectsForceShader is set, it replaces aShader.
        /// </summary>
        internal static void MakeAfterImage(
            GameCharacter o,
            float aLifeTime,
            Color aColor,
            Color aSecondColor,
            bool aUseSecondColor,
            float aAlpha,
            BLEND_MODE aBlend,
            int aDepth,
            float aFrequency,
            Interpolation.Function aAlphaFunction = null,
            Shader aShader = null
        ) {
            o.MakeAfterImage(
                aLifeTime,
                aColor,
                aSecondColor,
                aUseSecondColor,
                aAlpha,
                aBlend,
                aDepth,
                aFrequency,
                aAlphaFunction,
                (GameField.Inst.ObjectsForceShader != null) ?
                    GameField.Inst.ObjectsForceShader : aShader
            );
        }

        #region SHADERS
        /// <summary>
        /// Uses the same override rule as MakeAfterImage: a non-null ObjectsForceShader wins over
        /// the shader passed in.
        /// </summary>
        internal static void SetBlinkValues(GameCharacter o, Color color, Shader shader, float frequency)
        {
            o.SetBlinkValues(color, (GameField.Inst.ObjectsForceShader != null) ?
                GameField.Inst.ObjectsForceShader : shader, frequency);
        }
        #endregion
        #endregion

        #region SPEED/GUARD UP EFFECTS
        internal static void MakeSpeedAfterImage(GameCharacter o)
        {
            // Velocities are truncated to int before the zero test, so a character drifting at 0.7
            // on both axes counts as still and gets no trail. Hit pause also suppresses the trail.
            if (o.PauseTime > 0f || ((int) o.VelX == 0 && (int) o.VelY == 0)) return;

            Color color = Palette.DARK_GRAY;
            Color color2 = Palette.WHITE;

            MakeAfterImage(
                o,
                (1f / 60f) * 12f,
                color,
                color2,
                true,
                1f,
                BLEND_MODE.ADD,
                1,
                (1f / 60f) * 4f,
                Interpolation.EaseOutQuad
            );
        }

        /// <summary>
        /// Draws a single-color trail (aUseSecondColor is false) with the replace shader, lasting
        /// 15/60 s at depth 3. MakeSpeedEffect2 differs only in its color.
        /// </summary>
        internal static void MakeSpeedEffect(GameCharacter o)
        {
            if (o.PauseTime > 0f || ((int) o.VelX == 0 && (int) o.VelY == 0)) return;

            MakeAfterImage(
                o,
                (1f / 60f) * 15f,
                Palette.DARK_ORANGE,
                Palette.BLACK,
                false,
                1f,
                BLEND_MODE.ADD,
                3,
                (1f / 60f) * 0f,
                Interpolation.EaseInQuad,
                Assets.SHADER_REPLACE
            );
        }

        internal static void MakeSpeedEffect2(GameCharacter o)
        {
            if (o.PauseTime > 0f || ((int)o.VelX == 0 && (int)o.VelY == 0)) return;

            MakeAfterImage(
                o,
                (1f / 60f) * 15f,
                Palette.VERY_DARK_VIOLET,
                Palette.BLACK,
                false,
                1f,
                BLEND_MODE.ADD,
                3,
                (1f / 60f) * 0f,
                Interpolation.EaseInQuad,
                Assets.SHADER_REPLACE
            );
        }
        #endregion

        #region BASIC ATTACKS EFFECTS
        internal static void ShakeScreenMaxPower(GameCharacter aggresor)
        {
            Code.Effects.ShakeScreenMaxPower();
        }

        internal static void ShakeScreenPower(GameCharacter aggresor)
        {
            Code.Effects.ShakeScreenPower();
        }

        internal static void ShakeScreenTiny(GameCharacter aggresor)
        {
            Code.Effects.ShakeScreenTiny();
        }

        internal static void ShakeGround(GameCharacter o)
        {
            Code.Effects.ShakeGround();
        }
        #endregion

        #region SEQUENCES
        /// <summary>
        /// Forward is checked before back. When neither direction is held, P_NEXT_JUMP keeps
        /// whatever value it had before.
        /// </summary>
        internal static void SelectAppropiateNextJump(GameCharacter o)
		{
            if (o.IsDownDir("dpad", PadDir.FORWARD)) {
                o.SetProperty(P_NEXT_JUMP, "jump_forward");
			} else if (o.IsDownDir("dpad", PadDir.BACK)) {
                o.SetProperty(P_NEXT_JUMP, "jump_backwards");
            }
        }
        #endregion

        #region PARRY
        /// <summary>
        /// Runs a chain of early exits first: passive stage mode, no parry state key, the
        /// "enable_parry" global off (false by default), or no life. Each of these leaves
        /// TICK_FLAG_PARRY untouched.
        /// </summary>
        internal static void ProcessParryLogic(GameCharacter o)
        {
			if (StagePlayer.Inst.PassiveMode) return;

            if (! o.ContainsStateKey(COMPONENT_PARRY)) return;
            if (! Globals.GetGlobalBool("enable_parry", false)) return;
            if (! CharacterStateDefinitions.COND_HAS_LIFE.IsTrue(o)) return;

            // Mode for invencible enemies, should prevent unfair behaviours
            if (! Globals.GetGlobalBool("parry_on_armor_grabs", false) && o.IsTempFlagEnabled(FLAG_ARMOR_MODE))
			{
				// An armored character held through an "Enemy" binding cannot parry unless
				// "parry_on_armor_grabs" is enabled.
				if (o.HasBindingCharacter("Enemy")) return;
			}

			bool wantParry = false;

			// Human characters parry when their parry component's sequence reports true. The
			// "parry_all" global forces a parry whatever the input.
			if (o.ControlMode == GameCharacter.CONTROL_MODE.HUMAN)
			{
                if (! o.HasComponent(COMPONENT_PARRY)) return;

                var seq = o.GetComponent(COMPONENT_PARRY);
                wantParry = seq.IsTrue(null, o);

                if (Globals.GetGlobalBool("parry_all", false)) wantParry = true;
			}
			else
			{
                // CPU characters never read input. A tough boss parries once patience exceeds the
                // AI patience limit. A player-team CPU parries when the random draw between 0 and
                // 8 is 0, and in VS mode IsPlayerTeam is true for every character.
                float patience = o.GetNum(AI_NUM_PATIENCE_VALUE);
                float tactics = 0.0f;
                tactics = Code.AI.GetPatienceLimit(o);

                // Tough character bosses parry when out of patience, player team CPUs parry at random
                if ((Code.AI.IsTough(o) && StagePlayer.Inst.IsRegisteredAsBoss(o) && patience > tactics)
                    || (IsPlayerTeam(o) && o.Rnd.GetIntBetween(0, 8) == 0))
                {
                    wantParry = true;
                }
			}

            // Launch parry request
            if (wantParry) {
				// In OLD_SCHOOL_MODE, player characters get no parry request; every other case
				// sets the tick flag.
				if (! Constants.OLD_SCHOOL_MODE || ! StagePlayer.Inst.IsPlayer(o))
				{
                	o.SetTickFlag(TICK_FLAG_PARRY, true);
				}
			}
        }

        internal static void PerformParryLogic(GameCharacter victim, bool backHit)
        {
            // Clears the parry component through its "reset" action before the parry takes effect.
            ResetParry(victim);

            // Invincibility and hit absorption are set as temp flags, and absorption and the
            // performed-parry marker are also set as tick flags.
            victim.SetTempFlag(FLAG_INVINCIBLE, true);

            victim.SetTempFlag(FLAG_ABSORB_HITS, true);
            victim.SetTickFlag(FLAG_ABSORB_HITS, true);

            victim.SetTickFlag(FLAG_PERFORMED_PARRY, true);
            victim.SetTempFlag(FLAG_PERFORMED_PARRY, true);

			AutoReleaseEnemy(victim);

			bool doTurn = Globals.GetGlobalBool("parry_change_direction", true);

            // On a back hit, the facing is reversed unless "parry_change_direction" (true by
            // default) is off.
            if (doTurn && backHit == true) {
                victim.SetDirectionByValue(-victim.DirectionValue);
            }

            // A standing character uses the parry state and animation, falling back to "land".
            // Otherwise it uses "air_parry", falling back to "jump_up". If neither animation
            // exists, the current animation is kept.
            if (CharacterStateDefinitions.COND_IS_PHYSIC_STAND.IsTrue(victim)) {
                victim.ForceRequestState(COMPONENT_PARRY);

                if (victim.HasAnimation(COMPONENT_PARRY)) {
				    victim.SetAnim(COMPONENT_PARRY);
				} else {
					if (victim.HasAnimation("land")) victim.SetAnim("land");
				}

                StagePlayer.Inst.AddComboLog(victim, "STAND PARRY", true);
            } else {
                victim.ForceRequestState("air_parry");
                if (victim.HasAnimation("air_parry")) {
				    victim.SetAnim("air_parry");
                } else {
				    if (victim.HasAnimation("jump_up")) victim.SetAnim("jump_up");
				}
                StagePlayer.Inst.AddComboLog(victim, "AIR PARRY", true);
            }

			// Player-team characters get the blue blink, a speech line and an optional SP refill.
			// Everyone else gets slap and punch sounds and a red blink with a null shader, which
			// SetBlinkValues can still replace with the forced shader.
			if (IsPlayerTeam(victim))
			{
            	Commands.StopSoundTag("wind");
            	Commands.PlaySound(Assets.SND_SLAP, 1f, 0.5f);
            	Commands.PlaySound(Assets.SND_SLAP, 1f, 0.3f);

				SetBlinkValues(victim, Palette.DARK_SKYBLUE, Assets.SHADER_ADDITIVE_TINT, (1f / 60f) * 4f);

                Commands.Speech(
                    victim, COMPONENT_PARRY,
                    volume: 0.95f, pitch: 1.05f, chance: 1
                );

				// The meter is only refilled when it is below 1, so the fill effect does not play
				// on an already full meter.
				if (Globals.GetGlobalBool("parry_restore_sp_meter", false) && victim.GetNum(NUM_SP_METER_VALUE) < 1f)
				{
					victim.SetNum(NUM_SP_METER_VALUE, 1f);
					Code.Effects.MakeFillSpMeterEffect(victim);
				}
			}
			else
			{
            	Commands.StopSoundTag("wind");
            	Commands.PlaySound(Assets.SND_SLAP, 0.75f, 0.5f, "hit0");
            	Commands.PlaySound(Assets.SND_PUNCH_2, 0.75f, 1.75f, "hit1");

				SetBlinkValues(victim, Palette.Nes.RED_LV3, null, (1f / 60f) * 4f);
			}
        }

        internal static bool IsPerformParry(this GameCharacter victim)
		{
            // FLAG_DISABLE_PARRY in any flag scope blocks both variants. The PHYSIC_AIR property
            // then selects whether the air or the stand state and disable flag are checked.
            if (victim.IsAnyFlagEnabled(FLAG_DISABLE_PARRY)) return false;

            if (victim.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_AIR))
            {
                if (! victim.HasStateKey("air_parry") || victim.IsFlagEnabled(FLAG_DISABLE_AIR_PARRY)) return false;
            }
            else
            {
				if (! victim.HasStateKey(COMPONENT_PARRY) || victim.IsFlagEnabled(FLAG_DISABLE_STAND_PARRY)) return false;
            }

            // The final answer is the tick flag raised by ProcessParryLogic.
            return victim.IsTickFlagEnabled(TICK_FLAG_PARRY);
		}

        internal static void SetParryStateFlags(GameCharacter o)
        {
            // While the character is in hit pause, it is invincible for this tick.
            if (o.PauseTime > 0f)
            {
                o.SetTickFlag(FLAG_INVINCIBLE, true);
			}
        }

        internal static void ResetParry(GameCharacter o)
        {
            IGameCharacterComponent component;

            // Does nothing when the character has no parry component.
            if (o.TryGetComponent(COMPONENT_PARRY, out component)) {
                component.DoSomething("reset", o);
            }
        }
        #endregion

        #region THROW SEQUENCE
        internal static void ResetThrowCommand(GameCharacter o)
        {
            IGameCharacterComponent component;

            if (o.TryGetComponent(COMPONENT_THROW_SEQUENCE, out component)) {
                // The throw component is reset with the "r" command, not the "reset" used for
                // parry.
                component.DoSomething("r", o);
            }
        }
        #endregion

        #region ATTACK INPUT ACTIONS
        internal static bool IsAttackInput(GameCharacter o)
        {
            return o.IsPressedButton("atk");
        }
        #endregion

        #region HYPER MODE
        internal static bool IsHyperMode(this GameCharacter o)
        {
            return o.IsFlagEnabled(FLAG_HYPER_MODE);
        }

        internal static bool IsGuiltyHyperMode(GameCharacter o)
        {
            // Looks up the character whose id is memorized under ID_GUILTY. The result is false
            // when no such character is found or it is not a GameCharacter.
            var guilty = o.CurrentManager.GetGameCharacterById(o.GetMemorizedId(ID_GUILTY)) as GameCharacter;
            if (guilty == null) return false;

            return IsHyperMode(guilty);
        }
        #endregion

        #region ANTI AIR SEQUENCE
        internal static void ResetAntiAirCommand(GameCharacter o)
        {
            IGameCharacterComponent component;

            if (o.TryGetComponent(COMPONENT_ANTI_AIR_SEQUENCE, out component)) {
                component.DoSomething("r", o);
            }
        }
        #endregion

        #region HYPERMODE TIMER
        internal static void StartHyperModeTimer(GameCharacter o)
        {
            // Stops horizontal and depth motion before the activation effects play.
            o.SetVelZ(0f);
            o.SetVelX(0f);

            // The duration comes from the "hyper_mode_duration" global (10 by default).
            // UpdateHyperMode subtracts CurrentDelta from it, so it is counted in the same units
            // as the frame delta.
            o.SetNum(NUM_HYPER_MODE_TIME, Globals.GetGlobalFloat("hyper_mode_duration", 10f));

            // The burst is placed 32 units up from the visual position and faces the character's
            // direction.
            var effect = new ParticleEffect(
                CommonData.Inst.GetEffect("default"),
                o.GetVisualWorldPosition() + Coord3D.UP * 32,
                new Vector2D(o.DirectionValue, 1f),
                -2,
                null
            );

            o.CurrentManager.AddEffect(effect);
            GameField.Inst.MakeFlash(Palette.DARK_CYAN, BLEND_MODE.ADD, 1f, 8f);

            Code.Effects.ShakeScreenMaxPower();

            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1f, 0.5f);
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1f, 0.5f);

            Commands.Speech(
                o, "hyper_on",
                pitch: 1.0f, volume: 1.0f, chance: 1.5f
            );

            o.SetNum(NUM_SP_METER_VALUE, 1f); // Fill meter on Hyper Mode activation
            // The flag is set last, after the timer value is stored, so UpdateHyperMode sees a
            // positive time together with the flag.
            o.SetFlag(FLAG_HYPER_MODE);
        }

        /// <summary>
        /// Uses the same burst and flash as hyper-mode activation, but with a lighter shake, one
        /// sound, and no change to timers or flags.
        /// </summary>
        internal static void MakeSuperComboEffect(GameCharacter o)
        {
            var effect = new ParticleEffect(
                CommonData.Inst.GetEffect("default"),
                o.GetVisualWorldPosition() + Coord3D.UP * 32,
                new Vector2D(o.DirectionValue, 1f),
                -2,
                null
            );

            o.CurrentManager.AddEffect(effect);
            GameField.Inst.MakeFlash(Palette.DARK_CYAN, BLEND_MODE.ADD, 1f, 8f);

            Code.Effects.ShakeScreenPower();
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1f, 0.5f);
        }

        /// <summary>
        /// Places the burst at the visual position without the upward offset, uses a back flash,
        /// and runs a power shake followed by a max-power shake.
        /// </summary>
        internal static void MakeFloorLightingEffect(GameCharacter o)
        {
            var effect = new ParticleEffect(
                CommonData.Inst.GetEffect("default"),
                o.GetVisualWorldPosition(),
                new Vector2D(o.DirectionValue, 1f),
                -1,
                null
            );

            o.CurrentManager.AddEffect(effect);
            GameField.Inst.MakeBackFlash(Palette.DARK_CYAN, BLEND_MODE.ADD, 1f, 8f);

            Code.Effects.ShakeScreenPower();
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1f, 0.5f);

            Code.Effects.ShakeScreenMaxPower();
        }

        internal static void UpdateHyperMode(GameCharacter o)
        {
            // A character without life loses hyper mode immediately, whatever time remains.
            if (! CharacterStateDefinitions.COND_HAS_LIFE.IsTrue(o))
            {
                o.SetFlag(FLAG_HYPER_MODE, false);
                return;
            }

            // In passive mode the function returns before the countdown, so the stored time does
            // not change.
            if (StagePlayer.Inst.PassiveMode) return;

            {
                StagePlayer.Inst.BlinkHud(o, Palette.CreateColor(o.TotalLifeTime, 1f, 1f), 0.25f, 15f);
            }

            // Keeps decreasing if there is no follow up attack,
            // or if the hit was received after the last follow up
            float hyperModeTime = o.GetNum(NUM_HYPER_MODE_TIME);
            // consumeSpecial true means the timer is held this tick. The timer only drains when a
            // forced-time flag is set, no hit has connected, or the last hit's global time is not
            // earlier than the stage time. For example, with 10 s left and a delta of 1/60, a
            // draining tick stores about 9.983.
            bool consumeSpecial = true;

            if (o.IsTempFlagEnabled(FLAG_HYPER_MODE_TIME_FORCED)
                || ! o.IsTempFlagEnabled(FLAG_HIT_CONNECTED)
                || (o.GetNum(NUM_LAST_HIT_GLOBAL_TIME) >= StagePlayer.Inst.Time))
            {
                hyperModeTime -= o.CurrentDelta;
                consumeSpecial = false;
            }
            
            // Clamps to zero so a large delta cannot leave a negative time.
            if (hyperModeTime < 0) hyperModeTime = 0;

            if (hyperModeTime > 0)
            {
                MakeSpecialAfterImage(o);
                o.SetFlag(FLAG_HYPER_MODE);

                // Allow combo continuation while the time is not consumed
                if (consumeSpecial)
                {
                    // While the timer is held, any action type may cancel the current state. This
                    // does not apply while held by an "Enemy" binding or while already in a
                    // special attack.
                    if (! o.HasBindingCharacter("Enemy")
                    && o.CurrentState.GetCategory() != STATE_TYPE_SP_ATTACK)
                    {
                        o.AddPermittedTypesToCurrentState(ALL_STATE_TYPES_ACTIONS);
                    }
                }
            }
            else
            {
                o.SetFlag(FLAG_HYPER_MODE, false);
            }

            ScreenConsole.Inst.WatchField("HYPER_MODE", hyperModeTime);

            o.SetNum(NUM_HYPER_MODE_TIME, hyperModeTime);
        }
        #endregion

        #region PLAYER AND VS FLAG
        internal static bool IsPlayerTeam(this GameCharacter o)
        {
            // True for every character in VS mode, not only members of the player team.
            return BelongsToPlayerTeam(o) || GameSession.Inst.IsVsMode;
        }

        internal static bool IsPlayer(this GameCharacter o)
        {
            // Checks player slots 0, 1 and 2; a character in any other slot is not counted.
            return o != null
                && (StagePlayer.Inst.IsPlayer(o, 0) || StagePlayer.Inst.IsPlayer(o, 1) || StagePlayer.Inst.IsPlayer(o, 2));
        }

        internal static bool IsHumanPlayer(GameCharacter o)
        {
            return o != null && o.ControlMode == GameCharacter.CONTROL_MODE.HUMAN && IsPlayer(o);
        }

        internal static bool IsAnEnemy(GameCharacter o)
        {
            return o != null && o.ControlMode == GameCharacter.CONTROL_MODE.CPU && ! IsPlayer(o);
        }

        internal static bool IsEnemyGuilty(GameCharacter o)
        {
            // When no guilty id is memorized, the character's own Id is passed as the fallback.
            // Only a stored id of 0 makes the function judge the character itself.
            uint guiltyId = o.GetMemorizedId(ID_GUILTY, o.Id);

            if (guiltyId == 0) return IsAnEnemy(o);

            var guilty = o.CurrentManager.GetGameCharacterById(guiltyId) as GameCharacter;
            if (IsAnEnemy(guilty)) return true;

            return false;
        }

        internal static bool IsStoryProtagonist(this GameCharacter o)
        {
            if (o == null) return false;

            // In VS mode, CPU characters and games with more than one human player never count as
            // protagonists.
            if (GameSession.Inst.IsVsMode)
            {
                // CPU can cause extra disables because it is player, but can't fight
                if (o.ControlMode == GameCharacter.CONTROL_MODE.CPU) return false;

                // Don't disable cheat protection if there are more than one player
                if (StagePlayer.Inst.GetHumanPlayerCount() > 1) return false;
            }

            // The "gal" descriptor counts only when it belongs to a player. The other two names
            // count for any controller.
            return (IsPlayer(o) && o.CurrentDescriptor.Name == "gal")
                || o.CurrentDescriptor.Name == "master"
                || o.CurrentDescriptor.Name == "minotaur";
        }

        internal static bool IsInvincibleOnLastHits(GameCharacter o)
        {
            return IsStoryProtagonist(o) && ! o.IsFlagEnabled(FLAG_DISABLE_INVINCIBILITY_ON_LAST_HITS, GameCharacter.FlagType.CHARACTER);
        }
        #endregion

        #region GAME OVER
        internal static bool IsGameOver(GameCharacter o)
        {
            return StagePlayer.Inst.State == StagePlayer.STATE.LOSE;
        }
        #endregion

        #region NEUTRAL
        internal static bool IsNeutralTeam(GameCharacter o)
        {
            return o.Team == TEAM_NEUTRAL;
        }

        #endregion

        #region AUTO-WALK SCRIPTS
        internal static void ActionHumanStartWalkingToEndSpot(GameCharacter o)
        {
            // Requires both a player index and a next end spot, and does nothing without either.
            int index = StagePlayer.Inst.GetPlayerIndex(o);

            if (index == -1) return;

            var spot = StagePlayer.Inst.GetNextEndSpot(o);

            if (spot == null) return;

            o.SetFlag(FLAG_INVINCIBLE, true);

            int x = spot.X;
            int z = spot.Z;

            // rangeX 0 asks for the exact X of the spot, and the spot's mode is passed along for
            // UpdateHumanCommandWalk to use.
            Code.Utils.SetFollowDestination(o, x, z, spot.Mode, rangeX: 0, useRangeY: false);

            o.SetChaseVel(GetWalkVel(o));
            o.SetChaseVelScale(1.0f);
            o.ChaseZScale = 1.0f;
            o.ChasePositionOffset = Vector3D.Zero;

            o.FaceToChase();
            // Walls are ignored so the walk cannot be blocked on the way to the spot.
            o.SetFlag(FLAG_IGNORE_WALLS);
        }

        internal static void ActionSetupCustomAnimation(GameCharacter o)
        {
            if (o.IsFlagEnabled(FLAG_USE_CUSTOM_ANIM))
            {
                // The fallback is an empty string, which is passed to TrySetAnim.
                o.TrySetAnim(o.GetProperty(P_CUSTOM_ANIM, string.Empty));
            }
        }

        internal static void ActionStartHumanCutsceneWalk(GameCharacter o)
        {
            o.SetChaseVel(GetWalkVel(o));
            // The walk speed is scaled by NUM_CUSTOM_AUTO_WALK_SPEED, and animation speed by
            // NUM_CUSTOM_AUTO_ANIM_SPEED; both default to 1.
            float scaleVel = o.GetNum(NUM_CUSTOM_AUTO_WALK_SPEED, 1f);
            o.SetChaseVelScale(scaleVel);

            o.ChaseZScale = 1.0f;
            o.ChasePositionOffset = Vector3D.Zero;
            o.FaceToChase();

            // Keeps the character from falling during the cutscene walk.
            o.SetTempFlag(FLAG_DONT_FALL);
            o.SetTempFlag(FLAG_AUTO_FALL, false);

            ActionSetupCustomAnimation(o);
            
            float scaleAnim = o.GetNum(NUM_CUSTOM_AUTO_ANIM_SPEED, 1f);
            o.SetAnimSpeed(scaleAnim);

            if (o.IsFlagEnabled(FLAG_WANT_LEAVE_SCREEN)) {
                o.SetFlag(FLAG_IGNORE_WALLS);
            }
        }

        /// <summary>
        /// The walk ends either when the character is within 1 unit of the chase position on both X
        /// and Z, or after 0.5 s in the state with more than 0.5 s unmoved on both axes.
        /// </summary>
        internal static void UpdateHumanCommandWalk(GameCharacter o)
        {
            // destination reached, or no move for a while
            if ( (Math.Abs(o.X - o.ChasePosition.X) < 1f && Math.Abs(o.Z - o.ChasePosition.Z) < 1f)
                || (o.UnmovedTime.X > 0.5f
                    && o.UnmovedTime.Z > 0.5f && o.StateTime > 0.5f) )
            {
                o.UseChase = false;
                o.SetFlag(FLAG_TRYING_TO_REACH_PLACE, false);

                // The end mode decides the next state. A literal state name is requested directly;
                // stand plays "run_stop" after a custom "run" animation and "walk_to_stand"
                // otherwise; any other value is requested with only the end direction.
                string farewellPhysic = o.GetProperty(P_END_MODE, PHYSIC_STAND);

                // force walk to desired location is not posible,
                // because there is no collitions and could be an infinite loop
                if (Code.Utils.IsLiteralState(farewellPhysic))
                {
                    o.RequestStateLiteral(farewellPhysic, false, 
                        new SetDirection((int) o.GetNum(NUM_END_DIRECTION, 0f))
                    );
                    return;
                }
                else if (farewellPhysic == PHYSIC_STAND) {
                    if (o.IsFlagEnabled(FLAG_USE_CUSTOM_ANIM)
                        && o.GetProperty(P_CUSTOM_ANIM, string.Empty) == "run")
                    {
                        o.RequestStateWithActions(farewellPhysic,
                            new SetDirection((int) o.GetNum(NUM_END_DIRECTION, 0f)),
                            new SetOneAnim(new string[] { "run_stop", PHYSIC_STAND })
                        );
                    }
                    else
                    {
                        o.RequestStateWithActions(farewellPhysic,
                            new SetDirection((int) o.GetNum(NUM_END_DIRECTION, 0f)),
                            new SetOneAnim(new string[] { "walk_to_stand", PHYSIC_STAND })
                        );
                    }
                    return;
                }
                else
                {
                    o.RequestStateWithActions(farewellPhysic,
                        new SetDirection((int) o.GetNum(NUM_END_DIRECTION, 0f))
                    );
                }
            }
            else if (o.StuckTime.X > 0.1f || (! o.IsSupportedByFloor() && o.StuckTime.Y > 0f))
            {
                o.RequestState("jump_forward");
            }

            // The underwater scale is not applied on the early-return branches, only while walking
            // and after the generic end-state request.
            Code.Utils.ApplyUnderwaterVelScale(o);
        }

        internal static void FaceToLevelEntrance(GameCharacter o)
        {
            // The entrance is taken as the opposite of the stage's direction value.
            o.SetDirectionByValue(-StagePlayer.Inst.Direction);
        }

        internal static void FaceToLevelDirection(GameCharacter o)
        {
            o.SetDirectionByValue(StagePlayer.Inst.Direction);
        }

        internal static void ActionLeaveUpdate(GameCharacter o)
        {
            FaceToLevelEntrance(o);

            // Faces the entrance every tick and moves at walk speed with no depth motion.
            o.SetVelX(GetWalkVel(o));
            o.SetVelZ(0f);
        }
        #endregion

        #region GRAB ESCAPE

        internal static bool ConditionIsGrabWalkAnim(GameCharacter o)
        {
            return o.CurrentAnim.Name == "grab_walk";
        }

        /// <summary>
        /// o is the grabber, and the character bound as "Enemy" is the one trying to break free.
        /// Control modes other than human and CPU skip every gating check.
        /// </summary>
        internal static void EnemyReleaseFromGrabLogic(GameCharacter o)
        {
            GameCharacter aggresor = o.GetBindingCharacter("Enemy");
            if (aggresor == null) return;

            if (! aggresor.HasStateKey("grab_escape")) return;
            if (! ConditionHasLife(aggresor)) return;

            bool airEscapeAttack = false;

            // A human escapes upward with the special button when the special is ready and
            // "air_escape_attack" exists. Otherwise a jump press is required.
            if (aggresor.ControlMode == GameCharacter.CONTROL_MODE.HUMAN)
            {
                if (aggresor.IsPressedButton("spc")
					&& IsReadyForSpecial(aggresor)
					&& aggresor.HasStateKey("air_escape_attack")
					)
                {
                    airEscapeAttack = true;
                }
                else
                {
                    if (! aggresor.IsPressedButton("jmp")) return;
                }
            }
            else if (aggresor.ControlMode == GameCharacter.CONTROL_MODE.CPU)
            {
                // A CPU escapes at once if it is hard to punish with an air damage count of at
                // least 96, or its forced escape time has passed. A patient CPU waits a
                // per-character global time (1 s by default); for a non-player-team grabber this
                // gains 3*(1-difficulty), so difficulty 0.5 gives 2.5 s. Otherwise it waits 4/60
                // s.
                if (! aggresor.IsFlagEnabled(FLAG_HARD_TO_PUNISH)
                    || aggresor.GetNum(NUM_ON_AIR_DAMAGE_COUNT) < 4 * 24f)
                {
                    if (! aggresor.HasNum(AI_NUM_FORCED_GRAB_ESCAPE_TIME)
                        || o.StateTime < aggresor.GetNum(AI_NUM_FORCED_GRAB_ESCAPE_TIME))
                    {
                        float patience = aggresor.GetNum(AI_NUM_PATIENCE_VALUE);
                        float limit = aggresor.GetNum(AI_NUM_ESCAPE_PATIENCE_LIMIT, 1.0f);
                
                        if (patience < limit)
                        {
                            if (IsPlayerTeam(o)) {
                                if (o.StateTime < Globals.GetGlobalFloat(aggresor.CurrentDescriptor.Name + "_ai_grab_escape_time", 1f)) return;
                            } else {
                                if (o.StateTime < Globals.GetGlobalFloat(aggresor.CurrentDescriptor.Name + "_ai_grab_escape_time", 1f) + 3f * (1f - GameSession.Inst.DifficultyValue)) return;
                            }
                        }
                        else
                        {
                            if (o.StateTime < 4f * (1f / 60f)) return;
                        }
                    }
                }
            }

            float dirX = o.GetNum(NUM_RELEASE_ENEMY_X, 0f) * o.DirectionValue;
            float dirY = o.GetNum(NUM_RELEASE_ENEMY_Y, 0f);

            // The vertical offset is limited to half the grabber's tallness upward. With tallness
            // 60, an offset of -40 becomes -30.
            if (dirY < -o.Tallness * 0.5f) {
                dirY = -o.Tallness * 0.5f;
            }

            // backState is -1 when the release offset points along positive X, and 1 otherwise.
            int backState = dirX > 0f ? -1 : 1;

            if (! airEscapeAttack)
            {
                // A ground escape gives 0.25 s of invincibility and a matching blue blink; the air
                // escape attack gets neither.
                aggresor.AddTimer(TIMER_INVENCIBLE, 0.25f, false);

                Code.SetBlinkValues(aggresor, Palette.DARK_SKYBLUE, Assets.SHADER_ADDITIVE_TINT, (1f / 60f) * 4f);
                aggresor.SetBlinkTime(0.25f);
            }

            // The grabber is paused and shaken for 0.2 s and starts a 2 s CPU grab discard timer.
            o.PauseTime = 0.2f;
            o.ShakeForce = 1;
            o.ShakeTime = 0.2f;
            o.AddTimer(TIMER_CPU_GRAB_DISCARD, 2f, false);

            // Knockback applies to the air escape attack, or when the escape state is categorized
            // as an attack or special attack.
            bool knockBack = airEscapeAttack;
            if (! knockBack)
            {
                string cat = aggresor.GetStateByName("grab_escape").GetCategory();
                if (cat == STATE_TYPE_ATTACK || cat == STATE_TYPE_SP_ATTACK) knockBack = true;
            }

            // Velocities are zeroed before ReleaseCharacter so leftover motion does not carry into
            // the escape state.
            aggresor.VelX = -0f;
            aggresor.VelY = 0f;
            aggresor.PushVel = 0f;
            aggresor.VelZ = 0f;

            // The third component of the vector is 1 with knockback and 0 without it.
            ReleaseCharacter(o,
                "Enemy", airEscapeAttack ? "air_escape_attack" : "grab_escape",
                new Vector3D(dirX, dirY, knockBack ? 1f : 0f), backState
            );

            if (knockBack)
            {
                // Knockback velocity is applied after the release, so it is not overwritten by the
                // zeroing above.
                aggresor.SetVelX(120f);

                aggresor.VelY = -120f;

                aggresor.PushVel = 0;
                aggresor.VelZ = 0;
            }

            Commands.PlaySound(Assets.SND_SLAP, 1f, 1f);

            if (! airEscapeAttack)
            {
                StagePlayer.Inst.AddComboLog(aggresor, "GRAB ESCAPE", true);
                aggresor.PauseTime = 0.25f;
            }
            else
            {
                aggresor.PauseTime = 0.1f;
            }

            // Resets both damage counters, so the hard-to-punish threshold of 96 starts over.
            aggresor.SetNum(NUM_ON_AIR_DAMAGE_COUNT, 0f);
            aggresor.SetNum(NUM_ON_FLOOR_DAMAGE_COUNT, 0f);

            // The effect sits at the release offset, half the escaper's height above it, with Z
            // one past the larger of the two characters' Z values.
            Code.Effects.CreateAnimEffect("blow_circle",
                (int) (o.IntX + dirX * o.DirectionValue),
                o.IntY + (int) dirY - aggresor.Tallness / 2,
                Math.Max(o.IntZ, aggresor.IntZ) + 1,
                -5, o.DirectionValue
            );

            // An airborne grabber goes to "grab_fail_air". On the ground, a negative X offset also
            // turns the grabber around.
            if (ConditionIsPhysicAir(o))
            {
                // Prefer to lose the combo
                o.RequestState("grab_fail_air");
            }
            else
            {
                if (dirX < 0f) {
                    Console.WriteLine(dirX);
                    o.RequestStateWithActions("grab_fail", new TurnFacing());
                } else {
                    o.RequestState("grab_fail");
                }
            }
        }
        #endregion
    }
}
