/*
 * Builds a table of stage entry types (enemy variants, breakable objects and items) and serves
 * them by string key. Initialize runs four definition passes in a fixed order, and each pass
 * starts from a reset template and a chosen group. Inside a pass, SetType picks the character
 * type, the Set and Enable helpers fill the shared template mSample, and AddCurrent copies it into
 * the table under a key built from the group, the type and the variant name. AddCurrent then
 * resets the template but keeps its group and type, so the blocks that follow add more variants of
 * the same type until the next SetType. Get checks an alias map before the table lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using DorteRia;
using static BeatEmUpGame.Data.StageData;
using static BeatEmUpGame.Data.Code.AI;

namespace BeatEmUpGame.Scripts
{
    /// <summary>
    /// All builder methods are private and work on the shared template state, so only Initialize
    /// can fill the table. They mean something only inside the passes Initialize sets up.
    /// </summary>
    public class StageEntriesDefinitions
    {
        /// <summary>
        /// Shared instance; its table stays empty until Initialize is called on it.
        /// </summary>
        public static readonly StageEntriesDefinitions Inst = new StageEntriesDefinitions();

        /// <summary>
        /// Maps an alias key to a key stored in mObjectTypes; Get consults it before the table.
        /// </summary>
        private readonly Dictionary<string, string> mOverridenKeys = new Dictionary<string,string>();
        /// <summary>
        /// Registry filled by AddCurrent; keys look like PUGICAT_FAST or ITEM_SWORD_NORMAL, and
        /// each value is the object returned by mSample.GetCopy() at that moment.
        /// </summary>
        private readonly Dictionary<string, ObjectType> mObjectTypes = new Dictionary<string, ObjectType>();
        /// <summary>
        /// Mutable template that every setter writes into; it is reused for all entries and reset
        /// after each AddCurrent.
        /// </summary>
        private readonly ObjectType mSample = new ObjectType();

        /// <summary>
        /// Group that AddCurrent stamps onto each entry; Initialize sets it before each Define
        /// pass.
        /// </summary>
        private ObjectType.GROUP_TYPE mGroupMode;
        /// <summary>
        /// Gate for SetType. It is set by Initialize's resets and by AddCurrent, and cleared by
        /// SetType and SetPalette, so SetType can only come at the start of an entry.
        /// </summary>
        private bool mReadyToSetType;

        /// <summary>
        /// Gets the object type registered for a key. Overridden keys are resolved first; otherwise the key itself is used.
        /// </summary>
        public ObjectType Get(string key)
        {
            string potentialKey;
            // An alias found in mOverridenKeys replaces the key; otherwise the key is looked up
            // unchanged.
            if (!mOverridenKeys.TryGetValue(key, out potentialKey))
                potentialKey = key;
            // The Dictionary indexer throws KeyNotFoundException when the resolved key was never
            // registered, so callers must pass keys in the form AddCurrent builds, such as
            // "RAT_FAST".
            return mObjectTypes[potentialKey];
        }

        public string[] GetKeys()
        {
            // Returns a snapshot of the keys of every group; the array does not follow later
            // Initialize calls.
            return mObjectTypes.Keys.ToArray();
        }

        /// <summary>
        /// A lazy iterator that reads mObjectTypes only when enumerated. Calling Initialize during
        /// an enumeration would modify the Dictionary, and the enumeration would throw.
        /// </summary>
        public IEnumerable<string> GetKeysByGroup(ObjectType.GROUP_TYPE aGroup)
        {
            foreach (var item in mObjectTypes)
            {
                if (item.Value.Group != aGroup)
                    continue;
                yield return item.Key;
            }
        }

        /// <summary>
        /// Rebuilds the table. Before each Define call, the same three steps reopen SetType, reset
        /// the template and pick the group that AddCurrent will stamp. The passes run in this
        /// order: characters, breakable objects, items, effects, then the alias map.
        /// </summary>
        public void Initialize()
        {
            // Clearing first lets Initialize run again without AddCurrent's Add throwing on keys
            // left from the previous run.
            mObjectTypes.Clear();

            // Each pass starts the same way, so none of them begins from the type or fields of the
            // previous pass's last entry.
            mReadyToSetType = true;
            mSample.ResetValues();
            mGroupMode = ObjectType.GROUP_TYPE.CHARACTER;

            DefineEnemies();

            // Breakable objects get no group prefix in their keys; AddCurrent adds one only for
            // ITEM and EFFECT.
            mReadyToSetType = true;
            mSample.ResetValues();
            mGroupMode = ObjectType.GROUP_TYPE.BREAKABLE_OBJECT;

            DefineBreakableObjects();

            mReadyToSetType = true;
            mSample.ResetValues();
            // The item pass; AddCurrent prefixes these keys with "ITEM_".
            mGroupMode = ObjectType.GROUP_TYPE.ITEM;

            DefineItems();

            mReadyToSetType = true;
            mSample.ResetValues();
            mGroupMode = ObjectType.GROUP_TYPE.EFFECT;

            DefineEffects();

            // Runs after all four passes have registered their entries.
            InitializeOverridenKeys();
        }

        //////////////////////////////////////////////////////////////////////////
        private void OverrideKey(string aKey, string aValue)
        {
            // A later call for the same alias replaces the earlier target, because the indexer
            // overwrites.
            mOverridenKeys[aKey] = aValue;
        }

        /// <summary>
        /// Opens a new character type. It throws unless mReadyToSetType is set, which is true only
        /// at the start of a pass or right after an AddCurrent. Calling SetType after SetPalette
        /// within the same entry therefore fails.
        /// </summary>
        private void SetType(string aType)
        {
            if (!mReadyToSetType)
                throw new Exception("You can't set Type more than once por object.");

            mSample.CharacterType = aType;
            // Only these per-type fields return to defaults here. Life and the other fields are
            // kept, which is why pugicat's SetLife can come before SetType and still apply to the
            // first pugicat entry.
            mSample.Palettes = new string[] { };
            mSample.VoicePack = "";
            mReadyToSetType = false;
            mSample.WalkVelScale = 1;
            mSample.ParryProbability = 0;
            mSample.ParryProbabilityAir = 0;
            mSample.EditorImage = null;

            // The descriptor is looked up as soon as the type is set; SetPalette looks it up again
            // to build its library keys.
            CharacterDescriptors.Inst.GetDesc(mSample.CharacterType);
        }

        /// <summary>
        /// Turns palette suffixes into image library keys using the type's descriptor. Passing null
        /// as the whole array means one default palette. A null or empty element means the plain
        /// library key, and any other element becomes key + "_" + suffix and must exist in
        /// ImageLibraryCollections. With a library key K, SetPalette(null, "c3") yields { K, K_c3 }
        /// and checks only K_c3.
        /// </summary>
        private void SetPalette(params string[] aColorVariation)
        {
            // SetType must have run first. AddCurrent restores CharacterType, so later blocks of
            // the same type pass this check without calling SetType again.
            if (mSample.CharacterType == "")
            {
                throw new Exception("You must set Type before set palette");
            }

            // Closes the SetType gate, so the type cannot change once palette keys have been built
            // from it.
            mReadyToSetType = false;
            var desc = CharacterDescriptors.Inst.GetDesc(mSample.CharacterType);

            // SetPalette(null) binds null to the params array itself, not to an array holding one
            // null element.
            if (aColorVariation == null)
            {
                // Character Default
                mSample.Palettes = new[] { "" };
            }
            else
            {
                // The elements of this array are rewritten in place below, so an array passed
                // directly instead of through params would be changed for the caller.
                mSample.Palettes = aColorVariation;
            }

            for (int i = 0; i < mSample.Palettes.Length; i++)
            {
                // Default palettes are not checked against the library; only suffixed ones are.
                if (string.IsNullOrEmpty(mSample.Palettes[i]))
                    mSample.Palettes[i] = desc.ImageLibraryKey;
                else
                {
                    mSample.Palettes[i] = desc.ImageLibraryKey + "_" + mSample.Palettes[i];

                    if (!BeatEmUpGame.Scripts.ImageLibraryCollections.Inst.Contains(mSample.Palettes[i]))
                        throw new ArgumentException(string.Concat("Invalid Palette [", i, "] \"", aColorVariation, "\", unable to find \"", mSample.Palettes[i], "\" library."));
                }
            }
        }

        private void SetName(params string[] aName)
        {
            // The array is kept as passed, not copied.
            mSample.DisplayNames = aName;
        }

        /// <summary>
        /// Validates the lives for all three difficulties before storing them. Easy must stay above
        /// zero and cannot exceed normal, and hard cannot drop below normal, so the checks reject
        /// aEasyDecrement &gt; 0 and aHardIncrement &lt; 0 but accept zero for both. Example:
        /// SetLife(44, -32, 48) gives easy 12, normal 44 and hard 92; SetLife(40, -40, 0) throws
        /// because easy would be 0.
        /// </summary>
        private void SetLife(int aNormalLife, int aEasyDecrement = 0, int aHardIncrement = 0)
        {
            if ((aNormalLife + aEasyDecrement) <= 0)
            {
                throw new ArgumentException("Easy life decrement takes all normal life!");
            }
            if ((aNormalLife + aEasyDecrement) > aNormalLife)
            {
                throw new ArgumentException("Easy life decrement must be negative or zero!");
            }
            if ((aNormalLife + aHardIncrement) < aNormalLife)
            {
                throw new ArgumentException("Hard life increment must be positive!");
            }

            // The negative decrement itself is stored, not the resulting easy life.
            mSample.LifeDecrementAtEasy = aEasyDecrement;
            mSample.Life = aNormalLife;
            mSample.LifeIncrementAtHard = aHardIncrement;
        }

        /// <summary>
        /// Like the other enemy-only setters, this checks mSample.Group, which this class assigns
        /// only in AddCurrent. The checks therefore see the group restored from the previous entry,
        /// and the first entry of each Define method calls none of these checked setters.
        /// </summary>
        private void SetWalkOscilation(float min, float max, float frequency)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Walk Ease Values is only for Characters.");
            }

            mSample.WalkVelOscilationMin = min;
            mSample.WalkVelOscilationMax = max;
            mSample.WalkVelOscilationFrequency = frequency;
        }

        /// <summary>
        /// Both values go into the template without any range check.
        /// </summary>
        private void SetWalkEaseValues(float fullAccelTime, float distanceToEase)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Walk Ease Values is only for Characters.");
            }

            mSample.WalkVelAccelTime = fullAccelTime;
            mSample.WalkDistanceToEase = distanceToEase;
        }

        /// <summary>
        /// Scale on walk velocity; SetType puts it back to 1 when a new type starts.
        /// </summary>
        private void SetWalkSpeed(float aWalkVelScale)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Walk speed parameter is only for Enemies.");
            }
            mSample.WalkVelScale = aWalkVelScale;
        }

        /// <summary>
        /// Stores both probabilities and turns on each parry flag whose probability is positive. A
        /// zero probability leaves its flag as it was, so a flag set earlier by EnableParry
        /// survives. For thaichick, EnableParry(true, false) followed by SetParryProbability(0.25,
        /// 0) ends with stand parry on and air parry off.
        /// </summary>
        private void SetParryProbability(float aProbability, float aAirProbability)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Parry probability parameter is only for Enemies.");
            }
            mSample.ParryProbability = aProbability;
            mSample.ParryProbabilityAir = aAirProbability;
            if (aProbability > 0)
                mSample.EnableParryStand = true;
            if (aAirProbability > 0)
                mSample.EnableParryAir = true;
        }

        /// <summary>
        /// Stored as given, with no 0 to 1 range check.
        /// </summary>
        private void SetThrowProbability(float aProbabilty)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Throw probability parameter is only for Enemies.");
            }
            mSample.ThrowProbability = aProbabilty;
        }

        /// <summary>
        /// Also sets UseForceGrabEscapeTime, so the time counts as given even when it is 0, as with
        /// Gold Wolf, the fly boss and Attary.
        /// </summary>
        private void SetGrabEscapeTime(float aTime)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Grab Escape Time is only for Enemies.");
            }
            mSample.GrabEscapeTime = aTime;
            mSample.UseForceGrabEscapeTime = true;
        }

        /// <summary>
        /// This class only ever sets this flag to true; it returns to its default only through the
        /// template reset.
        /// </summary>
        private void EnableHardToPunish()
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Hard To Punish is only for Enemies.");
            }
            mSample.HardToPunish = true;
        }

        /// <summary>
        /// One-way flag, as with EnableHardToPunish.
        /// </summary>
        private void EnableSafeRise()
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Safe Rise is only for Enemies.");
            }
            mSample.SafeRise = true;
        }

        /// <summary>
        /// One-way flag, as with EnableHardToPunish.
        /// </summary>
        private void EnableAirRecovery()
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Air Recovery is only for Enemies.");
            }
            mSample.AirRecovery = true;
        }

        /// <summary>
        /// Unlike SetParryProbability, this writes both flags outright, so calling it after
        /// SetParryProbability can switch a flag back off.
        /// </summary>
        private void EnableParry(bool stand = true, bool air = true)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Parry Values are only for Enemies.");
            }
            mSample.EnableParryAir = air;
            mSample.EnableParryStand = stand;
        }

        /// <summary>
        /// Stores an AI name; the string is not checked here.
        /// </summary>
        private void SetAI(string aAI)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("AI is only for Enemies.");
            }
            mSample.AI = aAI;
        }

        /// <summary>
        /// Adds a behavior delegate to the template under the given key; Tracy's boss entry is its
        /// only caller.
        /// </summary>
        private void SetAIBehavior(string key, ActionCode<GameCharacter>.code behavior)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("AI Behavior is only for Enemies.");
            }
            mSample.AIBehaviors.Add(key, behavior);
        }

        /// <summary>
        /// Has no group check, unlike the AI setters around it.
        /// </summary>
        private void SetAIFrequency(float freq, float variation)
        {

            mSample.AIFrequency = freq;
            mSample.AIFrequencyVariation = variation;
        }

        private void SetArmorMode()
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Armor Mode is only for Enemies.");
            }
            // One-way flag, like the other Enable helpers.
            mSample.ArmorMode = true;
        }

        private void SetUnbreakableBody()
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Unbreakable is only for Enemies.");
            }
            // One-way flag, like the other Enable helpers.
            mSample.UnbreakableBody = true;
        }

        private void SetAttackPower(float p)
        {
            if (mSample.Group != ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Unbreakable is only for Enemies.");
            }
            // Stored as a scale; the entries below use values from 0.5 to 1.2.
            mSample.AttackPowerScale = p;
        }

        private void SetForcedFirstState(string aFirstState)
        {
            // This check is the reverse of the others: only non-character groups may set a forced
            // first state. The rolling drum is its only caller.
            if (mSample.Group == ObjectType.GROUP_TYPE.CHARACTER)
            {
                throw new Exception("Forced First State is for Non-Character entries.");
            }
            mSample.ForcedFirstState = aFirstState;
        }

        private void SetVoicePack(string aVoicePack)
        {
            // No group check; SetType sets it back to an empty string when a new type starts.
            mSample.VoicePack = aVoicePack;
        }

        private void SetEditorImage(string aEditorImage)
        {
            // No group check; SetType sets it back to null when a new type starts.
            mSample.EditorImage = aEditorImage;
        }

        /// <summary>
        /// Commits the template as one entry. It stamps the group, stores a copy under the built
        /// key, resets the template and reopens SetType. It then copies the group and type back, so
        /// the next block can add another variant of the same type. Example: type "pugicat" with
        /// name "FAST" gives "PUGICAT_FAST"; in the item pass, "sword" with "NORMAL" gives
        /// "ITEM_SWORD_NORMAL".
        /// </summary>
        private void AddCurrent(string aTypeName)
        {
            mSample.Group = mGroupMode;

            var newObjectType = mSample.GetCopy();
            newObjectType.FixName();

            // Concatenating the enum with a string uses its name, so this yields "ITEM_" or
            // "EFFECT_"; characters and breakable objects get no prefix.
            var childGroup = mGroupMode == ObjectType.GROUP_TYPE.ITEM || mGroupMode == ObjectType.GROUP_TYPE.EFFECT ? mGroupMode + "_" : "";
            // Dictionary.Add throws ArgumentException on a repeated key, so each variant name must
            // be unique within its type and group. This is why fatcat uses NORMAL and NORMAL_ALT,
            // and the minotaur uses ENEMY and ENEMY_ALT.
            mObjectTypes.Add(childGroup + mSample.CharacterType.ToUpperInvariant() + "_" + aTypeName.ToUpperInvariant(), newObjectType);
            mReadyToSetType = true;
            mSample.ResetValues();

            // Set Original Type
            mSample.Group = newObjectType.Group;
            // Taken from the stored copy after the reset, so later blocks see CHARACTER for the
            // group checks and a non-empty type for SetPalette.
            mSample.CharacterType = newObjectType.CharacterType;
        }

        /// <summary>
        /// Defines every character variant. A block without its own SetType falls under the last
        /// type set. Electricat and the cartels therefore become PUGICAT_HARD and PUGICAT_BOSS, and
        /// Biker becomes RAT_HELPER.
        /// </summary>
        private void DefineEnemies()
        {
            // PUGICAT
            SetLife(44, -32, 48);
            // SetLife above runs before SetType. SetType keeps Life, so the first pugicat entry
            // gets 44, with 12 on easy and 92 on hard.
            SetType("pugicat");
            {
                SetName("Pugicat");
                // null selects the type's default palette only.
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            {
                SetName("Tailson");
                SetPalette("c2");
                // Replaces the life that the reset template carried into this block.
                SetLife(28, -24, 12);

                SetWalkSpeed(1.5f);
                SetWalkEaseValues(0.5f, 16);
                SetWalkOscilation(0.5f, 1.5f, 0.45f);
                SetAttackPower(1.1f);

                AddCurrent("FAST");
            }

            // ELECTRICAT
            {
                SetName("Electricat");
                SetPalette("c6", "c5");

                SetLife(126, -12, 48);
                SetWalkSpeed(2);
                EnableHardToPunish();
                EnableSafeRise();
                SetWalkEaseValues(0.5f, 16);

                AddCurrent("HARD");
            }

            // CARTELS
            {
                SetName("Rancho", "Kacho", "Kucho");
                SetPalette("c4", "c3", "c5");

                SetLife(250, -100, 150);
                SetWalkSpeed(1.8f);
                EnableHardToPunish();
                EnableSafeRise();

                SetAttackPower(1.2f);

                AddCurrent("BOSS");
            }
            
            // RAT
            SetType("rat");
            {
                SetName("Rater", "Filcher");
                // The null first element resolves to the plain rat library key; "c3" and "c2" are
                // suffixed and checked.
                SetPalette(null, "c3", "c2");

                SetLife(38, -24, 12);
                SetAttackPower(0.8f);

                AddCurrent("NORMAL");
            }

            {
                SetName("Raider", "Nutrio");
                SetPalette("c4", "c5");

                // Zero for both adjustments passes SetLife's checks and gives the same life on
                // every difficulty.
                SetLife(26, 0, 0);
                SetWalkSpeed(2f);
                SetAttackPower(0.75f);

                SetWalkEaseValues(0.25f, 32);
                SetAI("dummy_attack");

                AddCurrent("FAST");
            }

            {
                SetName("R.Phoenix");
                SetPalette("c7");

                SetLife(220, -200, 300);
                SetWalkSpeed(2);

                SetAI("dummy_attack");

                AddCurrent("BOSS");
            }
            
            // BIKER
            {
                // Still under the rat type, so "c6" must exist as a rat palette library and the
                // key is RAT_HELPER.
                SetName("Biker");
                SetPalette("c6");
                SetLife(16, 0, 0);

                SetWalkSpeed(1.5f);

                AddCurrent("HELPER");
            }

            // PIG
            SetType("sumopig");
            {
                SetName("Mambu", "Olga", "Martha");
                SetPalette(null, "c2", "c3");

                SetLife(38, -24, 16);

                SetAttackPower(0.8f);

                AddCurrent("NORMAL");
            }

            {
                SetName("Nelson", "Elsa");
                SetPalette("c4", "c5");

                SetWalkSpeed(1.5f);
                SetLife(120, -24, 24);
                SetWalkOscilation(0.5f, 1.5f, 0.65f);

                AddCurrent("HARD");
            }

            // NINJA
            SetType("ninjadove");
            {
                SetName("Ryu");
                SetPalette(null);

                SetLife(64, -20, 40);
                SetWalkSpeed(0.75f);

                AddCurrent("NORMAL");
            }

            {
                SetName("Kenden");
                SetPalette("c2");

                SetLife(64, -20, 40);
                SetGrabEscapeTime(0.25f);

                AddCurrent("HARD");
            }

            // LEADGIRL
            SetType("leadgirl");
            {
                SetName("Tiffany", "Vanessa");
                SetPalette("c2", "c4");

                SetLife(80, -20, 20);
                SetAttackPower(0.85f);

                SetVoicePack("2");

                AddCurrent("NORMAL");
            }

            {
                SetName("Raquel", "Jess");
                SetPalette("c3");

                SetLife(60, -10, 10);
                SetWalkSpeed(1.5f);
                SetWalkEaseValues(0.2f, 8);

                SetAttackPower(0.75f);

                SetVoicePack("2");

                AddCurrent("FAST");
            }

            {
                SetName("Tracy");
                SetPalette(null);

                SetLife(250, -100, 150);
                SetWalkSpeed(1.2f);
                SetWalkOscilation(0.5f, 1.5f, 0.65f);
                EnableSafeRise();
                EnableHardToPunish();

                // Behavior resolves through the using static imports at the top of the file.
                SetAIBehavior("_ai_behavior_persistent", Behavior.LeadgirlBoss);

                AddCurrent("BOSS");
            }

            // BISON
            SetType("bison");
            {
                SetName("T-Bison");
                SetPalette(null);

                SetWalkSpeed(4);
                SetWalkEaseValues(0.25f, 64);
                SetWalkOscilation(0.5f, 1, 0.25f);

                SetLife(600, -200, 200);
                // 1 / 60f is about 0.0167; the f makes this float division, where 1 / 60 would be
                // integer 0.
                SetGrabEscapeTime(1 / 60f);
                EnableSafeRise();
                EnableHardToPunish();

                AddCurrent("BOSS");
            }

            {
                SetName("Romero", "Tomillo");
                SetPalette("c2", "c3");

                SetWalkSpeed(3);
                SetWalkEaseValues(0.25f, 64);
                SetWalkOscilation(0.5f, 1, 0.25f);

                SetLife(200, -100, 100);
                SetGrabEscapeTime(0.25f);
                SetAttackPower(0.75f);

                SetUnbreakableBody();

                AddCurrent("NORMAL");
            }

            // DOG
            SetType("judog");
            {
                SetName("Bolo", "Judog");
                SetPalette(null, "c2");

                SetLife(100, -20, 20);
            
                SetWalkSpeed(1f);
                // An air probability of 0 leaves the air parry flag at whatever the template
                // holds.
                SetParryProbability(0.6f, 0);
                SetThrowProbability(0.5f);
                SetAIFrequency(0.25f, 0.5f);

                AddCurrent("NORMAL");
            }

            {
                SetName("Ramwof", "Stai-Long");
                SetPalette("c3", "c4");

                SetLife(120, -20, 20);

                SetWalkSpeed(1.5f);
                SetParryProbability(0.8f, 0);
                SetThrowProbability(0.75f);
                SetAIFrequency(0.15f, 0.45f);

                AddCurrent("MASTER");
            }

            // WOLF
            SetType("wolf");
            {
                SetName("Wolf");
                SetPalette(null);

                SetLife(80, -20, 20);

                SetWalkSpeed(1f);
                SetWalkEaseValues(1f, 64);
                SetWalkOscilation(0.5f, 1.25f, 0.35f);
                SetAttackPower(0.8f);
                SetAIFrequency(0.5f, 0.5f);

                AddCurrent("NORMAL");
            }

            {
                SetName("Firewolf");
                SetPalette("c2");

                SetLife(60, -20, 20);

                SetWalkSpeed(2f);
                SetWalkEaseValues(1f, 64);
                SetWalkOscilation(0.5f, 1.25f, 0.35f);
                SetAttackPower(0.75f);
                SetAI("dummy_attack");

                AddCurrent("FAST");
            }

            {
                SetName("Wolfang");
                SetPalette("c3");

                SetLife(120, -20, 20);
                SetWalkSpeed(1.5f);
                SetWalkEaseValues(1, 64);
                SetWalkOscilation(0.5f, 1.25f, 0.35f);
                SetAI("hard_wolf");

                AddCurrent("HARD");
            }

            {
                SetName("Gold Wolf");
                SetPalette("c4");

                SetLife(550, -150, 160);
                SetWalkSpeed(0.8f);

                SetWalkEaseValues(1, 64);
                SetWalkOscilation(0.5f, 1.25f, 0.35f);

                // A time of 0 still sets UseForceGrabEscapeTime.
                SetGrabEscapeTime(0);
                SetAI("dummy_attack");
                SetArmorMode();

                AddCurrent("GOLD");
            }

            // FLY
            SetType("fly");
            {
                SetName("Fly");
                SetPalette(null);

                SetLife(30, -10, 10);

                SetWalkSpeed(1);
                SetAttackPower(0.9f);
                SetAIFrequency(0.25f, 0.1f);

                AddCurrent("NORMAL");
            }
            
            {
                SetName("Moscon");
                SetPalette("c5");

                SetLife(120, -10, 10);

                SetWalkSpeed(2f);
                EnableAirRecovery();

                SetAttackPower(0.75f);

                AddCurrent("FAST");
            }
            
            {
                SetName("Ringo");
                SetPalette("c4");

                SetLife(160, -10, 10);
            
                SetWalkSpeed(0.9f);
                SetAttackPower(1.1f);
                SetAIFrequency(0.25f, 0.1f);

                AddCurrent("STRONG");
            }

            {
                SetName("Lt.Fleek", "Mr.Flak", "P.Flok");
                SetPalette("c2", "c3", "c4");

                SetLife(300, -100, 100);

                SetWalkSpeed(1.5f);
                EnableAirRecovery();

                SetGrabEscapeTime(0);
                SetAttackPower(1.2f);
                SetAI("fly_boss");

                AddCurrent("BOSS");
            }

            // MONKEY
            SetType("monkey");
            {
                SetName("Monkey");
                SetPalette(null);

                SetLife(80, -20, 40);

                SetWalkSpeed(1f);
                SetWalkEaseValues(0.5f, 16);
                SetWalkOscilation(0.5f, 2, 0.25f);
                SetAIFrequency(0.25f, 0.25f);

                AddCurrent("NORMAL");
            }

            // DOBERMAN
            SetType("doberman");
            {
                SetName("Doberman");
                SetPalette(null);

                SetLife(320, -40, 80);
                SetWalkSpeed(1f);
                SetWalkEaseValues(0.5f, 16);
                SetWalkOscilation(0.5f, 2, 0.25f);

                EnableHardToPunish();
                EnableSafeRise();

                AddCurrent("NORMAL");
            }
            
            {
                SetName("Patovica");
                SetPalette("c2");

                SetLife(120, -40, 80);
                SetWalkSpeed(0.75f);

                SetWalkEaseValues(0.5f, 8);
                SetWalkOscilation(1, 1, 1);
                SetAttackPower(0.75f);
                SetAI("doberman_easy");

                AddCurrent("WEAK");
            }

            // THAI CHICK
            SetType("thaichick");
            {
                SetName("Tsong Doo", "Mitchel", "Sloan", "Tony", "Cuackaw");
                // The two null elements map to the default library, and the two "c2" elements map
                // to the same suffixed key.
                SetPalette(null, "c2", null, "c2");

                SetLife(200, -40, 80);
                SetWalkSpeed(1);
                SetWalkEaseValues(0.5f, 16);
                // EnableParry comes first. In the reverse order it would overwrite the flags that
                // SetParryProbability had just set.
                EnableParry(true, false);
                SetParryProbability(0.25f, 0);

                AddCurrent("NORMAL");
            }

            // CHEETA
            SetType("cheeta");
            {
                SetName("Attary");
                SetPalette(null);

                SetLife(1000, -200, 200);
                SetWalkSpeed(1);
                EnableHardToPunish();
                EnableSafeRise();
                SetGrabEscapeTime(0);
                SetUnbreakableBody();

                AddCurrent("NORMAL");
            }
            
            {
                SetName("Servant");
                SetPalette("c2");

                SetLife(600, -150, 150);
                SetWalkSpeed(0.5f);
                SetGrabEscapeTime(0.25f);
                SetAttackPower(0.75f);
                SetUnbreakableBody();

                AddCurrent("WEAK");
            }

            // TURTLE
            SetType("turtle");
            {
                SetName("Bash", "Blitz", "Granuja");
                SetPalette(null, "c3", "c2");

                SetLife(350, -100, 200);
                SetWalkSpeed(1);
                EnableHardToPunish();
                EnableSafeRise();
                SetGrabEscapeTime(0.25f);
                SetUnbreakableBody();

                AddCurrent("NORMAL");
            }

            // BAT
            SetType("bat");
            {
                SetName("Raven");
                SetPalette(null);

                SetLife(400, -100, 200);
                SetWalkSpeed(1);
                EnableAirRecovery();

                AddCurrent("NORMAL");
            }

            // BRUTE MINOTAUR
            SetType("brute_minotaur");
            {
                SetName("Minotauro");
                SetPalette("c4");

                SetLife(700, -200, 300);
                SetAI("evil_minotaur");
                SetThrowProbability(0.75f);
                SetGrabEscapeTime(0.5f);
                EnableSafeRise();
                SetUnbreakableBody();

                AddCurrent("ENEMY");
            }

            {
                SetName("R.Minotaur");
                SetPalette("c10");

                SetLife(500, -200, 200);
                SetAI("evil_minotaur");
                SetThrowProbability(0.5f);
                SetGrabEscapeTime(0.5f);
                SetWalkSpeed(1.5f);
                EnableSafeRise();
                SetUnbreakableBody();

                // The _ALT name keeps this key apart from BRUTE_MINOTAUR_ENEMY.
                AddCurrent("ENEMY_ALT");
            }

            // FURRY LEADGIRL
            SetType("furry_gal");
            {
                SetName("Diane");
                SetPalette("c6");

                SetLife(500, -100, 300);
                SetThrowProbability(0);

                SetGrabEscapeTime(0);
                EnableSafeRise();
                EnableHardToPunish();
                SetParryProbability(0.125f, 0.125f);

                SetUnbreakableBody();

                AddCurrent("NORMAL");
            }

            {
                SetName("Slave");
                SetPalette("c10");

                SetLife(260, -100, 140);
                SetThrowProbability(0);

                SetGrabEscapeTime(0.5f);

                SetAttackPower(0.75f);
            
                SetVoicePack("2");
                SetAI("dummy_attack_full");

                AddCurrent("ENEMY");
            }


            // NINJA
            SetType("generic_ninja");
            {
                SetName("Ninja");
                SetPalette("c8");

                SetLife(50, -20, 20);

                AddCurrent("NORMAL");
            }
            
            {
                SetName("Y.Ninja");
                SetPalette("c10");

                SetLife(100, -20, 20);
                SetParryProbability(0.75f, 0);
                EnableSafeRise();

                AddCurrent("HARD");
            }

            // GENERALTIGER
            SetType("generaltiger");
            {
                SetName("General Tigar");
                SetPalette(null);

                SetLife(300, -100, 300);
                EnableSafeRise();
                EnableParry(true, true);

                AddCurrent("NORMAL");
            }

            {
                SetName("Private", "Lt.Colonel");
                SetPalette("c2", "c3");

                SetWalkSpeed(0.8f);

                SetLife(120, -20, 20);
                SetAttackPower(0.5f);
                SetVoicePack("2");

                AddCurrent("BASIC");
            }

            // COLONEL
            SetType("colonel");
            {
                SetName("Rasher");
                SetPalette(null);

                SetLife(500, -200, 300);

                EnableHardToPunish();
                EnableSafeRise();

                SetWalkSpeed(1.25f);
                SetWalkEaseValues(0.25f, 16);
                SetWalkOscilation(0.5f, 1.5f, 0.65f);

                SetUnbreakableBody();
                SetAttackPower(0.85f);

                AddCurrent("NORMAL");
            }
            
            {
                SetName("Blades");
                SetPalette("c2");

                SetLife(700, -200, 300);

                EnableHardToPunish();
                EnableSafeRise();

                SetWalkSpeed(1.75f);
                SetWalkEaseValues(0.1f, 8);
                SetWalkOscilation(0.5f, 1.5f, 0.65f);

                SetUnbreakableBody();

                AddCurrent("HARD");
            }

            // FATCAT
            SetType("fatcat");
            {
                SetName("O'Hara");
                SetPalette(null);

                SetLife(700, -200, 200);

                EnableHardToPunish();
                EnableSafeRise();

                SetWalkSpeed(1f);
                SetWalkOscilation(0.5f, 1.5f, 0.5f);

                SetUnbreakableBody();

                AddCurrent("NORMAL");
            }

            {
                SetName("Kato");
                SetPalette("c3");

                SetLife(450, -200, 200);

                EnableHardToPunish();
                EnableSafeRise();

                SetWalkSpeed(1.25f);
                SetWalkOscilation(0.5f, 1.5f, 0.5f);

                SetUnbreakableBody();

                // NORMAL_ALT avoids a second FATCAT_NORMAL key, which Add would reject.
                AddCurrent("NORMAL_ALT");
            }

            {
                SetName("Stegal", "Seaven");
                SetPalette("c2");

                SetLife(300, -100, 100);
                SetWalkSpeed(1.25f);

                SetWalkEaseValues(0.2f, 8);
                SetUnbreakableBody();

                AddCurrent("WEAK");
            }

            // LEADER
            SetType("leader");
            {
                SetName("CH_NAME_LEADER");
                SetPalette(null);

                SetLife(800, -200, 200);
                EnableHardToPunish();
                EnableSafeRise();

                SetWalkSpeed(1.25f);
                SetWalkOscilation(0.5f, 1.5f, 0.5f);
                SetUnbreakableBody();
                SetGrabEscapeTime(0.25f);

                AddCurrent("NORMAL");
            }
        }

        /// <summary>
        /// Breakable entries get no group prefix, e.g. DRUM_NORMAL and DRUM_ROLLING. They use only
        /// setters without the character check, plus SetForcedFirstState, which requires a
        /// non-character group.
        /// </summary>
        private void DefineBreakableObjects()
        {
            SetType("drum");
            {
                SetName("Drum");
                SetPalette(null);
                SetEditorImage("drum_normal");
                AddCurrent("NORMAL");
            }

            {
                SetName("Drum");
                SetPalette(null);
                SetEditorImage("drum_roll");
                // Allowed because the group restored by the previous AddCurrent is
                // BREAKABLE_OBJECT.
                SetForcedFirstState("drum_rolling");
                AddCurrent("ROLLING");
            }

            // Table
            SetType("round_table");
            {
                SetName("Table");
                SetPalette(null);
                SetEditorImage("round_table");
                AddCurrent("NORMAL");
            }

            // Chair
            SetType("chair");
            {
                SetName("Chair");
                SetPalette(null);
                SetEditorImage("chair");
                AddCurrent("NORMAL");
            }

            // SpecialHardware
            SetType("prision_door");
            {
                // SetPalette may come before SetName; only SetType has to come first in an entry.
                SetPalette(null);
                SetName("PRISION DOOR");
                SetEditorImage("prision_door_ref");
                AddCurrent("NORMAL");
            }

            // Cabinet
            SetType("arcade_farm");
            {
                SetPalette(null);
                SetName("CABINET");
                SetEditorImage("arcade_cabinet_base_L_0");
                AddCurrent("NORMAL");
            }
        }

        /// <summary>
        /// Item keys get the ITEM_ prefix, e.g. ITEM_KNIFE_NORMAL. Each item type opens with its
        /// own SetType and has a single NORMAL entry.
        /// </summary>
        private void DefineItems()
        {
            // MELEE
            SetType("sword");
            {
                SetName("Katana");
                SetPalette(null);
                AddCurrent("NORMAL");
            }
            
            SetType("pipe");
            {
                SetName("Pipe");
                SetPalette(null);
                AddCurrent("NORMAL");
            }
            
            // THROWABLE
            SetType("boomerang");
            {
                SetName("Boomerang");
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            SetType("knife");
            {
                SetName("Knife");
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            SetType("ninjastar");
            {
                SetName("Ninja Star");
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            // FOOD
            SetType("food_medium");
            {
                SetName("Apple");
                // Setting the editor image before the palette is fine, since neither call resets
                // the other.
                SetEditorImage("apple");
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            SetType("food_big");
            {
                SetName("Chicken");
                SetEditorImage("chicken");
                SetPalette(null);
                AddCurrent("NORMAL");
            }

            // POWERUPS
            SetType("powerup_hyper");
            {
                SetName("Hyper Orb");
                SetEditorImage("p_00");
                SetPalette(null);
                AddCurrent("NORMAL");
            }
        }

        /// <summary>
        /// Runs with the group set to EFFECT, so any entry added here would get an "EFFECT_" key
        /// prefix.
        /// </summary>
        private void DefineEffects()
        {
        }

        /// <summary>
        /// Called last in Initialize, after all entries exist; OverrideKey calls here would map
        /// alias keys onto registered keys for Get.
        /// </summary>
        private void InitializeOverridenKeys()
        {
        }
    }
}
