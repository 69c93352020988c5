/*
 * Keeps one shared store of game data: sounds with their pitch ranges, particle effect
 * definitions, named AI decision and reaction lists, and combo challenge definitions, filled at
 * startup by script-callable functions and the Add methods and then read through getters. The
 * script functions take a GlobalContext and IValue arguments, check the arguments, write into the
 * instance dictionaries and return null to the script. Background sample and shader dictionaries
 * are built on first read and cached, and the sample one reads the registered effects, so effects
 * must be added before that first read. Static helpers turn an auto-load access string into a
 * stage listener and into background and data names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValneTix;
using ValueType = ValneTix.ValueType;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;

using IxnoNix.Core;

namespace BeatEmUpGame.Data
{
    using ImageLibraryCollections = BeatEmUpGame.Scripts.ImageLibraryCollections;

    class CommonData
    {
        public static List<string> TipListForGameOver = new List<string>();
        public static List<string> TipUsedList = new List<string>();

        /// <summary>
        /// Null until the first read of BackgroundSampleProvider, which fills it once and keeps it
        /// from then on.
        /// </summary>
        Dictionary<string, CollageBackground.IObjectSample> mBackgroundSampleProvider;
        Dictionary<string, Shader> mBackgroundShaderProvider;

        /// <summary>
        /// Builds the cached sample table on first read, with one prefix per source: "bg_" for prop
        /// images, "anim_" for background element animations, "animfx_" for looping effect
        /// animations, "fx_" for looping particle effects, plus a single "CUSTOM_PAINT" entry.
        /// Dictionary.Add throws on a repeated key, so the prefixes keep one source from colliding
        /// with another. Later reads return the same dictionary unchanged, even if more effects are
        /// registered afterwards.
        /// </summary>
        public static Dictionary<string, CollageBackground.IObjectSample> BackgroundSampleProvider
        {
            get
            {
                if (Inst.mBackgroundSampleProvider == null)
                {
                    Inst.mBackgroundSampleProvider = new Dictionary<string, CollageBackground.IObjectSample>();
                    var inst = Inst.mBackgroundSampleProvider;
                    inst.Clear();

                    // Elements
                    ImageLibrary ilibElements = Assets.IMGLIB_BG_PROPS;
                    foreach (var q in ilibElements.GetImages())
                    {
                        // An image with key "crate" in the props library is stored under
                        // "bg_crate"; the sample's Name is used as the dictionary key.
                        var s = new CollageBackground.ImageObjectSample("bg_" + q.Key, q, ilibElements);
                        inst.Add(s.Name, s);
                    }

                    foreach (var q in Assets.ANIMS_BG_ELEMENTS.GetAnims())
                    {
                        var s = new CollageBackground.AnimObjectSample("anim_" + q.Key, q.Value);
                        inst.Add(s.Name, s);
                    }

                    var ilibFX = BeatEmUpGame.Scripts.ImageLibraryCollections.Inst.Get("effects");
                    foreach (var q in BeatEmUpGame.Scripts.AnimLibraryCollections.Inst.Get("effects").GetAnims())
                    {
                        // Only looping animations are added from the effects library; one-shot
                        // effect animations are skipped.
                        if (q.Value.IsLoop)
                        {
                            // OptimizeFrames is called on the animation object taken from the
                            // effects anim library, passing the effects image library, before it
                            // is wrapped in a sample.
                            q.Value.OptimizeFrames("Character", ilibFX);
                            var s = new CollageBackground.AnimObjectSample("animfx_" + q.Key, q.Value);
                            inst.Add(s.Name, s);
                        }
                    }

                    // Effects
                    foreach (var q in Inst.GetAllEffects())
                    {
                        // GetAllEffects walks mEffects as it is at the moment of the first read,
                        // so only effects registered through AddEffect before then can appear
                        // here.
                        if (q.Value.LoopTimes == -1) // Only the loopable effects are allowed
                        {
                            var s = new CollageBackground.ParticleEffectObjectSample("fx_" + q.Key, q.Value);
                            inst.Add(s.Name, s);
                        }
                    }

                    // Added last under a fixed key that takes no prefix and comes from no library.
                    inst.Add("CUSTOM_PAINT", new CollageBackground.CustomPaintSample("CUSTOM_PAINT"));
                }

                return Inst.mBackgroundSampleProvider;
            }
        }

        /// <summary>
        /// Built once on first read and then cached; maps a shader name to a shader asset. The
        /// entry under the empty name holds null, so picking no shader resolves to null rather than
        /// failing the lookup.
        /// </summary>
        public static Dictionary<string, Shader> BackgroundShaderProvider
        {
            get
            {
                if (mInst.mBackgroundShaderProvider == null)
                {
                    mInst.mBackgroundShaderProvider = new Dictionary<string, Shader>();
                    mInst.mBackgroundShaderProvider.Add("", null);
                    mInst.mBackgroundShaderProvider.Add("REPLACE", Assets.SHADER_REPLACE);
                    mInst.mBackgroundShaderProvider.Add("GRAYSCALE", Assets.SHADER_GRAYSCALE);
                    mInst.mBackgroundShaderProvider.Add("COLORIZED", Assets.SHADER_COLORIZED);
                    mInst.mBackgroundShaderProvider.Add("ADDITIVE_TINT", Assets.SHADER_ADDITIVE_TINT);
                    mInst.mBackgroundShaderProvider.Add("TRANSPARENT_DARK", Assets.SHADER_TRANSPARENT_DARK);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BGR", Assets.SHADER_RGB_TO_BGR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BRG", Assets.SHADER_RGB_TO_BRG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GBR", Assets.SHADER_RGB_TO_GBR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GRB", Assets.SHADER_RGB_TO_GRB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RBG", Assets.SHADER_RGB_TO_RBG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RRG", Assets.SHADER_RGB_TO_RRG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RRB", Assets.SHADER_RGB_TO_RRB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GRR", Assets.SHADER_RGB_TO_GRR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BRR", Assets.SHADER_RGB_TO_BRR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RGR", Assets.SHADER_RGB_TO_RGR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RBR", Assets.SHADER_RGB_TO_RBR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GGR", Assets.SHADER_RGB_TO_GGR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GGB", Assets.SHADER_RGB_TO_GGB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RGG", Assets.SHADER_RGB_TO_RGG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BGG", Assets.SHADER_RGB_TO_BGG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GRG", Assets.SHADER_RGB_TO_GRG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GBG", Assets.SHADER_RGB_TO_GBG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BBR", Assets.SHADER_RGB_TO_BBR);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BBG", Assets.SHADER_RGB_TO_BBG);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_RBB", Assets.SHADER_RGB_TO_RBB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_GBB", Assets.SHADER_RGB_TO_GBB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BRB", Assets.SHADER_RGB_TO_BRB);
                    mInst.mBackgroundShaderProvider.Add("RGB_TO_BGB", Assets.SHADER_RGB_TO_BGB);
                }

                return mInst.mBackgroundShaderProvider;
            }
        }

        /// <summary>
        /// Sound keys with the "SND_" or "VOICE_" prefix are listed by GetAllSoundKeys and
        /// GetAllVoiceKeys; keys with any other prefix can still be fetched by GetSound but appear
        /// in neither list.
        /// </summary>
        Dictionary<string, Sound> mSounds = new Dictionary<string, Sound>();
        Dictionary<string, ParticleEffect.Definition> mEffects = new Dictionary<string, ParticleEffect.Definition>();
        /// <summary>
        /// Each AI table maps a name to an ordered array of decisions parsed by
        /// AddDecisionsFromValues and read back through GetDecisionArray.
        /// </summary>
        Dictionary<string, Code.AI.DECISION_TYPE[]> mActiveAiDesicions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mPassiveAiDesicions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiCloseReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiMidReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiFarReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiSideReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiDangerReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiGoingOutReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        Dictionary<string, Code.AI.DECISION_TYPE[]> mAiWinningReactions = new Dictionary<string, Code.AI.DECISION_TYPE[]>();
        /// <summary>
        /// Challenges grouped by character type; one list per type, extended by AddComboChallenge.
        /// </summary>
        Dictionary<string, List<ComboChallengeDefinition>> mComboChallenges = new Dictionary<string, List<ComboChallengeDefinition>>();

        /// <summary>
        /// Per-sound pitch range with minimum in X and maximum in Y; sounds absent here get
        /// Vector2D.One from GetSoundPitchRange.
        /// </summary>
        Dictionary<Sound, Vector2D> mSoundDefaultRanges = new Dictionary<Sound, Vector2D>();
        /// <summary>
        /// Filled by AddSound for keys starting with "VOICE_" and checked by IsVoice.
        /// </summary>
        List<Sound> mVoices = new List<Sound>();

        /// <summary>
        /// Private, so the only instance is the one created by the Inst property.
        /// </summary>
        private CommonData( )
        {
        }

        /// <summary>
        /// Empties the sound and effect tables and the AI tables cleared below so scripts can load
        /// them again.
        /// </summary>
        public void Reset()
        {
            mSounds.Clear();
            mEffects.Clear();
            mActiveAiDesicions.Clear();
            mPassiveAiDesicions.Clear();
            mAiCloseReactions.Clear();
            mAiMidReactions.Clear();
            mAiFarReactions.Clear();
            mAiGoingOutReactions.Clear();
            mAiWinningReactions.Clear();
        }

        /// <summary>
        /// Script function taking two strings, a table key and a comma-separated list of decision
        /// names; a second call with the same key replaces the earlier array.
        /// </summary>
        public IValue FuncSetActiveDecisions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mActiveAiDesicions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        public IValue FuncSetPassiveDecisions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mPassiveAiDesicions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        /// <summary>
        /// The reaction setters share the same two-string form; each writes only its own table,
        /// which the matching Get...ReactionsArray method reads.
        /// </summary>
        internal IValue FuncSetCloseReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiCloseReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetMidReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiMidReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetFarReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiFarReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetSideReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiSideReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetDangerReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiDangerReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetGoingOutReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiGoingOutReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        internal IValue FuncSetWinningReactions(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING, ValueType.STRING);
            AddDecisionsFromValues(mAiWinningReactions, aValues[0].AsString, aValues[1].AsString);
            return null;
        }

        /// <summary>
        /// Splits on commas and parses each piece with Enum.Parse, which is case-sensitive here,
        /// keeping the order given, so a list of three names yields a three-element array. An
        /// unknown or empty name throws before the assignment at the end, so the table keeps its
        /// previous entry for that key.
        /// </summary>
        void AddDecisionsFromValues(Dictionary<string, Code.AI.DECISION_TYPE[]> dictionary, string aKey, string aValues)
        {
            string[] decisionNames = aValues.Split(',');
            Code.AI.DECISION_TYPE[] decisions = new Code.AI.DECISION_TYPE[decisionNames.Length];

            for (int i = 0; i < decisionNames.Length; i++)
            {
                var newDecision = (Code.AI.DECISION_TYPE)Enum.Parse(typeof(Code.AI.DECISION_TYPE), decisionNames[i]);
                decisions[i] = newDecision;
            }

            dictionary[aKey] = decisions;
        }

        /// <summary>
        /// Overwrites any range already stored for the same sound.
        /// </summary>
        public void AddSpecificSoundRange(Sound aSound, float minPitch, float maxPitch)
        {
            mSoundDefaultRanges[aSound] = new Vector2D(minPitch, maxPitch);
        }

        /// <summary>
        /// Returns the stored range, or Vector2D.One when the sound has none.
        /// </summary>
        public Vector2D GetSoundPitchRange(Sound aSound)
        {
            Vector2D range;
            if (!mSoundDefaultRanges.TryGetValue(aSound, out range))
                range = Vector2D.One;
            return range;
        }

        /// <summary>
        /// A repeated key replaces the earlier sound in mSounds; keys starting with "VOICE_" are
        /// also appended to the voice list.
        /// </summary>
        public void AddSound(string aSoundKey, Sound aSound)
        {
            mSounds[aSoundKey] = aSound;
            if (aSoundKey.StartsWith("VOICE_"))
                mVoices.Add(aSound);
        }

        /// <summary>
        /// Lazy iterator over mSounds, yielding only "SND_" keys; adding sounds while it is being
        /// walked makes the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<string> GetAllSoundKeys()
        {
            foreach (var q in mSounds)
            {
                if (q.Key.StartsWith("SND_"))
                    yield return q.Key;
            }
        }

        public IEnumerable<string> GetAllVoiceKeys()
        {
            foreach (var q in mSounds)
            {
                if (q.Key.StartsWith("VOICE_"))
                    yield return q.Key;
            }
        }

        /// <summary>
        /// Returns null on a miss instead of throwing.
        /// </summary>
        public Sound GetSound(string aSoundKey)
        {
            Sound sound = null;
            mSounds.TryGetValue(aSoundKey, out sound);
            return sound;
        }

        /// <summary>
        /// Uses Add, so registering a key twice throws ArgumentException, unlike AddSound, which
        /// overwrites.
        /// </summary>
        public void AddEffect(string aEffectKey, ParticleEffect.Definition aDef)
        {
            mEffects.Add(aEffectKey, aDef);
        }

        /// <summary>
        /// Returns null when the key is unknown.
        /// </summary>
        public ParticleEffect.Definition GetEffect(string aEffectKey)
        {
            ParticleEffect.Definition def = null;
            mEffects.TryGetValue(aEffectKey, out def);
            return def;
        }

        /// <summary>
        /// Returns the dictionary's live key collection, not a copy, so it reflects later
        /// additions.
        /// </summary>
        public IEnumerable<string> GetAllEffectsKeys()
        {
            return mEffects.Keys;
        }

        public IEnumerable<KeyValuePair<string, ParticleEffect.Definition>> GetAllEffects()
        {
            foreach (var q in mEffects)
                yield return q;
        }

        /// <summary>
        /// With the default flag left on, a missing key falls back to the "default" entry; see
        /// GetDecisionArray.
        /// </summary>
        public Code.AI.DECISION_TYPE[] GetPassiveDecisionArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mPassiveAiDesicions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetActiveDecisionArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mActiveAiDesicions, aKey, aUseDefaultIfNotFound);
        }

        #region Reactions

        public Code.AI.DECISION_TYPE[] GetCloseReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiCloseReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetMidReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiMidReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetFarReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiFarReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetSideReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiSideReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetDangerReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiDangerReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetGoingOutReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiGoingOutReactions, aKey, aUseDefaultIfNotFound);
        }

        public Code.AI.DECISION_TYPE[] GetWinningReactionsArray(string aKey, bool aUseDefaultIfNotFound = true)
        {
            return GetDecisionArray(mAiWinningReactions, aKey, aUseDefaultIfNotFound);
        }
        #endregion

        /// <summary>
        /// Shared lookup for every decision and reaction table. When fallback is allowed and the
        /// session is a combo challenge, a non-empty global "forced_ai_access" replaces the
        /// requested key, so every such lookup reads the same entry. On a miss with fallback
        /// allowed it retries once with "default" and fallback off, so the recursion is one level
        /// deep and the forced key is not applied again. Example: key "boss" absent, fallback on:
        /// the "default" array is returned, or null if that is absent too.
        /// </summary>
        Code.AI.DECISION_TYPE[] GetDecisionArray(Dictionary<string, Code.AI.DECISION_TYPE[]> dictionary, string aKey, bool aUseDefaultIfNotFound)
        {
            Code.AI.DECISION_TYPE[] decisions = null;
            if (aUseDefaultIfNotFound && GameSession.Inst.IsComboChallenge)
            {
                string forcedKey = Globals.GetGlobalString("forced_ai_access", "");
                if (forcedKey != "")
                {
                    aKey = forcedKey;
                }
            }

            // TryGetValue leaves decisions null on a miss, which the check below relies on.
            dictionary.TryGetValue(aKey, out decisions);

            if (decisions == null)
            {
                if (aUseDefaultIfNotFound)
                {
                    return GetDecisionArray(dictionary, "default", false);
                }
            }

            return decisions;
        }

        #region Global Data

        /// <summary>
        /// The single instance, created on the first read of Inst.
        /// </summary>
        static CommonData mInst = null;
        public static CommonData Inst
        {
            get
            {
                if(mInst == null)
                {
                    // The assignment stores the new instance and returns it in one step.
                    return mInst = new CommonData();
                }
                return mInst;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no challenge was defined for the character type.
        /// </summary>
        internal List<ComboChallengeDefinition> GetComboChallenges(string aCharacterType)
        {
            List<ComboChallengeDefinition> list = null;
            mComboChallenges.TryGetValue(aCharacterType, out list);
            return list;
        }

        /// <summary>
        /// Creates the list for a character type on its first challenge, then appends, so
        /// challenges keep their definition order.
        /// </summary>
        void AddComboChallenge(ComboChallengeDefinition aChallenge)
        {
            if (!mComboChallenges.ContainsKey(aChallenge.CharacterType))
                mComboChallenges[aChallenge.CharacterType] = new List<ComboChallengeDefinition>();

            mComboChallenges[aChallenge.CharacterType].Add(aChallenge);
        }

        /// <summary>
        /// Script function with four arguments: a comma-separated list of character types, the
        /// dummy AI name, the challenge name, and the moves or action. "challenge_type", "times",
        /// "en", "skin", "weapon" and "grade" are read as named values from the context. One
        /// separate definition is made per character type, so "a,b" adds two challenges with the
        /// same settings.
        /// </summary>
        internal IValue FuncDefineComboChallenge(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateArgumentCount(aValues.Length, 4);

            string[] characterNames = aValues[0].AsString.Split(',');

            for (int i = 0; i < characterNames.Length; i++)
            {
                ComboChallengeDefinition newChallenge = new ComboChallengeDefinition();
                newChallenge.CharacterType = characterNames[i];
                newChallenge.DummyAI = aValues[1].AsString;
                newChallenge.ChallengeName = aValues[2].AsString;
                // Read inside the loop but gives the same value on every pass; any type other than
                // "sequence" or "repeat" throws on the first pass, before any challenge has been
                // added.
                string challengeType = aContext.GetString("challenge_type", "");

                if (challengeType == "sequence")
                {
                    newChallenge.MoveList = aValues[3].AsString.Split(',');
                    // -1 marks a sequence challenge, whose length comes from MoveList instead of a
                    // repeat count.
                    newChallenge.Repetitions = -1;
                }
                else if (challengeType == "repeat")
                {
                    newChallenge.UniqueAction = aValues[3].AsString;
                    // The float is truncated by the int cast, so a "times" of 3.7 gives 3
                    // repetitions; a missing value gives 0.
                    newChallenge.Repetitions = (int)aContext.GetFloat("times", 0);
                }
                else
                {
                    throw new NotImplementedException();
                }
                // Without an "en" value the enemy type is "rat"; skin, weapon and grade default to
                // empty or 0.
                newChallenge.EnemyType = aContext.GetString("en", "rat");
                newChallenge.EnemySkin = aContext.GetString("skin", "");
                newChallenge.Weapon = aContext.GetString("weapon", "");
                newChallenge.Grade = (int)aContext.GetFloat("grade", 0);
                AddComboChallenge(newChallenge);
            }

            return null;
        }

        /// <summary>
        /// Plain data for one combo challenge; a sequence challenge fills MoveList, a repeat
        /// challenge fills UniqueAction and a non-negative Repetitions.
        /// </summary>
        internal class ComboChallengeDefinition
        {
            public string CharacterType { get; set; }
            public string ChallengeName { get; set; }
            public string DummyAI { get; set; }
            public string EnemyType { get; set; }
            public string[] MoveList { get; set; }
            public string UniqueAction { get; set; }
            public int Repetitions { get; set; }
            public string Weapon { get; set; }
            public string EnemySkin { get; set; }
            public int Grade { get; set; }
        }

        #endregion

        /// <summary>
        /// Chooses a new listener on each call. VS game mode is checked first, then any access
        /// string starting with "score_attack", then the exact stage names, then names starting
        /// with "ending"; anything else, including an empty access string, gets a TestListener.
        /// </summary>
        public static StagePlayer.Listener GetCurrentStagePlayerListener()
        {
            if(GameSession.Inst.GameMode == GameSession.GAME_MODE.VS)
            {
                return new Scripts.StageListeners.VsModeListener();
            }

            string autoLoadAccess = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
            if (autoLoadAccess.StartsWith("score_attack"))
            {
                return new Scripts.ModeListeners.ScoreAttackListener();
            }

            switch (autoLoadAccess)
            {
                case "warehouse_on_fire": return new Scripts.StageListeners.FirstStageListener();
                case "warehouse_on_fire_2": return new Scripts.StageListeners.FirstStageSection2Listener();
                case "warehouse_on_fire_3": return new Scripts.StageListeners.FirstStageSection3Listener();
                case "escape_way": return new Scripts.StageListeners.EscapeWayStageListener();
                case "abandoned_city": return new Scripts.StageListeners.RuinedCityListener();
                case "abandoned_city_2": return new Scripts.StageListeners.RuinedCitySection2Listener();
                // The slaughterhouse sections pass 0, 1 and 2, while the arid lands sections below
                // pass 1 and 2.
                case "slaughterhouse": return new Scripts.StageListeners.SlaughterhouseListener(0);
                case "slaughterhouse_2": return new Scripts.StageListeners.SlaughterhouseListener(1);
                case "slaughterhouse_3": return new Scripts.StageListeners.SlaughterhouseListener(2);
                case "arid_lands": return new Scripts.StageListeners.AridLandsStageListener(1);
                case "arid_lands_2": return new Scripts.StageListeners.AridLandsStageListener(2);
                case "arid_lands_cutscene": return new Scripts.StageListeners.AridLandsCutsceneListener();
                case "human_refuge": return new Scripts.StageListeners.HumanRefugeListener(Scripts.StageListeners.HumanRefugeListener.EVENT.NONE);
                case "human_refuge_girl_way": return new Scripts.StageListeners.HumanRefugeSection2Listener(false);
                case "human_refuge_elder_way": return new Scripts.StageListeners.HumanRefugeSection2Listener(true);
                case "human_refuge_elder_way_2": return new Scripts.StageListeners.HumanRefugeListener(Scripts.StageListeners.HumanRefugeListener.EVENT.BIKES);
                case "bikes_test": return new Scripts.StageListeners.TestListener();
                case "truck": return new Scripts.StageListeners.TruckStageListener();
                case "dungeon": return new Scripts.StageListeners.DungeonStageListener();
                case "dungeon_2": return new Scripts.StageListeners.DungeonStageSection2Listener();
                case "mysterious_village": return new Scripts.StageListeners.MysteriousVillageListener(Scripts.StageListeners.MysteriousVillageListener.EVENT.BEFORE_ARRIVING);
                case "mysterious_village_2": return new Scripts.StageListeners.MysteriousVillageListener(Scripts.StageListeners.MysteriousVillageListener.EVENT.ARRIVING);
                case "mysterious_village_3": return new Scripts.StageListeners.MysteriousVillageListener(Scripts.StageListeners.MysteriousVillageListener.EVENT.STAY_NIGHT);
                case "mysterious_village_4": return new Scripts.StageListeners.MysteriousVillageListener(Scripts.StageListeners.MysteriousVillageListener.EVENT.NEXT_DAY);
                case "dark_forest": return new Scripts.StageListeners.DarkForestListener(null);
                case "dark_forest_2": return new Scripts.StageListeners.DarkForestListener("lineal");
                case "dark_forest_swamp": return new Scripts.StageListeners.DarkForestListener("swamp");
                case "dark_forest_rainy": return new Scripts.StageListeners.DarkForestListener("rainy");
                case "cave_entrance": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.ENTRANCE);
                case "cave_interior": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.INTERIOR);
                case "cave_raft": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.RAFT);
                case "cave_interior_2": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.INTERIOR_2);
                case "cave_fast_tunnel": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.FAST_TUNNEL);
                case "cabaret_entrance": return new Scripts.StageListeners.CabaretStageListener(Scripts.StageListeners.CabaretStageListener.Section.ENTRANCE);
                case "cabaret_hall": return new Scripts.StageListeners.CabaretStageListener(Scripts.StageListeners.CabaretStageListener.Section.HALL);
                case "cabaret_room":  return new Scripts.StageListeners.CabaretStageListener(Scripts.StageListeners.CabaretStageListener.Section.ROOM);
                case "cabaret_trap": return new Scripts.StageListeners.CabaretStageListener(Scripts.StageListeners.CabaretStageListener.Section.TRAP);
                case "cabaret_floor_trap": return new Scripts.StageListeners.CaveStageListener(Scripts.StageListeners.CaveStageListener.ZONE.TRAP_START);
                case "beach": return new Scripts.StageListeners.BeachStageListener(Scripts.StageListeners.BeachStageListener.Section.COAST);
                case "beach_2": return new Scripts.StageListeners.BeachStageListener(Scripts.StageListeners.BeachStageListener.Section.COAST_2);
                case "beach_surfing": return new Scripts.StageListeners.BeachStageListener(Scripts.StageListeners.BeachStageListener.Section.SURFING);
                case "death_island_coast": return new Scripts.StageListeners.DeathIslandListener(Scripts.StageListeners.DeathIslandListener.ZONE.COAST);
                case "death_island": return new Scripts.StageListeners.DeathIslandListener(Scripts.StageListeners.DeathIslandListener.ZONE.PATH_STRETCH);
                case "death_island_path": return new Scripts.StageListeners.DeathIslandListener(Scripts.StageListeners.DeathIslandListener.ZONE.PATH);
                case "fortress_entrance": return new Scripts.StageListeners.FortressStageListener(Scripts.StageListeners.FortressStageListener.ZONE.ENTRANCE);
                case "fortress_elevator": return new Scripts.StageListeners.FortressStageListener(Scripts.StageListeners.FortressStageListener.ZONE.ELEVATOR);
                case "fortress_passage": return new Scripts.StageListeners.FortressStageListener(Scripts.StageListeners.FortressStageListener.ZONE.PASSAGE);
                case "fortress_party_room": return new Scripts.StageListeners.FortressStageListener(Scripts.StageListeners.FortressStageListener.ZONE.PARTY_ROOM);
                case "fortress_boss_hall": return new Scripts.StageListeners.FortressStageListener(Scripts.StageListeners.FortressStageListener.ZONE.HALL);
                case "bloody_cage": return new Scripts.StageListeners.PracticeModeListener();
                case "how_to_play": return new Scripts.StageListeners.HowToPlayStageListener();
                case "devur_presentation": return new Scripts.StageListeners.InteractivePresentationStageListener();
                default:
                    // The "ending" prefix is only tested after no exact name matched, and the full
                    // access string is handed to the listener.
                    if(autoLoadAccess.StartsWith("ending"))
                    {
                        return new Scripts.StageListeners.EndingsStageListener(autoLoadAccess);
                    }
                    break;
            }

            return new Scripts.StageListeners.TestListener();
        }

        /// <summary>
        /// Maps an access name to the background to load; names not listed come back unchanged, so
        /// for most stages the access name is the background name. Only the exact name
        /// "score_attack" reads the global stage, with "misc_coast_jungle" as its default. Example:
        /// "mysterious_village_3" gives "village_cabin".
        /// </summary>
        internal static string GetCurrentBackground(string name)
        {
            if (name == "score_attack")
            {
                return Globals.GetGlobalString("score_attack_stage", "misc_coast_jungle");
            }

            switch (name)
            {
                case "human_refuge_girl_way": return "human_refuge_truck_zone";
                case "human_refuge_elder_way": return "human_refuge_truck_zone";
                case "human_refuge_elder_way_2": return "human_refuge";
                case "mysterious_village": return "day_forest";
                case "mysterious_village_2": return "village";
                case "mysterious_village_3": return "village_cabin";
                case "mysterious_village_4": return "village";
                case "dark_forest": return "dark_forest_section";
                case "dark_forest_2": return "dark_forest_section_2";
                case "ending": return "fortress_boss_hall";
            }
            return name;
        }

        /// <summary>
        /// Maps an access name to its data name. Score attack reuses GetCurrentBackground so data
        /// and background point at the same global stage, and "human_refuge_elder_way_2" shares the
        /// "human_refuge" data; every other name is returned as given.
        /// </summary>
        internal static string GetCurrentData(string name)
        {
            if (name == "score_attack")
            {
                return GetCurrentBackground(name);
            }

            switch(name)
            {
                case "human_refuge_elder_way_2": return "human_refuge";
            }

            return name;
        }

        /// <summary>
        /// Script function taking one filter string. It collects every "SND_" key and then every
        /// "VOICE_" key whose name contains the filter, with a case-sensitive match and in
        /// dictionary order. Each match becomes a commented-out line such as //$snd("SND_HIT_1");
        /// and the joined text is sent through App.Inst.CallEvent with a "copy:" prefix.
        /// </summary>
        internal IValue FuncSndList(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.STRING);

            string data = "";
            foreach (var q in this.GetAllSoundKeys())
            {
                if (q.Contains(aValues[0].AsString))
                {
                    data += ("//$snd(\"" + q + "\");\n");
                }
            }

            foreach (var q in this.GetAllVoiceKeys())
            {
                if (q.Contains(aValues[0].AsString))
                {
                    data += ("//$snd(\"" + q + "\");\n");
                }
            }

            App.Inst.CallEvent("copy:" + data);

            return null;
        }

        /// <summary>
        /// Looks the sound object up in the voice list filled by AddSound, so a sound counts as a
        /// voice only if it was added under a "VOICE_" key.
        /// </summary>
        internal bool IsVoice(Sound mSound)
        {
            return mVoices.Contains(mSound);
        }
    }
}
