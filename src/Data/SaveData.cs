/*
 * Holds every persistent game setting and all progress in one lazily created object: options,
 * input profiles, shop purchases, costumes, belts, tips, endings and play statistics. It turns
 * them into an XML document and reads them back. Reset puts defaults in place before any load, so
 * the fallback values passed while reading are those defaults. The Set methods store a setting and
 * also push it to the sound, window and UI systems. Shop and unlock methods check coins and
 * requirement lists and raise App events. The "new" lists drive the markers for content the player
 * has not opened yet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Singleton store reached through Inst. Its private constructor means every caller shares the
    /// one instance, and its state lasts until Reset or a load replaces it.
    /// </summary>
    class SaveData
    {
        static int LAST_CONTENT_ID = 170715; // yyMMdd
        static int LAST_GAMEPLAY_ID = 170715; // yyMMdd
        public const int VIRTUAL_PLAYERS = Constants.MAX_PLAYERS;
        static SaveData mInst = null;
        /// <summary>
        /// Built on first access. The constructor runs Reset, so the first read already sees full
        /// default data.
        /// </summary>
        public static SaveData Inst
        {
            get
            {
                if (mInst == null)
                {
                    mInst = new SaveData();
                }
                return mInst;
            }
        }

        public Dictionary<string, InputConfigComponent.Data> InputData
        {
            get
            {
                return mInputData;
            }
        }
        /// <summary>
        /// Input profiles keyed by a device name. Reset seeds a keyboard profile, and ApplyXML
        /// rebuilds the dictionary from the file's InputProfile elements.
        /// </summary>
        private readonly Dictionary<string, InputConfigComponent.Data> mInputData = new Dictionary<string, InputConfigComponent.Data>();
        private readonly Dictionary<string, int> mGameStats = new Dictionary<string, int>();
        /// <summary>
        /// Costume index lists keyed by the ToString of the three character types. Reset creates
        /// all three lists, and the CSV loaders in ApplyXML fill them in place.
        /// </summary>
        private readonly Dictionary<string, List<int>> mOwnedCostumes = new Dictionary<string, List<int>>();
        private readonly Dictionary<string, List<int>> mNewCostumes = new Dictionary<string, List<int>>();
        /// <summary>
        /// One belt per character, keyed like the costume dictionaries. EarnBelt only raises a
        /// belt, by comparing enum order.
        /// </summary>
        private readonly Dictionary<string, Constants.BELT> mBelts = new Dictionary<string, Constants.BELT>();
        /// <summary>
        /// Three best training times per character in milliseconds, one slot per grade. A value of
        /// -1 marks an empty slot.
        /// </summary>
        private readonly Dictionary<string, int[]> mTrainingTimes = new Dictionary<string, int[]>();

        public bool ReadDisclaimer;
        /// <summary>
        /// Requirements already met, in the order they were reached. ApplyInitialValues fires an
        /// event again for each one after a load.
        /// </summary>
        private readonly List<Constants.REQ> mAchieveRequeriments = new List<Constants.REQ>();
        private readonly List<Constants.SHOP_ITEM> mSoldItems = new List<Constants.SHOP_ITEM>();
        private readonly List<Constants.SHOP_ITEM> mNewItems = new List<Constants.SHOP_ITEM>();

        private readonly List<Constants.TIP> mEarnedTips = new List<Constants.TIP>();
        private readonly List<Constants.TIP> mSoldTips = new List<Constants.TIP>();
        private readonly List<Constants.TIP> mNewTips = new List<Constants.TIP>();
        /// <summary>
        /// Ending codes made by RegisterEnding: the ending key followed by letters for the
        /// characters present.
        /// </summary>
        private readonly List<string> mEndings = new List<string>();
        private readonly List<Constants.CHARACTER_TYPE> mSoldCharacters = new List<Constants.CHARACTER_TYPE>();
        private readonly List<Constants.CHARACTER_TYPE> mNewCharacters = new List<Constants.CHARACTER_TYPE>();

        public Constants.DIFFICULTY CurrentDifficulty { get; private set; }
        public Constants.FRIENDLY_HIT_MODE CurrentFriendlyHitMode;
        public Constants.SPEED CurrentSpeed { get; private set; }
        public Constants.EXTRA_HUD_MODE CurrentExtraHudMode { get; private set; }
        public int Coins { get; private set; }
        /// <summary>
        /// Defeat count per enemy type, keyed by the upper-cased type name that NotifyEnemyDead
        /// produces.
        /// </summary>
        private readonly Dictionary<string, int> mEnemyDefeatCount = new Dictionary<string, int>();
        private readonly Dictionary<string, int> mScoreAttackScores = new Dictionary<string, int>();
        private readonly Dictionary<string, int> mTimeAttackTimes = new Dictionary<string, int>();
        /// <summary>
        /// Best times under caller-chosen keys, stored as the integer that Commands.GetMilliseconds
        /// returns.
        /// </summary>
        private readonly Dictionary<string, int> mBestTimes = new Dictionary<string, int>();

        /// <summary>
        /// Number of tips already unlocked by play time. It is the input to GetNextTipTime.
        /// </summary>
        public uint EarnedTipsByTime;
        /// <summary>
        /// Threshold in seconds of PlayingTime. Once PlayingTime goes past it, the next time-based
        /// tip unlocks.
        /// </summary>
        public uint NextTipTime;
        public uint TotalTime;
        public uint PlayingTime;
        public uint CutsceneTime;
        public uint StartCount;
        public uint ArcadeModePlayCount;
        public uint GameOverCount;
        public uint DefeatedCount;
        public uint WinGameCount;
        public uint UsedContinues;
        public uint GalSelectedCount;
        public uint MinotaurSelectedCount;
        public uint MasterSelectedCount;
        public int TotalEarnedCoins;
        public int TotalSpendCoins;
        public int TotalGalleryTime;
        public string CurrentLang;

        // Constructor
        private SaveData() {
            // Reset works on fields that already hold their initializers. It also calls the volume
            // setters, which only touch StagePlayer when its instance exists.
            Reset();
        }

        /// <summary>
        /// Puts every field back to its default. LoadFromString and ApplyXML call this first, so
        /// missing attributes fall back to these values. Clear is followed by Add for the
        /// per-character dictionaries so their keys exist again. Later code indexes them directly
        /// and would throw without those keys.
        /// </summary>
        public void Reset() {
            mInputData.Clear();
            mGameStats.Clear();
            mOwnedCostumes.Clear();
            mOwnedCostumes.Add(Constants.CHARACTER_TYPE.GAL.ToString(), new List<int>());
            mOwnedCostumes.Add(Constants.CHARACTER_TYPE.MINOTAUR.ToString(), new List<int>());
            mOwnedCostumes.Add(Constants.CHARACTER_TYPE.MASTER.ToString(), new List<int>());
            mNewCostumes.Clear();
            mNewCostumes.Add(Constants.CHARACTER_TYPE.GAL.ToString(), new List<int>());
            mNewCostumes.Add(Constants.CHARACTER_TYPE.MINOTAUR.ToString(), new List<int>());
            mNewCostumes.Add(Constants.CHARACTER_TYPE.MASTER.ToString(), new List<int>());
            mBelts.Clear();
            mBelts.Add(Constants.CHARACTER_TYPE.GAL.ToString(), Constants.BELT.WHITE);
            mBelts.Add(Constants.CHARACTER_TYPE.MINOTAUR.ToString(), Constants.BELT.WHITE);
            mBelts.Add(Constants.CHARACTER_TYPE.MASTER.ToString(), Constants.BELT.WHITE);
            mTrainingTimes.Clear();
            // Three -1 entries per character, one per training grade, matching the size that
            // TryGetAttributeCsvInt reads back.
            mTrainingTimes.Add(Constants.CHARACTER_TYPE.GAL.ToString(), new int[] { -1, -1, -1 });
            mTrainingTimes.Add(Constants.CHARACTER_TYPE.MINOTAUR.ToString(), new int[] { -1, -1, -1 });
            mTrainingTimes.Add(Constants.CHARACTER_TYPE.MASTER.ToString(), new int[] { -1, -1, -1 });
            ReadDisclaimer = false;
            mAchieveRequeriments.Clear();
            mSoldItems.Clear();
            mNewItems.Clear();
            mEarnedTips.Clear();
            mSoldTips.Clear();
            mNewTips.Clear();
            mEndings.Clear();
            mSoldCharacters.Clear();
            mNewCharacters.Clear();
            mEnemyDefeatCount.Clear();
            CurrentDifficulty = Constants.DIFFICULTY.NORMAL;
            CurrentFriendlyHitMode = Constants.FRIENDLY_HIT_MODE.DISABLED;
            CurrentSpeed = Constants.SPEED.SPEED_NORMAL;
            // Writes the property directly rather than calling SetVideoMode, so no window event
            // fires during a reset.
            CurrentVideoMode = Constants.VIDEO_MODE_DEFAULT;

            // Video
            SetVideoEffect("POST_EFFECT_CRT_TV_OLD");
            SetScanlinesMode("SCANLINES_SLIGHT");
            SetHDRMode("HDR_LOW");
            SetColorMode("COLOR_NORMAL");

            // Sound
            SetMasterVolume(Program.LOW_VOLUME_PLEASE ? 0 : 5);
            SetSfxVolume("SFX_NORMAL");
            SetVoiceVolume("VOICE_NORMAL");
            SetBgmVolume(Program.INITIAL_MUTE_MUSIC ? "BGM_MUTED" : "BGM_NORMAL");

            Coins = Program.INITIAL_COINS;
            if (Program.SPANISH_BY_DEFAULT)
            {
                CurrentLang = "spa";
            }
            else
            {
                CurrentLang = "eng";
            }
            
            // Put a default profile for keyboard
            mInputData.Add(
                InputConfigComponent.ProfileInputDevices.KEYBOARD_1.ToString(),
                InputConfigComponent.Data.CreateKeyboard());
            mScoreAttackScores.Clear();
            mTimeAttackTimes.Clear();
            mBestTimes.Clear();
            // EarnedTipsByTime must be zeroed before NextTipTime is computed from it. With zero
            // tips earned, GetNextTipTime returns 900 seconds.
            EarnedTipsByTime = 0;
            NextTipTime = GetNextTipTime();
            TotalTime = 0;
            PlayingTime = 0;
            CutsceneTime = 0;
            StartCount = 1;  // counts this start
            ArcadeModePlayCount = 0;
            GameOverCount = 0;
            WinGameCount = 0;
            DefeatedCount = 0;
            UsedContinues = 0;
            GalSelectedCount = 0;
            MinotaurSelectedCount = 0;
            MasterSelectedCount = 0;
            TotalEarnedCoins = 0;
            TotalSpendCoins = 0;
            TotalGalleryTime = 0;
        }

        /// <summary>
        /// Pushes the loaded settings out to the game systems; it is meant to run after a load.
        /// SetScanlinesMode and SetHDRMode are not called, but SetVideoEffect runs
        /// UpdateVideoAttributes, which reads all four video fields. Last, it fires an App event
        /// for every stored requirement so listeners catch up with saved progress.
        /// </summary>
        public void ApplyInitialValues() {
            // The Program flags override whatever volume the save held, before the setters below
            // run.
            if (Program.LOW_VOLUME_PLEASE)
                CurrentMasterVolume = 0;
            
            
            if (Program.INITIAL_MUTE_MUSIC)
                CurrentBgmVolume = "BGM_MUTED";
            SetVideoMode(CurrentVideoMode);
            SetVideoEffect(CurrentVideoEffect);
            SetColorMode(CurrentColorMode);
            SetMasterVolume(CurrentMasterVolume);
            SetBgmVolume(CurrentBgmVolume);
            SetSfxVolume(CurrentSfxVolume);
            SetVoiceVolume(CurrentVoiceVolume);
            SetDifficulty(CurrentDifficulty);
            SetSpeed(CurrentSpeed);
            // The saved language code goes to the text manager. TrySelectLanguage decides what
            // happens when the code is not known.
            LocalizableTextManager.Inst.TrySelectLanguage(CurrentLang);
            Commands.AchievementControl.RefreshScoreRank();
            Commands.AchievementControl.RefreshItemSold();
            Commands.AchievementControl.RefreshCharacterSold();
            foreach (var req in mAchieveRequeriments) {
                App.Inst.CallEvent(req);
            }
        }

        /// <summary>
        /// Builds a document with one SaveData root. Almost all state is written as attributes, and
        /// each input profile becomes a child element. List fields use Commands.GetCsv.
        /// Dictionaries are flattened to alternating key and value. The attribute names here must
        /// match the names ApplyXML reads.
        /// </summary>
        public XmlDocument CreateXML() {
            var xdoc = new XmlDocument();
            var data = xdoc.CreateElement("SaveData");
            data.SetAttribute("last_content_id", LAST_CONTENT_ID.ToString());
            data.SetAttribute("last_gameplay_id", LAST_GAMEPLAY_ID.ToString());
            data.SetAttribute("read_disclaimer", this.ReadDisclaimer.ToString());
            data.SetAttribute("difficulty", CurrentDifficulty.ToString());
            data.SetAttribute("friendly_hit_mode", CurrentFriendlyHitMode.ToString());

            data.SetAttribute("game_speed", CurrentSpeed.ToString());
            data.SetAttribute("extra_hud_mode", CurrentExtraHudMode.ToString());
            data.SetAttribute("master_volume", CurrentMasterVolume.ToString());
            data.SetAttribute("sfx_volume", CurrentSfxVolume.ToString());
            data.SetAttribute("voice_gain", CurrentVoiceVolume.ToString());
            data.SetAttribute("bgm_volume", CurrentBgmVolume.ToString());
            // The four video fields are strings and go out as they are. The volume strings use
            // ToString, which changes nothing.
            data.SetAttribute("video_mode", CurrentVideoMode);
            data.SetAttribute("video_effect", CurrentVideoEffect);
            data.SetAttribute("scanlines_mode", CurrentScanlinesMode);
            data.SetAttribute("color_mode", CurrentColorMode);
            data.SetAttribute("hdr_level", CurrentHDRMode);
            data.SetAttribute("coins", Coins.ToString());
            data.SetAttribute("language", CurrentLang);
            foreach (var inputProfile in mInputData)
            {
                // Each profile builds its own element under the device key. ApplyXML later looks
                // for InputProfile children that carry a device attribute.
                data.AppendChild(inputProfile.Value.CreateXMLElement(inputProfile.Key, xdoc));
            }
            data.SetAttribute("requeriments", Commands.GetCsv(mAchieveRequeriments));
            // Indexing with the three character keys relies on Reset having created them. A
            // missing key would throw here.
            data.SetAttribute("gal_belt", mBelts[Constants.CHARACTER_TYPE.GAL.ToString()].ToString());
            data.SetAttribute("minotaur_belt", mBelts[Constants.CHARACTER_TYPE.MINOTAUR.ToString()].ToString());
            data.SetAttribute("master_belt", mBelts[Constants.CHARACTER_TYPE.MASTER.ToString()].ToString());
            data.SetAttribute("gal_training_time", Commands.GetCsv(mTrainingTimes[Constants.CHARACTER_TYPE.GAL.ToString()]));
            data.SetAttribute("minotaur_training_time", Commands.GetCsv(mTrainingTimes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()]));
            data.SetAttribute("master_training_time", Commands.GetCsv(mTrainingTimes[Constants.CHARACTER_TYPE.MASTER.ToString()]));
            data.SetAttribute("owned_characters", Commands.GetCsv(mSoldCharacters));
            data.SetAttribute("new_characters", Commands.GetCsv(mNewCharacters));
            data.SetAttribute("owned_shop_items", Commands.GetCsv(mSoldItems));
            data.SetAttribute("new_shop_items", Commands.GetCsv(mNewItems));
            data.SetAttribute("owned_costumes_gal", Commands.GetCsv(mOwnedCostumes[Constants.CHARACTER_TYPE.GAL.ToString()]));
            data.SetAttribute("new_costumes_gal", Commands.GetCsv(mNewCostumes[Constants.CHARACTER_TYPE.GAL.ToString()]));
            data.SetAttribute("owned_costumes_minotaur", Commands.GetCsv(mOwnedCostumes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()]));
            data.SetAttribute("new_costumes_minotaur", Commands.GetCsv(mNewCostumes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()]));
            data.SetAttribute("owned_costumes_master", Commands.GetCsv(mOwnedCostumes[Constants.CHARACTER_TYPE.MASTER.ToString()]));
            data.SetAttribute("new_costumes_master", Commands.GetCsv(mNewCostumes[Constants.CHARACTER_TYPE.MASTER.ToString()]));
            data.SetAttribute("earned_tips_by_time", EarnedTipsByTime.ToString());
            data.SetAttribute("earned_tips", Commands.GetCsv(mEarnedTips));
            data.SetAttribute("new_tips", Commands.GetCsv(mNewTips));
            data.SetAttribute("endings", Commands.GetCsv(mEndings));
            {
                var str = "";
                foreach (var p in mEnemyDefeatCount) {
                    if (str.Length > 0)
                        str += ",";
                    str += (string)(p.Key + "," + p.Value);
                }
                data.SetAttribute("enemy_defeat_count", str);
            }
            {
                var str = "";
                foreach (var p in mScoreAttackScores) {
                    if (str.Length > 0)
                        str += ",";
                    str += (string)(p.Key + "," + p.Value);
                }
                data.SetAttribute("score_attack_scores", str);
            }
            {
                var str = "";
                foreach (var p in mTimeAttackTimes) {
                    if (str.Length > 0)
                        str += ",";
                    str += (string)(p.Key + "," + p.Value);
                }
                data.SetAttribute("time_attack_times", str);
            }
            {
                var str = "";
                foreach (var p in mBestTimes) {
                    if (str.Length > 0)
                        str += ",";
                    str += (string)(p.Key + "," + p.Value);
                }
                // The best-times dictionary is stored under the attribute name speedrun_data, and
                // ApplyXML reads it from that same name.
                data.SetAttribute("speedrun_data", str);
            }
            data.SetAttribute("total_time", TotalTime.ToString());
            data.SetAttribute("playing_time", PlayingTime.ToString());
            data.SetAttribute("cutscene_time", CutsceneTime.ToString());
            data.SetAttribute("start_count", StartCount.ToString());
            data.SetAttribute("arcade_mode_play_count", ArcadeModePlayCount.ToString());
            data.SetAttribute("gameover_count", GameOverCount.ToString());
            data.SetAttribute("defeated_count", DefeatedCount.ToString());
            data.SetAttribute("win_game_count", WinGameCount.ToString());
            data.SetAttribute("used_continues", UsedContinues.ToString());
            data.SetAttribute("gal_selected_count", GalSelectedCount.ToString());
            data.SetAttribute("minotaur_selected_count", MinotaurSelectedCount.ToString());
            data.SetAttribute("master_selected_count", MasterSelectedCount.ToString());
            data.SetAttribute("total_earned_coins", TotalEarnedCoins.ToString());
            data.SetAttribute("total_spend_coins", TotalSpendCoins.ToString());
            data.SetAttribute("total_gallery_time", TotalGalleryTime.ToString());
            xdoc.AppendChild(data);
            return xdoc;
        }

        /// <summary>
        /// Entry point for loading raw text. Null or whitespace-only text counts as a first launch
        /// and keeps the Reset defaults. Any other text is parsed and applied. XmlDocument.LoadXml
        /// throws on malformed XML, and this method does not catch it.
        /// </summary>
        public void LoadFromString(string aXml) {
            Reset();
            if (string.IsNullOrWhiteSpace(aXml)) {
                System.Console.WriteLine("New Save Data Detected (First Launch)");
                return;
            }
            var xdoc = new XmlDocument();
            // With no XmlResolver, external resources named by the document are not fetched during
            // parsing.
            xdoc.XmlResolver = null;
            System.Console.WriteLine("Loading SaveData...");
            xdoc.LoadXml(aXml);
            System.Console.WriteLine("OK!");
            System.Console.WriteLine("Applying SaveData...");
            ApplyXML(xdoc);
            System.Console.WriteLine("OK!");
        }

        /// <summary>
        /// Rebuilds all state from a parsed document. Reset runs first, so each TryGetAttribute
        /// fallback below is the Reset default. The root must be a SaveData element, and
        /// read_disclaimer must be present as "True" or "False". It is read without a fallback, so
        /// a missing or bad value throws. Every other attribute is optional.
        /// </summary>
        public void ApplyXML(XmlDocument xml) {
            Reset();
            var xmlRoot = xml.SelectSingleNode("SaveData");
            this.ReadDisclaimer = bool.Parse(xmlRoot.Attributes["read_disclaimer"].Value);
            this.CurrentDifficulty = Constants.GetDifficulty(
                this.TryGetAttribute(xmlRoot, "difficulty", CurrentDifficulty.ToString()));
            CurrentFriendlyHitMode = Constants.GetFriendlyHitMode(
                this.TryGetAttribute(
                    xmlRoot,
                    "friendly_hit_mode",
                    CurrentFriendlyHitMode.ToString()));
            this.CurrentSpeed = Constants.GetSpeed(
                this.TryGetAttribute(xmlRoot, "game_speed", CurrentSpeed.ToString()));
            this.CurrentExtraHudMode = Constants.GetExtraHudMode(
                this.TryGetAttribute(xmlRoot, "extra_hud_mode", CurrentExtraHudMode.ToString()));
            // A present but non-numeric value only logs a warning inside TryGetAttributeInt. A
            // missing attribute keeps the current value.
            this.CurrentMasterVolume = this.TryGetAttributeInt(xmlRoot, "master_volume", CurrentMasterVolume);
            this.CurrentSfxVolume = this.TryGetAttribute(xmlRoot, "sfx_volume", CurrentSfxVolume);
            this.CurrentVoiceVolume = this.TryGetAttribute(xmlRoot, "voice_gain", CurrentVoiceVolume);
            this.CurrentBgmVolume = this.TryGetAttribute(xmlRoot, "bgm_volume", CurrentBgmVolume);
            // The video mode is always set from Constants.VIDEO_MODE_DEFAULT. It is not taken from
            // the video_mode attribute that CreateXML writes.
            this.CurrentVideoMode = Constants.VIDEO_MODE_DEFAULT;
            this.CurrentVideoEffect = this.TryGetAttribute(xmlRoot, "video_effect", CurrentVideoEffect);
            this.CurrentScanlinesMode = this.TryGetAttribute(xmlRoot, "scanlines_mode", CurrentScanlinesMode);
            this.CurrentHDRMode = this.TryGetAttribute(xmlRoot, "hdr_level", CurrentHDRMode);
            this.CurrentColorMode = this.TryGetAttribute(xmlRoot, "color_mode", CurrentColorMode);
            this.Coins = this.TryGetAttributeInt(xmlRoot, "coins", Coins);
            // Language falls back to "eng" here, not to the language that Reset chose.
            this.CurrentLang = this.TryGetAttribute(xmlRoot, "language", "eng");

            // Clears the default keyboard profile from Reset so that only profiles from the file
            // remain.
            mInputData.Clear();
            var inputProfiles = xmlRoot.SelectNodes("InputProfile");
            foreach (XmlElement profile in inputProfiles)
            {
                var data = InputConfigComponent.Data.CreateEmpty();
                data.ReadFromXML(profile);
                // Profiles that fail IsValid are logged and dropped. A device that appears twice
                // would make Add throw.
                if (data.IsValid())
                {
                    mInputData.Add(profile.GetAttribute("device"), data);
                }
                else
                {
                    System.Console.WriteLine("Invalid profile detected for "+ profile.GetAttribute("device") + ".");
                }
            }
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "requeriments", null),
                this.mAchieveRequeriments);
            // Enum.Parse throws on a belt name it does not recognize. Only a missing attribute
            // falls back to WHITE.
            mBelts[Constants.CHARACTER_TYPE.GAL.ToString()] = (Constants.BELT)System.Enum.Parse(
                typeof(Constants.BELT),
                this.TryGetAttribute(xmlRoot, "gal_belt", Constants.BELT.WHITE.ToString()));
            mBelts[Constants.CHARACTER_TYPE.MINOTAUR.ToString()] = (Constants.BELT)System.Enum.Parse(
                typeof(Constants.BELT),
                this.TryGetAttribute(xmlRoot, "minotaur_belt", Constants.BELT.WHITE.ToString()));
            mBelts[Constants.CHARACTER_TYPE.MASTER.ToString()] = (Constants.BELT)System.Enum.Parse(
                typeof(Constants.BELT),
                this.TryGetAttribute(xmlRoot, "master_belt", Constants.BELT.WHITE.ToString()));
            // The three training slots are rebuilt with padding: "1200,900" becomes [1200, 900,
            // -1].
            mTrainingTimes[Constants.CHARACTER_TYPE.GAL.ToString()] = this.TryGetAttributeCsvInt(xmlRoot, "gal_training_time", 3, -1);
            mTrainingTimes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()] = this.TryGetAttributeCsvInt(xmlRoot, "minotaur_training_time", 3, -1);
            mTrainingTimes[Constants.CHARACTER_TYPE.MASTER.ToString()] = this.TryGetAttributeCsvInt(xmlRoot, "master_training_time", 3, -1);
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "owned_characters", null),
                this.mSoldCharacters);

            // Remove any non-general characters
            for (int i = mSoldCharacters.Count - 1; i >= 0; i--) {
                if (!Constants.SHOP_CHARACTERS.Contains(mSoldCharacters[i])) {
                    mSoldCharacters.RemoveAt(i);
                }
            }
            
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "new_characters", null),
                this.mNewCharacters);

            // Remove any non-general characters
            for (int i = mNewCharacters.Count - 1; i >= 0; i--) {
                if (!Constants.SHOP_CHARACTERS.Contains(mNewCharacters[i])) {
                    mNewCharacters.RemoveAt(i);
                }
            }
            
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "owned_shop_items", null),
                this.mSoldItems);
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "new_shop_items", null),
                this.mNewItems);
            // The costume CSVs load into the lists that Reset created for each character key.
            Commands.LoadIntCsv(
                            this.TryGetAttribute(xmlRoot, "owned_costumes_gal", null),
                            this.mOwnedCostumes[Constants.CHARACTER_TYPE.GAL.ToString()]);
            Commands.LoadIntCsv(
                            this.TryGetAttribute(xmlRoot, "new_costumes_gal", null),
                            this.mNewCostumes[Constants.CHARACTER_TYPE.GAL.ToString()]);
            Commands.LoadIntCsv(
                this.TryGetAttribute(xmlRoot, "owned_costumes_minotaur", null),
                this.mOwnedCostumes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()]);
            Commands.LoadIntCsv(
                this.TryGetAttribute(xmlRoot, "new_costumes_minotaur", null),
                this.mNewCostumes[Constants.CHARACTER_TYPE.MINOTAUR.ToString()]);
            Commands.LoadIntCsv(
                this.TryGetAttribute(xmlRoot, "owned_costumes_master", null),
                this.mOwnedCostumes[Constants.CHARACTER_TYPE.MASTER.ToString()]);
            Commands.LoadIntCsv(
                this.TryGetAttribute(xmlRoot, "new_costumes_master", null),
                this.mNewCostumes[Constants.CHARACTER_TYPE.MASTER.ToString()]);
            EarnedTipsByTime = TryGetAttributeUint(xmlRoot, "earned_tips_by_time", EarnedTipsByTime);
            // Must come after EarnedTipsByTime is read. Otherwise the threshold would be computed
            // from zero earned tips.
            NextTipTime = GetNextTipTime();
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "earned_tips", null),
                this.mEarnedTips);
            Commands.LoadEnumCsv(
                this.TryGetAttribute(xmlRoot, "new_tips", null),
                this.mNewTips);
            {
                var endings = this.TryGetAttribute(xmlRoot, "endings", null);
                // A missing or empty attribute leaves the list empty. Splitting "" would instead
                // add one empty code.
                if (!string.IsNullOrEmpty(endings))
                    mEndings.AddRange(endings.Split(','));
            }
            // Enemy Defeat Count and Score Attack
            Commands.FillDictionary(mEnemyDefeatCount, this.TryGetAttribute(xmlRoot, "enemy_defeat_count", null), -1);
            Commands.FillDictionary(mScoreAttackScores, this.TryGetAttribute(xmlRoot, "score_attack_scores", null), -1);
            Commands.FillDictionary(mTimeAttackTimes, this.TryGetAttribute(xmlRoot, "time_attack_times", null), -1);
            Commands.FillDictionary(mBestTimes, this.TryGetAttribute(xmlRoot, "speedrun_data", null), -1);
            TotalTime = TryGetAttributeUint(xmlRoot, "total_time", 0);
            PlayingTime = TryGetAttributeUint(xmlRoot, "playing_time", 0);
            CutsceneTime = TryGetAttributeUint(xmlRoot, "cutscene_time", 0);
            // The saved count plus one, so this launch is counted. A file without the attribute
            // gives 1, the same as Reset.
            StartCount = TryGetAttributeUint(xmlRoot, "start_count", 0) + 1; // count of this start
            ArcadeModePlayCount = TryGetAttributeUint(xmlRoot, "arcade_mode_play_count", 0);
            GameOverCount = TryGetAttributeUint(xmlRoot, "gameover_count", 0);
            DefeatedCount = TryGetAttributeUint(xmlRoot, "defeated_count", 0);
            WinGameCount = TryGetAttributeUint(xmlRoot, "win_game_count", 0);
            UsedContinues = TryGetAttributeUint(xmlRoot, "used_continues", 0);
            GalSelectedCount = TryGetAttributeUint(xmlRoot, "gal_selected_count", 0);
            MinotaurSelectedCount = TryGetAttributeUint(xmlRoot, "minotaur_selected_count", 0);
            MasterSelectedCount = TryGetAttributeUint(xmlRoot, "master_selected_count", 0);
            TotalEarnedCoins = TryGetAttributeInt(xmlRoot, "total_earned_coins", 0);
            TotalSpendCoins = TryGetAttributeInt(xmlRoot, "total_spend_coins", 0);
            TotalGalleryTime = TryGetAttributeInt(xmlRoot, "total_gallery_time", 0);
            // The stored content and gameplay ids are passed on, with -1 when the file has no such
            // attribute.
            ResolveDifferentContentId(TryGetAttributeInt(xmlRoot, "last_content_id", -1));
            ResolveDifferentGameplayId(TryGetAttributeInt(xmlRoot, "last_gameplay_id", -1));
        }

        /// <summary>
        /// Fires the App event for every requirement value that IsMeetsRequeriments accepts. When
        /// Program.ENABLED_ALL_CONTENT is set, that is every value.
        /// </summary>
        internal void ForceAllAchievements() {
            foreach (Constants.REQ req in System.Enum.GetValues(typeof(Constants.REQ))) {
                if (IsMeetsRequeriments(req))
                {
                    IxnoNix.Framework.App.Inst.CallEvent(req);
                }
            }
        }

        /// <summary>
        /// Works out the play-time threshold in seconds for the next time-based tip. It adds 15
        /// minutes per tip for the first ten, 30 for the next ten and 45 after that, up to and
        /// including index EarnedTipsByTime. For example, 0 earned gives 900, 1 gives 1800, and 10
        /// gives 9000 + 1800 = 10800. Once every tip is earned it returns uint.MaxValue, and
        /// AddPlayingTime's strict comparison can then never pass it.
        /// </summary>
        private uint GetNextTipTime() {
            uint reqTime = 0;
            if (EarnedTipsByTime >= Constants.SHOP_TIPS.LongLength) {
                return uint.MaxValue;
            }
            for (int i = 0; i < Constants.SHOP_TIPS.LongLength; i++) {
                if (i < 10)
                {
                    reqTime += 15 * 60;
                }
                else if (i < 20)
                {
                    reqTime += 30 * 60;
                }
                else
                {
                    reqTime += 45 * 60;
                }
                if (i >= EarnedTipsByTime) {
                    break;
                }
            }
            return reqTime;
        }

        private void ResolveDifferentGameplayId(int currentGameplayId)
        {
        }

        private void ResolveDifferentContentId(int currentContentId) {
        }

        /// <summary>
        /// Reads a fixed-size integer array from a CSV attribute. Extra values past size are
        /// ignored, and missing positions get defaultValue. A missing attribute is read as
        /// "-1,-1,-1", which assumes size 3.
        /// </summary>
        private int[] TryGetAttributeCsvInt(XmlNode main, string attName, int size, int defaultValue)
        {
            var attStr = this.TryGetAttribute(main, attName, "-1,-1,-1");
            var values = attStr.Split(',');
            var r = new int[size];
            for (int i = 0; i < size; i++)
            {
                if (i < values.Length)
                {
                    int var = defaultValue;
                    // int.TryParse sets var to 0 when parsing fails, so the defaultValue written
                    // just above is overwritten in that case.
                    int.TryParse(values[i], out var);
                    r[i] = var;
                }
                else
                {
                    r[i] = defaultValue;
                }
            }
            return r;
        }

        /// <summary>
        /// Returns aDefaultValue only when the attribute is missing. When the text is present but
        /// does not parse, a warning is written to the console.
        /// </summary>
        private int TryGetAttributeInt(XmlNode n, string attName, int aDefaultValue)
        {
            var attValue = TryGetAttribute(n, attName, null);
            if (attValue == null)
            {
                return aDefaultValue;
            }
            var finalValue = aDefaultValue;
            if (!int.TryParse(attValue, out finalValue))
            {
                System.Console.WriteLine("WARNING: INVALID PARSE ATTRIBUTE: \"" + attName + "\"");
            }
            return finalValue;
        }

        /// <summary>
        /// Unsigned version of TryGetAttributeInt. A negative number in the file fails
        /// uint.TryParse and only logs a warning.
        /// </summary>
        private uint TryGetAttributeUint(XmlNode n, string attName, uint aDefaultValue)
        {
            var attValue = TryGetAttribute(n, attName, null);
            if (attValue == null)
            {
                return aDefaultValue;
            }
            var finalValue = aDefaultValue;
            if (!uint.TryParse(attValue, out finalValue))
            {
                System.Console.WriteLine("WARNING: INVALID PARSE ATTRIBUTE: \"" + attName + "\"");
            }
            return finalValue;
        }

        /// <summary>
        /// Looks up the attribute by name on the node. A null return from the attribute collection
        /// means the attribute is missing, and the fallback is used.
        /// </summary>
        private string TryGetAttribute(XmlNode n, string attName, string aDefaultValue)
        {
            var att = n.Attributes[attName];
            if (att == null)
                return aDefaultValue;
            return att.Value;
        }

        #region Shop Properties
        /// <summary>
        /// Only EASY, HARDEST, INSANE and UNFAIR need a matching shop purchase. Every other
        /// difficulty is always allowed.
        /// </summary>
        internal bool IsDifficultyAvailable(Constants.DIFFICULTY item) {
            switch (item) {
                case Constants.DIFFICULTY.EASY:
                    return this.IsSold(Constants.SHOP_ITEM.DIFFICULTY_EASY);
                case Constants.DIFFICULTY.HARDEST:
                    return this.IsSold(Constants.SHOP_ITEM.DIFFICULTY_HARDEST);
                case Constants.DIFFICULTY.INSANE:
                    return this.IsSold(Constants.SHOP_ITEM.DIFFICULTY_INSANE);
                case Constants.DIFFICULTY.UNFAIR:
                    return this.IsSold(Constants.SHOP_ITEM.DIFFICULTY_UNFAIR);
                default: return true;
            }
        }

        /// <summary>
        /// FAST and TURBO both depend on the single EXTRA_SPEEDS item.
        /// </summary>
        internal bool IsSpeedAvailable(Constants.SPEED item)
        {
            switch (item)
            {
                case Constants.SPEED.SPEED_FAST:
                case Constants.SPEED.SPEED_TURBO:
                    return this.IsSold(Constants.SHOP_ITEM.EXTRA_SPEEDS);
                default: return true;
            }
        }

        internal bool IsExtraHudAvailable(Constants.EXTRA_HUD_MODE item) {
            return true;
        }

        internal bool IsEnumValueAvailable<TEnum>(object value) where TEnum : struct
        {
            return true;
        }
        #endregion

        #region Update Volume
        public string CurrentVideoMode { get; set; }
        /// <summary>
        /// Stores the mode and raises a window event. Fullscreen is turned into a resizable window
        /// when Program.ENABLE_FULLSCREEN is off. Unknown mode names are stored but raise no event.
        /// </summary>
        internal void SetVideoMode(string videoMode) {
            CurrentVideoMode = videoMode;
            switch (videoMode) {
                case "SCREEN_MODE_FULLSCREEN":
                    if (Program.ENABLE_FULLSCREEN) {
                        App.Inst.CallEvent(Constants.Events.ON_WINDOW_FULLSCREEN);
                    } else {
                        App.Inst.CallEvent(Constants.Events.ON_WINDOW_MODERESIZABLE);
                    }
                    break;
                case "SCREEN_MODE_WINDOW":
                    App.Inst.CallEvent(Constants.Events.ON_WINDOW_MODERESIZABLE);
                    break;
                default: break;
            }
        }

        public string CurrentVideoEffect { get; set; }
        internal void SetVideoEffect(string effect)
        {
            this.CurrentVideoEffect = effect;
            UpdateVideoAttributes();
        }

        public string CurrentScanlinesMode { get; set; }
        internal void SetScanlinesMode(string scanlines)
        {
            this.CurrentScanlinesMode = scanlines;
            UpdateVideoAttributes();
        }

        public string CurrentHDRMode { get; set; }
        internal void SetHDRMode(string hdr)
        {
            this.CurrentHDRMode = hdr;
            UpdateVideoAttributes();
        }

        public string CurrentColorMode { get; set; }
        internal void SetColorMode(string color)
        {
            this.CurrentColorMode = color;
            UpdateVideoAttributes();
        }

        /// <summary>
        /// Turns the four option names into numeric display parameters. A name not listed leaves
        /// that parameter at its previous value. Contrast, though, is always recomputed as 2 plus a
        /// bonus from the scanlines mode. For example, SCANLINES_FULL gives contrast 4 and
        /// SCANLINES_NONE gives 2.
        /// </summary>
        public void UpdateVideoAttributes() {
            int brightLevel = 0;
            switch (this.CurrentVideoEffect)
            {
                case "POST_EFFECT_NONE":
                case "POST_EFFECT_SMOOTHING":
                    this.CurrentDisplayCurve = 0;
                    break;
                case "POST_EFFECT_CRT_TV":
                    this.CurrentDisplayCurve = 2;
                    break;
                case "POST_EFFECT_CRT_TV_OLD":
                    this.CurrentDisplayCurve = 5;
                    break;
                default: break;
            }
            switch (this.CurrentScanlinesMode)
            {
                case "SCANLINES_FULL":
                    this.CurrentDisplayScanlines = 10;
                    brightLevel+=2;
                    break;
                case "SCANLINES_SLIGHT":
                    this.CurrentDisplayScanlines = 6;
                    brightLevel++;
                    break;
                case "SCANLINES_NONE":
                    this.CurrentDisplayScanlines = 0;
                    break;
                default: break;
            }
            switch (this.CurrentHDRMode)
            {
                case "HDR_NONE":
                    this.CurrentHDRValue = 0;
                    break;
                case "HDR_LOW":
                    this.CurrentHDRValue = 35;
                    break;
                case "HDR_HIGH":
                    this.CurrentHDRValue = 75;
                    break;
                default: break;
            }
            switch (this.CurrentColorMode)
            {
                case "COLOR_NORMAL":
                    this.CurrentDisplayColor = 10;
                    break;
                case "COLOR_OPAQUE":
                    this.CurrentDisplayColor = 5;
                    break;
                case "COLOR_DESATURATED":
                    this.CurrentDisplayColor = 8;
                    break;
                case "COLOR_GRAYSCALE":
                    this.CurrentDisplayColor = 0;
                    break;
                default: break;
            }
            // brightLevel is only raised by the scanline cases, so the other three settings do not
            // affect contrast.
            this.CurrentDisplayContrast = 2 + brightLevel;
        }

        public int CurrentDisplayCurve { get; set; }
        internal void SetDisplayCurve(int curve)
        {
            this.CurrentDisplayCurve = curve;
        }

        public int CurrentDisplayScanlines { get; set; }
        internal void SetDisplayScanlines(int scanlines)
        {
            this.CurrentDisplayScanlines = scanlines;
        }

        public int CurrentDisplayContrast { get; set; }
        internal void SetDisplayContrast(int contrast)
        {
            this.CurrentDisplayContrast = contrast;
        }

        public int CurrentDisplayColor { get; set; }
        internal void SetDisplayColor(int color)
        {
            this.CurrentDisplayColor = color;
        }

        public int CurrentHDRValue { get; set; }

        public int CurrentMasterVolume { get; set; }
        internal void SetMasterVolume(int vol)
        {
            this.CurrentMasterVolume = vol;
        }

        public string CurrentSfxVolume { get; set; }
        private float mSfxVolume;
        /// <summary>
        /// Float gain built from CurrentSfxVolume by SetSfxVolume. It stays 0 until a known name
        /// has been set.
        /// </summary>
        public float FinalSfxVolume
        {
            get
            {
                return mSfxVolume;
            }
        }
        /// <summary>
        /// Maps the option name to a gain: muted 0, low 0.6, normal 0.8. An unknown name keeps the
        /// previous gain. When a stage player exists, it applies the gain and plays a sample punch
        /// as feedback. Reverb is set to 0 for that one sound and then restored, so the preview
        /// plays dry.
        /// </summary>
        internal void SetSfxVolume(string vol) {
            this.CurrentSfxVolume = vol;
            switch (vol) {
                case "SFX_MUTED":
                    mSfxVolume = 0;
                    break;
                case "SFX_LOW":
                    mSfxVolume = 0.6f;
                    break;
                case "SFX_NORMAL":
                    mSfxVolume = 0.8f;
                    break;
                default: break;
            }
            if (StagePlayer.Inst != null)
            {
                SoundPlayer.Inst.Volume = mSfxVolume;
                var tempR = StagePlayer.Inst.SoundReverbCount;
                StagePlayer.Inst.SoundReverbCount = 0;
                Commands.PlaySound(Assets.SND_PUNCH_3);
                StagePlayer.Inst.SoundReverbCount = tempR;
            }
        }
        
        public string CurrentBgmVolume { get; set; }
        private float mBgmVolume;
        public float FinalBgmVolume {
            get {
                return mBgmVolume;
            }
        }
        /// <summary>
        /// Maps the option name to a music gain of 0, 0.75 or 1. It only updates FinalBgmVolume,
        /// and does not touch any player directly.
        /// </summary>
        internal void SetBgmVolume(string vol) {
            this.CurrentBgmVolume = vol;
            switch (vol) {
                case "BGM_MUTED":
                    mBgmVolume = 0;
                    break;
                case "BGM_LOW":
                    mBgmVolume = 0.75f;
                    break;
                case "BGM_NORMAL":
                    mBgmVolume = 1;
                    break;
                default: break;
            }
        }

        public string CurrentVoiceVolume { get; set; }
        /// <summary>
        /// Sets the voice scale (0, 0.75 or 1) read through GetVoiceScaleValue. When a stage player
        /// exists, it plays a sample voice line with reverb set to 0 for that one sound, the same
        /// way SetSfxVolume does.
        /// </summary>
        internal void SetVoiceVolume(string vol)
        {
            this.CurrentVoiceVolume = vol;
            switch (vol)
            {
                case "VOICE_MUTED":
                    mVoiceScaleValue = 0;
                    break;
                case "VOICE_LOW":
                    mVoiceScaleValue = 0.75f;
                    break;
                case "VOICE_NORMAL":
                    mVoiceScaleValue = 1f;
                    break;
                default: break;
            }
            if (StagePlayer.Inst != null)
            {
                SoundPlayer.Inst.Volume = mSfxVolume;
                var tempR = StagePlayer.Inst.SoundReverbCount;
                StagePlayer.Inst.SoundReverbCount = 0;
                Commands.PlayVoice(Assets.VOICE_GAL_ATTACK_3);
                StagePlayer.Inst.SoundReverbCount = tempR;
            }
        }

        #endregion

        /// <summary>
        /// Stores the difficulty and colours the UI skin to match it. Each level picks its own
        /// container colour, and UNFAIR also swaps the white text and border colours for yellow.
        /// The selected backgrounds are tints of the container colour, blended toward black and
        /// toward the text colour.
        /// </summary>
        internal void SetDifficulty(Constants.DIFFICULTY difficulty) {
            this.CurrentDifficulty = difficulty;
            UISkin skin = UISkin.Default;
            Color colorSelectedWhite = Palette.WHITE;
            Color colorEnabledWhite = Palette.GRAY;
            Color colorContainer = Palette.CORNFLOWER_BLUE;
            Color colorBg = Palette.BLACK;

            switch(difficulty){
                case Constants.DIFFICULTY.EASY:
                    colorContainer = Palette.Nes.PINK_LV2;
                    break;
                case Constants.DIFFICULTY.NORMAL:
                    colorContainer = Palette.Nes.GREEN_LV1;
                    break;
                case Constants.DIFFICULTY.HARD:
                    colorContainer = Palette.Nes.CYAN_LV1;
                    break;
                case Constants.DIFFICULTY.HARDEST:
                    colorContainer = Palette.Nes.ORANGE_LV2;
                    break;
                case Constants.DIFFICULTY.INSANE:
                    colorContainer = Palette.Nes.RED_LV1;
                    break;
                case Constants.DIFFICULTY.UNFAIR:
                    colorSelectedWhite = Palette.LIGHT_YELLOW;
                    colorEnabledWhite = Palette.DARK_YELLOW;
                    colorContainer = Palette.Nes.RED_LV1;
                    break;
            }

            skin.ColorTextSelected = colorSelectedWhite;
            skin.ColorTextEnabled = colorEnabledWhite;
            skin.ColorActiveBorder1 = colorSelectedWhite;
            skin.ColorActiveBorder2 = colorSelectedWhite;
            skin.ColorActiveContainter1 = colorContainer;
            skin.ColorActiveContainter2 = colorContainer;
            skin.ColorBgSelected = Color.BlendTint(colorContainer, Palette.BLACK, 0.5f);
            skin.ColorBgSelected2 = Color.BlendTint(colorContainer, colorSelectedWhite, 0.125f);
            skin.ColorActiveContainterBg1 = colorBg;
            skin.ColorActiveContainterBg1 = colorBg;
            skin.ColorBgDisabled = colorBg;
            skin.ContainerBgAlpha = 0.75f;
            skin.BgAlpha = 0.75f;
        }

        /// <summary>
        /// Turns the speed option into a multiplier: normal 1.0, fast 9/8 = 1.125, turbo 10/8 =
        /// 1.25. An unknown value falls back to 1.
        /// </summary>
        internal void SetSpeed(Constants.SPEED speed) {
            this.CurrentSpeed = speed;
            var speedValue = 1f;
            switch (CurrentSpeed) {
                case Constants.SPEED.SPEED_NORMAL:
                    speedValue = 1.0f;
                    break;
                case Constants.SPEED.SPEED_FAST:
                    speedValue = 9f / 8f;
                    break;
                case Constants.SPEED.SPEED_TURBO:
                    speedValue = 10f / 8f;
                    break;
                default:
                    break;
            }
            RealSpeedValue = speedValue;
        }

        internal void SetExtraHud(Constants.EXTRA_HUD_MODE extraHud)
        {
            this.CurrentExtraHudMode = extraHud;
        }
        private float mVoiceScaleValue = 1f;
        internal float GetVoiceScaleValue() {
            return mVoiceScaleValue;
        }

        internal float RealSpeedValue = 1f;

        /// <summary>
        /// Records a newly met requirement and spreads its effects. NONE is ignored, and one met
        /// before only logs. A new one is stored, fires its App event, flags any costumes of the
        /// three characters it unlocks as new, and adds to mNewItems each shop item whose
        /// requirement it is.
        /// </summary>
        internal void MeetNewRequeriment(Constants.REQ requeriment) {
            if(requeriment == Constants.REQ.NONE){
                return;
            }
            System.Console.Write("> MEET REQUERIMENT: " + requeriment.ToString() + " -> ");
            if (mAchieveRequeriments.Contains(requeriment)) {
                System.Console.WriteLine("AGAIN!");
                return;
            }
            System.Console.WriteLine("AND WAS NEW!");
            mAchieveRequeriments.Add(requeriment);
            App.Inst.CallEvent(requeriment);

            MarkNewCostumesByCharacter(Constants.CHARACTER_TYPE.GAL, requeriment);
            MarkNewCostumesByCharacter(Constants.CHARACTER_TYPE.MINOTAUR, requeriment);
            MarkNewCostumesByCharacter(Constants.CHARACTER_TYPE.MASTER, requeriment);
            
            foreach (Constants.SHOP_ITEM item in System.Enum.GetValues(typeof(Constants.SHOP_ITEM))) {
                if (!mNewItems.Contains(item) && Constants.GetShopItemRequeriment(item) == requeriment) {
                    mNewItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Counts a defeat of the named enemy type. The name is upper-cased, and Enum.TryParse is
        /// case-sensitive here, so only names matching an enum member are counted. That makes the
        /// stored key equal to ch.ToString(), the key GetCharacterDefeatCount reads. When this
        /// defeat is the one that reaches the requirement, the character is added to the new list.
        /// For example, with a requirement of 10, the tenth defeat moves the needed count from 1 to
        /// 0.
        /// </summary>
        internal void NotifyEnemyDead(string chType) {
            chType = chType.ToUpperInvariant();
            Constants.CHARACTER_TYPE ch;
            if (!System.Enum.TryParse(chType, out ch))
            {
                return;
            }
            bool wasAvailable = this.IsCharacterAvailable(ch);
            int curValue;
            if (!mEnemyDefeatCount.TryGetValue(chType, out curValue))
            {
                curValue = 0;
            }
            mEnemyDefeatCount[chType] = (curValue += 1);
            System.Console.WriteLine("NOTIFY DEAD OF \"" + chType + "\" (" + curValue + ")");
            if (!wasAvailable && this.IsCharacterAvailable(ch))
            {
                mNewCharacters.Add(ch);
            }
        }

        /// <summary>
        /// Index 0 is skipped, and a list of one costume or none returns at once. Each later index
        /// whose requirement equals r is flagged through MarkNewCostume, which also ignores index
        /// 1.
        /// </summary>
        private void MarkNewCostumesByCharacter(Constants.CHARACTER_TYPE ch, Constants.REQ r) {
            var costs = Constants.GetCostumeList(ch);
            if (costs == null) { return; }
            if (costs.Length <= 1) { return; }
            for (int i = 1; i < costs.Length; i++) {
                if (Constants.GetCostumeRequeriment(ch, i) == r) {
                    MarkNewCostume(ch, i);
                }
            }
        }

        /// <summary>
        /// The ENABLED_ALL_CONTENT flag and NONE both count as met. VS_MODE_AVAILABLE depends on
        /// owning the VS_MODE shop item, not on the stored list.
        /// </summary>
        internal bool IsMeetsRequeriments(Constants.REQ requeriment)
        {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            if (requeriment == Constants.REQ.NONE) {
                return true;
            }
            if (requeriment == Constants.REQ.VS_MODE_AVAILABLE)
            {
                return IsSold(Constants.SHOP_ITEM.VS_MODE);
            }
            return mAchieveRequeriments.Contains(requeriment);
        }

        internal bool IsSold(Constants.SHOP_ITEM item) {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            return mSoldItems.Contains(item);
        }

        /// <summary>
        /// Shop flow for an item. Viewing it first clears its new marker. An owned item just shows
        /// its description. Otherwise a confirmation popup opens. Its callback checks coins at
        /// confirm time, then records the sale, spends, runs onSoldAction and refreshes
        /// achievements. When coins are short, failAction, if given, replaces the default message
        /// box.
        /// </summary>
        internal static void TryBuy(
            IUIContainer container,
            Constants.SHOP_ITEM item,
            int price,
            System.Action onSoldAction,
            System.Action failAction)
        {
            Inst.ViewItem(item);
            if (Inst.IsSold(item)) {
                container.Push(
                    new MessageBox(
                        "SHOP_ITEM_NAME_" + item,
                        "SHOP_ITEM_DESCRIPTION_" + item,
                        "DONE", "", "", "", -1));
                Commands.PlaySound(UISkin.Default.SoundSelect);
            } else {
                Commands.PlaySound(UISkin.Default.SoundSelect);
                container.Push(new ConfirmationPopUp(
                "SHOP_ITEM_NAME_" + item,
                "BUY_{0}_ITEM_BY_{1}",
                false,
                (System.Action)delegate {
                    if (Inst.Coins >= price) {
                        Inst.mSoldItems.Add(item);
                        Inst.Spend(price);
                        if (onSoldAction != null) {
                            onSoldAction();
                        }
                        Commands.AchievementControl.RefreshItemSold();
                        return;
                    }
                    if (failAction != null) {
                        failAction();
                        return;
                    }
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    Commands.MakeJumpCoin();
                    container.Push(new MessageBox(
                        "SHOP_NOT_ENOUGH_COINS",
                        "YOU_NEED_{0}_COINS_TO_PURCHASE_THIS_ITEM",
                        "OK", price.ToString(), "", "",
                        -1));
                },
                null, 177,
                Assets.TEXT_MANAGER.GetText("SHOP_ITEM_DESCRIPTION_" + item),
                price.ToString(),
                ""));
            }
        }

        internal void ViewItem(Constants.SHOP_ITEM item) {
            if (mNewItems.Contains(item)) {
                mNewItems.Remove(item);
            }
        }

        /// <summary>
        /// Index 0 and 1 have requirement NONE, so they are always available.
        /// </summary>
        internal bool IsCostumeAvailable(Constants.CHARACTER_TYPE ch, int i) {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            return this.IsMeetsRequeriments(this.GetCostumeRequeriment(ch, i));
        }

        /// <summary>
        /// Costumes 0 and 1 count as owned for free. For the three main characters, higher indices
        /// must be in mOwnedCostumes. Any other character type counts as owning every costume.
        /// </summary>
        internal bool IsCostumeOwned(Constants.CHARACTER_TYPE mCharacter, int i) {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            if (i < 2) { return true; }
            switch (mCharacter) {
                case Constants.CHARACTER_TYPE.GAL:
                case Constants.CHARACTER_TYPE.MINOTAUR:
                case Constants.CHARACTER_TYPE.MASTER:
                    var name = mCharacter.ToString();
                    if (!mOwnedCostumes.ContainsKey(name)) return false;
                    return mOwnedCostumes[name].Contains(i);
                default: return true;
            }
        }

        /// <summary>
        /// Base costumes (index below 2) are free. Every other costume costs 500 coins.
        /// </summary>
        internal int GetCostumePrice(Constants.CHARACTER_TYPE mCharacter, int i) {
            if (i < 2) {
                return 0;
            }
            return 500;
        }

        /// <summary>
        /// Confirmation flow for buying a costume. The price is fixed when the popup opens, and
        /// coins are checked when the player confirms. On success it spends, then adds the costume.
        /// On a shortfall, failAction, if given, replaces the default message box.
        /// </summary>
        internal static void TryBuyCostume(Constants.CHARACTER_TYPE ch, int i, IUIContainer container, System.Action buyAction, System.Action failAction) {
            Commands.PlaySound(UISkin.Default.SoundSelect);
            int price = Inst.GetCostumePrice(ch, i);
            container.Push(new ConfirmationPopUp(
                "TITLE_BUY_COSTUME_{0}",
                "BUY_COSTUME_BY_{1}",
                false,
                (System.Action)delegate {
                    if (Inst.Coins >= price) {
                        Inst.Spend(price);
                        Inst.AddCostume(ch, i);
                        if (buyAction != null) {
                            buyAction();
                        }
                    } else {
                        if (failAction != null) {
                            failAction();
                        } else {
                            Commands.PlaySound(UISkin.Default.SoundCancel);
                            Commands.MakeJumpCoin();
                            container.Push(new MessageBox(
                                "SHOP_NOT_ENOUGH_COINS",
                                "YOU_NEED_{0}_COINS_TO_PURCHASE_THIS_ITEM",
                                "OK", price.ToString(), "", "",
                                -1));
                        }
                    }
                },
                null, 177,
                Assets.TEXT_MANAGER.GetText("COSTUME_NAME_" + ch + "_" + i),
                price.ToString(),
                ""));
        }

        /// <summary>
        /// Already owned costumes, including the free indices 0 and 1, are skipped. That way
        /// spending again never adds a duplicate entry.
        /// </summary>
        private void AddCostume(Constants.CHARACTER_TYPE ch, int i) {
            if (IsCostumeOwned(ch, i)) { return; }
            var name = ch.ToString();
            if (!mOwnedCostumes.ContainsKey(name)) {
                mOwnedCostumes.Add(name, new List<int>());
            }
            mOwnedCostumes[name].Add(i);
            Commands.AchievementControl.RefreshCostumesByCharacter(ch);
        }

        /// <summary>
        /// Looks up the requirement in the character's array using the full costume index, so
        /// entries 0 and 1 of each array are never read here. An out-of-range index or another
        /// character type gives NONE.
        /// </summary>
        internal Constants.REQ GetCostumeRequeriment(Constants.CHARACTER_TYPE ch, int i) {
            if (i < 2) {
                return Constants.REQ.NONE;
            }
            Constants.REQ[] list;
            switch (ch) {
                case Constants.CHARACTER_TYPE.GAL:
                    list = Constants.SHOP_COSTUMES_GAL_REQ;
                    break;
                case Constants.CHARACTER_TYPE.MINOTAUR:
                    list = Constants.SHOP_COSTUMES_MINOTAUR_REQ;
                    break;
                case Constants.CHARACTER_TYPE.MASTER:
                    list = Constants.SHOP_COSTUMES_MASTER_REQ;
                    break;
                default:
                    return Constants.REQ.NONE;
            }
            if (i >= list.Length) {
                return Constants.REQ.NONE;
            }
            return list[i];
        }

        internal void ViewCostume(Constants.CHARACTER_TYPE ch, int i) {
            if (i < 2) {
                return;
            }
            if (IsNewCostume(ch, i)) {
                this.mNewCostumes[ch.ToString()].Remove(i);
            }
        }

        private void MarkNewCostume(Constants.CHARACTER_TYPE ch, int i) {
            if (i < 2) {
                return;
            }
            var name = ch.ToString();
            if (!mNewCostumes.ContainsKey(name)) {
                mNewCostumes.Add(name, new List<int>());
            }
            if (!mNewCostumes[name].Contains(i)) {
                mNewCostumes[name].Add(i);
            }
        }

        /// <summary>
        /// Reading this can change state: a costume that is no longer available is taken out of the
        /// new list before the check. Indices below 2 are never new.
        /// </summary>
        internal bool IsNewCostume(Constants.CHARACTER_TYPE ch, int i) {
            if (i < 2) {
                return false;
            }
            var name = ch.ToString();
            if (!mNewCostumes.ContainsKey(name)) return false;
            if (!IsCostumeAvailable(ch, i)) {
                mNewCostumes[name].Remove(i);
            }
            return mNewCostumes[name].Contains(i);
        }

        /// <summary>
        /// With all content enabled, no item is ever shown as new.
        /// </summary>
        internal bool IsNewItem(Constants.SHOP_ITEM item) {
            if (Program.ENABLED_ALL_CONTENT) { return false; }
            return mNewItems.Contains(item);
        }

        /// <summary>
        /// Unlocks the first tip, in SHOP_TIPS order, that is not yet available. When all content
        /// is enabled, every tip counts as available, so nothing unlocks.
        /// </summary>
        internal void UnlockNextTip() {
            foreach (Constants.TIP tip in Constants.SHOP_TIPS) {
                if (!IsTipAvailable(tip)) {
                    UnlockTip(tip);
                    break;
                }
            }
        }

        /// <summary>
        /// An earned tip is also marked new until ViewTip clears it. Earning the same tip again
        /// does nothing.
        /// </summary>
        internal void UnlockTip(Constants.TIP tip) {
            if (mEarnedTips.Contains(tip)) return;
            mEarnedTips.Add(tip);
            mNewTips.Add(tip);
        }

        internal bool IsTipAvailable(Constants.TIP tip) {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            return mEarnedTips.Contains(tip);
        }

        internal bool IsTipSold(Constants.TIP tip) {
            return IsTipAvailable(tip);
        }

        /// <summary>
        /// Buying a tip requires it to be earned already and costs a fixed 50 coins. It returns
        /// true only when the purchase goes through. Every other path plays a cancel sound, shows a
        /// message and returns false. Opening it always clears the tip's new marker first.
        /// </summary>
        internal static bool TryButTip(Constants.TIP tip, IUIContainer container) {
            Inst.ViewTip(tip);
            if (Inst.IsTipAvailable(tip)) {
                if (Inst.Coins < 50) {
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    Commands.MakeJumpCoin();
                    container.Push(new MessageBox(
                        "SHOP_NOT_ENOUGH_COINS",
                        "YOU_NEED_{0}_COINS_TO_PURCHASE_THIS_ITEM",
                        "OK", (50).ToString(), "", "",
                        -1));
                } else {
                    Inst.Spend(50);
                    Inst.mSoldTips.Add(tip);
                    return true;
                }
            } else {
                Commands.PlaySound(UISkin.Default.SoundCancel);
                container.Push(new MessageBox(
                    "SHOP_TIP_NOT_AVAILABLE_TITLE",
                    "SHOP_TIP_NOT_AVAILABLE_MSG",
                    "GOT_IT", "", "", "",
                    -1));
            }
            return false;
        }

        internal void ViewTip(Constants.TIP tip) {
            if (IsNewTip(tip)) {
                mNewTips.Remove(tip);
            }
        }

        internal bool IsNewTip(Constants.TIP tip) {
            return mNewTips.Contains(tip);
        }

        internal bool AreNewTips() {
            return mNewTips.Count > 0;
        }

        /// <summary>
        /// Clamps Coins at 0. TotalSpendCoins still grows by the full price, even when it is more
        /// than the balance.
        /// </summary>
        private void Spend(int price) {
            Coins -= price;
            if (Coins < 0) {
                Coins = 0;
            }
            this.TotalSpendCoins += price;
        }

        /// <summary>
        /// Clamps Coins at 99999. TotalEarnedCoins still counts the full amount, so 99990 + 50
        /// leaves Coins at 99999 while the total grows by 50.
        /// </summary>
        internal void AddCoins(int coins) {
            this.Coins += coins;
            this.TotalEarnedCoins += coins;
            if (Coins > 99999) {
                Coins = 99999;
            }
        }

        /// <summary>
        /// Records a training result for one character. The time in seconds becomes whole
        /// milliseconds, for example 12.3456 s becomes 12345. It replaces the grade's slot when
        /// faster or when the slot is empty (negative). The belt only ever rises. Reaching RED or
        /// above meets the red-belt requirements. BLACK is checked inside that branch, so it counts
        /// only if it sorts at or after RED.
        /// </summary>
        internal void EarnBelt(string aChar, Constants.BELT aBelt, float aTime)
        {
            aChar = aChar.ToUpperInvariant();
            // Keys are the ToString of the three character types, so any other name ends the call
            // with nothing recorded.
            if (!mBelts.ContainsKey(aChar))
            {
                return;
            }
            var curBelt = mBelts[aChar];
            var timeMs = (int)(aTime*1000);
            // The grade is an index into the three-slot array that Reset and ApplyXML create.
            var grade = Commands.GetTrainingGrade();
            var prevTime = mTrainingTimes[aChar][grade];
            if(timeMs < prevTime || prevTime < 0)
            {
                mTrainingTimes[aChar][grade] = timeMs;
            }
            if (curBelt < aBelt)
            {
                mBelts[aChar] = aBelt;
                if(aBelt >= Constants.BELT.RED)
                {
                    MeetNewRequeriment(Constants.REQ.ANY_RED_BELT);
                    if (aChar == Constants.CHARACTER_TYPE.GAL.ToString())
                    {
                        MeetNewRequeriment(Constants.REQ.GAL_RED_BELT);
                    }
                    else if (aChar == Constants.CHARACTER_TYPE.MINOTAUR.ToString())
                    {
                        MeetNewRequeriment(Constants.REQ.MINOTAUR_RED_BELT);
                    }
                    else if (aChar == Constants.CHARACTER_TYPE.MASTER.ToString())
                    {
                        MeetNewRequeriment(Constants.REQ.MASTER_RED_BELT);
                    }
                    if(aBelt == Constants.BELT.BLACK)
                    {
                        MeetNewRequeriment(Constants.REQ.ANY_BLACK_BELT);
                        if (aChar == Constants.CHARACTER_TYPE.GAL.ToString())
                        {
                            MeetNewRequeriment(Constants.REQ.GAL_BLACK_BELT);
                        }
                        else if (aChar == Constants.CHARACTER_TYPE.MINOTAUR.ToString())
                        {
                            MeetNewRequeriment(Constants.REQ.MINOTAUR_BLACK_BELT);
                        }
                        else if (aChar == Constants.CHARACTER_TYPE.MASTER.ToString())
                        {
                            MeetNewRequeriment(Constants.REQ.MASTER_BLACK_BELT);
                        }
                    }
                }
            }
        }

        internal Constants.BELT GetBelt(string aChar) {
            aChar = aChar.ToUpperInvariant();
            Constants.BELT value = Constants.BELT.WHITE;
            mBelts.TryGetValue(aChar, out value);
            return value;
        }

        /// <summary>
        /// Returns the stored milliseconds as seconds. An unknown character gives -1. An empty slot
        /// holds -1 and so gives -0.001.
        /// </summary>
        internal float GetTrainingTime(string aChar, int grade)
        {
            aChar = aChar.ToUpperInvariant();
            int[] times = null;
            mTrainingTimes.TryGetValue(aChar, out times);
            if(times == null)
            {
                return -1f;
            }
            return 1e-3f * (float)times[grade];
        }

        internal void SetScoreAttackScore(string aCharacter, int aScore)
        {
            aCharacter = aCharacter.ToUpperInvariant();
            mScoreAttackScores[aCharacter] = aScore;
        }

        /// <summary>
        /// Keys are upper-cased, matching SetScoreAttackScore, so the character name's casing does
        /// not matter.
        /// </summary>
        internal int GetScoreAttackScore(string aCharacter = "")
        {
            aCharacter = aCharacter.ToUpperInvariant();
            int score = -1;
            mScoreAttackScores.TryGetValue(aCharacter, out score);
            return score;
        }

        /// <summary>
        /// A missing entry leaves ms at 0, so the result is 0 seconds.
        /// </summary>
        internal float GetTimeAttackTime(string aCharacter = "")
        {
            aCharacter = aCharacter.ToUpperInvariant();
            int ms = 0;
            mTimeAttackTimes.TryGetValue(aCharacter, out ms);
          
            return ms * 1e-3f;
        }

        /// <summary>
        /// Converts the stored integer with Commands.GetTimeByMS and logs both hits and misses. A
        /// missing key gives -1, which SetBestTime reads as no record yet.
        /// </summary>
        internal float GetBestTime(string aKey)
        {
            int ms;
            if (mBestTimes.TryGetValue(aKey, out ms))
            {
                System.Console.WriteLine("READED SPEEDRUN TIME: \"" + aKey + "\" [" + Commands.GetTimeStringMSH(Commands.GetTimeByMS(ms)) + "]");
                return Commands.GetTimeByMS(ms);
            }
            else
            {
                System.Console.WriteLine("FAILED TO READ SPEEDRUN TIME: \"" + aKey+"\"");
            }
            return -1;
        }

        /// <summary>
        /// Stores aTime only when it is positive and beats the current record, or when there is
        /// none yet. The key is not upper-cased, unlike the per-character getters.
        /// </summary>
        internal void SetBestTime(string aKey, float aTime)
        {
            if(aTime <= 0) return;
            var prevTime = GetBestTime(aKey);
            if(prevTime < 0 || aTime < prevTime)
            {
                System.Console.WriteLine("SAVE SPEEDRUN TIME: \"" + aKey + "\" [" + Commands.GetTimeStringMSH(aTime) + "]");
                mBestTimes[aKey] = Commands.GetMilliseconds(aTime);
            }
        }

        internal void ViewCharacter(Constants.CHARACTER_TYPE chType) {
            if (IsNewCharacter(chType)) {
                mNewCharacters.Remove(chType);
            }
        }

        /// <summary>
        /// Like IsNewCostume, this prunes while it reads: a character that is not available is
        /// removed from the new list before the check.
        /// </summary>
        internal bool IsNewCharacter(Constants.CHARACTER_TYPE chType) {
            if (!IsCharacterAvailable(chType)) {
                mNewCharacters.Remove(chType);
            }
            return mNewCharacters.Contains(chType);
        }

        internal bool IsAnyNewCharacter() {
            return mNewCharacters.Count > 0;
        }

        /// <summary>
        /// The three main characters always count as sold. Any other type must be in
        /// mSoldCharacters unless all content is enabled.
        /// </summary>
        internal bool IsSoldCharacter(Constants.CHARACTER_TYPE chType) {
            if (Program.ENABLED_ALL_CONTENT) { return true; }
            switch (chType) {
                case Constants.CHARACTER_TYPE.GAL:
                case Constants.CHARACTER_TYPE.MINOTAUR:
                case Constants.CHARACTER_TYPE.MASTER:
                    return true;
                default: break;
            }
            return mSoldCharacters.Contains(chType);
        }

        /// <summary>
        /// Available once the defeat count reaches the requirement. With all content enabled, the
        /// count reads as 9999, so the needed amount is not above zero for any requirement up to
        /// 9999.
        /// </summary>
        internal bool IsCharacterAvailable(Constants.CHARACTER_TYPE chType) {
            return (GetCharacterDefeatNeeded(chType) <= 0);
        }

        internal int GetCharacterDefeatNeeded(Constants.CHARACTER_TYPE chType) {
            return Constants.GetCharacterDefeatRequeriment(chType) - GetCharacterDefeatCount(chType);
        }

        internal int GetCharacterDefeatCount(Constants.CHARACTER_TYPE chType)
        {
            if (Program.ENABLED_ALL_CONTENT) { return 9999; }
            int val;
            if(mEnemyDefeatCount.TryGetValue(chType.ToString(), out val))
            {
                return val;
            }
            return 0;
        }

        /// <summary>
        /// Buying is refused with a warning while Commands reports no enemy-playable mode.
        /// Otherwise it runs the usual confirmation flow at the character's price. Coins are
        /// checked at confirm time, and failAction, if given, replaces the default message box.
        /// </summary>
        internal static void TryBuyCharacter(Constants.CHARACTER_TYPE ch, IUIContainer container, System.Action soldAction, System.Action failAction) {
            if (!Commands.IsAvailableAnyEnemyPlayableMode())
            {
                Commands.PlaySound(UISkin.Default.SoundCancel);
                container.Push(new MessageBox(
                    "TITLE_WARNING_UNAVAILABLE_ENEMY_MODES",
                    "SHOP_WARNING_UNAVAILABLE_ENEMY_MODES",
                    "GOT_IT", "", "", "",
                    -1));
            }
            else
            {
                Commands.PlaySound(UISkin.Default.SoundSelect);
                int price = Constants.GetCharacterPrice(ch);
                container.Push(new ConfirmationPopUp(
                "TITLE_BUY_CHARACTER_{0}",
                "BUY_CHARACTER_BY_{1}",
                false,
                (System.Action)delegate {
                    if (Inst.Coins >= price) {
                        Inst.Spend(price);
                        Inst.BuyCharacter(ch);
                        if (soldAction != null) {
                            soldAction();
                        }
                        return;
                    }
                    if (failAction != null) {
                        failAction();
                        return;
                    }
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    Commands.MakeJumpCoin();
                    container.Push(new MessageBox(
                        "SHOP_NOT_ENOUGH_COINS",
                        "YOU_NEED_{0}_COINS_TO_PURCHASE_THIS_ITEM",
                        "OK", price.ToString(), "", "",
                        -1));
                },
                null, 177,
                Commands.GetCharacterName(ch),
                price.ToString(),
                ""));
            }
        }

        internal void BuyCharacter(Constants.CHARACTER_TYPE chType) {
            mSoldCharacters.Add(chType);
            Commands.AchievementControl.RefreshCharacterSold();
        }

        /// <summary>
        /// Grants an item with no coin cost and marks it new. Items already sold are left alone, so
        /// neither list gets a duplicate.
        /// </summary>
        internal void UnlockContent(Constants.SHOP_ITEM item) {
            if (!mSoldItems.Contains(item)) {
                mSoldItems.Add(item);
                mNewItems.Add(item);
            }
        }

        /// <summary>
        /// PlayingTime is in seconds and must go strictly past NextTipTime. At most one tip unlocks
        /// per call, even if a large step passes more than one threshold. For example, 850 + 100 =
        /// 950 is past 900, so one tip unlocks and the threshold moves to 1800.
        /// </summary>
        internal void AddPlayingTime(uint seconds) {
            PlayingTime += seconds;
            if (PlayingTime > NextTipTime) {
                UnlockNewTipByTime();
            }
        }

        /// <summary>
        /// Raises the counter and recomputes the threshold before unlocking. It then earns the
        /// first tip in SHOP_TIPS order not yet in mEarnedTips, checking the list directly rather
        /// than through the all-content flag.
        /// </summary>
        private void UnlockNewTipByTime() {
            EarnedTipsByTime++;
            NextTipTime = GetNextTipTime();
            foreach (var requeriment in Constants.SHOP_TIPS) {
                if (!mEarnedTips.Contains(requeriment)) {
                    UnlockTip(requeriment);
                    return;
                }
            }
        }

        internal bool HasAnyEnding() {
            return mEndings.Count > 0;
        }

        internal bool HasEnding(string endingCode) {
            return this.mEndings.Contains(endingCode);
        }

        /// <summary>
        /// Builds the ending code from the key and the letters of the characters present, in a
        /// fixed order. For example, key 'A' with the first and third flags gives "AGF". Each code
        /// is stored once. The quarter and half goals use integer division of
        /// Constants.ENDING_COUNT: with a count of 12 they fire at 3 and 6 codes. Codes that are
        /// not real endings would also count toward them.
        /// </summary>
        internal void RegisterEnding(
            char aEndingKey,
            bool aIsGal,
            bool aIsMinotaur,
            bool aIsMaster)
        {
            var endingCode = aEndingKey.ToString();
            if (aIsGal) {
                endingCode += "G";
            }
            if (aIsMinotaur) {
                endingCode += "R";
            }
            if (aIsMaster) {
                endingCode += "F";
            }
            if (!HasEnding(endingCode))
            {
                mEndings.Add(endingCode);
            }
            if (mEndings.Count >= Constants.ENDING_COUNT / 4)
            {
                MeetNewRequeriment(Constants.REQ.VIEW_QUARTER_ENDINGS);
            }
            if (mEndings.Count >= Constants.ENDING_COUNT / 2)
            {
                MeetNewRequeriment(Constants.REQ.VIEW_HALF_ENDINGS);
            }
            if (mEndings.Count >= Constants.ENDING_COUNT)
            {
                MeetNewRequeriment(Constants.REQ.VIEW_ALL_ENDINGS);
            }
        }
    }
}
