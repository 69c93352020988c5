/*
 * Checks the script layer: Globals loads script files into one shared variable table, script
 * functions called from that table fill CommonData (hits, AI decision tables, combo challenges),
 * the cheat file overwrites globals, and AudioLoader turns event names into MusicPlayer actions.
 * The tests share the GameHost collection, so they run one at a time. Each Globals test first
 * calls InitializeAll, so it starts from the loaded scripts rather than from what an earlier test
 * left. Run executes extra script text against that same table, so its effects are read back
 * through Globals and CommonData.
 */
using System;
using System.IO;
using System.Linq;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using ValneTix;
using Xunit;
using DECISION_TYPE = BeatEmUpGame.Data.Code.AI.DECISION_TYPE;

namespace FightNRage.Tests
{
    /// <summary>
    /// The game's scripts: Globals with assets/scripts/globals.valnetix and its hooks, the cheat file, and the musical
    /// events of AudioLoader.
    /// </summary>
    [Collection(GameHost.COLLECTION)]
    public class GameScriptsTests
    {
        /// <summary>
        /// Relative paths such as "assets/scripts/test_values.valnetix" then resolve in the folder
        /// of the game assembly, where the script files sit.
        /// </summary>
        public GameScriptsTests()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Globals).Assembly.Location));
        }

        /// <summary>
        /// Parses the text and checks it for errors before running it, then runs it with
        /// Globals.GlobalVariables as its variables, so assignments and function calls act on the
        /// game's live globals.
        /// </summary>
        static void Run(string aScript)
        {
            CompiledCode lCode = new Parser().ParseString(aScript);
            lCode.CheckErrors();
            lCode.Run(Globals.GlobalVariables);
        }

        #region Globals

        [Fact]
        public void InitializeAllRunsTheGlobalScriptWithItsIncludesAndHooks()
        {
            Globals.InitializeAll();

            // These values come from the included files and hooks, not only from the main global
            // script.
            Assert.True(Globals.GetGlobalBool("enable_broken_bones", false));
            Assert.Equal("HOOK", Globals.GetGlobalString("hitdef_gal_target_combo3_name", ""));
            Assert.NotEmpty(CommonData.Inst.GetCloseReactionsArray("default", false));

            // No "$include" variable is expected to remain in the table once initialization ends.
            IValue lInclude;
            Assert.False(Globals.GlobalVariables.TryGetValue("$include", out lInclude));
        }

        [Fact]
        public void EverySelectableFighterHasATrainingChallengeForEveryGrade()
        {
            Globals.InitializeAll();

            foreach (Constants.CHARACTER_TYPE lFighter in Constants.SELECTABLE_CHARACTERS)
            {
                var lChallenges = CommonData.Inst.GetComboChallenges(Constants.GetKeyName(lFighter));
                Assert.NotNull(lChallenges);
                // Grades are checked from 0 up to and including LAST_TRAINING, and every
                // selectable fighter needs a challenge at each one.
                for (int lGrade = 0; lGrade <= Constants.LAST_TRAINING; lGrade++)
                {
                    Assert.Contains(lChallenges, c => c.Grade == lGrade);
                }
            }
        }

        [Fact]
        public void GetGlobalReadsTheScriptValueOrSetsTheMissingOneToItsDefault()
        {
            Globals.InitializeAll();
            string lFile = "assets/scripts/test_values.valnetix";
            // Include takes the name without folder or extension. The finally block deletes the
            // file even if Include throws, so it never stays among the real scripts.
            File.WriteAllText(lFile, "test_number = 4; test_flag = true; test_text = 'abc';");
            try
            {
                Globals.Include("test_values");
            }
            finally
            {
                File.Delete(lFile);
            }

            Assert.Equal(4f, Globals.GetGlobalFloat("test_number", 1f));
            Assert.True(Globals.GetGlobalBool("test_flag", false));
            Assert.Equal("abc", Globals.GetGlobalString("test_text", "x"));

            // Emptied so that the string holds only the misses below. Each missing name is
            // appended as "name = default;", with strings in double quotes. GetGlobalBool without
            // a default records false.
            Globals.UnsetVariablesString = "";
            Assert.Equal(3f, Globals.GetGlobalFloat("test_missing_number", 3f));
            Assert.False(Globals.GetGlobalBool("test_missing_flag"));
            Assert.Equal("x", Globals.GetGlobalString("test_missing_text", "x"));
            Assert.Equal("test_missing_number = 3;\ntest_missing_flag = false;\ntest_missing_text = \"x\";\n", Globals.UnsetVariablesString);

            // The first miss stored 3, so the new default 7 is ignored and nothing is appended
            // again.
            Assert.Equal(3f, Globals.GetGlobalFloat("test_missing_number", 7f));
            Assert.Equal("test_missing_number = 3;\ntest_missing_flag = false;\ntest_missing_text = \"x\";\n", Globals.UnsetVariablesString);
        }

        [Fact]
        public void CloneHitCopiesTheFieldsOfAHitAndNeedsItsRequiredOnes()
        {
            Globals.InitializeAll();

            // The copy gets the source's name, damage and damage type under the hitdef_test_copy_
            // prefix.
            Run("$clone_hit('finisher', 'test_copy');");
            Assert.Equal("FINISHER", Globals.GetGlobalString("hitdef_test_copy_name", ""));
            Assert.Equal(Globals.GetGlobalFloat("hitdef_finisher_damage", 0), Globals.GetGlobalFloat("hitdef_test_copy_damage", -1));
            Assert.Equal("KNOCK_DOWN", Globals.GetGlobalString("hitdef_test_copy_damage_type", ""));

            // A hit with only a name field lacks fields that cloning requires, so the call throws.
            Assert.ThrowsAny<Exception>(() => Run("hitdef_test_partial_name = 'PARTIAL'; $clone_hit('test_partial', 'test_copy_2');"));
        }

        [Fact]
        public void DecisionTablesTakeTheNamesOfTheDecisions()
        {
            Globals.InitializeAll();

            // Comma-separated decision names become DECISION_TYPE arrays in the given order. A
            // table never set for the key, such as the mid reactions here, reads as null.
            Run("$set_close_reactions('test_key', 'ATTACK,TINY_WAIT'); $set_winning_reactions('test_key', 'TAUNT');");
            Assert.Equal(new[] { DECISION_TYPE.ATTACK, DECISION_TYPE.TINY_WAIT }, CommonData.Inst.GetCloseReactionsArray("test_key", false));
            Assert.Equal(new[] { DECISION_TYPE.TAUNT }, CommonData.Inst.GetWinningReactionsArray("test_key", false));
            Assert.Null(CommonData.Inst.GetMidReactionsArray("test_key", false));

            // A name that is not a DECISION_TYPE makes the call throw.
            Assert.ThrowsAny<Exception>(() => Run("$set_active_decisions('test_key', 'ATTACK,FLY_AWAY');"));
        }

        [Fact]
        public void ComboChallengesTakeTheirTypeAndSettingsFromTheScript()
        {
            Globals.InitializeAll();

            // The challenge settings come from the globals set just before each call, so changing
            // challenge_type between calls changes the second one's kind. The first argument is a
            // comma list of characters: test_b gets only the repeat challenge, while test_a gets
            // both, with the sequence added last.
            Run("grade = 1; en = 'wolf'; skin = 'red'; weapon = 'pipe'; challenge_type = 'repeat'; times = 4;" +
                "$define_combo_challenge('test_a,test_b', 'dummy', 'TEST_REPEAT', 'JAB');" +
                "challenge_type = 'sequence'; $define_combo_challenge('test_a', 'dummy', 'TEST_SEQUENCE', 'JAB,FINISHER');");

            // A repeat challenge holds one action and a count (times = 4) and no move list.
            var lRepeat = CommonData.Inst.GetComboChallenges("test_b").Single();
            Assert.Equal("JAB", lRepeat.UniqueAction);
            Assert.Equal(4, lRepeat.Repetitions);
            Assert.Null(lRepeat.MoveList);
            Assert.Equal(new object[] { "TEST_REPEAT", "wolf", "red", "pipe", 1 },
                new object[] { lRepeat.ChallengeName, lRepeat.EnemyType, lRepeat.EnemySkin, lRepeat.Weapon, lRepeat.Grade });

            // A sequence challenge holds the ordered moves, has no single action, and its
            // Repetitions is -1.
            var lSequence = CommonData.Inst.GetComboChallenges("test_a").Last();
            Assert.Equal(new[] { "JAB", "FINISHER" }, lSequence.MoveList);
            Assert.Null(lSequence.UniqueAction);
            Assert.Equal(-1, lSequence.Repetitions);

            // An unknown challenge_type throws, and nothing is registered for test_c.
            Assert.ThrowsAny<Exception>(() => Run("challenge_type = 'other'; $define_combo_challenge('test_c', 'dummy', 'TEST', 'JAB');"));
            Assert.Null(CommonData.Inst.GetComboChallenges("test_c"));
        }

        [Fact]
        public void CheatFileRunsOverTheGlobals()
        {
            Globals.InitializeAll();
            Assert.False(Globals.GetGlobalBool("invincible_players"));

            Globals.ApplyCheatFile();

            Assert.True(Globals.GetGlobalBool("invincible_players"));
            IValue lFlagFunction;
            // The cheat file's helper function is not left in the global table afterwards.
            Assert.False(Globals.GlobalVariables.TryGetValue("$add_debug_flag", out lFlagFunction));
        }

        #endregion

        #region AudioLoader

        /// <summary>
        /// Runs the test body from Initialize, inside the running app, then calls App.Close so that
        /// GameHost.RunApp can return.
        /// </summary>
        class Listener : IAppListener
        {
            public Action OnInitialize;
            public void Initialize() { OnInitialize(); App.Close(); }
            public void Update(float aDeltaTime) { }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        [Fact]
        public void AudioLoaderTurnsMusicalEventsIntoMusicActions()
        {
            string lAfterStart = null, lAfterMenuEnter = null, lAfterUnknown = null, lAfterFadeOut = null, lAfterSkip = null, lAfterRestart = null;
            float lFadeVelocity = 0;

            var lListener = new Listener
            {
                OnInitialize = () =>
                {
                    // MusicPlayer is initialized only once; later tests reuse the existing
                    // instance.
                    if (MusicPlayer.Inst == null)
                        MusicPlayer.Initialize();
                    AudioLoader.Inst.Peek();

                    // Each result is read right after its action, because the next event changes
                    // CurrentMusic. An unknown event name leaves the current music as it is.
                    AudioLoader.Inst.PerformAction("title_screen_ev_start");        // FADE_IN:title
                    lAfterStart = MusicPlayer.Inst.CurrentMusic;
                    lFadeVelocity = MusicPlayer.Inst.FadeVel;
                    AudioLoader.Inst.PerformAction("title_screen_ev_menu_enter");   // "": the music goes on
                    lAfterMenuEnter = MusicPlayer.Inst.CurrentMusic;
                    AudioLoader.Inst.PerformAction("title_screen_ev_no_such_event");
                    lAfterUnknown = MusicPlayer.Inst.CurrentMusic;
                    AudioLoader.Inst.PerformAction("misc_ev_shop_leave");           // FADE_OUT
                    lAfterFadeOut = MusicPlayer.Inst.CurrentMusic;
                    AudioLoader.Inst.PerformAction("title_screen_ev_skip");         // title
                    lAfterSkip = MusicPlayer.Inst.CurrentMusic;
                    AudioLoader.Inst.PerformAction("misc_ev_continue_screen");      // RESTART:continue
                    lAfterRestart = MusicPlayer.Inst.CurrentMusic;
                }
            };
            // The values are captured inside the app and asserted only after RunApp returns.
            GameHost.RunApp(lListener);

            Assert.Equal("title", lAfterStart);
            Assert.Equal(0.5f, lFadeVelocity);
            Assert.Equal("title", lAfterMenuEnter);
            Assert.Equal("title", lAfterUnknown);
            Assert.Equal("", lAfterFadeOut);
            Assert.Equal("title", lAfterSkip);
            Assert.Equal("continue", lAfterRestart);
        }

        #endregion
    }
}
