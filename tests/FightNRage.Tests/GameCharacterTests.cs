/*
 * Drives GameCharacter and GameCharacterManager directly, with no app loop. World composes the
 * test states, loads a small animation library written from XML, defines a locked fighter
 * descriptor and builds a manager over a walled Room; Run then advances the manager in fixed DT
 * steps. Tests add characters and request states or set pad input between steps, then read the
 * characters back. The States log and World's reaction list record, in order, what the state
 * scripts and the passive reaction did, so timing and ordering can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Input;
using IxnoNix.PlatformGame;
using Xunit;

namespace FightNRage.Tests
{
    public partial class GameCharacterTests
    {
        /// <summary>
        /// Every World.Run step uses this, so durations read as update counts: 5 * DT is five
        /// updates.
        /// </summary>
        const float DT = 1f / 60f;

        #region World

        /// <summary>A room with the floor at Y = 0 and walls at X = -100 and 100.</summary>
        class Room : IGameCharactersRoom
        {
            /// <summary>
            /// Clamps the target to the room: X into [-100, 100] and Y to at most 0, where negative
            /// Y is above the floor. The collision direction holds the sign of the X overshoot and
            /// 1 for the floor, so a move to X -110, Y 5 ends at -100, 0 with direction (-1, 1). Z
            /// passes through.
            /// </summary>
            public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector3D aFrom, Vector3D aTo)
            {
                var lResult = new PhysicCollisionResult<object> { DestX = aTo.X, DestY = aTo.Y, DestZ = aTo.Z };
                var lDirection = new Coord3D(0, 0, 0);
                if (aTo.X > 100 || aTo.X < -100)
                {
                    lResult.DestX = Math.Max(-100, Math.Min(100, aTo.X));
                    lDirection.X = Math.Sign(aTo.X);
                }
                if (aTo.Y > 0)
                {
                    lResult.DestY = 0;
                    lDirection.Y = 1;
                }
                lResult.CollisionDetected = lDirection.X != 0 || lDirection.Y != 0;
                lResult.CollisionDirection = lDirection;
                return lResult;
            }

            public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector2D aFrom, Vector2D aTo)
            {
                // The 2D overload keeps the character's current Z at both ends.
                return SupposeMove(aObj, new Vector3D(aFrom.X, aFrom.Y, aObj.Z), new Vector3D(aTo.X, aTo.Y, aObj.Z));
            }

            public void SendRequest(GameCharacter aSender, object aRequest) { }

            public bool RequestAnswer(GameCharacter aSender, object aQuestion) { return false; }

            public object RequestInfo(GameCharacter aSender, object aArgument) { return null; }
        }

        /// <summary>
        /// An empty request type: the ATTACK state sends it, and World's passive reaction logs its
        /// type name, "Hit".
        /// </summary>
        class Hit : IInteractionRequest
        {
        }

        /// <summary>
        /// Every frame carries the same 16×40 passive box, from the feet upward and centred on X.
        /// "stand" is one looping frame. "attack" has four frames of 3 updates and loopIndex -1,
        /// and the ATTACK script waits for its end. Frames two and three carry HitRefresh, and only
        /// frame two has an active box, X + 4 to X + 24 at heights -30 to -20.
        /// </summary>
        const string ANIMATIONS =
            "<Animations>" +
            "<Animation name=\"stand\" fps=\"60\" loopIndex=\"0\">" +
            "<Frame duration=\"1\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\">" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements></Frame>" +
            "</Animation>" +
            "<Animation name=\"attack\" fps=\"60\" loopIndex=\"-1\">" +
            "<Frame duration=\"3\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\">" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements></Frame>" +
            "<Frame duration=\"3\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\"><Flag type=\"HitRefresh\" />" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements>" +
            "<RectElements type=\"ActiveCollisions\"><Rect x=\"4\" y=\"-30\" width=\"20\" height=\"10\" /></RectElements></Frame>" +
            "<Frame duration=\"3\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\"><Flag type=\"HitRefresh\" />" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements></Frame>" +
            "<Frame duration=\"3\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\">" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements></Frame>" +
            "</Animation>" +
            "<Animation name=\"dmg_ground_high_front\" fps=\"60\" loopIndex=\"-1\">" +
            "<Frame duration=\"10\" priority=\"0\" xDisplacement=\"0\" yDisplacement=\"0\">" +
            "<RectElements type=\"PassiveCollisions\"><Rect x=\"-8\" y=\"-40\" width=\"16\" height=\"40\" /></RectElements></Frame>" +
            "</Animation>" +
            "</Animations>";

        /// <summary>
        /// Writes the XML to one fixed temp file, overwritten by every World, and loads the library
        /// from it.
        /// </summary>
        static CharAnimationLibrary LoadAnimations()
        {
            string lPath = Path.Combine(Path.GetTempPath(), "gamecharacter_tests_anims.xml");
            File.WriteAllText(lPath, ANIMATIONS);
            var lLibrary = new CharAnimationLibrary(lPath);
            lLibrary.Load();
            return lLibrary;
        }

        /// <summary>
        /// States: STAND (basic), WALK (action; logs its start and two triggers), ATTACK (attack; plays "attack",
        /// hits with its HitRefresh frames), HELD (grab victims), THROWN (what a released victim starts), DAMAGE, and the
        /// persistent and control states.
        /// </summary>
        class States : GameCharacterStateComposer
        {
            /// <summary>
            /// Entries read "id:text" from Write, in the order the actions ran, for every character
            /// of the World.
            /// </summary>
            public readonly List<string> Log = new List<string>();

            IAction<GameCharacter> Write(string aText)
            {
                return ActionCode(o => Log.Add(o.Id + ":" + aText));
            }

            /// <summary>
            /// Each ComposeState opens a state, and the Add calls after it apply to that state
            /// until the next ComposeState.
            /// </summary>
            protected override void OnScript()
            {
                var lStand = GameCharacter.StateDef.Default;
                lStand.InitialAnimation = "stand";
                ComposeState("STAND", "basic", lStand);
                // STAND permits the basic, action and attack types; WALK below permits only basic,
                // which the permission tests rely on.
                AddPermittedTypes("basic", "action", "attack");
                AddStartAction(Write("stand start"));

                ComposeState("WALK", "action", GameCharacter.StateDef.Default);
                AddPermittedTypes("basic");
                AddFlags("moving");
                AddStartAction(Write("walk start"));
                AddStartAction(new Actions.Gameplay.SetTempFlag("walking", true));
                // "first" is a once trigger and "second" an infinite one, so the log gets one
                // "first" per entry into WALK and one "second" per update.
                AddTriggerOnce("first");
                AddCondition(Always);
                AddAction(Write("first"));
                AddTriggerInfinite("second");
                AddCondition(Always);
                AddAction(Write("second"));
                // Set by a trigger, this tick flag is expected to outlast its update by one.
                AddAction(new Actions.Gameplay.SetTickFlag("step", true));

                var lAttack = GameCharacter.StateDef.Default;
                lAttack.InitialAnimation = "attack";
                ComposeState("ATTACK", "attack", lAttack);
                AddTriggerInfinite("hit");
                // IsAnimFlagFirstEnabled holds only on the update the flag turns on, so the two
                // consecutive HitRefresh frames log one hit frame and send one Hit.
                AddCondition(new Conditions.Animation.IsAnimFlagFirstEnabled("HitRefresh"));
                AddAction(Write("hit frame"));
                AddAction(ActionCode(o => o.RefreshInteractionRequest(new Hit())));
                AddTriggerOnce("end");
                AddCondition(new Conditions.Animation.IsAnimEnd());
                AddAction(RequestState("stand"));

                ComposeState("HELD", "basic", GameCharacter.StateDef.Default);
                AddStartAction(Write("held"));

                ComposeState("THROWN", "basic", GameCharacter.StateDef.Default);
                AddStartAction(Write("thrown start"));

                ComposeState("DAMAGE", "basic", GameCharacter.StateDef.Default);
                AddStartAction(Write("damaged"));

                // With no type, PERSISTENT runs beside the current state and counts the updates in
                // "updates".
                ComposeState("PERSISTENT", "", GameCharacter.StateDef.Default);
                AddTriggerInfinite("count");
                AddCondition(Always);
                AddAction(new Actions.Gameplay.SetNumRelative("updates", 1f));

                ComposeState("HUMAN_CONTROL", "", GameCharacter.StateDef.Default);
                AddStartAction(new Actions.Gameplay.SetProperty("driver", "human"));
                // Enters ATTACK on a press of atk, but only while the current state permits the
                // attack type.
                AddTriggerInfinite("attack button");
                AddCondition(IsPressedButton("atk"));
                AddCondition(new Conditions.Gameplay.IsPermittedType("attack"));
                AddAction(RequestState("attack"));

                ComposeState("CPU_CONTROL", "", GameCharacter.StateDef.Default);
                AddStartAction(new Actions.Gameplay.SetProperty("driver", "cpu"));
            }
        }

        class World
        {
            public readonly States States = new States();
            public readonly GameCharacterManager Manager;
            public readonly Dictionary<string, GameCharacter.Descriptor> Descriptors = new Dictionary<string, GameCharacter.Descriptor>();
            public readonly List<string> Reactions = new List<string>();

            public World()
            {
                States.Initialize();
                var lAnimations = LoadAnimations();
                // Maps the lowercase names that tests and scripts request to the composed state
                // names; both damage entries lead to DAMAGE.
                var lDictionary = new Dictionary<string, string>
                {
                    { "stand", "STAND" }, { "walk", "WALK" }, { "attack", "ATTACK" }, { "held", "HELD" }, { "thrown", "THROWN" },
                    { "damage_stand", "DAMAGE" }, { "damage_air", "DAMAGE" },
                    { "persistent_state", "PERSISTENT" }, { "human_control", "HUMAN_CONTROL" }, { "cpu_control", "CPU_CONTROL" }
                };

                var lFighter = new GameCharacter.Descriptor();
                lFighter.Name = "fighter";
                lFighter.AnimLibraryKey = "anims";
                lFighter.ImageLibraryKey = "images";
                lFighter.StateDictionary = "fighter";
                lFighter.PersistentState = "persistent_state";
                lFighter.HumanControlState = "human_control";
                lFighter.CpuControlState = "cpu_control";
                lFighter.SideMidSize = 8;
                lFighter.Tallness = 40;
                lFighter.DepthMidSize = 10;
                lFighter.SetNumValue("_life", 100f);
                lFighter.ActivateFlag("_can_use_weapons");
                lFighter.AddComponent("double_tap", "double_tap");
                // Logs "victim<-attacker:RequestType" and then ignores further interactions from
                // that attacker, so an active box that overlaps for several updates reaches the
                // reaction once.
                lFighter.SetPassiveReactions((aSelf, aOther, aRequest, aTie, aArea) =>
                {
                    Reactions.Add(aSelf.Id + "<-" + aOther.Id + ":" + aRequest.GetType().Name);
                    ((GameCharacter)aSelf).IgnoreGameCharacterInteractions(aOther.Id);
                });
                Descriptors["fighter"] = GameCharacter.Descriptor.GetLockedCopy(lFighter);

                // The game's component factory is created through reflection, with nonpublic
                // constructors allowed, so the fighter's "double_tap" component can be built.
                var lFactory = (IFactory<IGameCharacterComponent, object>)Activator.CreateInstance(
                    typeof(GameCharacter).Assembly.GetType("BeatEmUpGame.Scripts.ComponentFactory"), true);

                // Descriptors are looked up by key. The state dictionary and animation lookups
                // ignore their key and return this World's single table and library. The state
                // definition lookup returns null for names that were never composed.
                Manager = new GameCharacterManager(
                    aKey => Descriptors[aKey],
                    aKey => lDictionary,
                    aKey => null,
                    aKey => lAnimations,
                    aName => States.DefinedStates.ContainsKey(aName) ? States.DefinedStates[aName] : null,
                    new Room(),
                    lFactory,
                    7);
            }

            /// <summary>
            /// Adds a fighter standing on the floor at aX and returns it; the input tests show that
            /// passing a controller makes it human controlled and passing none leaves it under CPU
            /// control.
            /// </summary>
            public GameCharacter Add(int aX, string aState = "stand", FacingDirection aDirection = FacingDirection.RIGHT,
                string aTeam = "team1", VirtualController aController = null)
            {
                uint lId = Manager.AddGameCharacter(new GameCharacter.InitializationParameters(
                    "fighter", aX, 0, 0, aDirection, aState, aController, aTeam, "player"));
                return (GameCharacter)Manager.GetGameCharacterById(lId);
            }

            public void Run(int aUpdates)
            {
                for (int i = 0; i < aUpdates; i++)
                {
                    Manager.Update(DT);
                }
            }
        }

        /// <summary>
        /// Tests set this pad directly with SetPressed and SetDir rather than through keys.
        /// </summary>
        static VirtualController Pad()
        {
            var lDescriptor = new VirtualController.Descriptor();
            lDescriptor.AddButtons("atk", "jmp");
            lDescriptor.AddSticks("dpad");
            lDescriptor.Close();
            return new VirtualController(lDescriptor);
        }

        #endregion

        #region State machine

        [Fact]
        public void RequestedStateRunsItsStartActionsThenItsTriggersInOrder()
        {
            var lWorld = new World();
            var lCharacter = lWorld.Add(0);
            lWorld.States.Log.Clear();

            // A request is only queued: the character stays in stand, with a next state pending,
            // until the next update switches it.
            lCharacter.RequestState("walk");
            Assert.True(lCharacter.HasNextState());
            Assert.True(lCharacter.IsStateEquals("stand"));
            lWorld.Run(1);
            Assert.True(lCharacter.IsStateEquals("walk"));
            // The previous state is reported by its composed name, STAND, not by the name
            // requested.
            Assert.Equal("STAND", lCharacter.GetPreviousState());
            // After three updates in WALK the log holds "first" once and "second" twice, so the
            // switching update ran only the start actions and the triggers began on the next
            // update.
            lWorld.Run(2);

            string lId = lCharacter.Id + ":";
            Assert.Equal(new[] { lId + "walk start", lId + "first", lId + "second", lId + "second" }, lWorld.States.Log);
            // A once trigger counts as consumed after it fires; "applied now" holds only for a
            // trigger that fired in the latest update.
            Assert.True(lCharacter.WasTriggerConsumed("first"));
            Assert.False(lCharacter.WasTriggerAppliedNow("first"));
            Assert.True(lCharacter.WasTriggerAppliedNow("second"));
            Assert.False(lCharacter.WasTriggerConsumed("second"));
            Assert.True(lCharacter.IsStateFlagEnabled("moving"));
            Assert.True(lCharacter.IsAnyFlagEnabled("moving"));
        }

        [Fact]
        public void TriggerCountersBelongToEachCharacterAndRestartWithTheState()
        {
            var lWorld = new World();
            var lFirst = lWorld.Add(-50, "walk");
            // lSecond is added straight into walk, and its once trigger fires on its first update.
            lWorld.Run(3);
            var lSecond = lWorld.Add(50, "walk");
            lWorld.Run(1);
            Assert.True(lSecond.WasTriggerAppliedNow("first"));

            // Requesting the state it is already in restarts it, so lFirst's once trigger fires
            // again while lSecond keeps its single firing.
            lFirst.RequestState("walk");
            lWorld.Run(2);
            Assert.Equal(2, lWorld.States.Log.FindAll(l => l == lFirst.Id + ":first").Count);
            Assert.Single(lWorld.States.Log.FindAll(l => l == lSecond.Id + ":first"));
        }

        [Fact]
        public void PlainRequestNeverReplacesAForcedOneAndRequestActionsFollowTheStartActions()
        {
            var lWorld = new World();
            var lCharacter = lWorld.Add(0);
            // The forced request holds against the plain one made after it. Its action runs after
            // WALK's start actions, so walking is set true and then false.
            lCharacter.ForceRequestStateWithActions("walk", new Actions.Gameplay.SetTempFlag("walking", false));
            lCharacter.RequestState("attack");
            lWorld.Run(1);
            Assert.True(lCharacter.IsStateEquals("walk"));
            Assert.False(lCharacter.IsTempFlagEnabled("walking"));

            // Of the two plain requests, only stand has a type that WALK permits, and stand is the
            // result the test expects.
            lCharacter.RequestState("attack");
            lCharacter.RequestState("stand");
            lWorld.Run(1);
            Assert.True(lCharacter.IsStateEquals("stand"));
            // An unknown name throws on request, while the Safe comparison only answers false.
            Assert.Throws<KeyNotFoundException>(() => lCharacter.RequestState("fly"));
            Assert.False(lCharacter.IsStateEqualsSafe("fly"));
        }

        [Fact]
        public void PermissionsComeFromTheStateAndItsExtrasThatEndWithIt()
        {
            var lWorld = new World();
            // WALK permits only basic types, so stand passes and attack does not.
            var lCharacter = lWorld.Add(0, "walk");
            Assert.True(lCharacter.IsPermittedState("stand"));
            Assert.False(lCharacter.IsPermittedState("attack"));

            lCharacter.AddPermittedStatesByName(new[] { "attack" });
            Assert.True(lCharacter.IsPermittedState("attack"));
            lCharacter.RemovePermittedStateByName(new[] { "attack" });
            // With attack removed by name, adding its type makes the type permitted, but
            // IsPermittedState is still expected to be false.
            lCharacter.AddPermittedTypesToCurrentState(new[] { "attack" });
            Assert.True(lCharacter.IsPermittedType("attack"));
            Assert.False(lCharacter.IsPermittedState("attack"));

            // Re-entering WALK drops both the extra type and the removal; adding the type then
            // permits the attack state until the extra is removed.
            lCharacter.RequestState("walk");
            lWorld.Run(1);
            Assert.False(lCharacter.IsPermittedType("attack"));
            Assert.False(lCharacter.IsPermittedState("attack"));
            lCharacter.AddPermittedTypesToCurrentState(new[] { "attack" });
            Assert.True(lCharacter.IsPermittedState("attack"));
            lCharacter.RemoveExtraPermittedTypesToCurrentState(new[] { "attack" });
            Assert.False(lCharacter.IsPermittedState("attack"));
        }

        [Fact]
        public void PersistentAndControlStatesRunAlongTheCurrentOne()
        {
            var lWorld = new World();
            var lPad = Pad();
            var lCharacter = lWorld.Add(0, "stand", FacingDirection.RIGHT, "team1", lPad);
            // With a pad the character starts human controlled, and HUMAN_CONTROL's start action
            // has set the driver by the time Add returns.
            Assert.Equal("human", lCharacter.GetProperty("driver"));

            lWorld.Run(2);
            lPad.SetPressed("atk", true);
            lWorld.Run(1);
            Assert.True(lCharacter.IsStateEquals("attack"));
            lPad.SetPressed("atk", true);
            lWorld.Run(1);
            Assert.True(lCharacter.IsStateEquals("attack"));
            // 2 + 1 + 1 = 4 updates at one count each: PERSISTENT ran on every update, including
            // the one that entered attack.
            Assert.Equal(4f, lCharacter.GetNum("updates"));

            // Switching mode runs CPU_CONTROL's start action at once, with no update.
            lCharacter.SetControlMode(GameCharacter.CONTROL_MODE.CPU, null);
            Assert.Equal("cpu", lCharacter.GetProperty("driver"));
        }

        #endregion

        #region Flags, timers

        [Fact]
        public void TempFlagsEndWithTheirStateAndTickFlagsLastOneUpdate()
        {
            var lWorld = new World();
            var lCharacter = lWorld.Add(0, "walk");
            // WALK's start action has set the temp flag by the time Add returns; _can_use_weapons
            // comes from the descriptor.
            Assert.True(lCharacter.IsTempFlagEnabled("walking"));
            Assert.True(lCharacter.IsFlagEnabled("_can_use_weapons"));
            lCharacter.SetFlag("kept");
            lCharacter.SetTickFlag("outside", true);
            Assert.True(lCharacter.IsFlagEnabled("outside", GameCharacter.FlagType.TICK));

            // Set between updates, a tick flag is gone after the next one; set by a trigger, it lasts one more.
            lWorld.Run(1);
            Assert.False(lCharacter.IsTickFlagEnabled("outside"));
            Assert.True(lCharacter.IsTickFlagEnabled("step"));

            // Leaving WALK clears its temp flag, while the plain flag "kept" stays; "step", set on
            // the last WALK update, lasts through this switching update and is gone after the
            // next.
            lCharacter.RequestState("stand");
            lWorld.Run(1);
            Assert.False(lCharacter.IsTempFlagEnabled("walking"));
            Assert.True(lCharacter.IsAnyFlagEnabled("kept"));
            Assert.True(lCharacter.IsTickFlagEnabled("step"));
            lWorld.Run(1);
            Assert.False(lCharacter.IsTickFlagEnabled("step"));
        }

        [Fact]
        public void TimersRunThroughStatesStopInHitStopUnlessRealTimeAndEndOnce()
        {
            var lWorld = new World();
            var lCharacter = lWorld.Add(0);
            // Both timers last five updates; "real" is flagged to run in real time, so the
            // 3-update PauseTime should delay only "scaled".
            lCharacter.AddTimer("scaled", 5 * DT);
            lCharacter.AddTimer("real", 5 * DT, true);
            lCharacter.PauseTime = 3 * DT;

            var lEnds = new List<string>();
            for (int i = 0; i < 12; i++)
            {
                if (i == 1)
                {
                    // Changing state on the second update checks that the timers carry on across
                    // states.
                    lCharacter.RequestState("walk");
                }
                lWorld.Run(1);
                if (lCharacter.IsTimerEndNow("scaled")) lEnds.Add("scaled@" + i);
                if (lCharacter.IsTimerEndNow("real")) lEnds.Add("real@" + i);
            }
            // Each timer reports its end exactly once, with scaled ending 2 to 4 updates after
            // real, around the 3-update pause.
            Assert.Equal(2, lEnds.Count);
            int lReal = int.Parse(lEnds.Find(e => e.StartsWith("real")).Split('@')[1]);
            int lScaled = int.Parse(lEnds.Find(e => e.StartsWith("scaled")).Split('@')[1]);
            Assert.InRange(lScaled - lReal, 2, 4);
            Assert.False(lCharacter.IsTimerRunning("scaled"));
            Assert.Equal(0f, lCharacter.TryGetTimerLeftNum("scaled"));
        }

        #endregion

        #region Physics

        [Fact]
        public void GravityLandsTheCharacterOnTheFloorAndTheRoomStopsItsMoves()
        {
            var lWorld = new World();
            var lCharacter = lWorld.Add(0);
            // Negative Y is above the floor: -30 puts the character 30 units up, with no support.
            lCharacter.Y = -30;
            lCharacter.SetGravity(600f);
            Assert.False(lCharacter.IsSupportedByFloor());

            int lLandings = 0;
            for (int i = 0; i < 60; i++)
            {
                lWorld.Run(1);
                // IsFallingToFloor is expected to hold on one update only, the landing.
                if (lCharacter.IsFallingToFloor()) lLandings++;
            }
            Assert.Equal(1, lLandings);
            Assert.Equal(0f, lCharacter.Y);
            Assert.True(lCharacter.IsSupportedByFloor());

            // Walking forward (left) every update, as a walk state does, until the wall stops it.
            lCharacter.SetDirectionByValue(-1);
            for (int i = 0; i < 20; i++)
            {
                // SetVelX takes a speed along the facing, stored as -600 when facing left. At 600
                // / 60 = 10 units per update, the wall at -100 is reached after 10 of the 20
                // updates, and the remaining 10 updates, 10/60 ≈ 0.17 s, fall inside the expected
                // stuck-time range.
                lCharacter.SetVelX(600f);
                Assert.Equal(-600f, lCharacter.VelX);
                lWorld.Run(1);
            }
            Assert.Equal(-100f, lCharacter.X);
            Assert.True(lCharacter.IsAgainstForwardWall());
            Assert.False(lCharacter.IsAgainstBackWall());
            Assert.InRange(lCharacter.StuckTime.X, 0.1f, 0.2f);

            // A friction of 6000 removes 100 per update, so a speed of 120 is gone within the two
            // updates and is expected to end at exactly 0.
            lCharacter.SideFriction = 6000f;
            lCharacter.SetVelX(-120f);
            lWorld.Run(2);
            Assert.Equal(0f, lCharacter.VelX);
        }

        #endregion

        #region Animation and interaction

        [Fact]
        public void FrameFlagsAreFirstEnabledOnceAndTheActiveRectangleFollowsTheFacing()
        {
            var lWorld = new World();
            // Facing left mirrors the active box: X + 4 to X + 24 becomes -24 to -4, so at X 0 the
            // rectangle starts at -24 with width 20; Y is unchanged.
            var lCharacter = lWorld.Add(0, "attack", FacingDirection.LEFT);

            int lHitFrames = 0;
            Rectangle lActive = Rectangle.Empty;
            // The loop ends once the animation's end trigger returns the character to stand, after
            // the 12 updates of "attack".
            for (int i = 0; i < 30 && lCharacter.IsStateEquals("attack"); i++)
            {
                lWorld.Run(1);
                // Only the first update with the flag is sampled, which is the frame that has the
                // active box.
                if (lCharacter.IsAnimFlagEnabled("HitRefresh") && lActive.IsEmpty)
                {
                    lActive = lCharacter.ActiveCollider.GetGlobalRectangle();
                }
            }
            lHitFrames = lWorld.States.Log.FindAll(l => l.EndsWith("hit frame")).Count;

            Assert.Equal(1, lHitFrames);
            Assert.True(lCharacter.IsStateEquals("stand"));
            Assert.Equal(new Rectangle(-24, -30, 20, 10), lActive);
        }

        [Fact]
        public void ActiveRectangleOverAPassiveOneReachesThePassiveReactionOncePerRequest()
        {
            var lWorld = new World();
            var lAttacker = lWorld.Add(0, "attack");
            // At X 14 the passive box spans 6 to 22 and overlaps the attacker's active box, 4 to
            // 24. The friend overlaps the same way, but it shares the attacker's team and is
            // expected to get no reaction.
            var lVictim = lWorld.Add(14, "stand", FacingDirection.LEFT, "team2");
            var lFriend = lWorld.Add(14, "stand", FacingDirection.LEFT, "team1");

            lWorld.Run(30);

            // One reaction although the active frame lasts three updates, because the reaction
            // ignores the attacker after the first.
            Assert.Equal(new[] { lVictim.Id + "<-" + lAttacker.Id + ":Hit" }, lWorld.Reactions);
            lVictim.IgnoreGameCharacterInteractions(lAttacker.Id);
            Assert.False(lVictim.IsVulnerableTo(lAttacker.Id));
            // Refreshing with no request clears the ignore list, so the victim is vulnerable
            // again, and leaves no request.
            lAttacker.RefreshInteractionRequest();
            Assert.True(lVictim.IsVulnerableTo(lAttacker.Id));
            Assert.Null(lAttacker.InteractionRequest);
        }

        [Fact]
        public void BoundCharacterFollowsNoPhysicsUntilReleasedIntoItsStateWithActions()
        {
            var lWorld = new World();
            var lGrabber = lWorld.Add(0, "stand", FacingDirection.LEFT);
            var lVictim = lWorld.Add(-10, "stand", FacingDirection.RIGHT, "team2");
            lVictim.SetGravity(600f);
            // Raised and given gravity so that an unchanged Y after five updates shows the bound
            // victim follows no physics.
            lVictim.Y = -20;

            lGrabber.BindCharacter((int)lVictim.Id, "Enemy");
            lVictim.ForceRequestState("held");
            lWorld.Run(5);
            Assert.True(lVictim.IsLinkedToOther);
            Assert.False(lVictim.IsAbleToInteract);
            Assert.Same(lVictim, lGrabber.GetBindingCharacter("Enemy"));
            Assert.Equal(-20f, lVictim.Y);
            Assert.True(lGrabber.WithBindingCharacterCondition("Enemy", new Conditions.Gameplay.IsStateEquals("held")));

            // While bound, reversing is expected to leave the victim facing right.
            lVictim.ReverseDirection();
            Assert.Equal(FacingDirection.RIGHT, lVictim.Direction);

            // The victim is released into thrown with SetNum as a request action. It is expected
            // at X -30, the grabber's X 0 moved 30 in its left facing, at Z 2, and still facing
            // right.
            lGrabber.ReleaseCharacter("Enemy", "thrown", new Vector3D(30, 0, 2), -1, false, new Actions.Gameplay.SetNum("thrown", 1f));
            lWorld.Run(1);
            Assert.False(lVictim.IsLinkedToOther);
            Assert.False(lGrabber.HasBindingCharacter("Enemy"));
            Assert.True(lVictim.IsStateEquals("thrown"));
            Assert.Equal(1f, lVictim.GetNum("thrown"));
            Assert.Equal(-30f, lVictim.X);
            Assert.Equal(2f, lVictim.Z);
            Assert.Equal(FacingDirection.RIGHT, lVictim.Direction);

            lGrabber.BindCharacter((int)lVictim.Id, "Enemy");
            // Killing a bound victim ends the binding and removes the victim from the manager on
            // the next update.
            lVictim.Kill();
            lWorld.Run(1);
            Assert.False(lGrabber.HasBindingCharacter("Enemy"));
            Assert.Null(lWorld.Manager.GetGameCharacterById(lVictim.Id));
        }

        [Fact]
        public void LockedDescriptorRefusesChangesAndCopiesAreIndependent()
        {
            var lWorld = new World();
            var lLocked = lWorld.Descriptors["fighter"];
            Assert.Throws<InvalidOperationException>(() => lLocked.SetNumValue("_life", 1f));

            var lCopy = GameCharacter.Descriptor.GetCopy(lLocked);
            lCopy.SetNumValue("_life", 1f);
            lCopy.Name = "clone";
            lWorld.Descriptors["clone"] = GameCharacter.Descriptor.GetLockedCopy(lCopy);
            // Resetting the editable copy after locking leaves the clone's life at 1, so the
            // locked copy keeps its own values.
            lCopy.Reset();

            var lClone = (GameCharacter)lWorld.Manager.GetGameCharacterById(lWorld.Manager.AddGameCharacter(
                new GameCharacter.InitializationParameters("clone", 0, 0, 0, FacingDirection.RIGHT, "stand", null, "t", "a")));
            Assert.Equal(1f, lClone.GetNum("_life"));
            Assert.Equal(100f, lWorld.Add(0).GetNum("_life"));
            Assert.True(lClone.HasComponent("double_tap"));
            // Created without a controller, the clone runs in CPU mode.
            Assert.Equal(GameCharacter.CONTROL_MODE.CPU, lClone.ControlMode);
        }

        #endregion

        #region Input

        [Theory]
        [InlineData(FacingDirection.RIGHT, 1, PadDir.FORWARD)]
        [InlineData(FacingDirection.RIGHT, -1, PadDir.BACK)]
        [InlineData(FacingDirection.LEFT, -1, PadDir.FORWARD)]
        [InlineData(FacingDirection.LEFT, 1, PadDir.BACK)]
        public void PadDirectionsAreRelativeToTheFacing(FacingDirection aFacing, int aStickX, PadDir aExpected)
        {
            var lWorld = new World();
            var lPad = Pad();
            var lCharacter = lWorld.Add(0, "stand", aFacing, "team1", lPad);
            Assert.Equal(GameCharacter.CONTROL_MODE.HUMAN, lCharacter.ControlMode);

            // Stick X is read through the facing: +1 is forward when facing right and back when
            // facing left. Down and pressed are both read right after SetDir, with no update in
            // between.
            lPad.SetDir("dpad", aStickX, 0);
            Assert.True(lCharacter.IsDownDir("dpad", aExpected));
            Assert.True(lCharacter.IsPressedDir("dpad", aExpected));
            Assert.False(lCharacter.IsDownDir("dpad", aExpected == PadDir.FORWARD ? PadDir.BACK : PadDir.FORWARD));
            lPad.SetDir("dpad", 0, -1);
            Assert.True(lCharacter.IsDownDir("dpad", PadDir.UP));

            // In CPU mode the pad is ignored, even though it is passed in.
            lCharacter.SetControlMode(GameCharacter.CONTROL_MODE.CPU, lPad);
            Assert.False(lCharacter.IsDownDir("dpad", PadDir.UP));
        }

        [Fact]
        public void DoubleTapComponentRecognisesTwoQuickTapsOfOneDirection()
        {
            var lWorld = new World();
            var lPad = Pad();
            var lCharacter = lWorld.Add(0, "stand", FacingDirection.LEFT, "team1", lPad);
            var lTapped = new ICondition<GameCharacter>[]
            {
                new Conditions.Gameplay.IsComponentTrueAnswer("double_tap", PadDir.FORWARD),
                new Conditions.Gameplay.IsComponentTrueAnswer("double_tap", PadDir.BACK)
            };

            var lAnswers = new List<string>();
            // Facing left, -1 is forward: a quick pair, a slow pair (21 updates apart), then a quick pair back.
            var lStick = new int[30];
            // Each -1 or 1 is a one-update tap, with neutral updates between taps. The forward
            // taps at 0 and 2 are recognised on 2, the tap at 4 adds no answer, and 4 to 25 is too
            // slow. The back taps at 27 and 29 are recognised on 29, and the forward tap at 25
            // does not pair with them.
            lStick[0] = lStick[2] = lStick[4] = lStick[25] = -1;
            lStick[27] = lStick[29] = 1;
            for (int i = 0; i < lStick.Length; i++)
            {
                lPad.SetDir("dpad", lStick[i], 0);
                lWorld.Run(1);
                if (lTapped[0].IsTrue(lCharacter)) lAnswers.Add("forward@" + i);
                if (lTapped[1].IsTrue(lCharacter)) lAnswers.Add("back@" + i);
            }
            Assert.Equal(new[] { "forward@2", "back@29" }, lAnswers);
        }

        #endregion
    }
}
