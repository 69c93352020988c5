/*
 * Gameplay rules for characters: state-type permission tables, a recoverable-life mechanic,
 * special-meter regeneration and spending, blink and impact effects, bone breaking and body
 * explosion, keeping bodies and weapons near the camera, combo follow-up selection, and CPU
 * decision timing. Every routine takes a GameCharacter and works through its numeric slots, flags,
 * timers and properties, plus the shared singletons StagePlayer.Inst, GameField.Inst and
 * GameSession.Inst. Life recovery depends on call order. PutLifeMark records the current life in
 * NUM_LIFE_RECOVERY_MARK and lowers life. RecoverToMark, called repeatedly, climbs back toward
 * that mark. The blink helpers clear the mark when the recoverable part is lost or fully regained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using static IxnoNix.Core.Interpolation;
using BeatEmUpGame.Scripts;

namespace BeatEmUpGame.Data {
    public static partial class Code {
        /// <summary>
        /// State category names that the permission arrays below are built from; each array holds
        /// the category strings a state of that kind accepts.
        /// </summary>
        public static readonly string[] ALL_STATE_TYPES = new string[]{ "basic", "action", "attack", "sp_attack", "grab" };
        public static readonly string[] ALL_STATE_TYPES_ACTIONS = new string[]{ "action", "attack", "sp_attack", "grab" };
        public static readonly string[] ALL_STATE_TYPES_ATTACKS = new string[]{ "attack", "sp_attack", "grab" };
        public static readonly string[] PERMITTED_TYPES_FOR_BASIC = ALL_STATE_TYPES; //This is useful for being able to perform the attacks despite being in a basic state.
        public static readonly string[] PERMITTED_TYPES_FOR_ACTION = ALL_STATE_TYPES_ACTIONS;
        /// <summary>
        /// Attack-category states accept only a special attack. PERMITTED_TYPES_FOR_GRAB refers to
        /// this same array instance, and PERMITTED_TYPES_FOR_BASIC refers to ALL_STATE_TYPES, so
        /// changing an element through one name changes it for the other as well.
        /// </summary>
        public static readonly string[] PERMITTED_TYPES_FOR_ATTACKS = new string[]{ "sp_attack" };
        public static readonly string[] PERMITTED_TYPES_FOR_GRAB = PERMITTED_TYPES_FOR_ATTACKS;
        internal static bool IsReadyForSpecial(GameCharacter o)
        {
            // Because && binds tighter than ||, this reads as A || (B && C). Enough life for the
            // escape attack is sufficient on its own. Otherwise the meter must be full and the
            // life condition must also hold.
            return ConditionHasLifeForEscapeAttack(o) || IsSpMeterReady(o) && ConditionHasLife(o);
        }
        
        internal static bool IsLifeInDanger(GameCharacter o)
        {
            // The threshold is a truncated quarter of max life. With max 100, life below 25 counts
            // as danger. With max 10, (int)2.5 gives 2, so only life 0 or 1 counts. Hyper mode
            // always counts as danger.
            return IsHyperMode(o) || o.GetNum(NUM_LIFE, 0) < (int)(o.GetNum(NUM_LIFE_MAX) / 4);
        }
        
        /// <summary>
        /// Turns a hit into recoverable damage. The current life becomes the mark, then an eighth
        /// of max life is removed. Example: life 80, max 100 gives mark 80 and life 80 - 12 = 68.
        /// </summary>
        internal static void PutLifeMark(GameCharacter o)
        {
            if (IsHyperMode(o))
            {
                return;
            }
            if (IsDamageDisabled(o))
            {
                return;
            }
            float life_recovery_mark = o.GetNum(NUM_LIFE_RECOVERY_MARK, 0);
            // If a mark already exists, the earlier recoverable portion is dropped.
            // MakeExtraDamageBlink zeroes the mark, and the new mark is written just after.
            if (life_recovery_mark > 0)
            {
                MakeExtraDamageBlink(o);
            }
            else
            {
                MakeSpAttackBlink(o);
            }
            float life = o.GetNum(NUM_LIFE, 0);
            // This write must come after the blink call above, because MakeExtraDamageBlink clears
            // the mark and would otherwise erase the new value.
            o.SetNum(NUM_LIFE_RECOVERY_MARK, life);
            life -= (int)(o.GetNum(NUM_LIFE_MAX) / 8);
            // Marked damage can never bring life below 1, so this path alone never kills.
            if (life < 1)
            {
                life = 1;
            }
            o.SetNum(NUM_LIFE, life);
        }

        //create blink
        private static void MakeSpAttackBlink(GameCharacter o)
        {
            // Blink interval and duration are in seconds. 1f / 30f is one frame at 30 per second,
            // and 250f / 1000f is a quarter second, which is also used for the HUD blink.
            SetBlinkValues(o, IxnoNix.Core.Palette.DARK_SKYBLUE, Assets.SHADER_ADDITIVE_TINT, 1f / 30f);
            o.SetBlinkTime(250f / 1000f);
            StagePlayer.Inst.BlinkHud(o, IxnoNix.Core.Palette.Nes.SKY_BLUE_LV2, 250f / 1000f, 15);
        }
        
        /// <summary>
        /// Called repeatedly to regain marked life. Each call adds exactly 1 life point regardless
        /// of CurrentDelta. From life 68 with mark 80, twelve calls reach the mark.
        /// </summary>
        internal static void RecoverToMark(GameCharacter o)
        {
            // While damage is disabled, life snaps straight back to the mark in one call, and the
            // mark is cleared either way.
            if (IsDamageDisabled(o))
            {
                float mark = o.GetNum(NUM_LIFE_RECOVERY_MARK, 0);
                if (mark > 0)
                {
                    o.SetNum(NUM_LIFE, mark);
                }
                o.SetNum(NUM_LIFE_RECOVERY_MARK, 0);
                return;
            }
            // The temporary recovery-block flag pauses climbing but keeps the mark, so recovery
            // resumes once the flag is gone.
            if (o.IsTempFlagEnabled(FLAG_DISABLE_RECOVERY))
            {
                return;
            }
            float life = o.GetNum(NUM_LIFE, 0);
            float life_recovery_mark = o.GetNum(NUM_LIFE_RECOVERY_MARK, 0);
            if (life < life_recovery_mark) //recovery is increased while extra damage is no present.
            {
                ++life;
                // Clamps to the mark exactly. MakeRecoveryBlink also zeroes the mark, so a
                // completed recovery leaves no mark behind.
                if (life >= life_recovery_mark)
                {
                    life = life_recovery_mark;
                    MakeRecoveryBlink(o);
                }
                o.SetNum(NUM_LIFE, life);
            }
            else if (life_recovery_mark > 0) //in the contrary case mark is reset.
            {
                o.SetNum(NUM_LIFE_RECOVERY_MARK, 0);
            }
        }

        internal static void MakeTinyBlink(GameCharacter o) {
            SetBlinkValues(o, IxnoNix.Core.Palette.Nes.ORANGE_LV1, Assets.SHADER_ADDITIVE_TINT, 1f / 30f);
            o.SetBlinkTime(2f / 30f);
        }

        /// <summary>
        /// Clears the mark so later RecoverToMark calls do nothing until PutLifeMark records a new
        /// one.
        /// </summary>
        internal static void MakeRecoveryBlink(GameCharacter o)
        {
            o.SetNum(NUM_LIFE_RECOVERY_MARK, 0);
            o.SetBlinkTime(6f / 30f);
            SetBlinkValues(o, IxnoNix.Core.Palette.DARK_GREEN, Assets.SHADER_ADDITIVE_TINT, 2f / 30f);
        }

        internal static void MakeLightingBlink(GameCharacter o) {
            o.SetBlinkTime(8f / 30f);
            SetBlinkValues(o, IxnoNix.Core.Palette.DARK_SKYBLUE, Assets.SHADER_ADDITIVE_TINT, 1f / 30f);
        }

        internal static void MakeInvincibleBlink(GameCharacter o) {
            // Makes the blink last as long as the invincibility timer still has to run, but at
            // least 4/30 of a second.
            float time_left = o.TryGetTimerLeftNum(TIMER_INVENCIBLE);
            time_left = System.Math.Max(4 / 30f, time_left);
            o.SetBlinkTime(time_left);
            SetBlinkValues(o, IxnoNix.Core.Palette.DARK_GREEN, Assets.SHADER_ADDITIVE_TINT, 2f / 30f);
        }

        /// <summary>
        /// Zeroing the mark forfeits whatever life RecoverToMark could still have restored.
        /// </summary>
        internal static void MakeExtraDamageBlink(GameCharacter o) {
            o.SetNum(NUM_LIFE_RECOVERY_MARK, 0);
            o.SetBlinkTime(16 / 30f);
            SetBlinkValues(o, IxnoNix.Core.Palette.DARK_RED, null, 2f / 30f);
        }

        /// <summary>
        /// True if any single condition holds: passive stage mode without its damage allowance,
        /// combo challenge, the global disable switch, the stage refusing damage for this
        /// character, hyper mode, or global player invincibility for a player-team member.
        /// </summary>
        internal static bool IsDamageDisabled(GameCharacter o)
        {
            return (StagePlayer.Inst.PassiveMode && !StagePlayer.Inst.AllowDamageOnPassiveMode) 
                || (GameSession.Inst.IsComboChallenge
                || Globals.GetGlobalBool("disable_damage")
                || !StagePlayer.Inst.AllowDamage(o)
                || IsHyperMode(o)
                || (Globals.GetGlobalBool("invincible_players") && IsPlayerTeam(o)));
        }
        
        /// <summary>
        /// The meter runs from 0 to 1. It does not change at all while the current state is a
        /// special attack.
        /// </summary>
        internal static void UpdateSpMeter(GameCharacter o)
        {
            if (o.CurrentState.GetCategory() == STATE_TYPE_SP_ATTACK)
            {
                return;
            }
            float sp_meter = o.GetNum(NUM_SP_METER_VALUE);
            if (sp_meter < 1) //Regeneration.
            {
                // The freeze flag only blocks regeneration below 1; the branch for values at or
                // above 1 still runs.
                if (o.IsTempFlagEnabled(FLAG_FREEZE_SP_METER))
                {
                    return;
                }
                // Gains 0.15 per unit of CurrentDelta, scaled by the recovery speed (default 1).
                // From 0 at speed 1, refilling takes about 6.67 units; at speed 2, about 3.33.
                sp_meter += (o.CurrentDelta * 0.15f) * o.GetNum(NUM_SP_METER_RECOVERY_SPEED, 1);
                if (sp_meter >= 1)
                {
                    // The fill effect fires only on the call that crosses 1, since later calls
                    // take the other branch.
                    Code.Effects.MakeFillSpMeterEffect(o);
                }
            }
            else //Exhaustion.
            {
                // Once at or above 1, the value keeps rising by four per unit of delta;
                // IsSpMeterReady only checks for at least 1.
                sp_meter += o.CurrentDelta * 4;
            }
            o.SetNum(NUM_SP_METER_VALUE, sp_meter);
        }
        
        /// <summary>
        /// Spends a special. The freeze flag is set first on every path, including enemies, so the
        /// meter cannot regenerate while that temporary flag lasts.
        /// </summary>
        internal static void SpecialPerform(GameCharacter o)
        {
            o.SetTempFlag(FLAG_FREEZE_SP_METER);
            if (IsHyperMode(o)) {
                // Without the preserve switch, hyper time (default 1.5) is consumed only when the
                // meter was not full, and the meter is then emptied. With the switch, hyper time
                // is always consumed and the meter is kept.
                if (!Globals.GetGlobalBool("hyper_mode_preserve_sp_meter")) {
                    float hyper_sp_meter = o.GetNum(NUM_SP_METER_VALUE, 0);
                    if (hyper_sp_meter < 1) {
                        o.SetNumRelative(NUM_HYPER_MODE_TIME, -Globals.GetGlobalFloat("hyper_mode_special_consume_time", 1.5f));
                    }
                    o.SetNum(NUM_SP_METER_VALUE, 0);
                } else {
                    o.SetNumRelative(NUM_HYPER_MODE_TIME, -Globals.GetGlobalFloat("hyper_mode_special_consume_time", 1.5f));
                }
                return;
            }
            // Enemies pay nothing: no life, no meter reset.
            if (IsAnEnemy(o)) {
                return;
            }
            float life_damage = GetLifeRequiredForEscapeAttack(o);
            float sp_meter = o.GetNum(NUM_SP_METER_VALUE, 0);
            // An empty meter charges life equal to GetLifeRequiredForEscapeAttack through
            // ProcessDamage with this character as both parties. A full meter only blinks. Both
            // paths then empty the meter.
            if (sp_meter < 1) { //if the meter is exausted, then you can die for that special attack.
                CharacterMethods.ProcessDamage(o, o, life_damage, false, true);
                MakeSelfDamageEffect(o);
            } else {
                MakeSpAttackBlink(o);
            }
            o.SetNum(NUM_SP_METER_VALUE, 0);
        }
        
        private static void MakeSelfDamageEffect(GameCharacter o) {
            // With damage disabled, only the special blink is shown.
            if (IsDamageDisabled(o))
            {
                MakeSpAttackBlink(o);
                return;
            }
            // The red warning, HUD blink and message appear only for human-controlled characters
            // that the stage recognises as players.
            if (!StagePlayer.Inst.IsPlayer(o) || o.ControlMode!=GameCharacter.CONTROL_MODE.HUMAN)
            {
                return;
            }
            // Interval is 2000 / 15000 ≈ 0.133 s, and duration is 16 / 15 ≈ 1.067 s.
            SetBlinkValues(o, IxnoNix.Core.Palette.RED, null, 2000f / (15 * 1000));
            o.SetBlinkTime(1000f / (15 * 1000) * 16);
            StagePlayer.Inst.BlinkHud(o, IxnoNix.Core.Palette.RED, 1f, 15);
            Code.Effects.CreateMessageEffect("MSG_SP_DAMAGE", o);
        }
        
        internal static bool IsSpMeterReady(GameCharacter o)
        {
            return o.GetNum(NUM_SP_METER_VALUE, 0) >= 1;
        }
        
        internal static bool IsPerformThrowWeaponCommand(GameCharacter o) {
            // True when either button is newly pressed while the other is already held, so
            // pressing both in either order triggers a throw.
            return o.IsPressedButton("atk") && o.IsDownButton("jmp") 
            || o.IsPressedButton("jmp") && o.IsDownButton("atk");
        }
        
        internal static void MakeSpecialAfterimages(GameCharacter o) {
            MakeAfterImage(o, 0.5f, Palette.Nes.SKY_BLUE_LV3, Palette.Nes.VIOLET_LV1, true, 1f, BLEND_MODE.NORMAL, 1, 1f / 30f * 2f);
        }

        internal static void MakeSpecialAfterimagesStyle2(GameCharacter o) {
            MakeAfterImage(o, 0.5f, Palette.Nes.BLUE_LV2, Palette.Nes.VIOLET_LV1, true, 1f, BLEND_MODE.NORMAL, 1, 1f / 30f * 6f);
        }
        
        internal static void TestCreateEffect(GameCharacter o) {
            o.CurrentManager.AddEffect(new SimpleAnimEffect("spark_yellow_tiny_critical", 0, 0, 0, 1, true, 0, Palette.WHITE, 1, o));
        }
        
        internal static void MakeSelfAnimEffect(GameCharacter o, string anim, int x, int y, int z, bool forward, bool additive, int depth, Color color, float alpha) {
            // The x offset and facing are mirrored by DirectionValue, so an offset given for a
            // right-facing sprite stays in front of a left-facing one. Passing forward = false
            // flips the effect against the character's facing.
            o.CurrentManager.AddEffect(new SimpleAnimEffect(anim, x * o.DirectionValue, y, z, forward ? o.DirectionValue : -o.DirectionValue, additive, depth, color, alpha, o));
        }

        internal static void MakeSelfAnimEffect(GameCharacter o, string anim, bool forward, bool additive, int depth, Color color) {
            int x = 0;
            int y = 0;
            // Spawns one effect at the center of each "MiscEffects" rectangle in the current
            // frame. If there are none, or the result is null, a single effect is spawned at
            // offset (0, 0).
            Rectangle[] rectangles = o.CurrentFrame.GetRectangles("MiscEffects");
            if (rectangles != null && rectangles.Length > 0) {
                foreach (Rectangle rectangle in rectangles) {
                    x = rectangle.CenterX;
                    y = rectangle.CenterY;
                    MakeSelfAnimEffect(o, anim, x, y, 0, forward, additive, depth, color, 1);
                }
            } else {
                MakeSelfAnimEffect(o, anim, x, y, 0, forward, additive, depth, color, 1);
            }
        }

        internal static void PutSelfObstacle(GameCharacter o)
        {
            // The platform top sits at Y minus Tallness, so others can stand on this character. It
            // is keyed by this character's Id, which is what RemoveSelfObstacle uses to clear it.
            GameField.Inst.PutIdPlatform(o.Id, (int)o.X, (int)o.Y - o.Tallness, (int)o.Z, o.SideMidSize, o.DepthMidSize + 1);
        }
        
        internal static void RemoveSelfObstacle(GameCharacter o)
        {
            GameField.Inst.TryClearTempPlatform(o.Id);
        }
        
        internal static void AutoBreakBreakables(GameCharacter o)
        {
            // Breaking happens only while the temporary auto-break flag is set.
            if (!o.IsTempFlagEnabled(FLAG_AUTO_BREAK_BREAKABLES))
            {
                return;
            }
            if (GameField.Inst.TryDestroyContactObstacles(o))
            {
                // When affected by breakables, the character bounces back at half speed, the
                // screen shakes, and ProcessDamage is called for 4 points with the last memorised
                // aggressor and this character. An aggressor id of 0 or one no longer found skips
                // the damage.
                if (o.IsTempFlagEnabled(FLAG_AFFECT_BY_BREAKABLES))
                {
                    o.VelX = -o.VelX * 0.5f;
                    ShakeScreenPower(o);
                    uint aggressor_id = o.GetMemorizedId(ID_LAST_AGGRESSOR, 0);
                    if (aggressor_id != 0)
                    {
                        GameCharacter aggressor = o.CurrentManager.GetGameCharacterById(aggressor_id) as GameCharacter;
                        if (aggressor != null)
                        {
                            CharacterMethods.ProcessDamage(aggressor, o, 4, true);
                        }
                    }
                }
            }
        }

        internal static void UpdateDeadTime(GameCharacter o) {
            // With broken bones the dead-time counter stops advancing. The gray blink is re-armed
            // for one second on every call, so it lasts as long as the flag does.
            if (o.IsFlagEnabled(FLAG_BROKEN_BONES)) {
                SetBlinkValues(o, IxnoNix.Core.Palette.GRAY, null, 2f / 30f);
                o.SetBlinkTime(1f);
                return;
            }
            o.SetNumRelative(NUM_DEAD_TIME, o.CurrentDelta);
        }

        internal static void InitializeHuman(GameCharacter o) {
            string text = o.GetProperty(PROPERTY_DISPLAY_NAME, "");
            // Names beginning with the "CH_NAME" key prefix are replaced by their localised text.
            // Any other name, including the empty default, is kept as is.
            if (text.StartsWith("CH_NAME")) {
                text = Assets.TEXT_MANAGER.GetText(text);
            }
            o.SetProperty(PROPERTY_DISPLAY_NAME, text);
            o.SetProperty(PROPERTY_DISPLAY_NAME_UPPER, text.ToUpperInvariant());
            o.SetNum(NUM_DEAD_TIME, 0);
            o.SetNum(NUM_DEAD_DAMAGE, 0);
            o.SetFlag(FLAG_FACEUP_FALL);
            o.SetTempFlag(FLAG_MUST_REBOUND);
            // The first follow-up attack defaults to the basic attack state. UpdateComboTimer
            // restores this default whenever the combo timer is not running.
            o.SetProperty(P_NEXT_ATTACK, o.StateDictionary[STATE_TYPE_ATTACK]);
            if (Globals.GetGlobalBool("use_surf_tables")) {
                o.AddDrawableComponent(COMPONENT_SURF_TABLE, COMPONENT_SURF_TABLE);
            }
        }
        
        internal static void UpdateHuman(GameCharacter o) {
            // A character bound as "Enemy" is moved onto this character's exact position on every
            // update, so it travels with its holder.
            GameCharacter bindee = o.GetBindingCharacter("Enemy");
            if (bindee != null) {
                bindee.X = o.X;
                bindee.Y = o.Y;
                bindee.Z = o.Z;
            }
            if (o.IsAnyFlagEnabled(FLAG_REQUEST_CAMERA_ATTENTION) && Globals.GetGlobalBool("enable_scene_zoom")) {
                StagePlayer.Inst.FocusOnCharacter(o);
            }
            // The green blink is re-armed with a 2/30 s duration on every call while the
            // invincibility timer runs, keeping it visible without a gap.
            if (o.IsTimerRunning(TIMER_INVENCIBLE)) {
                SetBlinkValues(o, Palette.Nes.GREEN_LV1, Assets.SHADER_ADDITIVE_TINT, 2f / 30f);
                o.SetBlinkTime(2f / 30f);
            }
            // A pending weapon release waits until the hit pause has ended.
            if (o.PauseTime <= 0 && o.IsFlagEnabled(FLAG_MUST_RELEASE_WEAPON, GameCharacter.FlagType.CHARACTER)) {
                ReleaseWeapon(o);
            }
        }
        
        internal static bool IsReadyForBrokenBones(GameCharacter o) {
            // The threshold is a global looked up by descriptor name plus
            // "_broken_bones_damage_required", defaulting to 50. Accumulated dead damage must
            // exceed it.
            return (Globals.GetGlobalBool("enable_broken_bones") && o.GetNum(NUM_DEAD_DAMAGE, 0) > Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_broken_bones_damage_required", 50));
        }
        
        internal static bool TooMuchExtraDamage(GameCharacter o) {
            // Same lookup, but the limit is doubled: with the default, damage must exceed 100.
            return (Globals.GetGlobalBool("enable_broken_bones") && o.GetNum(NUM_DEAD_DAMAGE, 0) > Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_broken_bones_damage_required", 50) * 2);
        }
        
        internal static void MakeBoneBreakEffect(GameCharacter o) {
            if (IsReadyForBrokenBones(o)) {
                // The first break sets the flag and plays two loud sounds. Later hits on broken
                // bones play only a quieter crunch at 0.8 volume.
                if (!o.IsFlagEnabled(FLAG_BROKEN_BONES)) {
                    o.SetFlag(FLAG_BROKEN_BONES);
                    Commands.PlaySound(Assets.SND_BONE_CRUSHED, 1, 1, "hit");
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1, null);
                } else {
                    Commands.PlaySound(Assets.SND_BONE_CRUSHED, 0.8f, 1, "hit");
                }
            }
        }

        /// <summary>
        /// Written as an extension method. Player-team members, unbreakable bodies and characters
        /// flagged as tough never explode.
        /// </summary>
        internal static bool ResistExplode(this GameCharacter o) {
            return IsPlayerTeam(o) || o.IsFlagEnabled(FLAG_UNBREAKABLE_BODY)
                                   || o.IsFlagEnabled(AI_FLAG_TOUGH, GameCharacter.FlagType.CHARACTER);
        }
        
        internal static void TryBodyExplode(GameCharacter o) {
            // Three gates apply in order: the global switch, resistance, and the broken-body flag.
            // All must pass before the explosion runs.
            if (!Globals.GetGlobalBool("enemy_body_can_explode")) {
                return;
            }
            if (ResistExplode(o)) {
                return;
            }
            if (!o.IsFlagEnabled(FLAG_BROKEN_BODY)) {
                return;
            }
            ForceBodyExplode(o);
        }

        private static void ForceBodyExplode(GameCharacter o) {
            // Echo is turned off only around these four sounds and restored immediately afterward.
            Commands.TempDisabledEcho = true;
            Commands.PlaySound(Assets.SND_BONE_CRUSHED, 1, 1, "hit");
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, "hit_2");
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 0.5f, "hit_3");
            Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1, "hit_4");
            Commands.TempDisabledEcho = false;
            // The flag makes sure death items are thrown and the held item dropped only once per
            // character, even if this runs again.
            if (!o.IsFlagEnabled(FLAG_ALREADY_THROW_DEATH_ITEMS)) {
                ThrowDeathItems(o);
                DropEnemyCurrentItem(o);
                o.SetFlag(FLAG_ALREADY_THROW_DEATH_ITEMS);
            }
            // Slow motion is applied only with exactly one player in the session.
            if (GameSession.Inst.GetPlayerAmount() == 1) {
                GameField.Inst.SetSlowMotion(0.2f, 0.2f, true);
            }
            Code.Effects.ShakeScreenMaxPower();
            GameField.Inst.MakeFlash(Palette.VERY_DARK_GRAY, BLEND_MODE.ADD, 0.5f, 4);
            int x = o.RoundedX;
            int y = o.RoundedY - o.Tallness / 2;
            int z = o.RoundedZ;
            int direction = o.DirectionValue;
            Code.Effects.CreateParticleEffect("explotion", x, y, z, 0, direction);
            Code.Effects.MakeEffectsByName("blue_explosion", x + 8, y - 8, z + 1, 0, direction);
            Code.Effects.MakeEffectsByName("blue_explosion", x - 8, y + 8, z + 1, 0, direction);
            // Throws six pieces: one head, one rib, then four generic bones. Each starts within ±8
            // of mid-height and inherits a random share of the body's velocity, with an extra
            // upward -60 on Y.
            for (int i = 0; i < 6; ++i) {
                string name;
                if (i == 0) {
                    name = "bone_head";
                } else if (i == 1) {
                    name = "bone_rib";
                } else {
                    name = "bone_0";
                }
                GameCharacter bone = Code.Effects.ThrowPhysicEffect(name, o, o.Rnd.GetIntBetween(-8, 8), (-o.Tallness / 2) + o.Rnd.GetIntBetween(-8, 8), -1, o.VelX * o.Rnd.GetFloatBetween(0.2f, 2), -60 + o.VelY * o.Rnd.GetFloatBetween(0.2f, 1.25f), o.Rnd.GetFloatBetween(-60, 60), o.Direction);
                bone.SetProperty(P_CUSTOM_SOUND, "SND_BONE_FALL");
            }
            GameField.Inst.MakeCineticLines(IxnoNix.Core.Palette.WHITE, BLEND_MODE.NORMAL, 1, 4, 2f / 30f);
            // The crush is credited only if the last aggressor resolves to a player; the counter
            // is indexed by that player's index.
            GameCharacter aggressor = StagePlayer.Inst.GetPlayerById(o.GetMemorizedId(ID_LAST_AGGRESSOR));
            if (aggressor != null) {
                GameSession.Inst.CrushedEnemies[StagePlayer.Inst.GetPlayerIndex(aggressor)]++;
            }
            // The body is removed last, after every effect has read its position and velocity.
            Code.Specifics.Suicide(o);
        }
        
        /// <summary>
        /// Which wall is checked depends on facing. For a right-facing character, positive VelX
        /// tests the back wall and negative VelX the forward wall; this is mirrored otherwise. A
        /// VelX of exactly 0 always gives false.
        /// </summary>
        internal static bool IsDisplacingAgainstWall(GameCharacter o) {
            if (o.Direction == FacingDirection.RIGHT) { 
                if (o.VelX > 0 && o.IsAgainstBackWall()) {
                    return true;
                } else if (o.VelX < 0 && o.IsAgainstForwardWall()) {
                    return true;
                }
            } else {
                if (o.VelX > 0 && o.IsAgainstForwardWall()) { 
                    return true;
                } else if (o.VelX < 0 && o.IsAgainstBackWall()) {
                    return true;
                }
            }
            return false;
        }
        
        internal static void ApplyReverseFriction(GameCharacter o) {
            uint id = o.GetMemorizedId(ID_LAST_REAL_AGGRESSOR, 0);
            if (id == 0) {
                return;
            }
            GameCharacter aggressor = o.CurrentManager.GetGameCharacterById(id) as GameCharacter;
            // Only when the real aggressor stands within 8 units on X: it takes the opposite of
            // this character's VelX as push velocity, with friction 600, and this character's own
            // push is cleared.
            if (aggressor != null && System.Math.Abs(aggressor.X - o.X) < 8) {
                aggressor.PushVel = -o.VelX;
                aggressor.PushFriction = 600;
                o.PushVel = 0;
            }
        }
        
        internal static void AutoResetComboLog(GameCharacter o) {
            // The combo log is reset only if the current state accepts the attack category.
            if (o.IsPermittedType(STATE_TYPE_ATTACK)) {
                StagePlayer.Inst.ResetComboLog();
            }
        }
        internal static void ResetComboLog(GameCharacter o) {
            StagePlayer.Inst.ResetComboLog();
        }
        internal static bool HasLastAggressor(GameCharacter o) {
            return o.GetMemorizedId(ID_LAST_REAL_AGGRESSOR, 0) != 0;
        }

        internal static bool IsAgainstBackgroundWall(GameCharacter o) {
            return o.IsAgainstZWall(-1);
        }

        internal static void WeaponOutOfBounds(GameCharacter o) {
            // Outside combo challenges, an escaping weapon is destroyed. Inside them, its X
            // velocity is reversed once it has moved past the camera position in the direction it
            // travels. A VelX of 0 takes the second branch.
            if (!GameSession.Inst.IsComboChallenge) {
                o.Kill();
                return;
            }
            if (o.VelX < 0) {
                if (o.X < StagePlayer.Inst.CurrentCameraPos) { 
                    o.VelX = -o.VelX;
                }
            } else {
                if (o.X > StagePlayer.Inst.CurrentCameraPos) { 
                    o.VelX = -o.VelX;
                }
            }
        }

        internal static bool IsTrainingMode(GameCharacter o) {
            return GameSession.Inst.IsComboChallenge;
        }
        internal static void TryKeepOnScreen(GameCharacter o) {
            bool outside_screen = false;
            if (o.VelX < 0) {
                // 177 is half the screen plus one. The body bounces back at half speed: VelX -100
                // past the left edge becomes +50.
                if (o.X < StagePlayer.Inst.CurrentCameraPos - 177) { //half screen plus 1
                    o.VelX = o.VelX * -0.5f;
                    outside_screen = true;
                }
            } else {
                if (o.VelX > 0 && o.X > StagePlayer.Inst.CurrentCameraPos + 177) { //half screen plus 1
                    o.VelX = o.VelX * -0.5f;
                    outside_screen = true;
                }
            }
            // Only a bounce with negative VelY plays the sound. If the floor is more than 16 below
            // the body, its vertical speed is zeroed.
            if (outside_screen && o.VelY < 0) {
                Commands.PlaySound(Assets.SND_BODY_FALL, 0.75f, 1, "border_bounce");
                if (GameField.Inst.GetFloorAt(o.Id, o.IntX, o.IntZ, true) - o.IntY > 16) {
                    o.VelY = 0;
                }
            }
        }

        internal static void MakeBossDeadEffect() {
            StagePlayer.Inst.MakeWinEffect();
        }

        internal static void MakeVsModeKoEffect() {
            Commands.PlaySound(Assets.SND_PUNCH_4, 1, 0.75f, null);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 0.5f, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1, null);
            // Durations are in seconds written as frames over 30: a 1.5 s pause, a 0.75 s shake,
            // and 4.5 s of slow motion at 0.25.
            GameField.Inst.SetPauseTime(45f / 30);
            GameField.Inst.ShakeWorld(22.5f / 30);
            GameField.Inst.SetSlowMotion(135f / 30f, 0.25f);
            GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.NORMAL, 1, 2, 2f / 30f);
            // Runs a zero-delta manager update right away, after the pause, shake and slow motion
            // have been set.
            StagePlayer.Inst.Manager.Update(0);
        }

        internal static void MakeSubBossDeadEffect() {
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 0.5f, null);
            GameField.Inst.SetPauseTime(7.5f / 30);
            GameField.Inst.ShakeWorld(7.5f / 30);
            GameField.Inst.SetSlowMotion(45f / 30f, 0.4f);
            GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.NORMAL, 1, 4, 1f / 30f);
        }

        internal static void MakePlayerDeadEffect() {
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 0.5f, null);
            GameField.Inst.SetPauseTime(15f / 30);
            GameField.Inst.ShakeWorld(15f / 30);
            GameField.Inst.SetSlowMotion(45f / 30, 0.75f, true);
        }

        internal static void FaceToNearestSide(GameCharacter o) {
            float camera = StagePlayer.Inst.CurrentCameraPos;
            // Faces left when left of the camera position and right otherwise, including when
            // exactly at it.
            if (o.X < camera) {
                o.SetDirectionByValue(-1);
            } else {
                o.SetDirectionByValue(1);
            }
        }

        internal static void RequestNextAttackIfRequired(GameCharacter o) {
            string attack = o.GetProperty(P_NEXT_ATTACK);
            if (attack == null) {
                return;
            }
            // Requests the stored follow-up attack only if one is set and the character is not
            // already in that state, so the same attack is not requested again.
            if (o.GetStateByNameLiteral(attack) == o.CurrentState) {
                return;
            }
            o.RequestStateLiteral(attack);
        }

        internal static void UpdateComboTimer(GameCharacter o) {
            // Runs only after the combo timer has stopped. The chain then restarts: a weapon
            // attack when armed, refined by TrySetIdealWeaponNextAttack, or the basic attack
            // otherwise.
            if (o.IsTimerRunning(TIMER_COMBO)) {
                return;
            }
            if (CharacterStateDefinitions.COND_HAS_WEAPON.IsTrue(o)) {
                o.SetProperty(P_NEXT_ATTACK, o.StateDictionary["weapon_attack"]);
                TrySetIdealWeaponNextAttack(o, o.GetBindingCharacter("Weapon"));
            } else {
                o.SetProperty(P_NEXT_ATTACK, o.StateDictionary[STATE_TYPE_ATTACK]);
            }
        }

        internal static System.Action<GameCharacter> GetChangeAnim(string aAnim) {
            // The returned action captures aAnim, so each call yields a separate callback bound to
            // its own animation name.
            return o => o.SetAnim(aAnim);
        }

        internal static void BreakChairEffect(GameCharacter o) {
            Commands.PlaySound(Assets.SND_DOOR_BREAK, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1, null);
            Code.Effects.ShakeScreenMaxPower();
            // Four wood pieces are thrown from 16 above the origin with random velocities of
            // -60..60 on X and -20..0 on Y, always facing right.
            for (int i = 0; i < 4; ++i) {
                Code.Effects.ThrowPhysicEffect("wood_1", o, 0, -16, 0, o.Rnd.GetFloatBetween(-60, 60), o.Rnd.GetFloatBetween(-20f, 0), 0, FacingDirection.RIGHT);
            }
        }
        
        internal static bool IsPerformSpecial(GameCharacter o) {
            return o.CurrentState.GetCategory() == STATE_TYPE_SP_ATTACK || o.IsAnyFlagEnabled(FLAG_SP_LIKE);
        }

        internal static bool IsArmorMode(this GameCharacter o) {
            // Armor mode from any flag layer counts here, while IsAlwaysArmorMode below checks
            // only the character-level flag.
            return o.IsAnyFlagEnabled(FLAG_ARMOR_MODE);
        }

        internal static bool IsAlwaysArmorMode(this GameCharacter o) {
            return o.IsFlagEnabled(FLAG_ARMOR_MODE, GameCharacter.FlagType.CHARACTER);
        }
        
        
        public static partial class AI {
            public static void FaceToEnemy(GameCharacter c) {
                // Only CPU-controlled characters are turned, so human players keep their own
                // facing.
                if (c.ControlMode != GameCharacter.CONTROL_MODE.CPU) {
                    return;
                }
                c.FaceToEnemy();
            }
            
            /// <summary>
            /// The checks run in a fixed order: passive mode and disabled AI exit first; a hungry,
            /// standing character that may act tries to pick up food; then a target is selected,
            /// the wait timer is checked, and the decision countdown runs.
            /// </summary>
            public static void DecideNextAction(GameCharacter c) {
                if (StagePlayer.Inst.PassiveMode) {
                    return;
                }
                if (c.IsAnyFlagEnabled(FLAG_DISABLED_AI)) {
                    return;
                }
                // The && chain short-circuits left to right. The method returns early only if the
                // pickup succeeds and the "taking" state is entered.
                if (NeedFood(c) && c.IsPermittedType(STATE_TYPE_ACTION) && c.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_STAND) && Code.TryTakeItem(c, true, false, false)
                    && TryPerformState(c, "taking")) {
                    return;
                }
                Code.ActionCpuSelectEnemy(c);
                if (CharacterStateDefinitions.COND_IS_WAIT_TIMER_ACTIVE.IsTrue(c)) {
                    return;
                }
                // Attack mode needs an attackable target and either an attack licence or freelance
                // status. Otherwise decisions come from the passive table.
                bool is_in_attack_mode = HasAttackableTarget(c) && (c.IsFlagEnabled(AI_FLAG_HAS_ATTACK_LICENCE) || IsFreelanceAttacker(c));
                float frequency_time = c.GetNum(AI_NUM_FREQUENCY_TIME, 0);
                frequency_time -= c.CurrentDelta;
                if (frequency_time <= 0) {
                    if (!Code.Utils.IsOutOfScreen(c)) {
                        if (is_in_attack_mode) {
                            PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetActiveDecisionArray(GetAIKey(c), true)));
                        } else {
                            PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetPassiveDecisionArray(GetAIKey(c), true)));
                        }
                    } else {
                        PerformGoingOutReaction(c);
                    }
                    // After a decision, the countdown is reset to the base frequency plus
                    // Rnd.GetFloat of the variance. With frequency 1 and variance 0, the next
                    // decision comes after exactly 1 unit of delta.
                    c.SetNum(AI_NUM_FREQUENCY_TIME, c.GetNum(AI_NUM_FREQUENCY, 0) + c.Rnd.GetFloat(c.GetNum(AI_NUM_FREQUENCY_VAR, 0)));
                } else {
                    c.SetNum(AI_NUM_FREQUENCY_TIME, frequency_time);
                }
            }
            
            public static string GetAIKey(GameCharacter c) {
                // Characters can share a decision table through the key property; without it, the
                // descriptor name is used.
                return c.GetProperty(P_AI_KEY_ACCESS, c.CurrentDescriptor.Name);
            }
            internal static bool IsFreelanceAttacker(GameCharacter c) {
                // Player-team members and flagged characters attack without a licence, and the
                // global switch extends this to every enemy.
                if (IsPlayerTeam(c)) {
                    return true;
                }
                if (c.IsFlagEnabled(AI_FLAG_FREELANCE_ATTACKER)) {
                    return true;
                }
                return Globals.GetGlobalBool("enemies_attack_always");
            }
        }
    }
}
