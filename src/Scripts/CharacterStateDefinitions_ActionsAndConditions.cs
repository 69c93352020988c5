/*
 * Provides the building blocks that character state scripts are assembled from. Factory methods
 * wrap the engine's action types, such as flags, velocities, gravity, sounds and effects, with
 * fixed parameters, or wrap a lambda in ActionCode to run custom logic against the character when
 * the action fires. Static fields hold shared actions and conditions that have no initializer here
 * and stay null until assigned. The speech factories read COND_HAS_LIFE when they build the
 * action, so it must be assigned before any of them run.
 */
using System.Collections.Generic;
using System.Linq;
using DorteRia;
using IxnoNix.Core;
using BeatEmUpGame.Data;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Timing;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using static DorteRia.Actions.Timing;
using static DorteRia.Conditions.Physics;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {        

        //list for temporary code
        private static List<IAction<GameCharacter>> _tempList = new List<IAction<GameCharacter>>();

        //basic property names
        const string PHYSIC_AIR = "PHYSIC_AIR";
        const string PHYSIC_STAND = "PHYSIC_STAND";        

        //STATE CODES (GAMEPLAY ACTIONS) ***************************************************************************************************************
        public static IAction<GameCharacter> ACT_REQUEST_FALL_OR_STAND;
        /// <summary>
        /// The enable and disable pairs differ only in the boolean passed to SetFlag or
        /// SetTempFlag; both kinds of flag are addressed by the same string name.
        /// </summary>
        public static IAction<GameCharacter> ACT_ENABLE_FLAG(string aFlag)
        {
            return new SetFlag(aFlag, true);
        }
        public static IAction<GameCharacter> ACT_DISABLE_FLAG(string aFlag)
        {
            return new SetFlag(aFlag, false);
        }
        public static IAction<GameCharacter> ACT_ENABLE_TEMP_FLAG(string aFlag)
        {
            return new SetTempFlag(aFlag, true);
        }
        public static IAction<GameCharacter> ACT_DISABLE_TEMP_FLAG(string aFlag)
        {
            return new SetTempFlag(aFlag, false);
        }
        /// <summary>
        /// Builds an action that tries the named behavior when it runs, rather than switching to it
        /// unconditionally.
        /// </summary>
        public static IAction<GameCharacter> ACT_PERFORM_BEHAVIOR(string aBehavior)
        {
            return new TryPerformBehavior(aBehavior);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_X(float aValue)
        {
            return new SetVelX(aValue);
        }
        /// <summary>
        /// The ITriggerVariable overloads here and for Y, Z and gravity pass a variable object
        /// instead of a number fixed when the state is defined.
        /// </summary>
        public static IAction<GameCharacter> ACT_SET_VEL_X(ITriggerVariable<float> aValue)
        {
            return new SetVelX(aValue);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_Y(float aValue)
        {
            return new SetVelY(aValue);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_Y(ITriggerVariable<float> aValue)
        {
            return new SetVelY(aValue);
        }
        //calculate vel_y by time
        public static IAction<GameCharacter> ACT_SET_JUMP_VEL_BY_TIME(float aValue)
        {
            // Launch speed for a jump lasting aValue under DEFAULT_GRAVITY, not under any gravity
            // set by ACT_SET_GRAVITY: an upward speed of g·t/2 reaches its peak at t/2 and returns
            // to launch height at t. For example, with a gravity of -2000 and aValue 0.6, 0.5 ×
            // 0.6 × 2000 gives 600.
            return new SetVelY(0.5f * aValue * -Constants.DEFAULT_GRAVITY);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_Z(float aValue)
        {
            return new SetVelZ(aValue);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_Z(ITriggerVariable<float> aValue)
        {
            return new SetVelZ(aValue);
        }
        public static IAction<GameCharacter> ACT_SET_VEL_AGAINST_ENEMY_BY_TIME(float aValue, float aMaxVel = 300f)
        {
            // All the velocity math is delegated to Utils.SetVelAgainstEnemyByTime; aMaxVel, 300
            // by default, is passed through as its cap argument.
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(BeatEmUpGame.Data.Code.Utils.SetVelAgainstEnemyByTime(aValue, aMaxVel));
        }
        public static IAction<GameCharacter> ACT_SET_GRAVITY(float aValue)
        {
            return new SetGravity(aValue);
        }
        public static IAction<GameCharacter> ACT_DISPLACE(int x, int y, int z)
        {
            return new DisplaceTo(x, y, z);
        }
        public static IAction<GameCharacter> ACT_SPEED_SCALE_BY_DIFFICULTY(float low, float mid, float high)
        {
            // The lambda captures the three difficulty factors, and SpeedScaleByDifficulty runs
            // each time the action fires rather than once when it is built.
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(o => BeatEmUpGame.Data.Code.Utils.SpeedScaleByDifficulty(o, low, mid, high));
        }
        public static IAction<GameCharacter> ACT_SET_INVINCIBLE_TIME(float aInvTime)
        {
            // Builds a two-step group: the "_inv_time" timer of length aInvTime is added first,
            // then the blink code, so the blink runs after the timer is started.
            _tempList.Clear();
            _tempList.Add(new AddTimer("_inv_time", aInvTime, false));
            _tempList.Add(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(Code.MakeInvincibleBlink));
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionGroup(_tempList.ToArray());
        }
        public static IAction<GameCharacter> ACT_SET_GRAVITY(ITriggerVariable<float> aValue)
        {
            return new SetGravity(aValue);
        }
        public static IAction<GameCharacter> ACT_SPEECH_DIRECT(Sound aSound, bool aOnlyIfHasLife = true)
        {
            // With aOnlyIfHasLife set, the sound is wrapped in an ActionIf on COND_HAS_LIFE, which
            // is read now. Pitch is randomized between 0.95 and 1.05 at full volume on the "voice"
            // tag.
            if (aOnlyIfHasLife)
                return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(COND_HAS_LIFE, new CustomActions.PlayTaggedSound(aSound, "voice", true, 0.95f, 1.05f, 1f));
            else
                return new CustomActions.PlayTaggedSound(aSound, "voice", true, 0.95f, 1.05f, 1f);
        }
        /// <summary>
        /// The parameter order (volume, min pitch, max pitch) differs from PlayTaggedSound's
        /// argument order (min pitch, max pitch, volume); the values are reordered when they are
        /// passed on.
        /// </summary>
        public static IAction<GameCharacter> ACT_SPEECH_DIRECT(Sound aSound, float aCustomVolume, float aCustomMinPitch, float aCustomMaxPitch, bool aOnlyIfHasLife = true)
        {
            if (aOnlyIfHasLife)
                return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(COND_HAS_LIFE, new CustomActions.PlayTaggedSound(aSound, "voice", true, aCustomMinPitch, aCustomMaxPitch, aCustomVolume));
            else
                return new CustomActions.PlayTaggedSound(aSound, "voice", true, aCustomMinPitch, aCustomMaxPitch, aCustomVolume);
        }
        /// <summary>
        /// The life-checked variant calls itself with aOnlyIfHasLife false to build the inner
        /// sound, so there is exactly one level of wrapping. The voice is looked up by
        /// aGlobalAccess, falling back to aDefault, and PlayTaggedSound gets an extra false
        /// argument that the Sound overloads omit.
        /// </summary>
        public static IAction<GameCharacter> ACT_SPEECH(string aGlobalAccess, string aDefault = "", bool aOnlyIfHasLife = true)
        {
            if (aOnlyIfHasLife)
                return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(COND_HAS_LIFE, ACT_SPEECH(aGlobalAccess, aDefault, false));
            else
                return new CustomActions.PlayTaggedSound(Voice(aGlobalAccess, aDefault), "voice", true, 0.95f, 1.05f, 1f, false);
        }
        /// <summary>
        /// Same shape as ACT_SPEECH, but the sound comes from VoiceWithWeapon instead of Voice.
        /// </summary>
        public static IAction<GameCharacter> ACT_SPEECH_WITH_WEAPON(string aGlobalAccess, string aDefault = "", bool aOnlyIfHasLife = true)
        {
            if (aOnlyIfHasLife)
                return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(COND_HAS_LIFE, ACT_SPEECH_WITH_WEAPON(aGlobalAccess, aDefault, false));
            else
                return new CustomActions.PlayTaggedSound(VoiceWithWeapon(aGlobalAccess, aDefault), "voice", true, 0.95f, 1.05f, 1f, false);
        }
        /// <summary>
        /// Uses the "wind" tag with false as the third argument, where speech uses true. aPitch
        /// scales both ends of the pitch range, so aPitch 2 gives 1.9 to 2.1.
        /// </summary>
        public static IAction<GameCharacter> ACT_PLAY_WIND_SOUND(ITriggerVariable<string> aSnd, float aPitch = 1f)
        {
            return new CustomActions.PlayTaggedSound(aSnd, "wind", false, 0.95f * aPitch, 1.05f * aPitch, 1f, false);
        }
        public static IAction<GameCharacter> ACT_PLAY_WIND_SOUND(Sound aSnd, float aPitch = 1f)
        {
            return new CustomActions.PlayTaggedSound(aSnd, "wind", false, 0.95f * aPitch, 1.05f * aPitch, 1f);
        }
        /// <summary>
        /// Offsets x, y and z are local to the character. x is mirrored by DirectionValue, y is
        /// used only for BODY_WALL, and z is added to the character's rounded Z.
        /// </summary>
        public static IAction<GameCharacter> ACT_MAKE_FLOOR_EFFECT(GameField.GROUND_EFFECT_TYPE effect, int x = 0, int y = 0, int z = 0, int direction = 1)
        {
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(o =>
            {
                int floory;
                // A wall effect sits at the character's own height plus y; every other type is
                // placed on the floor found under the character's X/Z position.
                if (effect == GameField.GROUND_EFFECT_TYPE.BODY_WALL)
                    floory = o.IntY + y;
                else
                {
                    // The floor query skips walls, honors the "_ignore_obstacles" temp flag and
                    // passes the character's own Id.
                    floory = GameField.Inst.GetFloorAtWithoutWalls(o.IntX, o.IntZ, o.IsTempFlagEnabled("_ignore_obstacles"), o.Id);

                    // Landing steps can be positioned by the current frame: one effect is made per
                    // "FloorEffects" rectangle at that rectangle's center X. For example, with
                    // RoundedX 100, center 12 and DirectionValue -1, the effect goes at 88, and
                    // the x parameter is ignored.
                    if (effect == GameField.GROUND_EFFECT_TYPE.STEP_LAND || effect == GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND)
                    {
                        //special effects by frame
                        bool didACreation = false;
                        // A missing frame or missing rectangle list leaves didACreation false, so
                        // the single effect at the x offset below is made instead.
                        Rectangle[] effs = o.CurrentFrame == null ? null : o.CurrentFrame.GetRectangles("FloorEffects");
                        if (effs != null)
                        {
                            foreach (Rectangle r in effs)
                            {
                                int ex = r.CenterX;
                                GameField.Inst.MakeEffectAt(effect, o, o.RoundedX + ex * o.DirectionValue, floory, o.RoundedZ + z, direction);
                                didACreation = true;
                            }
                        }

                        // Returning here stops the default single effect from being added on top
                        // of the per-rectangle ones.
                        if (didACreation)
                            return;
                    }
                }
                GameField.Inst.MakeEffectAt(effect, o, o.RoundedX + x * o.DirectionValue, floory, o.RoundedZ + z, direction);
            });
        }
        /// <summary>
        /// Each call adds the given state types to those the current state may cancel into; an
        /// empty params array passes an empty set.
        /// </summary>
        public static IAction<GameCharacter> ACT_ENABLE_CANCEL_INTO(params string[] aTypes)
        {
            return new AddExtraPermittedTypes(aTypes);
        }
        /// <summary>
        /// Places the animation at explicit offsets, while the overload below takes its position
        /// from the frame's rectangles; aFront true maps to layer argument 0 and false to 1.
        /// </summary>
        public static IAction<GameCharacter> ACT_MAKE_SELF_EFFECT(string aAnim, int aX, int aY, int aZ, bool aForward)
        {
            return new CustomActions.MakeSelfAnimEffect(aAnim, aX, aY, aZ, aForward, false, 0, 1f);
        }
        public static IAction<GameCharacter> ACT_MAKE_SELF_EFFECT(string aAnim, bool aForward, bool aFront = true)
        {
            return new CustomActions.MakeSelfAnimEffectByFrameRect(aAnim, aForward, false, aFront ? 0 : 1);
        }
        public static IAction<GameCharacter> ACT_CREATE_EFFECT_IN_RECTANGLE(string aEffect, bool aSameDirection)
        {
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(o =>
                {
                    // Reads the current frame's "MiscEffects" rectangles and makes one named
                    // effect at each rectangle's center. X is mirrored by facing, Y is offset, and
                    // Z is the character's own. Depth - 1 sets the effect's depth one below the
                    // character's. aSameDirection false makes the effect face the opposite way,
                    // for example DirectionValue 1 gives -1.
                    Rectangle[] rs = o.CurrentFrame.GetRectangles("MiscEffects");
                    foreach (Rectangle r in rs)
                    {
                        int px = r.CenterX;
                        int py = r.CenterY;
                        Code.Effects.MakeEffectsByName(aEffect, o.RoundedX + px * o.DirectionValue, o.RoundedY + py, o.RoundedZ, o.Depth - 1, o.DirectionValue * (aSameDirection ? 1 : -1));
                    }
                });
        }
        public static IAction<GameCharacter> ACT_CREATE_EFFECT_IN_ACTIVE_RECTANGLE(string aEffect, bool aSameDirection)
        {
            return StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(o =>
            {
                // Identical to the method above except that it uses the frame's "ActiveCollisions"
                // rectangles, so effects appear at each active collision area's center.
                Rectangle[] rs = o.CurrentFrame.GetRectangles("ActiveCollisions");
                foreach (Rectangle r in rs)
                {
                    int px = r.CenterX;
                    int py = r.CenterY;
                    Code.Effects.MakeEffectsByName(aEffect, o.RoundedX + px * o.DirectionValue, o.RoundedY + py, o.RoundedZ, o.Depth - 1, o.DirectionValue * (aSameDirection ? 1 : -1));
                }
            });
        }
        /// <summary>
        /// NotifyAction and NotifyHit only carry the given name; what listens to them is decided by
        /// those action types.
        /// </summary>
        public static IAction<GameCharacter> ACT_NOTIFY_ACTION(string aActionName)
        {
            return new CustomActions.NotifyAction(aActionName);
        }
        public static IAction<GameCharacter> ACT_NOTIFY_HIT(string aHitName)
        {
            return new CustomActions.NotifyHit(aHitName);
        }
        /// <summary>
        /// Shared action instances referenced by many states; each is used as a single shared
        /// object, not rebuilt per state.
        /// </summary>
        public static IAction<GameCharacter> ACT_CREATE_CORPSE_AND_DIE;

        public static IAction<GameCharacter> ACT_CRITICAL_HIT;
        public static IAction<GameCharacter> ACT_CHARACTER_KILL;
        
        public static IAction<GameCharacter> ACT_STOP_VEL_X;
        public static IAction<GameCharacter> ACT_STOP_VEL_Y;
        public static IAction<GameCharacter> ACT_STOP_VEL_Z;
        public static IAction<GameCharacter> ACT_STOP_WALK_VEL;
        public static IAction<GameCharacter> ACT_RESTORE_SPEED_SCALE;
        public static IAction<GameCharacter> ACT_RESTORE_GRAVITY;
        
        public static IAction<GameCharacter> ACT_CPU_AUTO_COMBO_ALWAYS;
        public static IAction<GameCharacter> ACT_CPU_AUTO_FACE_ENEMY;
        public static IAction<GameCharacter> ACT_MAKE_RECOVERY_BLINK;

        //CPU
        public static ICondition<GameCharacter> COND_GAMEOVER;
        /// <summary>
        /// CPU checks shared across states, null until assigned, like every field below.
        /// </summary>
        public static ICondition<GameCharacter> COND_CPU_AI_ACTIVE;
        public static ICondition<GameCharacter> COND_CPU_IN_LINE_WITH_ENEMY;
        public static ICondition<GameCharacter> COND_CPU_IN_FRONT_OF_ENEMY;


        # region CONDITIONS
        /// <summary>
        /// Shared condition instances; ACT_SPEECH and its variants depend on COND_HAS_LIFE being
        /// set before they are called.
        /// </summary>
        public static ICondition<GameCharacter> COND_NEVER;
        public static ICondition<GameCharacter> COND_HAS_LIFE;
        public static ICondition<GameCharacter> COND_CAN_JUMP_FREELY;
        public static ICondition<GameCharacter> COND_IN_FRONT_OF_NEAR_CLIFF;
        public static ICondition<GameCharacter> COND_IN_FRONT_OF_MID_CLIFF;
        public static ICondition<GameCharacter> COND_IN_FRONT_OF_FAR_CLIFF;
        public static ICondition<GameCharacter> COND_HUMAN_CAN_JUMP;
        public static ICondition<GameCharacter> COND_HAS_AGGRESSOR;
        public static ICondition<GameCharacter> COND_HAS_WEAPON;
        public static ICondition<GameCharacter> COND_HAS_BINDING_ENEMY;
        public static ICondition<GameCharacter> COND_HAS_NEXT_STATE;
        public static ICondition<GameCharacter> COND_HAS_CPU_TARGET;
        public static ICondition<GameCharacter> COND_BINDING_ENEMY_IS_DEAD;

        //conds for temp flags
        public static ICondition<GameCharacter> COND_HIT_REFRESH_FLAG;

        //conds for flags
        public static ICondition<GameCharacter> COND_REGAIN_CONTROL_FLAG;
        public static ICondition<GameCharacter> COND_PLAY_SOUND_FLAG;
        public static ICondition<GameCharacter> COND_PLAY_VOICE_FLAG;
        public static ICondition<GameCharacter> COND_MAKE_EFFECT_FLAG;
        public static ICondition<GameCharacter> COND_PHYSIC_EVENT;
        public static ICondition<GameCharacter> COND_ALT_FLAG_1;
        public static ICondition<GameCharacter> COND_ALT_FLAG_2;
        public static ICondition<GameCharacter> COND_ALT_FLAG_3;

        /// <summary>
        /// Flag conditions grouped by the flags they test; their logic lives in whatever instance
        /// is assigned to each field.
        /// </summary>
        public static ICondition<GameCharacter> COND_HIT_ALT_FLAG_1;
        public static ICondition<GameCharacter> COND_HIT_ALT_FLAG_2;
        public static ICondition<GameCharacter> COND_HIT_CHANGE_FLAG;
        
        public static ICondition<GameCharacter> COND_FALL_TO_FLOOR;

        public static ICondition<GameCharacter> COND_IS_PERFORM_ANTI_AIR_COMMAND;
        public static ICondition<GameCharacter> COND_IS_PERFORM_THROW_COMMAND_FRONT;
        public static ICondition<GameCharacter> COND_IS_PERFORM_THROW_COMMAND_BACK;
        public static ICondition<GameCharacter> COND_IS_PERFORM_RUN_ATTACK_COMMAND;
        public static ICondition<GameCharacter> COND_IS_PERFORM_RUN_ATTACK_COMMAND_BACK;

        public static ICondition<GameCharacter> COND_IS_PHYSIC_STAND;
        public static ICondition<GameCharacter> COND_IS_OVER_FLOOR;
        public static ICondition<GameCharacter> COND_IS_PHYSIC_AIR;
        public static ICondition<GameCharacter> COND_IS_ATTACK_PERMITTED;

        public static ICondition<GameCharacter> COND_IS_FORWARD_DOUBLE_TAP;
        public static ICondition<GameCharacter> COND_IS_BACKWARDS_DOUBLE_TAP;
        public static ICondition<GameCharacter> COND_IS_UP_DOUBLE_TAP;
        public static ICondition<GameCharacter> COND_IS_DOWN_DOUBLE_TAP;

        public static ICondition<GameCharacter> COND_IS_WAIT_TIMER_ACTIVE;

        /// <summary>
        /// Three random-bool levels for CPU decisions; the probability each one uses is set by the
        /// instance assigned to it.
        /// </summary>
        public static ICondition<GameCharacter> COND_CPU_RANDOM_BOOL_NORMAL;
        public static ICondition<GameCharacter> COND_CPU_RANDOM_BOOL_LOW;
        public static ICondition<GameCharacter> COND_CPU_RANDOM_BOOL_VERY_LOW;

        //conds for animation
        public static ICondition<GameCharacter> COND_ANIM_END;

        //big jumps
        public static ICondition<GameCharacter> COND_BIG_JUMP_INPUT;

        //cpu conds
        public static ICondition<GameCharacter> COND_CAN_CPU_ATTACK;

        /// <summary>
        /// Holds the passive-mode check; its test is decided by the instance assigned here.
        /// </summary>
        public static ICondition<GameCharacter> COND_IS_PASSIVE_MODE;

        //custom physic events
        public static ICondition<GameCharacter> COND_PROJECTILE_STAGE_CONTACT;
        /// <summary>
        /// Contact checks for projectiles and weapons touching the stage, named as custom physic
        /// events.
        /// </summary>
        public static ICondition<GameCharacter> COND_WEAPON_STAGE_CONTACT;
        # endregion

        //singleton
        private static CharacterStateDefinitions mInst;
    }
}
