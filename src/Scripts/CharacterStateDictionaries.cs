/*
 * Builds named tables that map a character's state keys, such as "walk" or "entry:fall", to state
 * names, using the DefineDictionary and Add calls inherited from DictionaryScriptField. OnScript
 * fills the tables in a fixed order: first the shared "human" table, then one table per fighter
 * key, then one per cloned fighter descriptor, and last the tables for items, weapons, breakables,
 * projectiles and effects. Each DefineDictionary call is followed by the Add calls meant for that
 * table. Entries must therefore stay grouped under the call that opens their table.
 */
using System.Collections.Generic;
using IxnoNix.Framework.Utils;
using DorteRia;

namespace BeatEmUpGame.Scripts
{
    /// <summary>
    /// State key to state name tables, one by GameCharacter.Descriptor.StateDictionary.
    /// </summary>
    public class CharacterStateDictionaries : DictionaryScriptField<string, string>
    {
        /// <summary>
        /// Set only by the constructor. Inst builds the instance on first use, while this is still
        /// null.
        /// </summary>
        private static CharacterStateDictionaries mInstance;

        public static CharacterStateDictionaries Inst
        {
            get
            {
                // When no instance exists yet, the new object is returned directly. Its
                // constructor has already stored it in mInstance, so later reads take the second
                // branch and get that same object.
                if (mInstance == null)
                {
                    return new CharacterStateDictionaries();
                }
                return mInstance;
            }
        }

        private CharacterStateDictionaries()
        {
            // Stored before Initialize is called, so any read of Inst during Initialize returns
            // this object rather than constructing a second one.
            mInstance = this;
            Initialize();
        }

        protected override void OnScript()
        {
            // "human" is defined before the fighter tables, because each of them names it as the
            // second argument to DefineDictionary.
            DefineHumanDictionary();

            foreach (string lCharacter in CharacterStateDefinitions.GetFighterKeys())
            {
                DefineFighterDictionary(lCharacter);
            }
            // Runs after the fighter loop, so a clone's table can name an original whose table was
            // defined above.
            foreach (KeyValuePair<string, GameCharacter.Descriptor> lPair in CharacterDescriptors.Inst.GetAll())
            {
                GameCharacter.Descriptor lDesc = lPair.Value;
                // A descriptor counts as a clone when its default "_type" property is "fighter"
                // and its AnimLibraryKey differs from its own Name. Its table is created under its
                // StateDictionary name, with the original's key as the second argument.
                if (lDesc.GetDefaultProperty("_type") == "fighter" && lDesc.AnimLibraryKey != lDesc.Name)
                {
                    // Clones use the states of their original.
                    DefineDictionary(lDesc.StateDictionary, lDesc.AnimLibraryKey);
                }
            }

            DefineObjectDictionaries();
        }

        private void DefineHumanDictionary()
        {
            DefineDictionary("human");
            Add("default", "HUMAN_STAND");
            Add("stand", "HUMAN_STAND");
            Add("persistent_state", "HUMAN_PERSISTENT");
            Add("human_control", "HUMAN_CONTROL");
            Add("cpu_control", "CPU_CONTROL");

            Add("walk", "HUMAN_WALK");
            Add("run", "HUMAN_RUN");
            Add("pre_jump", "HUMAN_PRE_JUMP");
            Add("jump_up", "HUMAN_JUMP_UP");
            Add("jump_forward", "HUMAN_JUMP_FORWARD");
            Add("jump_backwards", "HUMAN_JUMP_BACKWARDS");
            Add("land", "HUMAN_LAND");
            Add("fall", "HUMAN_FALL");
            Add("taking", "HUMAN_TAKING");
            Add("weapon_throw", "HUMAN_WEAPON_THROW");
            Add("parry", "HUMAN_PARRY");
            Add("air_parry", "HUMAN_AIR_PARRY");
            Add("evade_up", "HUMAN_EVADE_UP");
            Add("evade_down", "HUMAN_EVADE_DOWN");
            Add("taunt", "HUMAN_TAUNT");
            Add("afraid", "HUMAN_AFRAID");

            Add("damage_stand", "HUMAN_DAMAGE_STAND");
            Add("damage_air", "HUMAN_DAMAGE_AIR");
            Add("damage_air_rebound", "HUMAN_DAMAGE_AIR_REBOUND");
            Add("damage_air_land", "HUMAN_DAMAGE_AIR_LAND");
            Add("air_recovery", "HUMAN_AIR_RECOVERY");
            Add("rise", "HUMAN_RISE");
            Add("outside_death", "HUMAN_OUTSIDE_DEATH");
            Add("grab_fail", "HUMAN_GRAB_FAIL");
            Add("grab_fail_air", "HUMAN_GRAB_FAIL_AIR");
            Add("grab_escape", "HUMAN_GRAB_ESCAPE");

            // Several keys can share one state name. "mid_attack" and "far_attack" reuse the run
            // and pre-jump states rather than having states of their own.
            Add("mid_attack", "HUMAN_RUN");
            Add("far_attack", "HUMAN_PRE_JUMP");

            // The "entry:" and "end:" keys are kept as distinct keys even where they map to a
            // state used elsewhere; for example, "entry:stand" maps to HUMAN_STAND and
            // "entry:fall" to HUMAN_FALL.
            Add("entry:stand", "HUMAN_STAND");
            Add("entry:fast_walk", "HUMAN_ENTRY_FAST_WALK");
            Add("entry:attacking1", "HUMAN_ENTRY_FAST_WALK");
            Add("entry:attacking2", "HUMAN_ENTRY_FAST_WALK");
            Add("entry:attacking3", "HUMAN_ENTRY_FAST_WALK");
            Add("entry:jump_on", "HUMAN_ENTRY_JUMP_ON");
            Add("entry:jump_from_back", "HUMAN_ENTRY_JUMP_FROM_BACK");
            Add("entry:jump_from_front", "HUMAN_ENTRY_JUMP_FROM_FRONT");
            Add("entry:jump_from_point", "HUMAN_ENTRY_JUMP_FROM_POINT");
            Add("entry:from_back_door", "HUMAN_ENTRY_FROM_BACK_DOOR");
            Add("entry:fall", "HUMAN_FALL");
            Add("entry:wait_near", "HUMAN_ENTRY_WAIT_NEAR");
            Add("entry:wait_screen", "HUMAN_ENTRY_WAIT_SCREEN");

            Add("end:wait_orders", "HUMAN_END_WAIT_ORDERS");
            Add("end:big_jump", "HUMAN_END_BIG_JUMP");
        }

        private void DefineFighterDictionary(string aCharacter)
        {
            // Upper-cased with the invariant culture so the state names don't depend on the
            // system's locale. For the key "bat" this gives "BAT", so "attack" maps to
            // "BAT_ATTACK".
            string lUpName = aCharacter.ToUpperInvariant();

            DefineDictionary(aCharacter, "human");
            // Four attack keys share the one "_ATTACK" state, just as "escape_attack" and
            // "ai_safe_rise" share "_ESCAPE_ATTACK".
            Add("attack", lUpName + "_ATTACK");
            Add("close_attack", lUpName + "_ATTACK");
            Add("free_attack", lUpName + "_ATTACK");
            Add("side_attack", lUpName + "_ATTACK");
            Add("weapon_attack", lUpName + "_WEAPON_ATTACK");
            Add("run_attack", lUpName + "_RUN_ATTACK");
            Add("air_attack", lUpName + "_AIR_ATTACK");
            Add("air_down_attack", lUpName + "_AIR_DOWN_ATTACK");
            Add("anti_air", lUpName + "_ANTI_AIR");
            Add("cpu_antiair", lUpName + "_ANTI_AIR");
            Add("escape_attack", lUpName + "_ESCAPE_ATTACK");
            Add("ai_safe_rise", lUpName + "_ESCAPE_ATTACK");
            Add("air_escape_attack", lUpName + "_AIR_ESCAPE_ATTACK");
            Add("grab", lUpName + "_GRAB");
            Add("grab_jump_throw", lUpName + "_GRAB_THROW");
            // Only keys that CharacterStateDefinitions.IsProtagonist accepts get a "super_combo"
            // entry.
            if (CharacterStateDefinitions.IsProtagonist(aCharacter))
            {
                Add("super_combo", lUpName + "_SUPER_COMBO");
            }
            // Extra entries for the "bat" key alone. Its "entry:custom1" reuses the human fall
            // state instead of a bat state.
            if (aCharacter == "bat")
            {
                Add("entry:custom1", "HUMAN_FALL");
                Add("first_intro", "BAT_FIRST_INTRO");
            }
        }

        private void DefineObjectDictionaries()
        {
            // Object tables don't name "human"; each of them lists its own "default" key.
            DefineDictionary("item");
            Add("default", "ITEM_NORMAL");
            Add("persistent_state", "ITEM_PERSISTENT");

            DefineDictionary("bonus_item");
            Add("default", "BONUS_ITEM_NORMAL");

            DefineDictionary("weapon");
            Add("default", "WEAPON_NORMAL");
            Add("normal", "WEAPON_NORMAL");
            Add("persistent_state", "WEAPON_PERSISTENT");
            Add("released", "WEAPON_RELEASED");
            Add("thrown", "WEAPON_THROWN");

            // "knife", "ninjastar" and "boomerang" each name "weapon" as the second argument and
            // then add a "thrown" entry with their own state name.
            DefineDictionary("knife", "weapon");
            Add("thrown", "WEAPON_THROWN_SPIN");

            DefineDictionary("ninjastar", "weapon");
            Add("thrown", "WEAPON_THROWN_SPIN");

            DefineDictionary("boomerang", "weapon");
            Add("thrown", "BOOMERANG_THROWN");

            DefineDictionary("breakable");
            Add("default", "BREAKABLE_NORMAL");
            Add("broken", "BREAKABLE_BROKEN");
            Add("drum_rolling", "BREAKABLE_DRUM_ROLLING");

            DefineDictionary("back_breakable");
            Add("default", "BACK_BREAKABLE_NORMAL");
            Add("damaged", "BACK_BREAKABLE_DAMAGED");
            Add("broken", "BACK_BREAKABLE_BROKEN");

            DefineDictionary("projectile");
            Add("default", "PROJECTILE_NORMAL");
            Add("bike_floor_release", "PROJECTILE_BIKE_FLOOR_RELEASE");
            Add("bike_air_release", "PROJECTILE_BIKE_AIR_RELEASE");

            DefineDictionary("physic_effect");
            Add("default", "PHYSIC_EFFECT_NORMAL");
        }
    }
}
