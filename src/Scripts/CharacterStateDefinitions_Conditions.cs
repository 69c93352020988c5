/*
 * Supplies the throw-release action and shorthand condition factories used to compose character
 * states, plus ComposeSimpleState, which maps a state category to its state key and permitted
 * follow-up types. ACT_THROW_ENEMY turns a release-animation choice and velocities into a group of
 * actions that damage, mark and release the held enemy. The condition helpers mostly wrap one
 * framework condition, some of them guarded by a state-key check or by the CPU AI being active.
 */
using System;

using IxnoNix.Framework.Utils.Gameplay;

using DorteRia;
using static DorteRia.Conditions.Animation;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Input;
using static DorteRia.Conditions.Physics;
using static DorteRia.Conditions.Timing;

using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using static DorteRia.Actions.Timing;

using BeatEmUpGame.Data;


namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        /////////////////////////////////////////////////////////////////////////

        public static IAction<GameCharacter> ACT_THROW_ENEMY(int aX, int aY, THROW_RELEASE_ANIM aAnim, ITriggerVariable<float> aDamage, bool aReverseDirection, bool aBehind, bool aHitting, ITriggerVariable<float> aVelX, ITriggerVariable<float> aVelY, ITriggerVariable<float> aVelZ, bool aGroundShakeFlag)
        {
            string animName;
            bool faceup;
            // Each release animation fixes both the animation name and the "_faceup" value; any
            // other enum value throws ArgumentException before anything is built.
            if (aAnim == THROW_RELEASE_ANIM.HEAD_PAIN)
            {
                animName = "dmg_air_high_front";
                faceup = true;
            }
            else if (aAnim == THROW_RELEASE_ANIM.STOMATCH_PAIN)
            {
                animName = "dmg_air_mid_front";
                faceup = false;
            }
            else if (aAnim == THROW_RELEASE_ANIM.SPIN_V)
            {
                animName = "dmg_air_spin";
                faceup = false;
            }
            else if (aAnim == THROW_RELEASE_ANIM.REVERSED)
            {
                animName = "dmg_air_reversed";
                faceup = true;
            }
            else
            {
                throw new ArgumentException("Invalid anim parameter.");
            }

            // _tempList is shared and cleared on every call; the release action keeps the ToArray
            // copy, so the next call can reuse the list.
            _tempList.Clear();
            _tempList.Add(new SetAnim(animName));
            // Horizontal speed is mirrored when reversed, so an aVelX of 3 becomes -3.
            _tempList.Add(ACT_SET_VEL_X(new TriggerVariableNumberMult(aVelX, new TriggerVariableNumber(aReverseDirection ?  -1f: 1f))));
            _tempList.Add(ACT_SET_VEL_Y(aVelY));
            _tempList.Add(ACT_SET_VEL_Z(aVelZ));
            _tempList.Add(ACT_ENABLE_TEMP_FLAG("_rebound"));
            _tempList.Add(new SetFlag("_faceup", faceup));
            
            // aHitting adds a self-hit created by the throw, and aGroundShakeFlag adds the
            // "_ground_shake" temp flag; both join the list handed to the release.
            if (aHitting)
            {
                _tempList.Add(new CustomActions.CreateSelfHitByThrow());
            }
            if (aGroundShakeFlag)
            {
                _tempList.Add(ACT_ENABLE_TEMP_FLAG("_ground_shake"));
            }

            // Damage and the guilty value are listed before the release. The enemy is then
            // released into "damage_air" at offset (aX, aY), with -1 for a throw behind and 1
            // otherwise, facing LEFT when reversed and RIGHT otherwise.
            return ActionGroup(new CustomActions.ApplyDamageToBindingEnemy(aDamage), new CustomActions.SetGuiltyValueToBindingEnemy(), new DorteRia.Actions.Gameplay.ReleaseBindingCharacter("Enemy", "damage_air", aX, aY, aBehind ? -1 : 1, aReverseDirection? FacingDirection.LEFT: FacingDirection.RIGHT, _tempList.ToArray()));
        }

        public static IAction<GameCharacter> ACT_WRITELINE(string aTxt)
        {
            // Prefixes the text with the character Id.
            return ActionCode(delegate(GameCharacter c)
            {
                Console.WriteLine("Id " + c.Id + ": " + aTxt);
            });
        }

        /// <summary>
        /// The _SAFE forms check that the state key exists first, so an absent key makes the whole
        /// condition false.
        /// </summary>
        public static ICondition<GameCharacter> COND_IS_STATE_EQUALS_SAFE(string aStateKey)
        {
            return And(new ContainsStateKey(Str(aStateKey)), new IsStateEquals(aStateKey));
        }

        public static ICondition<GameCharacter> COND_IS_PERMITTED_STATE_SAFE(string aStateKey)
        {
            return And(new ContainsStateKey(Str(aStateKey)), new IsPermittedState(aStateKey));
        }

        public static ICondition<GameCharacter> COND_GLOBAL_BOOL(string aBoolName, bool aBoolDefaultValue)
        {
            return new CustomConditions.IsGlobalBoolTrue(aBoolName, aBoolDefaultValue);
        }

        /// <summary>
        /// The random roll only counts for CPU-controlled characters; with the AI inactive the
        /// condition is false whatever num is.
        /// </summary>
        public static ICondition<GameCharacter> COND_CPU_RANDOM_BOOL(float num)
        {
            return And(COND_CPU_AI_ACTIVE, new CustomConditions.IsRandomBool(Num(num)));
        }

        public static ICondition<GameCharacter> COND_CPU_RANDOM_BOOL(ITriggerVariable<float> num)
        {
            return And(COND_CPU_AI_ACTIVE, new CustomConditions.IsRandomBool(num));
        }

        public static ICondition<GameCharacter> COND_VEL_X_GREATER_THAN(float aValue)
        {
            return new IsVelXGreaterThan(aValue);
        }

        public static ICondition<GameCharacter> COND_VEL_Y_GREATER_THAN(float aValue)
        {
            return new IsVelYGreaterThan(aValue);
        }

        public static ICondition<GameCharacter> COND_IS_FLAG_ENABLED(string aFlag)
        {
            return new IsFlagEnabled(aFlag);
        }

        public static ICondition<GameCharacter> COND_IS_FLAG_DISABLED(string aFlag)
        {
            return Not(new IsFlagEnabled(aFlag));
        }

        public static ICondition<GameCharacter> COND_IS_TEMP_FLAG_ENABLED(string aFlag)
        {
            return new IsTempFlagEnabled(aFlag);
        }

        public static ICondition<GameCharacter> COND_IS_TEMP_FLAG_DISABLED(string aFlag)
        {
            return Not(new IsTempFlagEnabled(aFlag));
        }

        public static ICondition<GameCharacter> COND_IS_STATETIME_GREATER_THAN(float time)
        {
            return COND_IS_STATETIME_GREATER_THAN(Num(time));
        }

        public static ICondition<GameCharacter> COND_IS_STATETIME_GREATER_THAN(ITriggerVariable<float> time)
        {
            return new IsStateTimeGreaterThan(time);
        }

		/// <summary>
		/// Unlike the overloads above, this passes a name and a fallback number to
		/// IsStateTimeGreaterThanValue instead of a trigger variable.
		/// </summary>
		public static ICondition<GameCharacter> COND_IS_STATETIME_GREATER_THAN_NUM(string num, float defaultNum = 0)
		{
			return new IsStateTimeGreaterThanValue(num, defaultNum);
		}

        public static ICondition<GameCharacter> COND_CONTAINS_STATE_KEY(string aStateKey)
        {
            return new ContainsStateKey(Str(aStateKey));
        }

        public static ICondition<GameCharacter> COND_IS_ANIM_NAME_EQUALS(string aAnimName)
        {
            return new IsAnimNameEquals(aAnimName);
        }
        public static ICondition<GameCharacter> COND_ALTITUDE_GREATER_THAN(float altitude)
        {
            return COND_ALTITUDE_GREATER_THAN(Num(altitude));
        }

        public static ICondition<GameCharacter> COND_ALTITUDE_GREATER_THAN(ITriggerVariable<float> altitude)
        {
            return new CustomConditions.IsFloorAltitudeGreaterThan(altitude);
        }

        //-------------

        void ComposeSimpleState(string aName, bool aAirPhysic, STATE_CATEGORY aCategory, bool aCancelable, GameCharacter.StateDef aDef)
        {
            // Stays null when the category adds no permitted types.
            string[] aPermitted = null;
            string key;
            // NORMAL always gets the basic permitted types, ATTACK and GRAB get theirs only when
            // aCancelable, and SPECIAL gets none; an unlisted category uses the "???" key. For
            // example, ATTACK with aCancelable false composes an "attack" state with no permitted
            // types added.
            switch (aCategory)
            {
                case STATE_CATEGORY.NORMAL: key = "action"; aPermitted = Code.PERMITTED_TYPES_FOR_BASIC; break;
                case STATE_CATEGORY.ATTACK: key = "attack"; if (aCancelable) { aPermitted = Code.PERMITTED_TYPES_FOR_ATTACKS; } break;
                case STATE_CATEGORY.SPECIAL: key = "sp_attack"; break;
                case STATE_CATEGORY.GRAB: key = "grab"; if (aCancelable) { aPermitted = Code.PERMITTED_TYPES_FOR_GRAB; } break;
                default: key = "???"; break;
            }

            // Uses air physics when aAirPhysic is set, otherwise standing physics.
            ComposeState(aName, key, aDef, aAirPhysic ? PHYSIC_AIR : PHYSIC_STAND);
            if (aPermitted != null) { AddPermittedTypes(aPermitted); }
        }
    }
}
