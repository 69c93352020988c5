/*
 * Builds each character's grab-throw state on the composer and supplies static factories for
 * trigger variables read from global values, difficulty tiers and random ranges. DefineThrowState
 * registers one state, then appends start actions and triggers; each trigger's conditions and
 * actions follow the trigger call they belong to, so statement order is the script's structure.
 * The start actions and later triggers share the "reversed" and "dont_cut" temp flags. A single
 * instance is kept in mInst, which the private constructor sets before Initialize runs.
 */
using System;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using DorteRia;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Conditions.Animation;
using static DorteRia.Conditions.Gameplay;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        /// <summary>
        /// Shorthand overload: the release fires on the "HitRefresh" animation flag, the damage
        /// flag is null, and both front and back damage are zero.
        /// </summary>
        private void DefineThrowState(string aCharacter, int aLastTargetHit,
            string aGrabForwardAnim, string aGrabBackwardsAnim, string jumpCancel,
            IAction<GameCharacter> aActThrowEnemyForward, IAction<GameCharacter> aActThrowEnemyBackwards,
            params IAction<GameCharacter>[] aStartActions)
        {
            DefineThrowState(aCharacter, aLastTargetHit, aGrabForwardAnim, aGrabBackwardsAnim, jumpCancel,
                "HitRefresh", null, Num(0f), Num(0f),
                aActThrowEnemyForward, aActThrowEnemyBackwards, aStartActions);
        }

        /// <summary>
        /// animFlagToDamage decides when front or back damage hits the held enemy, and
        /// animFlagToRelease decides when the forward or backward throw action fires; a null
        /// jumpCancel leaves out the jump-cancel trigger.
        /// </summary>
        private void DefineThrowState(string aCharacter, int aLastTargetHit, 
            string aGrabForwardAnim, string aGrabBackwardsAnim, string jumpCancel,
            string animFlagToRelease, string animFlagToDamage, ITriggerVariable<float> aFrontDamage, ITriggerVariable<float> aBackDamage,
            IAction<GameCharacter> aActThrowEnemyForward, IAction<GameCharacter> aActThrowEnemyBackwards,
            params IAction<GameCharacter>[] aStartActions
            )
        {
            GameCharacter.StateDef def = GameCharacter.StateDef.Default;
            def.InitialAnimation = aGrabForwardAnim;
            // The state key is the upper-cased character name plus "_GRAB_THROW", so "ogre" gives
            // "OGRE_GRAB_THROW". It runs in the "grab" category with standing physics and opens on
            // the forward animation until the reverse check below swaps it.
            ComposeState(aCharacter.ToUpperInvariant() + "_GRAB_THROW", "grab", def, PHYSIC_STAND);

            // Characters that pass Code.IsInvincibleOnLastHits get the "_inv_against_normals" temp
            // flag for this state.
            AddStartAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(StateScriptField<GameCharacter, GameCharacter.StateDef>.CondCode(Code.
                IsInvincibleOnLastHits), ACT_ENABLE_TEMP_FLAG("_inv_against_normals")));

            AddStartAction(ACT_SPEECH("grab_throw", "", true));
            // The throw is announced only when it was not entered from the same character's _GRAB
            // or _GRAB_ATTACK state; MINOTAUR uses the body-slam label instead of the throw label.
            AddStartAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(
                StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(
                StateScriptField<GameCharacter, GameCharacter.StateDef>.Or(
                new IsPreviousStateName(aCharacter.ToUpperInvariant() + "_GRAB"),
                new IsPreviousStateName(aCharacter.ToUpperInvariant() + "_GRAB_ATTACK"))),
                ACT_NOTIFY_ACTION(aCharacter == "MINOTAUR" ? "Command Body Slam" : "Command Throw")));

            // The throw reverses in three cases: back is held, the CPU random roll passes, or a
            // human who did not come from the grab states last pressed down while
            // "_dummy_force_throw_forward" is off. Reversing turns the character, switches to the
            // backward animation and sets "reversed", which the later triggers read to pick back
            // damage and the backwards throw.
            AddStartAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(
                StateScriptField<GameCharacter, GameCharacter.StateDef>.Or(
                IsDownBack,
                COND_CPU_RANDOM_BOOL_NORMAL,
                StateScriptField<GameCharacter, GameCharacter.StateDef>.And(
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(StateScriptField<GameCharacter, GameCharacter.StateDef>.Or(
                        new IsPreviousStateName(aCharacter.ToUpperInvariant() + "_GRAB"),
                        new IsPreviousStateName(aCharacter.ToUpperInvariant() + "_GRAB_ATTACK"))),
                    IsHumanControlled,
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.CondCode(Code.Utils.IsLastDownDown),
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(COND_IS_FLAG_ENABLED("_dummy_force_throw_forward")))),
                TurnFacing,
                new SetAnim(aGrabBackwardsAnim),
                ACT_ENABLE_TEMP_FLAG("reversed")));

            // Caller-supplied start actions are registered after the built-in ones, so they follow
            // the facing and "reversed" decisions above.
            foreach (IAction<GameCharacter> act in aStartActions)
            {
                AddStartAction(act);
            }
            AddTriggerInfinite();
            // Damage is applied each time animFlagToDamage first turns on, with the amount chosen
            // by the "reversed" flag set at start.
            AddCondition(new IsAnimFlagFirstEnabled(animFlagToDamage, false));
            AddAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIfElse(
                new IsTempFlagEnabled("reversed"), new CustomActions.ApplyDamageToBindingEnemy(aBackDamage), new CustomActions.ApplyDamageToBindingEnemy(aFrontDamage)));
            // The "hit" trigger fires once, on the release flag. It throws the enemy, opens
            // anti_air states and sp_attack types as follow-ups, and sets "dont_cut", so losing
            // the bound enemy after the release does not force the "cut grab" return to stand.
            AddTriggerOnce("hit");
            AddCondition(new IsAnimFlagEnabled(animFlagToRelease));
            AddAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIfElse
                (new IsTempFlagEnabled("reversed"), aActThrowEnemyBackwards, aActThrowEnemyForward));
            AddAction(new AddPermittedStatesByName("anti_air"));
            AddAction(new AddExtraPermittedTypes("sp_attack"));
            AddAction(ACT_ENABLE_TEMP_FLAG("dont_cut"));
            // Until "hit" has fired, the enemy-release logic runs whenever alternate flag 1 holds;
            // the name passed to WasTriggerConsumed must match the trigger name above.
            AddTriggerInfinite();
            AddCondition(StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new WasTriggerConsumed("hit")));
            AddCondition(COND_ALT_FLAG_1);
            AddAction(StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(Code.EnemyReleaseFromGrabLogic));
            // If the held enemy is gone before the throw sets "dont_cut", the state ends early in
            // stand.
            AddTriggerOnce("cut grab");
            AddCondition(StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new IsTempFlagEnabled("dont_cut")));
            AddCondition(StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(COND_HAS_BINDING_ENEMY));
            AddAction(RequestState("stand"));
            AddTriggerOnce("regain control");
            AddCondition(COND_REGAIN_CONTROL_FLAG);
            AddAction(ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES));
            // Without a regain-control flag, the state still ends in stand when the animation
            // finishes.
            AddTriggerOnce("end");
            AddCondition(COND_ANIM_END);
            AddAction(RequestState(Str("stand")));

            // Jump cancel is possible only before "hit", while an enemy is still held, and with
            // alternate flag 1. A human needs the jump button and also triggers a notification; an
            // active CPU cancels only when Code.AI.GetThrowRandom passes.
            if (jumpCancel != null)
            {
                AddTriggerOnce();
                AddCondition(StateScriptField<GameCharacter, GameCharacter.StateDef>.Not(new WasTriggerConsumed("hit")));
                AddCondition(COND_HAS_BINDING_ENEMY);
                AddCondition(StateScriptField<GameCharacter, GameCharacter.StateDef>.Or(COND_CPU_AI_ACTIVE, IsPressedButton("jmp")));
                AddCondition(COND_ALT_FLAG_1);
                AddAction(
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIfElse(IsHumanControlled,
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionGroup(
                        RequestStateLiteral(jumpCancel),
                        ACT_NOTIFY_ACTION(aCharacter == "MINOTAUR" ? "Body Slam Jump Cancel" : "Throw Jump Cancel")),
                    StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionIf(StateScriptField<GameCharacter, GameCharacter.StateDef>.CondCode(Code.AI.GetThrowRandom),
                    RequestStateLiteral(jumpCancel))
                    )
                    );
            }
        }

        /// <summary>
        /// Returns the single instance: the first access constructs it, the constructor stores
        /// itself in mInst, and later accesses reuse it.
        /// </summary>
        public static CharacterStateDefinitions Inst
        {
            get
            {
                if (mInst == null)
                {
                    return new CharacterStateDefinitions();
                }
                else
                {
                    return mInst;
                }
            }
        }

        /// <summary>
        /// mInst is set before Initialize runs, so anything reached from Initialize that reads Inst
        /// gets this instance instead of constructing another one, which would throw.
        /// </summary>
        private CharacterStateDefinitions()
        {
            if (mInst != null)
            {
                throw new Exception("Unable to create more than once");
            }
            mInst = this;
            Initialize();
        }

        /// <summary>
        /// Each Global* factory passes the name and default straight to the matching Globals
        /// accessor.
        /// </summary>
        public static ITriggerVariable<float> GlobalNumber(string aValueName, float aDefaultValue = 0)
        {
            return new Globals.FloatAcess(aValueName, aDefaultValue);
        }

        public static ITriggerVariable<bool> GlobalBool(string aValueName, bool aDefaultValue = false)
        {
            return new Globals.BoolAcess(aValueName, aDefaultValue);
        }

        public static ITriggerVariable<string> GlobalString(string aValueName, string aDefaultValue = "")
        {
            return new Globals.StringAcess(aValueName, aDefaultValue);
        }

        /// <summary>
        /// The ByCharacter and ByCharacterAndWeapon forms build the same accessor type and differ
        /// only in the bool they pass, which is true for the weapon variant.
        /// </summary>
        public static ITriggerVariable<float> GlobalNumberByCharacter(string aValueName, float aDefaultValue = 0)
        {
            return new Globals.NumberAcessByCharacterType(aValueName, false, aDefaultValue);
        }

        public static ITriggerVariable<float> GlobalNumberByCharacterAndWeapon(string aValueName, float aDefaultValue = 0)
        {
            return new Globals.NumberAcessByCharacterType(aValueName, true, aDefaultValue);
        }

        /// <summary>
        /// Unlike its siblings, this factory returns the concrete BoolAcessByCharacterType.
        /// </summary>
        public static Globals.BoolAcessByCharacterType GlobalBoolByCharacter(string aValueName, bool aDefaultValue = false)
        {
            return new Globals.BoolAcessByCharacterType(aValueName, false, aDefaultValue);
        }

        public static ITriggerVariable<bool> GlobalBoolByCharacterAndWeapon(string aValueName, bool aDefaultValue = false)
        {
            return new Globals.BoolAcessByCharacterType(aValueName, true, aDefaultValue);
        }

        public static ITriggerVariable<string> GlobalStringByCharacter(string aValueName, bool aWithVoiceAccess, string aDefaultValue = "")
        {
            return new Globals.StringAcessByCharacterType(aValueName, false, aWithVoiceAccess, aDefaultValue);
        }

        public static ITriggerVariable<string> GlobalStringByCharacterAndWeapon(string aValueName, bool aWithVoiceAccess, string aDefaultValue = "")
        {
            return new Globals.StringAcessByCharacterType(aValueName, true, aWithVoiceAccess, aDefaultValue);
        }

        /// <summary>
        /// Sound names get the "snd_@_" prefix, so Snd("punch") reads "snd_@_punch" per character,
        /// with the voice-access flag false.
        /// </summary>
        public static ITriggerVariable<string> Snd(string aValueName, string aDefaultValue = "")
        {
            return CharacterStateDefinitions.GlobalStringByCharacter("snd_@_" + aValueName, false, aDefaultValue);
        }

        public static ITriggerVariable<string> SndWithWeapon(string aValueName, string aDefaultValue = "")
        {
            return CharacterStateDefinitions.GlobalStringByCharacterAndWeapon("snd_@_" + aValueName, false, aDefaultValue);
        }

        /// <summary>
        /// Voice names add "voice_" after the sound prefix and pass true as the voice-access flag,
        /// so Voice("hurt") reads "snd_@_voice_hurt".
        /// </summary>
        public static ITriggerVariable<string> Voice(string aValueName, string aDefaultValue = "")
        {
            return CharacterStateDefinitions.GlobalStringByCharacter("snd_@_voice_" + aValueName, true, aDefaultValue);
        }

        public static ITriggerVariable<string> VoiceWithWeapon(string aValueName, string aDefaultValue = "")
        {
            return CharacterStateDefinitions.GlobalStringByCharacterAndWeapon("snd_@_voice_" + aValueName, true, aDefaultValue);
        }

        public static ITriggerVariable<float> NumByDifficulty(float easyValue, float normalValue, float hardValue)
        {
            return new NumAccessByDificulty(easyValue, normalValue, hardValue);
        }

        /// <summary>
        /// Constant bounds are wrapped with Num, so both overloads build the same RandomNumAccess.
        /// </summary>
        public static ITriggerVariable<float> RandomNum(float min, float max)
        {
            return new RandomNumAccess(Num(min), Num(max));
        }

        public static ITriggerVariable<float> RandomNum(ITriggerVariable<float> min, ITriggerVariable<float> max)
        {
            return new RandomNumAccess(min, max);
        }
    }
}
