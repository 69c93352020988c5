/*
 * Owns the single script context the game shares. InitializeAll builds it, binds native functions
 * and runs the globals script through FuncInclude. The typed getters read variables and, on a
 * miss, store and log the default, and the nested accessor classes let trigger logic read those
 * variables, optionally by character name. Include runs more script files against the same
 * context, and ApplyCheatFile runs an optional cheat script. InitializeAll must run before any
 * getter, and DisposeAll drops the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValneTix;
using IxnoNix.Core;
using ValueType = ValneTix.ValueType;

namespace BeatEmUpGame
{
    /// <summary>
    /// Provides globa variable acessibility from script
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Replaced by each InitializeAll call and set to null by DisposeAll; every getter and
        /// setter dereferences it.
        /// </summary>
        public static GlobalContext GlobalVariables { get; private set; } //holds all global variables, including every function provided by core

        /// <summary>
        /// Returns the stored number when present; otherwise stores aDefaultValue under that name
        /// and appends an assignment line to UnsetVariablesString, so only the first miss of a name
        /// is logged. For example, GetGlobalFloat("speed", 2) while unset appends "speed = 2;" and
        /// later calls find 2 in the context.
        /// </summary>
        public static float GetGlobalFloat(string aValueName, float aDefaultValue)
        {
            IValue val;
            if (GlobalVariables.TryGetValue(aValueName, out val))
            {
                return val.AsNumber;
            }
            else
            {
                UnsetVariablesString += aValueName + " = " + aDefaultValue + ";\n";
                GlobalVariables.SetValue(aValueName, new ValueNumber(aDefaultValue));
                return aDefaultValue;
            }
        }

        public static bool GetGlobalBool(string aValueName, bool aDefaultValue = false)
        {
            IValue val;
            if (GlobalVariables.TryGetValue(aValueName, out val))
            {
                return val.AsBool;
            }
            else
            {
                // The boolean is lowercased, so the logged line reads "flag = false;" rather than
                // "False".
                UnsetVariablesString += aValueName + " = " + aDefaultValue.ToString().ToLowerInvariant() + ";\n";
                GlobalVariables.SetValue(aValueName, new ValueBool(aDefaultValue));
                return aDefaultValue;
            }
        }

        public static string GetGlobalString(string aValueName, string aDefaultValue = "")
        {
            IValue val;
            if (GlobalVariables.TryGetValue(aValueName, out val))
            {
                return val.AsString;
            }
            else
            {
                // String defaults are logged inside double quotes, e.g. title = "Hi";.
                UnsetVariablesString += aValueName + " = \"" + aDefaultValue + "\";\n";
                GlobalVariables.SetValue(aValueName, new ValueString(aDefaultValue));
                return aDefaultValue;
            }
        }

        /// <summary>
        /// The setters create or overwrite a variable without adding anything to
        /// UnsetVariablesString.
        /// </summary>
        public static void SetGlobalString(string aValueName, string aValue)
        {
            GlobalVariables.SetValue(aValueName, new ValueString(aValue));
        }
        public static void SetGlobalBool(string aValueName, bool aValue)
        {
            GlobalVariables.SetValue(aValueName, new ValueBool(aValue));
        }
        public static void SetGlobalNumber(string aValueName, float aValue)
        {
            GlobalVariables.SetValue(aValueName, new ValueNumber(aValue));
        }

        /// <summary>
        /// Runs a named script against the shared context even after $include has been removed from
        /// scripts, since it calls FuncInclude directly.
        /// </summary>
        internal static void Include(string aFile)
        {
            FuncInclude(GlobalVariables, new ValueString(aFile));
            includedFiles.Clear(); // for lang change not fail on errs
        }

        /// <summary>
        /// Gets one assignment line for each variable first read through a getter while unset;
        /// neither InitializeAll nor $reset clears it.
        /// </summary>
        public static string UnsetVariablesString = "";

        /// <summary>
        /// Order matters: $include, the character functions, $str_int, $clone_hit and the math
        /// library are bound before the globals script runs so it can call them; $include is then
        /// removed, and $reset, $clear_all, $snd_list, $snd and $rnd are bound only afterwards.
        /// </summary>
        public static void InitializeAll()
        {
            // Cleared first so a path left by an include that threw earlier does not trip the loop
            // check.
            includedFiles.Clear();

            GlobalVariables = new GlobalContext(null, 65536);
            GlobalVariables.BindFunction("$include", FuncInclude);

            //hardcoded functions for character files
            GlobalVariables.BindFunction("$set_passive_decisions", Data.CommonData.Inst.FuncSetPassiveDecisions);
            GlobalVariables.BindFunction("$set_active_decisions", Data.CommonData.Inst.FuncSetActiveDecisions);
            GlobalVariables.BindFunction("$set_close_reactions", Data.CommonData.Inst.FuncSetCloseReactions);
            GlobalVariables.BindFunction("$set_mid_reactions", Data.CommonData.Inst.FuncSetMidReactions);
            GlobalVariables.BindFunction("$set_far_reactions", Data.CommonData.Inst.FuncSetFarReactions);
            GlobalVariables.BindFunction("$set_side_reactions", Data.CommonData.Inst.FuncSetSideReactions);
            GlobalVariables.BindFunction("$set_danger_reactions", Data.CommonData.Inst.FuncSetDangerReactions);
            GlobalVariables.BindFunction("$set_going_out_reactions", Data.CommonData.Inst.FuncSetGoingOutReactions);
            GlobalVariables.BindFunction("$set_winning_reactions", Data.CommonData.Inst.FuncSetWinningReactions);
            GlobalVariables.BindFunction("$define_combo_challenge", Data.CommonData.Inst.FuncDefineComboChallenge);

            GlobalVariables.BindFunction("$str_int", FuncIntStr);
            GlobalVariables.BindFunction("$clone_hit", CloneHit);

            MathLib.Include(GlobalVariables);

            //for some reasons, this is normally not visible to include, so we do a manual call
            FuncInclude(GlobalVariables, new ValueString("globals"));
            GlobalVariables.ClearVariable("$include"); //from here on, no more includes, everything must be defined in game scripts

            GlobalVariables.BindFunction("$reset", FuncReset);
            GlobalVariables.BindFunction("$clear_all", FuncClearAll);

            GlobalVariables.BindFunction("$snd_list", Data.CommonData.Inst.FuncSndList);

            GlobalVariables.BindFunction("$snd", SndTest, "snd,vol,pitch,delay?");

            GlobalVariables.BindFunction("$rnd", RndBetween);
        }

        //$str_int(num) -> str
        private static IValue FuncIntStr(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // The int cast truncates toward zero: 3.9 gives "3" and -3.9 gives "-3".
            return aContext.CreateValueString(((int)aValues[0].AsNumber).ToString());
        }

        //$rnd(min,max) -> number
        private static IValue RndBetween(GlobalContext aContext, params IValue[] aValues)
        {
            // Both bounds must be numbers, and the value is drawn by Rnd.Inst.GetFloatBetween.
            aContext.ValidateParameters(aValues, ValueType.NUMBER, ValueType.NUMBER);
            return aContext.CreateValueNumber(Rnd.Inst.GetFloatBetween(aValues[0].AsNumber, aValues[1].AsNumber));
        }

        //$snd("file_name",volume?,pitch?, off_time?)
        private static IValue SndTest(GlobalContext aContext, params IValue[] aValues)
        {
            // With no arguments nothing plays. Missing volume and pitch default to 1 and delay to
            // 0, so $snd("hit", 0.5) plays at half volume, normal pitch, with no delay.
            if (aValues.Length < 1) return null;

            var vol = aValues.Length < 2 ? 1 : aValues[1].AsNumber;
            var pitch = aValues.Length < 3 ? 1 : aValues[2].AsNumber;
            var delay = aValues.Length < 4 ? 0 : aValues[3].AsNumber;
            var snd = Data.CommonData.Inst.GetSound(aValues[0].AsString);
            // An unknown sound name is ignored and produces no script error.
            if (snd == null) return null;

            Commands.PlayDelayedSound(delay, snd, vol, pitch);
            return null;
        }

        //"char_hit_2_damage" = "char_hit_1_damage" [...]
        private static IValue CloneHit(GlobalContext aContext, params IValue[] aValues)
        {
            // Both arguments are base names, e.g. $clone_hit("kick", "kick2") builds the prefixes
            // "hitdef_kick_" and "hitdef_kick2_" and copies each listed field from the first to
            // the second.
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);

            string original = "hitdef_" + aValues[0].AsString + "_";
            string copy = "hitdef_" + aValues[1].AsString + "_";

            // Only the fields listed here are cloned; any other hitdef field of the copy keeps its
            // current value or stays unset.
            CopyHitVariable(original, copy, "name");
            CopyHitVariable(original, copy, "affect_time");
            CopyHitVariable(original, copy, "air_push_force");
            CopyHitVariable(original, copy, "air_raise_force");
            CopyHitVariable(original, copy, "connect_sound");
            CopyHitVariable(original, copy, "custom_effect_type");
            CopyHitVariable(original, copy, "damage");
            CopyHitVariable(original, copy, "damage_type");
            CopyHitVariable(original, copy, "displace_type");
            CopyHitVariable(original, copy, "force_direction");
            CopyHitVariable(original, copy, "ground_push_force");
            CopyHitVariable(original, copy, "ground_raise_force");
            CopyHitVariable(original, copy, "pause_time");
            CopyHitVariable(original, copy, "shake_type");
            CopyHitVariable(original, copy, "strike_type");
            CopyHitVariable(original, copy, "can_explode_victims");

            return null;
        }

        private static void CopyHitVariable(string original, string copy, string word)
        {
            // Every base field except can_explode_victims must exist or the clone throws; the
            // hyper variant is always optional. Because the prefix already ends in "_", the hyper
            // name for damage becomes "hitdef_kick__hyperdamage".
            CopyVariable(original + word, copy + word, word != "can_explode_victims");
            CopyVariable(original + "_hyper" + word, copy + "_hyper" + word, false);
        }

        internal static void CopyVariable(string aOriginal, string aNew, bool cantFail)
        {
            IValue var = null;
            // When cantFail is false, a missing source is skipped and the target is left as it
            // was.
            if (!GlobalVariables.TryGetValue(aOriginal, out var))
            {
                if (cantFail)
                    throw new Exception("Unable to found {" + aOriginal + "} variable.");
                return;
            }

            GlobalVariables.SetValue(aNew, var);
        }

        private static IValue FuncClearAll(GlobalContext aContext, params IValue[] aValues)
        {
            // Exposed to scripts as $clear_all; it flushes the shared context, not the calling
            // one.
            GlobalVariables.Flush(false);
            return null;
        }

        private static IValue FuncReset(GlobalContext aContext, params IValue[] aValues)
        {
            // $reset builds a new context, rebinds every function and reruns the globals script,
            // so variables set since are gone unless that script sets them again.
            InitializeAll();
            return null;
        }

        private static IValue FuncInclude(GlobalContext aContext, params IValue[] aValues)
        {
            // Exactly one argument is accepted; it is placed into
            // assets/scripts/<argument>.valnetix and resolved through PathIndexer.
            if (aValues.Length != 1) throw new ArgumentException("Invalid Argument Count");

            string path = PathIndexer.GetPath("assets/scripts/" + aValues[0] + ".valnetix",true);
            

            // A path is listed only while its script runs, so finding it again means the file
            // includes itself directly or through a chain; including the same file twice in
            // sequence is allowed.
            if (includedFiles.Contains(path))
            {
                throw new Exception("include loop detected! by starting at " + aValues[0]);
            }

            includedFiles.Add(path);

            Parser p = new Parser();
            CompiledCode code = p.ParseString(PathIndexer.ReadAllText(path));
            code.CheckErrors();

            code.Run(GlobalVariables);
            // Removed only after a successful run; if parsing or running throws, the path stays
            // listed until includedFiles is cleared.
            includedFiles.Remove(path);
            return null;
        }

        private static readonly List<string> includedFiles = new List<string>();

        public static void DisposeAll()
        {
            // After this, InitializeAll must run again before any getter, setter or accessor is
            // used.
            GlobalVariables = null;
        }

        /// <summary>
        /// Lets trigger conditions read a global float. The character argument is ignored, and each
        /// read goes through GetGlobalFloat, so an unset name gets the default stored on first use.
        /// </summary>
        public class FloatAcess : DorteRia.ITriggerVariable<float>
        {
            private string mValueName;
            private float mDefaultValue;

            public FloatAcess(string aValueName, float aDefaultValue)
            {
                mValueName = aValueName;
                mDefaultValue = aDefaultValue;
            }

            public float GetValue(DorteRia.GameCharacter aObject)
            {
                return Globals.GetGlobalFloat(mValueName, mDefaultValue);
            }
        }

        /// <summary>
        /// Same as FloatAcess, reading a boolean through GetGlobalBool.
        /// </summary>
        public class BoolAcess : DorteRia.ITriggerVariable<bool>
        {
            private string mValueName;
            private bool mDefaultValue;

            public BoolAcess(string aValueName, bool aDefaultValue)
            {
                mValueName = aValueName;
                mDefaultValue = aDefaultValue;
            }

            public bool GetValue(DorteRia.GameCharacter aObject)
            {
                return Globals.GetGlobalBool(mValueName, mDefaultValue);
            }
        }

        /// <summary>
        /// Same as FloatAcess, reading a string through GetGlobalString.
        /// </summary>
        public class StringAcess : DorteRia.ITriggerVariable<string>
        {
            private string mValueName;
            private string mDefaultValue;

            public StringAcess(string aValueName, string aDefaultValue)
            {
                mValueName = aValueName;
                mDefaultValue = aDefaultValue;
            }

            public string GetValue(DorteRia.GameCharacter aObject)
            {
                return Globals.GetGlobalString(mValueName, mDefaultValue);
            }
        }

        /// <summary>
        /// Reads a global whose name depends on the character: in the template "prefix@suffix" the
        /// @ is replaced on each call by the character's name, optionally followed by its bound
        /// weapon, and the lookup goes through aAccessFunction, one of the Globals getters.
        /// </summary>
        public abstract class AccessByCharacterType<T> : DorteRia.ITriggerVariable<T>
        {
            private string mPrefix;
            private string mSuffix;
            private bool mWithWeapon, mWithVoiceAccess;
            protected T mDefaultValue;

            private Func<string, T, T> mAccessFunction;

            public AccessByCharacterType(string aValueName, bool aWithWeaponAccess, bool aWithVoiceAccess, T aDefaultValue, Func<string,T,T> aAccessFunction)
            {
                var exploded = aValueName.Split('@');
                // Exactly one @ is allowed: "a@b@c" splits into three parts and "ab" into one, and
                // both are rejected.
                if (exploded.Length != 2) throw new ArgumentException("bad format at {"+aValueName+"}, it must be in this format {prefix@suffix} (where @ will be replaced by character type name)");

                mPrefix = exploded[0];
                mSuffix = exploded[1];
                mWithWeapon = aWithWeaponAccess;
                mWithVoiceAccess = aWithVoiceAccess;

                mDefaultValue = aDefaultValue;
                mAccessFunction = aAccessFunction;
            }

            public T GetValue(DorteRia.GameCharacter aObject)
            {
                return mAccessFunction(GetStringAccess(aObject), mDefaultValue);
            }

            private string GetStringAccess(DorteRia.GameCharacter aObject)
            {
                // With voice access, a non-empty _voice_access property takes the place of the
                // descriptor name.
                string charType = mWithVoiceAccess ? aObject.GetProperty("_voice_access") : "";
                if (charType == "") charType = aObject.CurrentDescriptor.Name;
                		
                // For template "walk_@_speed" and character "wolf" with no bound weapon, this
                // gives "walk_wolf_with_null_weapon_speed"; with weapon access off it gives
                // "walk_wolf_speed".
                if (mWithWeapon)
                {
                    var weap = aObject.GetBindingCharacter("Weapon");

                    string weapName = weap == null ? "null_weapon" : weap.CurrentDescriptor.Name;

                    return mPrefix + charType + "_with_" + weapName + mSuffix;
                }
                else
                {
                    return mPrefix + charType + mSuffix;
                }

            }

        }

        public class BoolAcessByCharacterType : AccessByCharacterType<bool>, IxnoNix.Framework.Utils.Gameplay.ICondition<DorteRia.GameCharacter>
        {
            /// <summary>
            /// The bool and number variants never use voice access; only StringAcessByCharacterType
            /// passes that flag through.
            /// </summary>
            public BoolAcessByCharacterType(string aValueName, bool aWithWeaponAccess, bool aDefaultValue) : base(aValueName, aWithWeaponAccess, false, aDefaultValue, Globals.GetGlobalBool) { }

            /// <summary>
            /// IsTrue lets the same object serve as a gameplay condition on a character.
            /// </summary>
            public bool IsTrue(DorteRia.GameCharacter aObject)
            {
                return GetValue(aObject);
            }
        }
        public class NumberAcessByCharacterType : AccessByCharacterType<float>
        {
            public NumberAcessByCharacterType(string aValueName, bool aWithWeaponAccess, float aDefaultValue) : base(aValueName, aWithWeaponAccess, false, aDefaultValue, Globals.GetGlobalFloat) { }
        }
        public class StringAcessByCharacterType : AccessByCharacterType<string>
        {
            public StringAcessByCharacterType(string aValueName, bool aWithWeaponAccess, bool aWithVoiceAccess, string aDefaultValue) : base(aValueName, aWithWeaponAccess, aWithVoiceAccess, aDefaultValue, Globals.GetGlobalString) { }
        }

        #region CHEATS

        /// <summary>
        /// Runs cheats.valnetix against the shared context with $add_debug_flag bound only for that
        /// run. Any exception from reading, parsing or running is printed and swallowed, so the
        /// game continues.
        /// </summary>
        internal static void ApplyCheatFile()
        {
            Parser p = new Parser();
            try
            {
                CompiledCode code = p.ParseString(PathIndexer.ReadAllText("cheats.valnetix"));
                code.CheckErrors();
                GlobalVariables.BindFunction("$add_debug_flag", AddDebugFlag);
                code.Run(GlobalVariables);
                GlobalVariables.ClearVariable("$add_debug_flag");
            }
            catch (Exception e)
            {
                Console.WriteLine("Cheat Error: " + e.Message);
            }
        }

        /// <summary>
        /// Accepts any arguments and returns null with no other effect.
        /// </summary>
        private static IValue AddDebugFlag(GlobalContext aContext, params IValue[] aValues)
        {
            return null;
        }

        #endregion

    }
}
