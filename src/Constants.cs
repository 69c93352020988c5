/*
 * Holds the game's fixed numbers and lookup tables: screen size, physics and timing values, and
 * enums for characters, settings, progress and shop items. Switch- and array-based lookups turn
 * those enums into prices, unlock requirements, costume keys and rank thresholds. Settings stored
 * as strings are turned back into enums through GetEnumValue, which falls back to a default chosen
 * per setting. Costume and requirement tables are parallel arrays read with the same index, and
 * the three rank tables share one clamped index. WINDOW_SCALE and TXT_NEW are the only values that
 * can change.
 */
using System;
using System.Linq;
using IxnoNix.Core;

namespace BeatEmUpGame
{
    public static class Constants
    {
        #region SCREEN
        /// <summary>
        /// The logical resolution. Assets sizes its surfaces from these two values and takes half
        /// the width as its center.
        /// </summary>
        public const int SCREEN_WIDTH = 354;
        public const int SCREEN_HEIGHT = 200;
        /// <summary>
        /// Not const, so unlike the screen size it can be assigned at run time.
        /// </summary>
        public static int WINDOW_SCALE = 3;
        #endregion

        #region GAMEPLAY
        public const int MAX_PLAYERS = 3;
        public const float DEFAULT_GRAVITY = 800f;
        public const int KEEP_IN_SCREEN_VALUE = -16;
        public const bool OLD_SCHOOL_MODE = false;
        public const int TIE_PAUSE_FRAMES = 4;
        public const int MAX_FLOOR_DAMAGE_TO_RUIN_COMBOS = 3;
        public const int LAST_TRAINING = 2;
        public const int ENDING_COUNT = 56;
        /// <summary>
        /// Math.PI is itself a constant, so the product can be a compile-time const. It is computed
        /// in double and then narrowed to float.
        /// </summary>
        public const float TWO_PI = (float)(Math.PI * 2.0);
        public const string V_AUTO_LOAD_ACCESS = "auto_load_access";
        public static readonly Color CORPSE_COLOR = Palette.GRAY;
        #endregion

        #region TIME
        /// <summary>
        /// One frame at 60 frames per second, about 0.0167 seconds.
        /// </summary>
        public const float SECONDS_BY_FRAME = 1f / 60f;
        public const float SECONDS_BY_MINUTE = 60f;
        public const float SECONDS_BY_HOUR = 3600f;
        #endregion

        #region TRANSITIONS
        public static readonly Color TRANSITION_COLOR = Palette.BLACK;
        public static readonly Color TRANSITION_SHADOWS_COLOR = Palette.VERY_DARK_VIOLET;
        #endregion

        #region TEXTS
        /// <summary>
        /// Starts as the literal "NEW!" and keeps it until RefreshGenericsTexts replaces it with
        /// the text manager's entry for the key TXT_NEW.
        /// </summary>
        public static string TXT_NEW = "NEW!";

        /// <summary>
        /// Overwrites the field each time it runs. Any code that copied the previous string earlier
        /// keeps that old copy, since strings are immutable.
        /// </summary>
        public static void RefreshGenericsTexts()
        {
            TXT_NEW = Assets.TEXT_MANAGER.GetText("TXT_NEW");
        }
        #endregion

        #region EVENTS
        public enum Events
        {
            ON_WINDOW_FULLSCREEN,
            ON_WINDOW_MODERESIZABLE
        }
        #endregion

        #region CHARACTERS
        /// <summary>
        /// GetKeyName lower-cases these member names into string keys, so renaming a member changes
        /// its key. FURRY_GAL, for example, becomes "furry_gal".
        /// </summary>
        public enum CHARACTER_TYPE
        {
            GAL,
            MINOTAUR,
            MASTER,
            PUGICAT,
            RAT,
            SUMOPIG,
            NINJADOVE,
            LEADGIRL,
            JUDOG,
            WOLF,
            FLY,
            MONKEY,
            DOBERMAN,
            THAICHICK,
            GENERALTIGER,
            BISON,
            COLONEL,
            FATCAT,
            CHEETA,
            TURTLE,
            BAT,
            LEADER,
            FURRY_GAL,
            BRUTE_MINOTAUR,
            GENERIC_NINJA,
            SLAVEGIRL,
            MAN,
            WOMAN,
            BRAVEGIRL,
            ELDER
        }

        public enum WEAPON_TYPE
        {
            SWORD,
            PIPE,
            BOOMERANG,
            KNIFE,
            NINJASTAR
        }

        public enum ACT_ANIM
        {
            TIRED,
            NORMAL,
            DRAMATIC,
            LIEDOWN,
            LIEDOWN_FIXED,
            CHALLENGE,
            WAITING,
            PROUD,
            CROUCH,
            CHECKING_GROUND,
            THANKS,
            SAD,
            CAUGHT
        }

        /// <summary>
        /// The three characters that have costume lists. The costume, price and requirement lookups
        /// below treat exactly these three as a group.
        /// </summary>
        public static readonly CHARACTER_TYPE[] MAIN_CHARACTERS = new CHARACTER_TYPE[]
        {
            CHARACTER_TYPE.GAL,
            CHARACTER_TYPE.MINOTAUR,
            CHARACTER_TYPE.MASTER
        };

        /// <summary>
        /// Nineteen characters. GetCharacterPrice gives ten of them the default 500, eight of them
        /// 1000, and LEADER 2000.
        /// </summary>
        public static readonly CHARACTER_TYPE[] SHOP_CHARACTERS = new CHARACTER_TYPE[]
        {
            CHARACTER_TYPE.PUGICAT,
            CHARACTER_TYPE.RAT,
            CHARACTER_TYPE.SUMOPIG,
            CHARACTER_TYPE.JUDOG,
            CHARACTER_TYPE.WOLF,
            CHARACTER_TYPE.FLY,
            CHARACTER_TYPE.MONKEY,
            CHARACTER_TYPE.DOBERMAN,
            CHARACTER_TYPE.THAICHICK,
            CHARACTER_TYPE.BAT,
            CHARACTER_TYPE.NINJADOVE,
            CHARACTER_TYPE.LEADGIRL,
            CHARACTER_TYPE.GENERALTIGER,
            CHARACTER_TYPE.BISON,
            CHARACTER_TYPE.COLONEL,
            CHARACTER_TYPE.FATCAT,
            CHARACTER_TYPE.CHEETA,
            CHARACTER_TYPE.TURTLE,
            CHARACTER_TYPE.LEADER
        };

        /// <summary>
        /// Static initializers run in textual order, so both source arrays exist by this point. The
        /// result has 22 entries with the three main characters first. Moved above either array,
        /// this would read null.
        /// </summary>
        public static readonly CHARACTER_TYPE[] SELECTABLE_CHARACTERS = MAIN_CHARACTERS.Concat(SHOP_CHARACTERS).ToArray();

        /// <summary>
        /// "GENERALTIGER" becomes "generaltiger". ToLowerInvariant gives the same result whatever
        /// the machine's culture.
        /// </summary>
        public static string GetKeyName(CHARACTER_TYPE aCharacterType)
        {
            return aCharacterType.ToString().ToLowerInvariant();
        }

        public static string GetKeyName(WEAPON_TYPE aWeaponType)
        {
            return aWeaponType.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The default branch covers every type not named here. A shop character such as RAT costs
        /// 500, and so would any non-shop type passed in.
        /// </summary>
        public static int GetCharacterPrice(CHARACTER_TYPE aCharacterType)
        {
            switch (aCharacterType)
            {
                case CHARACTER_TYPE.GAL:
                case CHARACTER_TYPE.MINOTAUR:
                case CHARACTER_TYPE.MASTER:
                    return 0;
                case CHARACTER_TYPE.NINJADOVE:
                case CHARACTER_TYPE.LEADGIRL:
                case CHARACTER_TYPE.GENERALTIGER:
                case CHARACTER_TYPE.BISON:
                case CHARACTER_TYPE.COLONEL:
                case CHARACTER_TYPE.FATCAT:
                case CHARACTER_TYPE.CHEETA:
                case CHARACTER_TYPE.TURTLE:
                    return 1000;
                case CHARACTER_TYPE.LEADER:
                    return 2000;
                default:
                    return 500;
            }
        }

        /// <summary>
        /// Uses the same grouping as the price lookup, except that LEADER joins the group returning
        /// 1. Any other type, whether in the shop or not, returns 20.
        /// </summary>
        public static int GetCharacterDefeatRequeriment(CHARACTER_TYPE aCharacterType)
        {
            switch (aCharacterType)
            {
                case CHARACTER_TYPE.GAL:
                case CHARACTER_TYPE.MINOTAUR:
                case CHARACTER_TYPE.MASTER:
                    return 0;
                case CHARACTER_TYPE.NINJADOVE:
                case CHARACTER_TYPE.LEADGIRL:
                case CHARACTER_TYPE.GENERALTIGER:
                case CHARACTER_TYPE.BISON:
                case CHARACTER_TYPE.COLONEL:
                case CHARACTER_TYPE.FATCAT:
                case CHARACTER_TYPE.CHEETA:
                case CHARACTER_TYPE.TURTLE:
                case CHARACTER_TYPE.LEADER:
                    return 1;
                default:
                    return 20;
            }
        }
        #endregion

        #region COSTUMES
        /// <summary>
        /// Index 0 is the character's base key, and indexes 1 to 9 add _c2 through _c10. Each list
        /// has ten entries, matching the ten requirements in its parallel REQ array.
        /// </summary>
        public static readonly string[] SHOP_COSTUMES_GAL = new string[]
        {
            "gal", "gal_c2", "gal_c3", "gal_c4", "gal_c5", "gal_c6", "gal_c7", "gal_c8", "gal_c9", "gal_c10"
        };

        public static readonly string[] SHOP_COSTUMES_MINOTAUR = new string[]
        {
            "minotaur", "minotaur_c2", "minotaur_c3", "minotaur_c4", "minotaur_c5", "minotaur_c6", "minotaur_c7", "minotaur_c8", "minotaur_c9", "minotaur_c10"
        };

        public static readonly string[] SHOP_COSTUMES_MASTER = new string[]
        {
            "master", "master_c2", "master_c3", "master_c4", "master_c5", "master_c6", "master_c7", "master_c8", "master_c9", "master_c10"
        };

        /// <summary>
        /// Parallel to SHOP_COSTUMES_GAL by index: the first three costumes need nothing, while
        /// index 3, "gal_c4", needs REQ.GAL_CLEAR. Both arrays must keep the same length and order.
        /// </summary>
        public static readonly REQ[] SHOP_COSTUMES_GAL_REQ = new REQ[]
        {
            REQ.NONE, REQ.NONE, REQ.NONE, REQ.GAL_CLEAR, REQ.GAL_CLEAR_NORMAL, REQ.GAL_RED_BELT,
            REQ.GAL_CLEAR_HARD, REQ.GAL_BLACK_BELT, REQ.GAL_CLEAR_HARDEST, REQ.GAL_CLEAR_INSANE
        };

        public static readonly REQ[] SHOP_COSTUMES_MINOTAUR_REQ = new REQ[]
        {
            REQ.NONE, REQ.NONE, REQ.NONE, REQ.MINOTAUR_CLEAR, REQ.MINOTAUR_CLEAR_NORMAL, REQ.MINOTAUR_RED_BELT,
            REQ.MINOTAUR_CLEAR_HARD, REQ.MINOTAUR_BLACK_BELT, REQ.MINOTAUR_CLEAR_HARDEST, REQ.MINOTAUR_CLEAR_INSANE
        };

        public static readonly REQ[] SHOP_COSTUMES_MASTER_REQ = new REQ[]
        {
            REQ.NONE, REQ.NONE, REQ.NONE, REQ.MASTER_CLEAR, REQ.MASTER_CLEAR_NORMAL, REQ.MASTER_RED_BELT,
            REQ.MASTER_CLEAR_HARD, REQ.MASTER_BLACK_BELT, REQ.MASTER_CLEAR_HARDEST, REQ.MASTER_CLEAR_INSANE
        };

        /// <summary>
        /// Only the three main characters have lists. Any other type gets null, which GetCostumeKey
        /// checks before indexing.
        /// </summary>
        public static string[] GetCostumeList(CHARACTER_TYPE aCharacterType)
        {
            switch (aCharacterType)
            {
                case CHARACTER_TYPE.GAL: return SHOP_COSTUMES_GAL;
                case CHARACTER_TYPE.MINOTAUR: return SHOP_COSTUMES_MINOTAUR;
                case CHARACTER_TYPE.MASTER: return SHOP_COSTUMES_MASTER;
                default: return null;
            }
        }

        /// <summary>
        /// Returns null both for a character without costumes and for an index outside 0 to 9, for
        /// example (GAL, 10) or (RAT, 0).
        /// </summary>
        public static string GetCostumeKey(CHARACTER_TYPE aCharacterType, int aIndex)
        {
            string[] lList = GetCostumeList(aCharacterType);
            if (lList == null || aIndex < 0 || aIndex >= lList.Length)
            {
                return null;
            }
            return lList[aIndex];
        }

        /// <summary>
        /// An unknown character or an out-of-range index returns REQ.NONE, the same value the first
        /// three costumes have. This method alone therefore cannot tell them apart from a free
        /// costume; a null from GetCostumeKey is what marks the index as invalid.
        /// </summary>
        public static REQ GetCostumeRequeriment(CHARACTER_TYPE aCharacterType, int aIndex)
        {
            REQ[] lList;
            switch (aCharacterType)
            {
                case CHARACTER_TYPE.GAL: lList = SHOP_COSTUMES_GAL_REQ; break;
                case CHARACTER_TYPE.MINOTAUR: lList = SHOP_COSTUMES_MINOTAUR_REQ; break;
                case CHARACTER_TYPE.MASTER: lList = SHOP_COSTUMES_MASTER_REQ; break;
                default: return REQ.NONE;
            }
            if (aIndex < 0 || aIndex >= lList.Length)
            {
                return REQ.NONE;
            }
            return lList[aIndex];
        }
        #endregion

        #region SETTINGS
        /// <summary>
        /// When a stored string does not parse, GetDifficulty falls back to NORMAL rather than to
        /// the first member, EASY.
        /// </summary>
        public enum DIFFICULTY
        {
            EASY,
            NORMAL,
            HARD,
            HARDEST,
            INSANE,
            UNFAIR
        }

        public enum SPEED
        {
            SPEED_NORMAL,
            SPEED_FAST,
            SPEED_TURBO
        }

        public enum FRIENDLY_HIT_MODE
        {
            DISABLED,
            LOW_DAMAGE,
            FULL_DAMAGE
        }

        public enum EXTRA_HUD_MODE
        {
            EXTRA_HUD_EMPTY,
            EXTRA_HUD_SPEEDRUN
        }

        /// <summary>
        /// Same string as VIDEO_MODE[0].
        /// </summary>
        public const string VIDEO_MODE_DEFAULT = "SCREEN_MODE_WINDOW";

        public static readonly string[] VIDEO_MODE = new string[]
        {
            "SCREEN_MODE_WINDOW",
            "SCREEN_MODE_FULLSCREEN"
        };

        public static readonly string[] VIDEO_EFFECT = new string[]
        {
            "POST_EFFECT_NONE",
            "POST_EFFECT_SMOOTHING",
            "POST_EFFECT_CRT_TV",
            "POST_EFFECT_CRT_TV_OLD"
        };

        public static readonly string[] SCANLINES_MODE = new string[]
        {
            "SCANLINES_NONE",
            "SCANLINES_SLIGHT",
            "SCANLINES_FULL"
        };

        public static readonly string[] HDR_MODE = new string[]
        {
            "HDR_NONE",
            "HDR_LOW",
            "HDR_HIGH"
        };

        public static readonly string[] COLOR_MODE = new string[]
        {
            "COLOR_NORMAL",
            "COLOR_OPAQUE",
            "COLOR_DESATURATED",
            "COLOR_GRAYSCALE"
        };

        /// <summary>
        /// "HARD" returns HARD, while null, "hard" and "Medium" all return NORMAL, because this
        /// Enum.TryParse overload is case-sensitive.
        /// </summary>
        public static DIFFICULTY GetDifficulty(string aKey)
        {
            return GetEnumValue(aKey, DIFFICULTY.NORMAL);
        }

        public static SPEED GetSpeed(string aKey)
        {
            return GetEnumValue(aKey, SPEED.SPEED_NORMAL);
        }

        public static FRIENDLY_HIT_MODE GetFriendlyHitMode(string aKey)
        {
            return GetEnumValue(aKey, FRIENDLY_HIT_MODE.DISABLED);
        }

        public static EXTRA_HUD_MODE GetExtraHudMode(string aKey)
        {
            return GetEnumValue(aKey, EXTRA_HUD_MODE.EXTRA_HUD_EMPTY);
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings, so "2" for DIFFICULTY gives HARD. A number
        /// that matches no member still parses to that raw value rather than the default. The
        /// struct constraint is what TryParse&lt;T&gt; requires; a non-enum struct compiles but
        /// throws at run time.
        /// </summary>
        private static T GetEnumValue<T>(string aKey, T aDefault) where T : struct
        {
            T lValue;
            if (aKey == null || !Enum.TryParse(aKey, out lValue))
            {
                return aDefault;
            }
            return lValue;
        }
        #endregion

        #region PROGRESS
        public enum BELT
        {
            WHITE,
            YELLOW,
            RED,
            PURPLE,
            BLACK
        }

        public enum STORY_EVENT
        {
            FIRST_GIRL_DEAD,
            FIRST_GIRL_SAVED,
            FIRST_GIRL_TRAGIC_DEAD,
            REFUGE_PEOPLE_DEAD,
            REFUGE_PEOPLE_SAVED,
            SPY_DEAD,
            SPY_SAVED,
            SLAUGHTERHOUSE_GIRLS_SAVED,
            CONFRONT_FLY_BROTHERS,
            CONFRONT_BISONTE,
            CONFRONT_FATCAT,
            CONFRONT_STONE_MINOTAUR
        }

        /// <summary>
        /// Unlock conditions used by the costume and shop tables. NONE is what those lookups return
        /// for anything without a condition.
        /// </summary>
        public enum REQ
        {
            NONE,
            PLAY_COUNT_1,
            VS_MODE_AVAILABLE,
            DIRECT_CLEAR_EASY,
            DIRECT_CLEAR_NORMAL,
            DIRECT_CLEAR_HARD,
            DIRECT_CLEAR_HARDEST,
            ANY_CLEAR_NORMAL,
            ANY_CLEAR_HARD,
            ANY_CLEAR_HARDEST,
            ANY_CLEAR_INSANE,
            ANY_CLEAR_EXTRA_SPEED,
            ANY_CLEAR_NORMAL_1P_OR_2P,
            ANY_CLEAR_HARDEST_1P,
            ANY_1CC,
            ANY_1CC_HARDEST,
            GAL_CLEAR,
            GAL_CLEAR_NORMAL,
            GAL_CLEAR_HARD,
            GAL_CLEAR_HARDEST,
            GAL_CLEAR_INSANE,
            MINOTAUR_CLEAR,
            MINOTAUR_CLEAR_NORMAL,
            MINOTAUR_CLEAR_HARD,
            MINOTAUR_CLEAR_HARDEST,
            MINOTAUR_CLEAR_INSANE,
            MASTER_CLEAR,
            MASTER_CLEAR_NORMAL,
            MASTER_CLEAR_HARD,
            MASTER_CLEAR_HARDEST,
            MASTER_CLEAR_INSANE,
            ANY_RED_BELT,
            ANY_BLACK_BELT,
            GAL_RED_BELT,
            GAL_BLACK_BELT,
            MINOTAUR_RED_BELT,
            MINOTAUR_BLACK_BELT,
            MASTER_RED_BELT,
            MASTER_BLACK_BELT,
            ALL_COSTUMES_GAL,
            ALL_COSTUMES_MINOTAUR,
            ALL_COSTUMES_MASTER,
            ALL_COMPLEMENTS_SOLD,
            ALL_CHARACTERS_SOLD,
            SCORE_RANK_S_ALL,
            VIEW_QUARTER_ENDINGS,
            VIEW_HALF_ENDINGS,
            VIEW_ALL_ENDINGS,
            GAL_TIME_ATTACK_RANK_S,
            GAL_TIME_ATTACK_RANK_A,
            MINOTAUR_TIME_ATTACK_RANK_S,
            MINOTAUR_TIME_ATTACK_RANK_A,
            MASTER_TIME_ATTACK_RANK_S,
            MASTER_TIME_ATTACK_RANK_A,
            GAL_SURVIVAL_RANK_S,
            GAL_SURVIVAL_RANK_A,
            MINOTAUR_SURVIVAL_RANK_S,
            MINOTAUR_SURVIVAL_RANK_A,
            MASTER_SURVIVAL_RANK_S,
            MASTER_SURVIVAL_RANK_A
        }
        #endregion

        #region SHOP
        /// <summary>
        /// GetShopItemPrice and GetShopItemRequeriment switch on these members; any member they do
        /// not name gets price 0 and REQ.NONE.
        /// </summary>
        public enum SHOP_ITEM
        {
            VS_MODE,
            TRAINING,
            SCORE_ATTACK,
            STORY_CPU_PARTNERS,
            STORY_SOLITAIRE_COOP,
            EXTRA_SPEEDS,
            DIFFICULTY_EASY,
            DIFFICULTY_HARDEST,
            DIFFICULTY_INSANE,
            DIFFICULTY_UNFAIR
        }

        public enum TIP
        {
            TIP_NOT_AVAILABLE,
            BASIC_MOVEMENT_RULES,
            BASIC_ESCAPE_ATTACKS,
            TARGET_THROW,
            LONG_RANGE_SLOW_ENEMIES,
            GET_UP_ATTACKS_ENEMIES,
            GRAB_ESCAPES,
            GRAB_ESCAPE_EXCEPTIONS,
            DEFENSE_ENEMIES,
            INVINCIBLE_MOVES,
            AIR_ATTACKS,
            WEAPON_RULES,
            BIKERS
        }

        /// <summary>
        /// Every SHOP_ITEM except VS_MODE, nine of the ten, in enum order.
        /// </summary>
        public static readonly SHOP_ITEM[] SHOP_EXTRA_SETTINGS = new SHOP_ITEM[]
        {
            SHOP_ITEM.TRAINING,
            SHOP_ITEM.SCORE_ATTACK,
            SHOP_ITEM.STORY_CPU_PARTNERS,
            SHOP_ITEM.STORY_SOLITAIRE_COOP,
            SHOP_ITEM.EXTRA_SPEEDS,
            SHOP_ITEM.DIFFICULTY_EASY,
            SHOP_ITEM.DIFFICULTY_HARDEST,
            SHOP_ITEM.DIFFICULTY_INSANE,
            SHOP_ITEM.DIFFICULTY_UNFAIR
        };

        /// <summary>
        /// All TIP members except TIP_NOT_AVAILABLE, twelve of them, in enum order.
        /// </summary>
        public static readonly TIP[] SHOP_TIPS = new TIP[]
        {
            TIP.BASIC_MOVEMENT_RULES,
            TIP.BASIC_ESCAPE_ATTACKS,
            TIP.TARGET_THROW,
            TIP.LONG_RANGE_SLOW_ENEMIES,
            TIP.GET_UP_ATTACKS_ENEMIES,
            TIP.GRAB_ESCAPES,
            TIP.GRAB_ESCAPE_EXCEPTIONS,
            TIP.DEFENSE_ENEMIES,
            TIP.INVINCIBLE_MOVES,
            TIP.AIR_ATTACKS,
            TIP.WEAPON_RULES,
            TIP.BIKERS
        };

        /// <summary>
        /// Items not listed, which here means only VS_MODE, fall to the default and cost 0.
        /// </summary>
        public static int GetShopItemPrice(SHOP_ITEM aItem)
        {
            switch (aItem)
            {
                case SHOP_ITEM.TRAINING: return 300;
                case SHOP_ITEM.SCORE_ATTACK: return 1000;
                case SHOP_ITEM.STORY_CPU_PARTNERS: return 500;
                case SHOP_ITEM.STORY_SOLITAIRE_COOP: return 500;
                case SHOP_ITEM.EXTRA_SPEEDS: return 300;
                case SHOP_ITEM.DIFFICULTY_EASY: return 100;
                case SHOP_ITEM.DIFFICULTY_HARDEST: return 500;
                case SHOP_ITEM.DIFFICULTY_INSANE: return 1000;
                case SHOP_ITEM.DIFFICULTY_UNFAIR: return 2000;
                default: return 0;
            }
        }

        /// <summary>
        /// The harder difficulties form a chain: HARDEST needs a HARD clear, INSANE needs a HARDEST
        /// clear, and UNFAIR needs an INSANE clear. TRAINING, VS_MODE and DIFFICULTY_EASY fall to
        /// the default and return NONE.
        /// </summary>
        public static REQ GetShopItemRequeriment(SHOP_ITEM aItem)
        {
            switch (aItem)
            {
                case SHOP_ITEM.SCORE_ATTACK: return REQ.VS_MODE_AVAILABLE;
                case SHOP_ITEM.STORY_CPU_PARTNERS: return REQ.PLAY_COUNT_1;
                case SHOP_ITEM.STORY_SOLITAIRE_COOP: return REQ.ANY_CLEAR_NORMAL_1P_OR_2P;
                case SHOP_ITEM.EXTRA_SPEEDS: return REQ.ANY_CLEAR_NORMAL;
                case SHOP_ITEM.DIFFICULTY_HARDEST: return REQ.ANY_CLEAR_HARD;
                case SHOP_ITEM.DIFFICULTY_INSANE: return REQ.ANY_CLEAR_HARDEST;
                case SHOP_ITEM.DIFFICULTY_UNFAIR: return REQ.ANY_CLEAR_INSANE;
                default: return REQ.NONE;
            }
        }
        #endregion

        #region RANKS
        /// <summary>
        /// Three parallel seven-entry tables indexed by rank. As the index grows, scores and floors
        /// shrink while times grow.
        /// </summary>
        private static readonly int[] RANK_SCORES = new int[] { 200000, 150000, 100000, 75000, 50000, 25000, 0 };
        private static readonly float[] RANK_TIMES = new float[] { 300f, 360f, 420f, 480f, 600f, 720f, 900f };
        private static readonly int[] RANK_FLOORS = new int[] { 30, 25, 20, 15, 10, 5, 0 };

        /// <summary>
        /// The rank is clamped to 0..6 before indexing, so -3 reads 200000 and 10 reads the last
        /// entry, 0. Out-of-range ranks never throw.
        /// </summary>
        public static int GetRankScore(string aCharacter, int aRank)
        {
            return RANK_SCORES[Math.Max(0, Math.Min(aRank, RANK_SCORES.Length - 1))];
        }

        /// <summary>
        /// Uses the same clamp: rank 2 gives 420, and rank 9 reads the last entry, 900.
        /// </summary>
        public static float GetTimeRankTime(string aCharacter, int aRank)
        {
            return RANK_TIMES[Math.Max(0, Math.Min(aRank, RANK_TIMES.Length - 1))];
        }

        /// <summary>
        /// Uses the same clamp over the floor table: rank 1 gives 25, and rank 6 gives 0.
        /// </summary>
        public static int GetSurvivalRankFloor(string aCharacter, int aRank)
        {
            return RANK_FLOORS[Math.Max(0, Math.Min(aRank, RANK_FLOORS.Length - 1))];
        }

        /// <summary>
        /// Scans from index 0 and returns the first rank whose floor threshold aFloor reaches. A
        /// floor of 22 fails 30 and 25, then meets 20, giving 2; 30 or more gives 0.
        /// </summary>
        public static int GetSurvivalRankPos(int aFloor, string aCharacter)
        {
            for (int i = 0; i < RANK_FLOORS.Length; i++)
            {
                if (aFloor >= GetSurvivalRankFloor(aCharacter, i))
                {
                    return i;
                }
            }
            // Reached only for a negative floor, since the last threshold is 0, and returns the
            // last index, 6.
            return RANK_FLOORS.Length - 1;
        }
        #endregion

        #region STAGES
        public static readonly string[] BG_LAYER_NAMES = new string[]
        {
            "BACK_FAR",
            "BACK_MID",
            "BACK_NEAR",
            "OVER_REFLECTION",
            "FRONT",
            "OVERLAY"
        };

        /// <summary>
        /// Forty-nine level keys as plain strings, listed from warehouse_on_fire to ending.
        /// </summary>
        public static readonly string[] DEBUG_SELECTABLE_LEVELS = new string[]
        {
            "warehouse_on_fire",
            "warehouse_on_fire_2",
            "warehouse_on_fire_3",
            "escape_way",
            "abandoned_city",
            "abandoned_city_2",
            "slaughterhouse",
            "slaughterhouse_2",
            "slaughterhouse_3",
            "arid_lands",
            "arid_lands_2",
            "arid_lands_cutscene",
            "human_refuge",
            "human_refuge_girl_way",
            "human_refuge_elder_way",
            "human_refuge_elder_way_2",
            "truck",
            "dungeon",
            "dungeon_2",
            "mysterious_village",
            "mysterious_village_2",
            "mysterious_village_3",
            "mysterious_village_4",
            "dark_forest",
            "dark_forest_2",
            "dark_forest_swamp",
            "dark_forest_rainy",
            "cave_entrance",
            "cave_interior",
            "cave_raft",
            "cave_interior_2",
            "cave_fast_tunnel",
            "cabaret_entrance",
            "cabaret_hall",
            "cabaret_room",
            "cabaret_trap",
            "cabaret_floor_trap",
            "beach",
            "beach_2",
            "beach_surfing",
            "death_island_coast",
            "death_island",
            "death_island_path",
            "fortress_entrance",
            "fortress_elevator",
            "fortress_passage",
            "fortress_party_room",
            "fortress_boss_hall",
            "ending"
        };
        #endregion
    }
}
