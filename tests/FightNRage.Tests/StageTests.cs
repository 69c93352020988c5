/*
 * Checks stage data, stage play and the stage tools. The play tests build StageData in code,
 * usually from GameHost.EmptyStage, and play it through GameHost's PlayedStage. They step updates,
 * move the character by warping it, and read the StagePlayer's camera, waves, warps and state. The
 * XML test writes StageData out and reads it back. The editor tests run editors on the fake core,
 * or against files written under the STAGE_KEY auto-load name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.Tools;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using Xunit;

namespace FightNRage.Tests
{
    [Collection(GameHost.COLLECTION)]
    public class StageTests
    {
        /// <summary>
        /// Name the played stage goes under; the editor tests also set it as the auto-load key, so
        /// the [bg] and [ps] files they save and read use it.
        /// </summary>
        const string STAGE_KEY = "stage_tests";

        #region A stage played as GameplayContainer plays it

        /// <summary>
        /// GameHost's stage, which the player walks through.
        /// </summary>
        class Stage : GameHost.PlayedStage
        {
            /// <summary>
            /// aLives defaults to 0; the loss and respawn tests pass 1 so that one death is
            /// followed by a respawn.
            /// </summary>
            public Stage(StageData aData, int aLives = 0) : base(STAGE_KEY, aData, aLives, 1)
            {
            }

            /// <summary>
            /// Takes the player to the right a bit each update (the camera follows it) until the camera's center gets to aCameraPos.
            /// </summary>
            public void WalkUntilCamera(float aCameraPos)
            {
                // Capped at 600 updates, so a camera held by a sector can't keep the loop going
                // forever; the wave test relies on this to see the camera stay at 600.
                for (int i = 0; i < 600 && Player.CurrentCameraPos < aCameraPos; i++)
                {
                    GameCharacter lGal = Gal;
                    // Four pixels right per update, but never past 32 short of the camera's right
                    // edge. The floor height at the new x keeps the character on the ground.
                    int lX = Math.Min(lGal.IntX + 4, GameField.Inst.Camera.Right - 32);
                    lGal.WarpTo(lX, GameField.Inst.GetFloorAtWithoutWalls(lX, lGal.IntZ), lGal.IntZ);
                    Step();
                }
            }
        }

        #endregion

        [Fact]
        public void StageDataWrittenAndReadBackIsTheSame()
        {
            StageData lData = new StageData { LeftWall = 16, RightWall = 2048, ReverseDirection = true };
            lData.StartSpot2.X = 64;
            lData.StartSpot2.Z = -16;
            lData.StartSpot2.Mode = "entry:jump_on";
            lData.EndSpot3.X = 430;
            lData.EndSpot3.Mode = "end:wait_orders";
            lData.CustomSpots.Add(new StageData.CustomSpot { Id = 4, X = 900, Z = 12, Altitude = -20 });
            StageData.Sector lSector = new StageData.Sector { Position = 600, TrimLeft = 8, TrimRight = 120 };
            StageData.Wave lWave = new StageData.Wave
            {
                MaxActiveEntries = 3, MinActiveRequerimentToClear = 1,
                ActiveEntriesDecrementOnEasy = 1, ActiveEntriesIncrementOnHard = 2, ActiveEntriesIncrementByPlayer = 1
            };
            lWave.ObjectEntries.Add(new StageData.ObjectEntry
            {
                Type = "RAT_NORMAL", StartMode = "entry:stand", X = 150, Y = -8, Z = 10, Flip = true, DropItem = "ITEM_FOOD_BIG_NORMAL",
                PlayerRequeriment = 2, WaitFrames = 30, InitialVelX = 1.5f, InitialVelY = -60.25f, InitialVelZ = 3f
            });
            lWave.ObjectEntries.Add(new StageData.ObjectEntry { Category = "WARP", WarpDestination = 4, WarpSizeX = 12, WarpSizeZ = 6 });
            lWave.ObjectEntries.Add(new StageData.ObjectEntry { Category = "LOCAL_EFFECT", EffectType = "*explotion,blow_circle", EventIndex = 2 });
            lSector.Waves.Add(lWave);
            lSector.Waves.Add(new StageData.Wave());
            lData.Sectors.Add(lSector);

            XmlDocument lXml = new XmlDocument();
            // Round trip through the XML text, so the reader parses exactly what the writer
            // produced.
            lXml.LoadXml(lData.CreateXML().OuterXml);
            // The reader starts with one placeholder sector; finding a single sector afterwards
            // shows LoadFromXml replaced the sectors rather than adding to them.
            StageData lRead = Commands.CreateEmptyStageData();
            lRead.Sectors.Add(new StageData.Sector());
            lRead.LoadFromXml(lXml);

            // Equal XML on both sides covers every field. The asserts after it pick the easy ones
            // to lose: a flag, a negative float, a default category and a string with commas.
            Assert.Equal(lData.CreateXML().OuterXml, lRead.CreateXML().OuterXml);
            Assert.True(lRead.ReverseDirection);
            // GetStartSpot(1) reads back StartSpot2's mode.
            Assert.Equal("entry:jump_on", lRead.GetStartSpot(1).Mode);
            Assert.Equal(-20, lRead.CustomSpots.Single().Altitude);
            StageData.Sector lReadSector = lRead.Sectors.Single();
            Assert.Equal(2, lReadSector.Waves.Count);
            StageData.ObjectEntry lEntry = lReadSector.Waves[0].ObjectEntries[0];
            Assert.True(lEntry.Flip);
            Assert.Equal(-60.25f, lEntry.InitialVelY);
            // The first entry set no category and reads back as DEFAULT.
            Assert.Equal("DEFAULT", lEntry.Category);
            Assert.Equal("*explotion,blow_circle", lReadSector.Waves[0].ObjectEntries[2].EffectType);
            // MaxActiveEntries 3 with two players gives 4, which fits 3 plus the by-player
            // increment of 1 for each player after the first.
            Assert.Equal(4, lReadSector.Waves[0].GetFinalActiveEnemies(2));
        }

        [Fact]
        public void WaveEntriesSpawnWhenThePlayersReachTheirSectorAndTheWaveClearsWhenTheyDie()
        {
            StageData lData = GameHost.EmptyStage(1600);
            StageData.Sector lSector = new StageData.Sector { Position = 600 };
            StageData.Wave lWave = new StageData.Wave();
            // X is relative to the sector: the rat appears near 600 + 100, and the range allows 16
            // either way.
            lWave.ObjectEntries.Add(new StageData.ObjectEntry { Type = "RAT_NORMAL", StartMode = "default", X = 100 });
            lSector.Waves.Add(lWave);
            lSector.Waves.Add(new StageData.Wave());
            lData.Sectors.Add(lSector);

            Stage lStage = new Stage(lData);
            lStage.Step(30);
            // Before the camera reaches the sector, nothing has spawned.
            Assert.Equal(0, lStage.Player.GetEnemyCount());

            lStage.WalkUntilCamera(600);
            lStage.Step(2);
            GameCharacter lRat = lStage.Player.TryGetCharacter("rat", Code.TEAM_ENEMIES, true, 0);
            Assert.NotNull(lRat);
            Assert.InRange(lRat.IntX, 684, 716);

            // the sector holds the camera until its waves are over
            lStage.WalkUntilCamera(700);
            // Walking on leaves the camera at the sector's 600 while the first wave's rat is
            // alive.
            Assert.Equal(600f, lStage.Player.CurrentCameraPos);
            Assert.Equal(0, lStage.Player.GetWaveIndex());

            Code.Suicide(lRat);
            lStage.Step(5);
            // The rat's death clears wave 0 and the empty wave after it, so the index reaches 2
            // and the camera moves on.
            Assert.Equal(2, lStage.Player.GetWaveIndex());
            lStage.WalkUntilCamera(700);
            Assert.True(lStage.Player.CurrentCameraPos > 600f);
        }

        [Fact]
        public void AWarpTakesThePlayerToItsDestination()
        {
            StageData lData = GameHost.EmptyStage(1600);
            lData.CustomSpots.Add(new StageData.CustomSpot { Id = 3, X = 300, Z = 8 });
            StageData.Sector lSector = new StageData.Sector { Position = 177, TrimRight = 400 };
            StageData.Wave lWave = new StageData.Wave();
            lWave.ObjectEntries.Add(new StageData.ObjectEntry { Category = "WARP", X = 100, Z = 0, WarpDestination = 3, WarpSizeX = 8, WarpSizeZ = 8 });
            lSector.Waves.Add(lWave);
            lData.Sectors.Add(lSector);

            Stage lStage = new Stage(lData);
            lStage.Step(2);
            // The warp's X of 100 counts from the sector at 177, giving 277; Z stays 0.
            Assert.Equal(new Coord2D(277, 0), lStage.Player.GetFirstWarpPos(3));

            GameCharacter lGal = lStage.Gal;
            // Placed on the warp, the character stands on custom spot 3 at (300, 8) two updates
            // later.
            lGal.WarpTo(277, GameField.Inst.GetFloorAtWithoutWalls(277, 0), 0);
            lStage.Step(2);
            Assert.Equal(300, lStage.Gal.IntX);
            Assert.Equal(8, lStage.Gal.IntZ);

            // a disabled warp does nothing
            lStage.Player.WarpDisable(3);
            lStage.Gal.WarpTo(277, GameField.Inst.GetFloorAtWithoutWalls(277, 0), 0);
            lStage.Step(2);
            // Still at 277: the disabled warp moved nothing.
            Assert.Equal(277, lStage.Gal.IntX);
        }

        [Fact]
        public void APlayerToldToLeaveTheScreenWalksOffItTheWayTheStageGoesAndTheCameraStays()
        {
            Stage lStage = new Stage(GameHost.EmptyStage(1600));
            lStage.WalkUntilCamera(400);
            float lCamera = lStage.Player.CurrentCameraPos;

            // she faces back, but leaves forward, the way the stage goes
            lStage.Gal.SetDirectionByValue(-1);
            Cutscene.Helper lCutscene = new Cutscene.Helper();
            lCutscene.PlayerLeaveScreen(lCutscene.P1);
            lCutscene.WaitUntilAllPlayersLeaveScreen();
            lCutscene.End();
            // Steps until the character passes the camera's right edge, at most 600 updates.
            for (int i = 0; i < 600 && lStage.Gal.IntX <= GameField.Inst.Camera.Right; i++)
                lStage.Step();

            Assert.True(lStage.Gal.IntX > GameField.Inst.Camera.Right);
            // The camera stays where it was while she walks off.
            Assert.Equal(lCamera, lStage.Player.CurrentCameraPos);
        }

        [Fact]
        public void APlayerWhoDiesAndRespawnsDuringACutsceneStillPlaysHisPartInIt()
        {
            Stage lStage = new Stage(GameHost.EmptyStage(1600), 1);
            bool lDone = false;
            Cutscene.Helper lCutscene = new Cutscene.Helper();
            // The cutscene waits a second, then waits for P1 to be ready, then sets lDone.
            lCutscene.Wait(1f);
            lCutscene.WaitUntilPlayerReady(lCutscene.P1);
            lCutscene.Do(() => lDone = true);
            lCutscene.End();

            // knocked out, she falls, lies and dies
            GameCharacter lDead = lStage.Gal;
            GameHost.KnockOut(lDead);
            // lDone being set shows the wait for P1 finished, and Gal now refers to the respawned
            // character, not the knocked-out one.
            for (int i = 0; i < 600 && !lDone; i++)
                lStage.Step();
            Assert.True(lDone);
            Assert.NotSame(lDead, lStage.Gal);
        }

        [Fact]
        public void TheStageIsLostWhenEveryPlayerIsDeadAndWonAtItsEnd()
        {
            Stage lLost = new Stage(GameHost.EmptyStage(1600), 1);
            // With one spare life, the first death uses it up and respawns her, and play goes on.
            Code.Suicide(lLost.Gal);
            lLost.Step(2);
            Assert.NotNull(lLost.Gal);
            Assert.Equal(0, GameSession.Inst.Lives[0]);
            Assert.Equal(StagePlayer.STATE.PLAY, lLost.Player.State);

            // The second death, with no lives left, leaves no character and loses the stage.
            Code.Suicide(lLost.Gal);
            lLost.Step(2);
            Assert.Null(lLost.Gal);
            Assert.Equal(StagePlayer.STATE.LOSE, lLost.Player.State);
            Assert.True(lLost.Player.GameOver);

            Stage lWon = new Stage(GameHost.EmptyStage(900));
            lWon.WalkUntilCamera(600);
            Assert.Equal(StagePlayer.STATE.PLAY, lWon.Player.State);
            // Walking on until the camera reaches 723 wins the stage within two more updates.
            lWon.WalkUntilCamera(900 - 177);
            lWon.Step(2);
            Assert.Equal(StagePlayer.STATE.WIN, lWon.Player.State);

            // knocked out as the stage is won, she comes back for its end
            GameSession.Inst.Lives[0] = 1;
            GameCharacter lKnockedOut = lWon.Gal;
            GameHost.KnockOut(lKnockedOut);
            // Steps until Gal refers to a different character, at most 600 updates.
            for (int i = 0; i < 600 && lWon.Gal == lKnockedOut; i++)
                lWon.Step();
            Assert.NotNull(lWon.Gal);
            Assert.NotSame(lKnockedOut, lWon.Gal);
        }

        /// <summary>
        /// Runs aWork in the app's first update on the fake core (the editors draw with the app's default images), then closes it.
        /// </summary>
        class AppWork : IAppListener
        {
            public Action Work;
            public void Initialize() { }
            /// <summary>
            /// Work runs in the first update only, since the app closes right after.
            /// </summary>
            public void Update(float aDeltaTime) { Work(); App.Close(); }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        /// <summary>
        /// Holds the keys for one update of the stage data editor, which then draws itself.
        /// </summary>
        static void Press(StageDataEditor aEditor, params Key[] aKeys)
        {
            // Builds a keyboard state holding exactly aKeys, feeds it for one input pass and one
            // draw, then feeds an empty state. The next Press therefore sees these keys released
            // and its own keys as fresh presses.
            KeyboardState lState = KeyboardState.Empty;
            foreach (Key lKey in aKeys)
                lState.AddKey(lKey);
            Keyboard.Process(lState);
            aEditor.ProcessInput();
            aEditor.DrawHud(new Painter(), 1f, 0f, 1f, Coord2D.Zero, Coord2D.Zero);
            Keyboard.Process(KeyboardState.Empty);
        }

        [Fact]
        public void TheStageDataEditorShowsAndEditsEveryEntryOfEveryStageFile()
        {
            new Stage(GameHost.EmptyStage(1600));
            GameHost.RunApp(new AppWork { Work = () =>
            {
                // Every file under assets/stages whose name ends in [st].xml; .NET takes the
                // brackets in the pattern as literal characters.
                foreach (string lFile in Directory.GetFiles("assets/stages", "*[st].xml"))
                {
                    // The file name without its [st].xml suffix becomes the auto-load key. The
                    // editor, built with true below, fills lData from that file, as the loops over
                    // lData.Sectors rely on.
                    Globals.SetGlobalString(Constants.V_AUTO_LOAD_ACCESS, Path.GetFileName(lFile).Replace("[st].xml", ""));
                    StageData lData = new StageData();
                    StageDataEditor lEditor = new StageDataEditor(lData, true, aPassedZones => { });
                    // sectors, their waves, then each wave's entries one by one; Tab goes on to the next sector's waves
                    Press(lEditor, Key.Z);
                    Press(lEditor, Key.Enter);
                    // The keys follow the loaded data, so their count matches how many waves and
                    // entries each file has.
                    foreach (StageData.Wave lWave in lData.Sectors.SelectMany(s => s.Waves))
                    {
                        Press(lEditor, Key.Enter);
                        foreach (StageData.ObjectEntry lEntry in lWave.ObjectEntries)
                        {
                            // its category to the next one and back (an event's next is a plain entry)
                            Press(lEditor, Key.C);
                            Press(lEditor, Key.LShift, Key.C);
                            Press(lEditor, Key.Tab);
                        }
                        Press(lEditor, Key.Escape);
                        Press(lEditor, Key.Tab);
                    }
                }
            } });
        }

        [Fact]
        public void OneKeyPressInTheGlobalsEditorChangesAValueByOneStep()
        {
            GameHost.LoadGame();
            Globals.SetGlobalString(Constants.V_AUTO_LOAD_ACCESS, STAGE_KEY);
            string lFirst = null;
            GameHost.FakeCore lCore = new GameHost.FakeCore { OneUpdateAFrame = true };
            // Update 10 sets the first variable to 5 and presses G, update 15 presses Right, and
            // update 20 closes the app. Every other update holds no key, so each key is pressed
            // once.
            lCore.KeysDown = u =>
            {
                if (u == 10)
                {
                    // the editor opens on the first of the variables' names
                    lFirst = Globals.GlobalVariables.GetValueNames().Where(n => !n.StartsWith("$")).OrderBy(n => n).First();
                    Globals.SetGlobalNumber(lFirst, 5);
                    return new[] { Key.G };
                }
                if (u == 20)
                    App.Close();
                return u == 15 ? new[] { Key.Right } : new Key[0];
            };
            // Set so the G key opens the globals editor; the finally clears it so the other tests
            // in the collection run without it.
            Program.ENABLE_EDITORS = true;
            try
            {
                GameHost.RunApp(new SimpleGame(new TestState(), 0f, null, null) { UseDefaultTransition = false }, lCore);
            }
            finally
            {
                Program.ENABLE_EDITORS = false;
            }
            // 5 plus one step from the Right key gives 6.
            Assert.Equal(6f, Globals.GetGlobalFloat(lFirst, 0f));
        }

        [Fact]
        public void BackgroundAndPhysicsFilesLoadIntoTheBackgroundAndTheCollisionMap()
        {
            GameHost.LoadGame();
            Globals.SetGlobalString(Constants.V_AUTO_LOAD_ACCESS, STAGE_KEY);
            // Creates the folder the auto-load path for STAGE_KEY's [bg] file points into, so the
            // saves below can write there.
            Directory.CreateDirectory(Path.GetDirectoryName(PathIndexer.GetPath("assets/stages/" + STAGE_KEY + "[bg].xml", true)));

            CollageBackground lWritten = Commands.CreateEmptyBackground();
            // One CUSTOM_PAINT instance on layer 3 at (120, 40) marks what the reload must bring
            // back.
            lWritten.GetLayer(3).InsertInstance(0, "CUSTOM_PAINT").Offset = new Coord2D(120, 40);
            lWritten.CreateXML().Save(Commands.GetAutoFileName("bg"));
            GameField.CollisionMap lWrittenMap = new GameField.CollisionMap();
            // Inserted at index 1, after the map's first sector, so the saved map has two sectors;
            // its AltitudeOffset of 16 is what shifts the floor read below.
            lWrittenMap.SectorInsert(1, new GameField.CollisionMap.Sector { Length = 64, TopLine = -24, BottomLine = 24, AltitudeOffset = 16 });
            lWrittenMap.CreateXML().Save(Commands.GetAutoFileName("ps"));

            CollageBackground lBackground = Commands.CreateEmptyBackground();
            // Built with true, the editor loads the saved [bg] file into lBackground; the instance
            // comes back with its name and offset.
            new BackgroundEditor(lBackground, Assets.FONT_DEFAULT, Assets.FONT_DEFAULT, Assets.FONT_SMALL, true);
            Assert.Equal(lWritten.LayerCount, lBackground.LayerCount);
            CollageBackground.ObjectInstance lInstance = lBackground.GetLayer(3).GetInstances().Single();
            Assert.Equal("CUSTOM_PAINT", lInstance.Sample.Name);
            Assert.Equal(new Coord2D(120, 40), lInstance.Offset);

            GameField.CollisionMap lMap = new GameField.CollisionMap();
            lMap.Optimize();
            int lFloorBefore = lMap.GetFloorAt(40, 0);
            new StagePhysicsEditor(lMap, true);
            Assert.Equal(2, lMap.SectorCount);
            Assert.Equal(64, lMap.GetSector(1).Length);
            // The loaded sector's AltitudeOffset of 16 raises the floor at (40, 0) by 16.
            Assert.Equal(lFloorBefore + 16, lMap.GetFloorAt(40, 0));

            // without the automatic load nothing is read
            GameField.CollisionMap lUntouched = new GameField.CollisionMap();
            new StagePhysicsEditor(lUntouched, false);
            Assert.Equal(1, lUntouched.SectorCount);
        }
    }
}
