/*
 * Builds every font, surface, shader, image and animation library and sound as a static readonly
 * field. Each one is created through a helper that also files it in one of two lists:
 * mDefaultAssets for what the first screens use, and mOtherAssets for the rest, with sounds also
 * kept in a key-to-sound map. Creating a field does not load it. LoadDefault loads the first list,
 * and LoadAll loads both and then registers every sound by key with CommonData. DisposeAll
 * releases both lists in reverse order.
 */
using System.Collections.Generic;
using BeatEmUpGame.Data;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Services;

namespace BeatEmUpGame
{
    /// <summary>
    /// Static field initializers run in textual order the first time the class is used, so the
    /// position of each declaration matters. A helper that touches a list or library declared
    /// further down would see null.
    /// </summary>
    public static class Assets
    {
        #region PATHS
        /// <summary>
        /// Folder prefixes are joined to file names by plain concatenation, so each one ends in a
        /// slash except IMAGES_PATH. That one is handed to ImageLibrary as a separate argument
        /// instead of being concatenated.
        /// </summary>
        private const string FONTS_PATH = "assets/fonts/";
        private const string IMAGES_PATH = "assets/images";
        private const string ANIMS_PATH = "assets/anims/";
        private const string SHADERS_PATH = "assets/shaders/";
        private const string SOUNDS_PATH = "assets/sounds/";
        private const string VOICES_PATH = "assets/voices/";
        #endregion

        /// <summary>
        /// These three collections must stay above every field that calls a Create or Add helper.
        /// Declared later, they would still be null when the font, surface and sound initializers
        /// run, and type initialization would fail. Each list keeps declaration order, which Load
        /// follows and Dispose reverses.
        /// </summary>
        private static readonly List<Asset> mDefaultAssets = new List<Asset>();
        private static readonly List<Asset> mOtherAssets = new List<Asset>();
        /// <summary>
        /// Maps the exact key given to CreateSound, such as "SND_CASH", to its Sound. LoadAll hands
        /// each pair to CommonData under that same key.
        /// </summary>
        private static readonly Dictionary<string, Sound> mSounds = new Dictionary<string, Sound>();

        #region GENERAL
        /// <summary>
        /// Equals 354 / 2 = 177, the horizontal midpoint of the logical screen, fixed at compile
        /// time from Constants.SCREEN_WIDTH.
        /// </summary>
        public const int GAME_NAMAGO_CENTER = Constants.SCREEN_WIDTH / 2;

        public static readonly IndexSource INDEX_SOURCE = new IndexSource();

        /// <summary>
        /// Reads LocalizableTextManager.Inst on every access instead of caching it, so callers get
        /// whatever instance that property returns at the time.
        /// </summary>
        public static LocalizableTextManager TEXT_MANAGER
        {
            get { return LocalizableTextManager.Inst; }
        }
        #endregion

        #region FONTS
        /// <summary>
        /// Each font is filed as a default asset and loaded by LoadDefault. The two numbers are the
        /// character cell width and height passed to ImageFont; for example, "small" reads
        /// assets/fonts/small.png with 6 by 9 cells.
        /// </summary>
        public static readonly ImageFont FONT_SMALL = CreateFont("small", 6, 9);
        public static readonly ImageFont FONT_SMALL_PLAIN = CreateFont("small_plain", 6, 9);
        public static readonly ImageFont FONT_DEFAULT = CreateFont("default", 7, 12);
        public static readonly ImageFont FNT_CLEARLY = CreateFont("clearly", 7, 11);
        /// <summary>
        /// The only font created with a non-zero horizontal spacing, -1, which CreateFont passes
        /// straight to ImageFont.
        /// </summary>
        public static readonly ImageFont FNT_COMIC = CreateFont("comic", 8, 12, -1);
        public static readonly ImageFont FNT_RAGE = CreateFont("rage", 10, 14);
        public static readonly ImageFont FNT_POWER_GOLD = CreateFont("power_gold", 10, 14);
        public static readonly ImageFont FNT_SCORE = CreateFont("score", 8, 10);
        public static readonly ImageFont FNT_CLEAN_BOLD = CreateFont("clean_bold", 8, 12);
        public static readonly ImageFont FNT_INFORMAL = CreateFont("informal", 7, 12);
        #endregion

        #region SURFACES
        /// <summary>
        /// Seven separate Surface objects, one per CreateSurface call, all sized to the 354 by 200
        /// logical screen and all loaded with the defaults.
        /// </summary>
        public static readonly Surface SURFACE_INGAME = CreateSurface();
        public static readonly Surface SURFACE_INGAME_ALT = CreateSurface();
        public static readonly Surface SURFACE_INGAME_ALT_2 = CreateSurface();
        public static readonly Surface SURFACE_INGAME_BG = CreateSurface();
        public static readonly Surface SURFACE_INGAME_BLUR = CreateSurface();
        public static readonly Surface SURFACE_INGAME_CLEAN = CreateSurface();
        public static readonly Surface SURFACE_TRANSITION = CreateSurface();
        #endregion

        #region SHADERS
        /// <summary>
        /// Every shader reads assets/shaders/&lt;name&gt;.frag. All are default assets, so
        /// LoadDefault loads them along with the fonts.
        /// </summary>
        public static readonly Shader SHADER_TV_FRAME = CreateShader("tv_frame");
        public static readonly Shader SHADER_REPLACE = CreateShader("replace");
        public static readonly Shader SHADER_ADDITIVE_TINT = CreateShader("additive_tint");
        public static readonly Shader SHADER_COLORIZED = CreateShader("colorized");
        public static readonly Shader SHADER_GRAYSCALE = CreateShader("grayscale");
        public static readonly Shader SHADER_TRANSPARENT_DARK = CreateShader("transparent_dark");
        public static readonly Shader SHADER_DESATURATE_SHADOWS = CreateShader("desaturate_shadows");
        public static readonly Shader SHADER_PIXELATE = CreateShader("pixelate");
        public static readonly Shader SHADER_POSTERIZE = CreateShader("posterize");
        public static readonly Shader SHADER_FIRE_WAVES = CreateShader("fire_waves");
        public static readonly Shader SHADER_OVERLAY = CreateShader("overlay");
        /// <summary>
        /// The channel-swap shaders follow one pattern, rgb_to_ plus three letters, and each reads
        /// its own .frag file. Adding one needs a matching file in the shaders folder.
        /// </summary>
        public static readonly Shader SHADER_RGB_TO_BGR = CreateShader("rgb_to_bgr");
        public static readonly Shader SHADER_RGB_TO_BRG = CreateShader("rgb_to_brg");
        public static readonly Shader SHADER_RGB_TO_GBR = CreateShader("rgb_to_gbr");
        public static readonly Shader SHADER_RGB_TO_GRB = CreateShader("rgb_to_grb");
        public static readonly Shader SHADER_RGB_TO_RBG = CreateShader("rgb_to_rbg");
        public static readonly Shader SHADER_RGB_TO_RRG = CreateShader("rgb_to_rrg");
        public static readonly Shader SHADER_RGB_TO_RRB = CreateShader("rgb_to_rrb");
        public static readonly Shader SHADER_RGB_TO_GRR = CreateShader("rgb_to_grr");
        public static readonly Shader SHADER_RGB_TO_BRR = CreateShader("rgb_to_brr");
        public static readonly Shader SHADER_RGB_TO_RGR = CreateShader("rgb_to_rgr");
        public static readonly Shader SHADER_RGB_TO_RBR = CreateShader("rgb_to_rbr");
        public static readonly Shader SHADER_RGB_TO_GGR = CreateShader("rgb_to_ggr");
        public static readonly Shader SHADER_RGB_TO_GGB = CreateShader("rgb_to_ggb");
        public static readonly Shader SHADER_RGB_TO_RGG = CreateShader("rgb_to_rgg");
        public static readonly Shader SHADER_RGB_TO_BGG = CreateShader("rgb_to_bgg");
        public static readonly Shader SHADER_RGB_TO_GRG = CreateShader("rgb_to_grg");
        public static readonly Shader SHADER_RGB_TO_GBG = CreateShader("rgb_to_gbg");
        public static readonly Shader SHADER_RGB_TO_BBR = CreateShader("rgb_to_bbr");
        public static readonly Shader SHADER_RGB_TO_BBG = CreateShader("rgb_to_bbg");
        public static readonly Shader SHADER_RGB_TO_RBB = CreateShader("rgb_to_rbb");
        public static readonly Shader SHADER_RGB_TO_GBB = CreateShader("rgb_to_gbb");
        public static readonly Shader SHADER_RGB_TO_BRB = CreateShader("rgb_to_brb");
        public static readonly Shader SHADER_RGB_TO_BGB = CreateShader("rgb_to_bgb");
        #endregion

        #region LIBRARIES
        /// <summary>
        /// The HUD image library must be declared before ANIMS_HUD_PROPS, because that initializer
        /// passes it in and would otherwise receive null.
        /// </summary>
        public static readonly ImageLibrary IMGLIB_HUD_PROPS = AddDefault(new ImageLibrary(IMAGES_PATH, "hud_props", null));
        /// <summary>
        /// Loaded right after IMGLIB_HUD_PROPS because Load walks the list forwards, and disposed
        /// before it because Dispose walks backwards.
        /// </summary>
        public static readonly CharAnimationLibrary ANIMS_HUD_PROPS = AddDefault(new CharAnimationLibrary(ANIMS_PATH + "hud_props.xml", IMGLIB_HUD_PROPS, "Character"));
        /// <summary>
        /// The background libraries go to mOtherAssets, so LoadDefault alone leaves them unloaded
        /// and LoadAll is needed. The same declaration-order rule ties ANIMS_BG_ELEMENTS to
        /// IMGLIB_BG_PROPS.
        /// </summary>
        public static readonly ImageLibrary IMGLIB_BG_PROPS = AddOther(new ImageLibrary(IMAGES_PATH, "bg_props", null));
        public static readonly CharAnimationLibrary ANIMS_BG_ELEMENTS = AddOther(new CharAnimationLibrary(ANIMS_PATH + "bg_elements.xml", IMGLIB_BG_PROPS, "Character"));
        #endregion

        #region SOUNDS
        /// <summary>
        /// Each sound's key is both its file name source and its CommonData key. Keys must be
        /// unique, because CreateSound adds them to a Dictionary and a repeated key would throw
        /// while the class is being initialized.
        /// </summary>
        public static readonly Sound SND_BIKE_MOTOR = CreateSound("SND_BIKE_MOTOR");
        public static readonly Sound SND_BODY_FALL = CreateSound("SND_BODY_FALL");
        public static readonly Sound SND_BONE_CRUSHED = CreateSound("SND_BONE_CRUSHED");
        public static readonly Sound SND_BONE_FALL = CreateSound("SND_BONE_FALL");
        public static readonly Sound SND_BROKEN_WINDOW = CreateSound("SND_BROKEN_WINDOW");
        public static readonly Sound SND_CASH = CreateSound("SND_CASH");
        public static readonly Sound SND_CONCRETE_IMPACT = CreateSound("SND_CONCRETE_IMPACT");
        public static readonly Sound SND_CUT = CreateSound("SND_CUT");
        public static readonly Sound SND_DIAMOND_GET = CreateSound("SND_DIAMOND_GET");
        public static readonly Sound SND_DOOR_BREAK = CreateSound("SND_DOOR_BREAK");
        public static readonly Sound SND_DRUM_BREAK = CreateSound("SND_DRUM_BREAK");
        public static readonly Sound SND_ELEVATOR = CreateSound("SND_ELEVATOR");
        public static readonly Sound SND_FINAL_KICK = CreateSound("SND_FINAL_KICK");
        public static readonly Sound SND_FINAL_KICK_2 = CreateSound("SND_FINAL_KICK_2");
        public static readonly Sound SND_FINAL_KICK_3 = CreateSound("SND_FINAL_KICK_3");
        public static readonly Sound SND_FINAL_PUNCH = CreateSound("SND_FINAL_PUNCH");
        public static readonly Sound SND_FINAL_PUNCH_2 = CreateSound("SND_FINAL_PUNCH_2");
        public static readonly Sound SND_FLAME_THROWER = CreateSound("SND_FLAME_THROWER");
        public static readonly Sound SND_INVALID = CreateSound("SND_INVALID");
        public static readonly Sound SND_JUMP = CreateSound("SND_JUMP");
        public static readonly Sound SND_KICK = CreateSound("SND_KICK");
        public static readonly Sound SND_KICK_1 = CreateSound("SND_KICK_1");
        public static readonly Sound SND_KICK_3 = CreateSound("SND_KICK_3");
        public static readonly Sound SND_LAND_STEP = CreateSound("SND_LAND_STEP");
        public static readonly Sound SND_MENU_CANCEL = CreateSound("SND_MENU_CANCEL");
        public static readonly Sound SND_MENU_MOVE = CreateSound("SND_MENU_MOVE");
        public static readonly Sound SND_MENU_SELECT = CreateSound("SND_MENU_SELECT");
        public static readonly Sound SND_METAL_PIPE = CreateSound("SND_METAL_PIPE");
        public static readonly Sound SND_OVATION = CreateSound("SND_OVATION");
        public static readonly Sound SND_POWERUP = CreateSound("SND_POWERUP");
        public static readonly Sound SND_PUNCH = CreateSound("SND_PUNCH");
        public static readonly Sound SND_PUNCH_1 = CreateSound("SND_PUNCH_1");
        public static readonly Sound SND_PUNCH_2 = CreateSound("SND_PUNCH_2");
        public static readonly Sound SND_PUNCH_3 = CreateSound("SND_PUNCH_3");
        public static readonly Sound SND_PUNCH_4 = CreateSound("SND_PUNCH_4");
        public static readonly Sound SND_SHOTGUN_01 = CreateSound("SND_SHOTGUN_01");
        public static readonly Sound SND_SLAP = CreateSound("SND_SLAP");
        public static readonly Sound SND_STEP = CreateSound("SND_STEP");
        public static readonly Sound SND_SWORD_BOUNCE = CreateSound("SND_SWORD_BOUNCE");
        public static readonly Sound SND_TAKE = CreateSound("SND_TAKE");
        public static readonly Sound SND_WATER_SPLASH_OUT = CreateSound("SND_WATER_SPLASH_OUT");
        public static readonly Sound SND_WATER_WAVE_LAND = CreateSound("SND_WATER_WAVE_LAND");
        public static readonly Sound SND_WATER_WAVE_STEP = CreateSound("SND_WATER_WAVE_STEP");
        public static readonly Sound SND_WHIPLASH_STRONG = CreateSound("SND_WHIPLASH_STRONG");
        public static readonly Sound SND_WIND_STRONG = CreateSound("SND_WIND_STRONG");
        public static readonly Sound SND_WIND_STRONG_2 = CreateSound("SND_WIND_STRONG_2");
        #endregion

        #region VOICES
        /// <summary>
        /// Keys starting with "VOICE_" are read from the voices folder. Every other key, including
        /// all the SND_ fields above, uses the sounds folder.
        /// </summary>
        public static readonly Sound VOICE_BAT_LAUGH = CreateSound("VOICE_BAT_LAUGH");
        public static readonly Sound VOICE_BOY_SCREAM = CreateSound("VOICE_BOY_SCREAM");
        public static readonly Sound VOICE_CAT_MEOW_1 = CreateSound("VOICE_CAT_MEOW_1");
        public static readonly Sound VOICE_DEAD2 = CreateSound("VOICE_DEAD2");
        public static readonly Sound VOICE_FIGHT = CreateSound("VOICE_FIGHT");
        public static readonly Sound VOICE_GAL_ATTACK_1 = CreateSound("VOICE_GAL_ATTACK_1");
        public static readonly Sound VOICE_GAL_ATTACK_3 = CreateSound("VOICE_GAL_ATTACK_3");
        public static readonly Sound VOICE_GAL_ATTACK_4 = CreateSound("VOICE_GAL_ATTACK_4");
        public static readonly Sound VOICE_GAL_ATTACK_9 = CreateSound("VOICE_GAL_ATTACK_9");
        public static readonly Sound VOICE_GAL_DAMAGE_3 = CreateSound("VOICE_GAL_DAMAGE_3");
        public static readonly Sound VOICE_GIRL_SCREAM = CreateSound("VOICE_GIRL_SCREAM");
        public static readonly Sound VOICE_HE_HE_HE_1 = CreateSound("VOICE_HE_HE_HE_1");
        public static readonly Sound VOICE_HURT1_FEMALE2 = CreateSound("VOICE_HURT1_FEMALE2");
        public static readonly Sound VOICE_HURT5_FEMALE3 = CreateSound("VOICE_HURT5_FEMALE3");
        public static readonly Sound VOICE_HURT6_FEMALE3 = CreateSound("VOICE_HURT6_FEMALE3");
        public static readonly Sound VOICE_KNOCKOUT = CreateSound("VOICE_KNOCKOUT");
        public static readonly Sound VOICE_MAN_PUNCHED_05 = CreateSound("VOICE_MAN_PUNCHED_05");
        public static readonly Sound VOICE_MAN_SCREAM_01 = CreateSound("VOICE_MAN_SCREAM_01");
        public static readonly Sound VOICE_MAN_SCREAM_02 = CreateSound("VOICE_MAN_SCREAM_02");
        public static readonly Sound VOICE_MAN_SCREAM_08 = CreateSound("VOICE_MAN_SCREAM_08");
        public static readonly Sound VOICE_MASTER_ATTACK_2 = CreateSound("VOICE_MASTER_ATTACK_2");
        public static readonly Sound VOICE_MASTER_ATTACK_3 = CreateSound("VOICE_MASTER_ATTACK_3");
        public static readonly Sound VOICE_MINOTAUR_ATTACK_1 = CreateSound("VOICE_MINOTAUR_ATTACK_1");
        public static readonly Sound VOICE_MINOTAUR_ATTACK_2 = CreateSound("VOICE_MINOTAUR_ATTACK_2");
        public static readonly Sound VOICE_MINOTAUR_DAMAGE_1 = CreateSound("VOICE_MINOTAUR_DAMAGE_1");
        public static readonly Sound VOICE_MONSTER = CreateSound("VOICE_MONSTER");
        public static readonly Sound VOICE_PIG_3 = CreateSound("VOICE_PIG_3");
        public static readonly Sound VOICE_PIG_5 = CreateSound("VOICE_PIG_5");
        public static readonly Sound VOICE_ROUND_1 = CreateSound("VOICE_ROUND_1");
        public static readonly Sound VOICE_ROUND_2 = CreateSound("VOICE_ROUND_2");
        public static readonly Sound VOICE_ROUND_3 = CreateSound("VOICE_ROUND_3");
        public static readonly Sound VOICE_ROUND_F = CreateSound("VOICE_ROUND_F");
        public static readonly Sound VOICE_TIME = CreateSound("VOICE_TIME");
        public static readonly Sound VOICE_WINNER = CreateSound("VOICE_WINNER");
        public static readonly Sound VOICE_WOMAN_SCREAM = CreateSound("VOICE_WOMAN_SCREAM");
        #endregion

        #region CREATION
        /// <summary>
        /// Records the asset in the default list and returns it as the caller's own type T, so a
        /// field initializer can wrap a constructor call in place.
        /// </summary>
        private static T AddDefault<T>(T aAsset) where T : Asset
        {
            mDefaultAssets.Add(aAsset);
            return aAsset;
        }

        /// <summary>
        /// Works like AddDefault but targets the list that only LoadAll loads; every sound ends up
        /// here.
        /// </summary>
        private static T AddOther<T>(T aAsset) where T : Asset
        {
            mOtherAssets.Add(aAsset);
            return aAsset;
        }

        /// <summary>
        /// Builds the path as assets/fonts/&lt;name&gt;.png. Apart from name, cell size and
        /// spacing, every font gets the same fixed arguments, including ' ', (char)255 and '?'.
        /// </summary>
        private static ImageFont CreateFont(string aName, int aCharWidth, int aCharHeight, int aHorizontalSpacing = 0)
        {
            return AddDefault(new ImageFont(FONTS_PATH + aName + ".png", aCharWidth, aCharHeight, aHorizontalSpacing, 0, 0, 0, ' ', (char)255, '?'));
        }

        /// <summary>
        /// Each call makes a new surface the size of the logical screen.
        /// </summary>
        private static Surface CreateSurface()
        {
            return AddDefault(new Surface(Constants.SCREEN_WIDTH, Constants.SCREEN_HEIGHT));
        }

        /// <summary>
        /// The path is assets/shaders/&lt;name&gt;.frag, and the second constructor argument is
        /// true for every shader made here.
        /// </summary>
        private static Shader CreateShader(string aName)
        {
            return AddDefault(new Shader(SHADERS_PATH + aName + ".frag", true));
        }

        /// <summary>
        /// The file comes from the key: "SND_PUNCH_3" is "assets/sounds/punch_3.wav", "VOICE_TIME" is "assets/voices/time.wav".
        /// </summary>
        private static Sound CreateSound(string aKey)
        {
            // Everything after the first underscore becomes the file name, lower-cased:
            // "SND_SHOTGUN_01" gives "shotgun_01". A key with no underscore gets -1 here, so
            // Substring(0) keeps the whole key.
            int lSeparator = aKey.IndexOf('_');
            string lFolder = aKey.StartsWith("VOICE_") ? VOICES_PATH : SOUNDS_PATH;
            Sound lSound = AddOther(new Sound(lFolder + aKey.Substring(lSeparator + 1).ToLowerInvariant() + ".wav"));
            // Uses Add rather than the indexer, so a duplicate key throws instead of silently
            // replacing the earlier sound.
            mSounds.Add(aKey, lSound);
            return lSound;
        }
        #endregion

        #region LOAD/DISPOSE
        /// <summary>
        /// Loads what the first screens need: fonts, surfaces, shaders and the HUD props.
        /// </summary>
        public static void LoadDefault()
        {
            Load(mDefaultAssets);
        }

        /// <summary>
        /// Loads the defaults first, then the rest, then registers sounds. Already-loaded assets
        /// are skipped, so calling this after LoadDefault loads only what is still missing.
        /// </summary>
        public static void LoadAll()
        {
            LoadDefault();
            Load(mOtherAssets);
            foreach (var lPair in mSounds)
            {
                // CommonData receives the sounds only here, after they are loaded. After
                // LoadDefault alone, none of them have been registered.
                CommonData.Inst.AddSound(lPair.Key, lPair.Value);
            }
        }

        private static void Load(List<Asset> aAssets)
        {
            foreach (Asset lAsset in aAssets)
            {
                // The IsLoaded check keeps an asset from being loaded twice when both loaders run.
                if (!lAsset.IsLoaded)
                {
                    lAsset.Load();
                }
            }
        }

        /// <summary>
        /// Releases the non-default assets before the defaults, the reverse of the order in which
        /// LoadAll loaded them.
        /// </summary>
        public static void DisposeAll()
        {
            Dispose(mOtherAssets);
            Dispose(mDefaultAssets);
        }

        private static void Dispose(List<Asset> aAssets)
        {
            // Walking backwards disposes assets in reverse declaration order. A library built from
            // another, such as ANIMS_HUD_PROPS from IMGLIB_HUD_PROPS, therefore goes before the
            // one it was built from. Assets that were never loaded are skipped.
            for (int i = aAssets.Count - 1; i >= 0; i--)
            {
                if (aAssets[i].IsLoaded)
                {
                    aAssets[i].Dispose();
                }
            }
        }
        #endregion
    }
}
