/*
 * Checks the shipped game data: that animation XML libraries load with well-formed frames, and
 * that the girl.xml fighter library carries the collision boxes and flags its states and attacks
 * need. It also checks that scripts define every hit a fighter can make and that the Spanish texts
 * cover every English key. AssetsTests works on libraries and singletons directly and caches the
 * fighter library in a static field. AssetsLoadTests goes through GameHost.LoadGame, and its font
 * check runs a real app loop and inspects the pixels it rendered.
 */
using System.IO;
using System.Linq;
using BeatEmUpGame;
using BeatEmUpGame.Scripts;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Services;
using Xunit;

namespace FightNRage.Tests
{
    public class AssetsTests
    {
        #region Animation libraries
        [Theory]
        [InlineData("assets/anims/characters/girl.xml")]
        [InlineData("assets/anims/characters/weapon.xml")]
        [InlineData("assets/anims/items.xml")]
        [InlineData("assets/anims/breakables.xml")]
        [InlineData("assets/anims/effects.xml")]
        [InlineData("assets/anims/hud_props.xml")]
        [InlineData("assets/anims/bg_elements.xml")]
        public void AnimationLibraryLoadsAndEveryFrameDrawsAndLasts(string aPath)
        {
            var library = new CharAnimationLibrary(aPath);
            library.Load();

            // Each library needs at least one animation, and every animation needs frames. Every
            // frame must last a positive time and hold exactly one sprite whose Type is
            // "Character". The animation key is the failure message, so a bad frame names its
            // animation.
            Assert.NotEmpty(library.GetAnims());
            foreach (var anim in library.GetAnims())
            {
                Assert.NotEmpty(anim.Value.Frames);
                Assert.All(anim.Value.Frames, frame =>
                {
                    Assert.True(frame.Duration > 0, anim.Key);
                    Assert.Single(frame.Sprites, sprite => sprite.Type == "Character");
                });
            }
        }

        /// <summary>
        /// Each listed animation must exist in the fighter library, and every frame must return a
        /// non-null PassiveCollisions set. An empty set still passes; only null fails.
        /// </summary>
        [Theory]
        [InlineData("stand")]
        [InlineData("walk")]
        [InlineData("run")]
        [InlineData("pre_jump")]
        [InlineData("jump_up")]
        [InlineData("jump_forward")]
        [InlineData("jump_backwards")]
        [InlineData("fall")]
        [InlineData("land")]
        [InlineData("take")]
        [InlineData("grab")]
        [InlineData("grab_fail")]
        [InlineData("grab_fail_air")]
        [InlineData("grab_escape")]
        [InlineData("grab_final_attack_end")]
        [InlineData("dmg_ground_high_front")]
        [InlineData("dmg_air_high_front")]
        [InlineData("lying_front")]
        [InlineData("lying_back")]
        [InlineData("rise")]
        [InlineData("evade_up")]
        [InlineData("evade_down")]
        [InlineData("taunt")]
        [InlineData("afraid")]
        [InlineData("escaping")]
        [InlineData("escaping_2")]
        public void FighterLibraryHoldsTheStatesAnimationsWithABody(string aAnim)
        {
            // LoadFighter loads girl.xml once and hands that same library to each test that calls
            // it.
            var anim = LoadFighter().GetAnim(aAnim);

            Assert.All(anim.Frames, frame => Assert.NotNull(frame.GetRectangles("PassiveCollisions")));
        }

        [Theory]
        [InlineData("attack_1")]
        [InlineData("attack_3")]
        [InlineData("attack_5")]
        [InlineData("run_attack")]
        [InlineData("air_attack")]
        [InlineData("air_attack_down")]
        [InlineData("anti_air")]
        [InlineData("escape_attack")]
        [InlineData("air_escape_attack")]
        [InlineData("super_combo")]
        [InlineData("weapon_attack")]
        [InlineData("weapon_throw")]
        [InlineData("grab_attack")]
        [InlineData("grab_final_attack")]
        [InlineData("grab_throw")]
        [InlineData("grab_throw_back")]
        public void FighterAttacksHitOnTheHitRefreshFrameAndGiveControlBackAfter(string aAnim)
        {
            var frames = LoadFighter().GetAnim(aAnim).Frames;

            // FindIndex gives -1 when no frame carries the flag. With HitRefresh on frame 2 and
            // RegainControl on frame 5 the checks pass. A missing RegainControl gives -1, which
            // fails control > hit, because hit is already known to be at least 0.
            int hit = frames.ToList().FindIndex(frame => frame.Flags.Contains("HitRefresh"));
            int control = frames.ToList().FindIndex(frame => frame.Flags.Contains("RegainControl"));
            Assert.True(hit >= 0);
            // The first HitRefresh frame must itself hold a non-empty ActiveCollisions set.
            Assert.NotEmpty(frames[hit].GetRectangles("ActiveCollisions"));
            Assert.True(control > hit);
            Assert.False(LoadFighter().GetAnim(aAnim).IsLoop);
        }

        [Fact]
        public void WalkingReachesForAGrab()
        {
            // Every walk frame must return a non-null ActiveCollisions set, though that set may be
            // empty.
            Assert.All(LoadFighter().GetAnim("walk").Frames, frame => Assert.NotNull(frame.GetRectangles("ActiveCollisions")));
        }

        [Theory]
        [InlineData("master", "act_caught")]
        [InlineData("leader", "sit_down_waiting")]
        [InlineData("slave_girl", "bait")]
        [InlineData("slave_girl", "afraid_2")]
        [InlineData("slave_girl", "lying_front_funny")]
        [InlineData("lead_girl", "angry_start")]
        [InlineData("lead_girl", "whip_end")]
        [InlineData("general_tiger", "defeated")]
        [InlineData("minotaur", "acting_crouch")]
        [InlineData("minotaur", "act_dash")]
        [InlineData("girl", "taking_weapon")]
        [InlineData("colonel", "dead")]
        public void CharacterLibraryHoldsTheAnimationsItsCutscenesGiveIt(string aCharacter, string aAnim)
        {
            // The character name picks the file, so ("minotaur", "act_dash") loads
            // assets/anims/characters/minotaur.xml and requires frames in act_dash.
            var library = new CharAnimationLibrary("assets/anims/characters/" + aCharacter + ".xml");
            library.Load();

            Assert.NotEmpty(library.GetAnim(aAnim).Frames);
        }

        [Fact]
        public void AnimationsWaitedForEndInEveryCharacterLibrary()
        {
            // Only names a library actually has are checked, through Where(library.HasAnim); any
            // of these it has must not loop. weapon.xml is left out of the scan, and the message
            // pairs the path with the animation name.
            string[] lMustEnd = { "grab", "grab_attack", "grab_throw", "attack_1", "rise", "take", "taunt", "sit_down_rise", "rise_from_afraid", "rise_front" };
            foreach (string lPath in Directory.GetFiles("assets/anims/characters", "*.xml").Where(path => !path.EndsWith("weapon.xml")))
            {
                var library = new CharAnimationLibrary(lPath);
                library.Load();
                Assert.All(lMustEnd.Where(library.HasAnim), name => Assert.False(library.GetAnim(name).IsLoop, lPath + ": " + name));
            }
        }

        /// <summary>
        /// Static so it outlives the fresh class instance xUnit creates for each test; it stays
        /// null until the first LoadFighter call.
        /// </summary>
        private static CharAnimationLibrary mFighter;

        private static CharAnimationLibrary LoadFighter()
        {
            if (mFighter == null)
            {
                mFighter = new CharAnimationLibrary("assets/anims/characters/girl.xml");
                mFighter.Load();
            }
            return mFighter;
        }
        #endregion

        #region Scripts
        [Fact]
        public void EveryHitAFighterStateCreatesIsDefinedByTheScripts()
        {
            // Loads the script globals that the hitdef keys below are read from.
            Globals.InitializeAll();

            foreach (string lFighter in new[] { "gal", "minotaur", "master", "rat", "leader", "slavegirl" })
            {
                // Enumerable.Range(1, n) gives the combo steps, so a combo length of 3 yields
                // target_combo1, target_combo2 and target_combo3, followed by the six special
                // attacks.
                var lHits = Enumerable.Range(1, CharacterStateDefinitions.GetComboLength(lFighter)).Select(hit => "target_combo" + hit)
                    .Concat(new[] { "run_attack", "anti_air", "air_attack", "air_down_attack", "escape_attack", "air_escape_attack" });
                // Each hit needs a global such as hitdef_gal_target_combo1_name. Because the
                // fallback is "", a missing global fails NotEqual.
                Assert.All(lHits, hit => Assert.NotEqual("", Globals.GetGlobalString("hitdef_" + lFighter + "_" + hit + "_name", "")));
            }
            Assert.Equal("FINISHER", Globals.GetGlobalString("hitdef_gal_target_combo5_name", ""));
            Assert.Equal("KNOCK_DOWN", Globals.GetGlobalString("hitdef_rat_target_combo3_damage_type", ""));
            Assert.Equal("NORMAL", Globals.GetGlobalString("hitdef_master_target_combo3_damage_type", ""));
        }
        #endregion

        #region Texts
        [Fact]
        public void EveryEnglishTextHasASpanishOne()
        {
            // Each line of eng.txt is read as key=text, and the key is everything before the first
            // '='.
            var keys = File.ReadAllLines("assets/texts/eng.txt").Select(line => line.Substring(0, line.IndexOf('='))).ToList();
            var manager = LocalizableTextManager.Inst;

            Assert.Contains("spa", manager.GetLanguages());
            // LocalizableTextManager.Inst is a shared singleton, so Spanish is active only inside
            // the try. The finally switches back to English whether or not an assertion fails.
            Assert.True(manager.TrySelectLanguage("spa"));
            try
            {
                Assert.DoesNotContain(keys, key => !manager.HasText(key));
                Assert.Equal("¡NUEVO!", manager.GetText("TXT_NEW"));
                Assert.Equal("Modo Arcade", manager.GetText("#Arcade Mode"));
            }
            finally
            {
                manager.TrySelectLanguage("eng");
            }
            // This check runs after the finally, so English must be active again.
            Assert.Equal("Buy it for 5 coins?", string.Format(manager.GetText("BUY_COSTUME_BY_{1}"), "", 5));
        }
        #endregion
    }

    /// <summary>
    /// Joins the GameHost collection, and xUnit never runs two tests of one collection in parallel.
    /// GameHost.LoadGame and the singletons it fills are shared by every class in that collection.
    /// </summary>
    [Collection(GameHost.COLLECTION)]
    public class AssetsLoadTests
    {
        [Fact]
        public void LoadAllLoadsEveryAssetAndTheLibraries()
        {
            GameHost.LoadGame();

            // Reflects over the public static fields of Assets. Fields holding an
            // IxnoNix.Framework.Asset must report IsLoaded; fields of any other type are skipped.
            // The field name serves as the failure message.
            foreach (var lField in typeof(Assets).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var lAsset = lField.GetValue(null) as IxnoNix.Framework.Asset;
                if (lAsset != null)
                    Assert.True(lAsset.IsLoaded, lField.Name);
            }
            Assert.True(ImageLibraryCollections.Inst.IsLoaded);
            Assert.True(AnimLibraryCollections.Inst.IsLoaded);
        }

        [Fact]
        public void EveryDescriptorsAnimationLibraryHoldsTheAnimationsItsStatesSet()
        {
            GameHost.LoadGame();

            // For every CHARACTER_TYPE value, the descriptor names an animation library and a
            // state dictionary. Distinct stops a state being checked twice when several keys point
            // to it. States that are undefined or set no initial animation are skipped; the rest
            // must find that animation in the library.
            foreach (Constants.CHARACTER_TYPE lType in System.Enum.GetValues(typeof(Constants.CHARACTER_TYPE)))
            {
                var lDesc = CharacterDescriptors.Inst.GetDesc(Constants.GetKeyName(lType));
                CharAnimationLibrary lLibrary = AnimLibraryCollections.Inst.Get(lDesc.AnimLibraryKey);
                foreach (string lStateName in CharacterStateDictionaries.Inst.GetDictionary(lDesc.StateDictionary).Values.Distinct())
                {
                    var lState = CharacterStateDefinitions.Inst.GetDefinedState(lStateName);
                    if (lState != null && !string.IsNullOrEmpty(lState.Data.InitialAnimation))
                        Assert.True(lLibrary.HasAnim(lState.Data.InitialAnimation), lDesc.Name + ": " + lStateName + " sets " + lState.Data.InitialAnimation);
                }
            }
        }

        /// <summary>
        /// A game state that loads the default font and, on each render, clears the main surface to
        /// white and draws "FIGHT" in black at (10, 10). On its third update it copies the
        /// surface's pixels and width, then closes the app.
        /// </summary>
        private class FontState : IxnoNix.Framework.Utils.IGameState
        {
            public byte[] Pixels;
            public int Width;
            public IxnoNix.Framework.Utils.ImageFont Font;
            private int mUpdates;

            public void Initialize()
            {
                Font = new IxnoNix.Framework.Utils.ImageFont("assets/fonts/default.png", 7, 12, 0, 0, 0, 0, ' ', (char)255, '?');
                Font.Load();
            }

            public void Update(float aDeltaTime)
            {
                // The pre-increment makes the capture run exactly once, on the third update.
                if (++mUpdates == 3)
                {
                    Pixels = IxnoNix.Framework.App.Display.MainSurface.GetBitmap().GetPixels();
                    Width = IxnoNix.Framework.App.Display.MainSurface.Width;
                    IxnoNix.Framework.App.Close();
                }
            }

            public void Render(float aDeltaTime)
            {
                var lPainter = new IxnoNix.Framework.Utils.Painter();
                IxnoNix.Framework.App.Display.MainSurface.Clear(IxnoNix.Core.Palette.WHITE);
                lPainter.DrawText("FIGHT", Font, new IxnoNix.Core.Vector2D(10, 10), 100, IxnoNix.Core.Palette.BLACK);
                lPainter.Draw(IxnoNix.Framework.App.Display.MainSurface, aDeltaTime);
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Dark text on a light panel: only the glyphs darken it, the rest of each glyph's cell stays clear.
        /// </summary>
        [Fact]
        public void AFontMeasuresAndDrawsAString()
        {
            // Makes the relative font path resolve against the folder holding the game assembly,
            // whatever directory the runner started in.
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(typeof(Assets).Assembly.Location));
            var lState = new FontState();
            // The assertions below read what FontState stored, so they rely on RunApp returning
            // only after FontState closes the app.
            GameHost.RunApp(new IxnoNix.Framework.Utils.SimpleGame(lState, 0, null, null) { UseDefaultTransition = false }, new OpenTK_Implementation.OTKCore(null));

            // Five characters at 7 pixels each gives 35.
            Assert.Equal(5 * 7, lState.Font.MeasureStringWidth("FIGHT"));
            int lLit = 0;
            // The row count comes from the byte count: four bytes per pixel, divided by the width.
            // A 320-pixel-wide surface with 307200 bytes therefore has 240 rows.
            for (int y = 0; y < lState.Pixels.Length / 4 / lState.Width; y++)
            {
                for (int x = 0; x < lState.Width; x++)
                {
                    // Byte 1 of each pixel is tested. The white background has every channel high
                    // and the black text has them low, so a value below 128 counts as ink.
                    if (lState.Pixels[(y * lState.Width + x) * 4 + 1] < 128)
                    {
                        // Ink may only fall inside the text box: x from 10 to 44 (35 wide) and y
                        // from 10 to 21 (12 high).
                        Assert.InRange(x, 10, 10 + 5 * 7 - 1);
                        Assert.InRange(y, 10, 10 + 12 - 1);
                        lLit++;
                    }
                }
            }
            // At least 20 dark pixels and at most half the box, 35 * 12 / 2 = 210. The text must
            // be drawn, but its cells must not be filled solid.
            Assert.InRange(lLit, 20, 5 * 7 * 12 / 2);
        }
    }
}
