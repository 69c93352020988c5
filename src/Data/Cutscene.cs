/*
 * Runs a scripted cutscene and provides a builder for scripting one. A Cutscene wraps a
 * SequentialPlayer over a script, keeps a dictionary from actor names to characters plus an
 * optional main actor, and advances when Update is called. Helper works in two phases: its methods
 * mostly append actions and wait conditions to Sequence (a few read the stage or move characters
 * at once), then End, EndStage or GoToStage closes the script, creates the Cutscene, registers the
 * player characters under their actor names, and adds it to the stage player. Queued steps refer
 * to characters by those names, so each name has to be assigned by the time its step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using DorteRia;
using IxnoNix.PlatformGame;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using STATE = IxnoNix.Framework.Utils.Gameplay.StateScriptField<DorteRia.GameCharacter, DorteRia.GameCharacter.StateDef>;

namespace BeatEmUpGame.Data
{
    partial class Cutscene
    {
        /// <summary>
        /// A static counter shared by all cutscenes; each constructor pre-increments it, so the
        /// first cutscene gets id 1.
        /// </summary>
        public static uint IdCount;
        private readonly uint mId;
        /// <summary>
        /// Plays the script against this cutscene; it is the only source of progress and of the end
        /// state.
        /// </summary>
        private SequentialPlayer<Cutscene> mSequentialPlayer;
        /// <summary>
        /// Actor name to character. Names are added with Dictionary.Add, so assigning an existing
        /// name throws ArgumentException.
        /// </summary>
        private Dictionary<String, GameCharacter> mActors;
        /// <summary>
        /// Set by the main-actor steps in the Actions classes and read by DoSomethingWithMainActor
        /// and the main-actor conditions; it is null until one of those steps runs.
        /// </summary>
        private GameCharacter mMainActor;
        /// <summary>
        /// Only the constructor in this part of the class assigns it (to false); IsReadyToPass also
        /// returns true once the script has ended.
        /// </summary>
        private bool mReadyToPass;

        /// <summary>
        /// The script is handed to the player here, so it should already be closed; Helper.End
        /// closes it before constructing.
        /// </summary>
        public Cutscene(SequentialScript<Cutscene> aScript)
        {
            mId = ++IdCount;
            mReadyToPass = false;
            mSequentialPlayer = new SequentialPlayer<Cutscene>(this, aScript);
            // Configured before the first Update.
            mSequentialPlayer.MultiActionsPerUpdate = true;
            // Starts empty; Helper.End then registers the player names right after construction.
            mActors = new Dictionary<String, GameCharacter>();
            mMainActor = null;
        }

        /// <summary>
        /// Each call forwards the elapsed time to the sequential player, which runs the script's
        /// actions and evaluates its conditions.
        /// </summary>
        public void Update(float aDelta)
        {
            mSequentialPlayer.Update(aDelta);
        }

        public uint Id
        {
            get { return mId; }
        }

        /// <summary>
        /// Becomes true once the sequential player has finished the script.
        /// </summary>
        public bool IsEnd()
        {
            return mSequentialPlayer.HasEnded;
        }

        /// <summary>
        /// True when the flag has been set or the script has finished.
        /// </summary>
        public bool IsReadyToPass()
        {
            return mReadyToPass || IsEnd();
        }

        /// <summary>
        /// Binds a name to a character. A duplicate name throws, so spawn or assignment steps must
        /// not reuse a name that is already registered, including the player names added by
        /// Helper.End.
        /// </summary>
        public void SetActor(String aActorName, GameCharacter aGameCharacter)
        {
            mActors.Add(aActorName, aGameCharacter);
        }

        /// <summary>
        /// Gives a respawned player the parts his dead self had.
        /// </summary>
        public void ReplaceActor(GameCharacter aOld, GameCharacter aNew)
        {
            // The matching keys are collected into a list first, because assigning into the
            // dictionary while enumerating it would invalidate the enumerator. Every name bound to
            // aOld, such as "_p1" and "_gal", is rebound.
            foreach (String lName in mActors.Where(p => p.Value == aOld).Select(p => p.Key).ToList())
            {
                mActors[lName] = aNew;
            }
        }

        /// <summary>
        /// Returns null for a name that was never assigned.
        /// </summary>
        public GameCharacter GetActor(String aActorName)
        {
            GameCharacter actor = null;
            mActors.TryGetValue(aActorName, out actor);
            return actor;
        }

        /// <summary>
        /// Applies the given actions in order to the named actor; it is used by the
        /// ActorDoSomething and ActorDoSomethingIfExists steps.
        /// </summary>
        public void ActorDoSomething(String aActorName, params IAction<GameCharacter>[] aActions)
        {
            GameCharacter actor = GetActor(aActorName);

            // An unknown name is reported through Debug.Fail; the loop below still receives
            // whatever GetActor returned.
            if (actor == null)
            {
                IxnoNix.Core.Debug.Fail("Unable to found actor \"" + aActorName + "\"!");
            }

            // Actions run in array order within the same call.
            foreach (IAction<GameCharacter> action in aActions)
            {
                action.Apply(actor);
            }
        }

        /// <summary>
        /// Checks a character condition against a named actor; a missing actor is reported and
        /// gives false, so a wait on it does not pass.
        /// </summary>
        public bool IsActorConditionTrue(String aActorName, ICondition<GameCharacter> aCondition)
        {
            GameCharacter actor = GetActor(aActorName);

            // A missing name is reported and yields false rather than throwing.
            if (actor == null)
            {
                IxnoNix.Core.Debug.Fail("Unable to found actor \"" + aActorName + "\"!");
                return false;
            }

            return aCondition.IsTrue(actor);
        }

        /// <summary>
        /// An actor counts as ready only when all four checks pass: it is standing, in a state
        /// permitted for the "basic" type, below the field's danger altitude, and not travelling
        /// toward a chase point.
        /// </summary>
        internal static bool IsActorReadyForActing(GameCharacter pl)
        {
            // Actors in the air, or otherwise not in a standing physic state, are not ready.
            if (!Code.ConditionIsPhysicStand(pl))
                return false;

            // The "basic" permitted type is required, so actors in other kinds of states are not
            // ready.
            if (!pl.IsPermittedType("basic"))
                return false;

            // Y values at or above DangerAltitude are rejected.
            if (pl.IntY >= GameField.Inst.DangerAltitude)
                return false;

            // ActingMoveToOther sets this flag, so an actor is not ready while it is still walking
            // to its target.
            if (pl.IsFlagEnabled("_trying_to_reach_point"))
                return false;

            return true;
        }

        /// <summary>
        /// A little class that allows one to create Cutscenes by filling-in its fields.
        /// </summary>
        public class Helper
        {
            /// <summary>
            /// Stays null until End; delegates queued with Do read it only during playback, by
            /// which time End has assigned it.
            /// </summary>
            private Cutscene mCutscene;
            /// <summary>
            /// The script being built; every queuing method appends to it in call order, and End
            /// closes it.
            /// </summary>
            public SequentialScript<Cutscene> Sequence { get; private set; }
            /// <summary>
            /// Character to actor name. The first name added for a character wins, so a player in
            /// slot one who is also "gal" is known as "_p1", not "_gal".
            /// </summary>
            private readonly Dictionary<GameCharacter, String> mPlayerNames = new Dictionary<GameCharacter, String>();
            /// <summary>
            /// Read by EndStage; when empty, EndStage ends the game instead of moving on to a
            /// stage.
            /// </summary>
            private string mFinalDestination; //Where we go at end
            private Commands.TransitionMethod mEndTransitionMode;
            private Commands.TransitionMethod mNextStartTransitionMode;
            /// <summary>
            /// Running total of camera offsets requested through CameraOffsetDisplace, which
            /// CameraOffsetRestore negates.
            /// </summary>
            private Coord2D mCameraRequestedOffset = Coord2D.Zero;

            /// <summary>
            /// Counts PassiveModeEnable calls; each queued check compares its own number with this
            /// total at run time.
            /// </summary>
            private int mPassiveModeCallCount;
            /// <summary>
            /// Counts PassiveModeDisable calls made before EndStage; a non-zero value stops
            /// EndStage from setting FinalScene directly.
            /// </summary>
            private int mDisablePassiveModeCallCount;

            /// <summary>
            /// Set by EndStage and GoToStage, and read at playback time by the delegates that
            /// SetFinalModeIfNecessary builds.
            /// </summary>
            private bool mIsFinalCutscene = false;

            /// <summary>
            /// The actor name that last received the camera focus flag; it is tracked at build time
            /// so the next focus request, or End, can queue flag clears for it.
            /// </summary>
            private String lastActorThatRequestCameraFocus;
            /// <summary>
            /// Set by DebugSkipToHere; End then starts debug skipping as it registers the cutscene.
            /// </summary>
            private bool mUseDebugSkipping;

            /// <summary>
            /// Filled in the constructor from GetFirstValidPlayer with indices 0, 1 and 2; any of
            /// them may be null.
            /// </summary>
            public GameCharacter P1 { get; private set; }
            public GameCharacter P2 { get; private set; }
            public GameCharacter P3 { get; private set; }
            public GameCharacter GAL { get; private set; }
            public GameCharacter MASTER { get; private set; }
            public GameCharacter MINOTAUR { get; private set; }

            /// <summary>
            /// Number of non-null characters among P1, P2 and P3, counted once in the constructor.
            /// </summary>
            public int PlayerCount { get; private set; }
            public bool MoreThanOnePlayer { get { return PlayerCount > 1; } }
            public bool OnlyOnePlayer { get { return PlayerCount == 1; } }
            /// <summary>
            /// True with two or more players, or whenever the global "always_max_enemies" is set.
            /// </summary>
            public bool UseEntriesForPlayer2 { get { return PlayerCount > 1 || Globals.GetGlobalBool("always_max_enemies", false); } }
            /// <summary>
            /// The same rule for a third slot: three players, or the global override.
            /// </summary>
            public bool EntriesForPlayer3 { get { return PlayerCount > 2 || Globals.GetGlobalBool("always_max_enemies", false); } }

            public bool IsGalThere { get { return GAL != null; } }
            public bool IsMasterThere { get { return MASTER != null; } }
            public bool IsMinotaurThere { get { return MINOTAUR != null; } }

            /// <summary>
            /// True only when the gal character occupies the first player slot.
            /// </summary>
            public bool IsGalMainPlayer { get { return GAL != null && P1 == GAL; } }
            public bool IsGalPlayer2 { get { return GAL != null && P2 == GAL; } }
            public bool IsGalPlayer3 { get { return GAL != null && P3 == GAL; } }
            /// <summary>
            /// True only for a one-player game in which that player is the gal.
            /// </summary>
            public bool IsGalOnly { get { return IsOnlyOnePlayer && IsGalMainPlayer; } }

            public bool IsMasterMainPlayer { get { return MASTER != null && P1 == MASTER; } }
            public bool IsMasterPlayer2 { get { return MASTER != null && P2 == MASTER; } }
            public bool IsMasterPlayer3 { get { return MASTER != null && P3 == MASTER; } }
            public bool IsMasterOnly { get { return IsOnlyOnePlayer && IsMasterMainPlayer; } }

            public bool IsMinotaurMainPlayer { get { return MINOTAUR != null && P1 == MINOTAUR; } }
            public bool IsMinotaurPlayer2 { get { return MINOTAUR != null && P2 == MINOTAUR; } }
            public bool IsMinotaurPlayer3 { get { return MINOTAUR != null && P3 == MINOTAUR; } }
            public bool IsMinotaurOnly { get { return IsOnlyOnePlayer && IsMinotaurMainPlayer; } }
            public bool IsMinotaurAndGalOnly { get { return IsOnlyTwoPlayers && IsMinotaurThere && IsGalThere; } }
            public bool IsMinotaurAndMasterOnly { get { return IsOnlyTwoPlayers && IsMinotaurThere && IsMasterThere; } }
            public bool IsGalAndMaster { get { return IsOnlyTwoPlayers && IsGalThere && IsMasterThere; } }

            public bool IsOnlyOnePlayer { get { return PlayerCount == 1; } }
            public bool IsOnlyTwoPlayers { get { return PlayerCount == 2; } }
            public bool IsThreePlayers { get { return PlayerCount == 3; } }

            /// <summary>
            /// Captures the current players and their characters once; later changes to the players
            /// are not reflected in these properties.
            /// </summary>
            public Helper()
            {
                // The false argument is passed straight to GetFirstValidPlayer for each slot.
                P1 = StagePlayer.Inst.GetFirstValidPlayer(0, false);
                P2 = StagePlayer.Inst.GetFirstValidPlayer(1, false);
                P3 = StagePlayer.Inst.GetFirstValidPlayer(2, false);
                GAL = MASTER = MINOTAUR = null;
                PlayerCount = 0;

                // Visits the three slots in order. If two slots hold the same descriptor name, the
                // later slot overwrites GAL, MASTER or MINOTAUR.
                for (int i = 0; i < 3; ++i)
                {
                    GameCharacter player = i == 0 ? P1 : (i == 1 ? P2 : P3);

                    if (player != null)
                    {
                        ++PlayerCount;

                        // Characters are matched only by descriptor name; any other name leaves
                        // all three named properties untouched.
                        if (player.CurrentDescriptor.Name == "gal")
                        {
                            GAL = player;
                        }
                        else if (player.CurrentDescriptor.Name == "master")
                        {
                            MASTER = player;
                        }
                        else if (player.CurrentDescriptor.Name == "minotaur")
                        {
                            MINOTAUR = player;
                        }
                    }
                }

                // Slot names are added before character names, so a character in a slot is
                // registered as "_p1", "_p2" or "_p3". The character names are added only for
                // characters not already registered, which among these players does not happen.
                AddPlayer(P1, "_p1");
                AddPlayer(P2, "_p2");
                AddPlayer(P3, "_p3");
                AddPlayer(GAL, "_gal");
                AddPlayer(MINOTAUR, "_minotaur");
                AddPlayer(MASTER, "_master");

                // A fresh, empty script; nothing is queued until the caller starts adding steps.
                Sequence = new SequentialScript<Cutscene>();
            }

            /// <summary>
            /// Returns null for a character that is not registered; the Player* wrappers then queue
            /// nothing, because the private ActorDoSomething ignores null names.
            /// </summary>
            public String GetPlayerActorId(GameCharacter ch)
            {
                String byName = null;
                mPlayerNames.TryGetValue(ch, out byName);
                return byName;
            }

            /// <summary>
            /// Null characters and characters that already have a name are ignored, so each
            /// character keeps its first name.
            /// </summary>
            private void AddPlayer(GameCharacter ch, String actorName)
            {
                if (ch == null)
                    return;

                if (mPlayerNames.ContainsKey(ch))
                    return;

                mPlayerNames.Add(ch, actorName);
            }

            /// <summary>
            /// Returns the first non-null argument in order, or null when all three are null.
            /// </summary>
            public GameCharacter GetFirstAvailable(GameCharacter aFirst, GameCharacter aSecond, GameCharacter aThird = null)
            {
                if (aFirst != null)
                    return aFirst;

                if (aSecond != null)
                    return aSecond;

                return aThird;
            }

            /// <summary>
            /// Sets a character (usually a player character) on a giving coord.
            /// </summary>
            /// <param name="aCharacter"></param>
            /// <param name="aValueX"></param>
            /// <param name="aValueZ"></param>
            public void SetStartPlayerPosition(GameCharacter aCharacter, float aValueX, float aValueZ)
            {
                // Unlike most Helper methods, this moves the character right away, while the
                // script is being built, not when the cutscene plays.
                if (aCharacter == null)
                    return;

                // Same mapping as SpawnObjectType: integer -WIDTH / 2 gives -177, so aValueX = 0.5
                // lands on CurrentCameraPos and aValueX = 1 lands 177 units to its right.
                const int WIDTH = 354;
                int newX = (int)(StagePlayer.Inst.CurrentCameraPos + (-WIDTH / 2) + (WIDTH * aValueX));
                GameField.CollisionMap.OptimizationCell cell = GameField.Inst.GetCellAt(newX);
                // The median of the cell's top limit, bottom limit and aValueZ clamps the
                // requested Z into the walkable band of that column.
                int newZ = (int)MathBasics.Median(cell.TopLimit, cell.BottomLimit, aValueZ);
                // The Y comes from GetValidFloorAt at the clamped Z.
                aCharacter.WarpTo(newX, cell.GetValidFloorAt(newZ), newZ);
            }

            /// <summary>
            /// Ends the stage by loading the next stage.
            /// </summary>
            public void EndStage()
            {
                // Set first, so the passive-mode checks queued earlier see a final cutscene when
                // they run.
                mIsFinalCutscene = true;

                // With no destination recorded, the game is ended instead of a stage being loaded.
                if (String.IsNullOrEmpty(mFinalDestination))
                {
                    //Destination is null, return and finalize.
                    Do(StagePlayer.Inst.EndGame); //finalize game on go to result stage.
                    // End closes the script, so no further steps can be added after EndStage.
                    End();
                    // This is set immediately, at build time, not when the cutscene plays.
                    StagePlayer.Inst.DisabledSkipControls = true;
                    return;
                }

                // Checked at build time: only if PassiveModeDisable was never called on this
                // Helper and the stage is already passive.
                if (mDisablePassiveModeCallCount == 0 && StagePlayer.Inst.PassiveMode)
                {
                    StagePlayer.Inst.FinalScene = true; //It is the end of the stage
                }

                // GoToStage queues the transition and calls End, which completes the build.
                GoToStage(mFinalDestination, mEndTransitionMode, mNextStartTransitionMode);
            }

            /// <summary>
            /// Closes-up the cutscene definition and register it to the stage.
            /// </summary>
            /// 
            public void End()
            {
                // Queues the clearing of any remaining camera focus flag as the last steps, before
                // the script is closed.
                CameraFocusCancel();

                // After Close, the script is handed to a new Cutscene; no step should be added to
                // Sequence after this point.
                Sequence.Close();
                // mCutscene is assigned here, which the delegates queued with Do need once
                // playback starts.
                mCutscene = new Cutscene(Sequence);
                // Player names are registered before the cutscene is added to the stage, so every
                // queued step can find "_p1", "_gal" and the other player names.
                foreach (KeyValuePair<GameCharacter, String> pair in mPlayerNames)
                {
                    mCutscene.SetActor(pair.Value, pair.Key);
                }

                // Started only when DebugSkipToHere was used; the StopDebugSkipping it queued ends
                // the skip when playback reaches that point.
                if(mUseDebugSkipping)
                    StagePlayer.Inst.StartDebugSkip();

                // The cutscene is handed over only after it is fully set up.
                StagePlayer.Inst.AddActiveCutscene(mCutscene);
            }

            //
            // Player state requests.
            // 

            public void PlayerRequestState(GameCharacter aCharacter, String aState)
            {
                // A null character makes each Player* wrapper a no-op, so scripts can call them
                // for P2 or P3 without checking first.
                if (aCharacter == null)
                    return;

                // Resolves the character to its actor name at build time, then queues the request
                // under that name.
                ActorRequestState(GetPlayerActorId(aCharacter), aState);
            }

            public void PlayerRequestStateLiteral(GameCharacter aCharacter, String aState)
            {
                if (aCharacter == null)
                    return;

                ActorRequestStateLiteral(GetPlayerActorId(aCharacter), aState);
            }

            public void PlayerRequestStateLiteralWithActions(GameCharacter aCharacter, String aState, params IAction<GameCharacter>[] aActions)
            {
                if (aCharacter == null)
                    return;

                ActorRequestStateLiteralWithActions(GetPlayerActorId(aCharacter), aState, aActions);
            }

            public void PlayerAct(GameCharacter aCharacter, Constants.ACT_ANIM anim, int aForceFacing = 0)
            {
                if (aCharacter == null)
                    return;

                ActorAct(GetPlayerActorId(aCharacter), anim, aForceFacing);
            }

            public void PlayerTalkOwnLine(GameCharacter aCharacter, String aText, bool aWaitTextBefore = true, bool aWaitTextAfter = true)
            {
                if (aCharacter == null)
                    return;

                // The line is prefixed with the character's "_name" property, or its descriptor
                // name if that property is missing, followed by "#".
                PlayerTalk(aCharacter, aCharacter.GetProperty("_name", aCharacter.CurrentDescriptor.Name) + "#" + aText, aWaitTextBefore, aWaitTextAfter);
            }

            public void PlayerTalkReversed(GameCharacter aCharacter, String aText, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int xOffset=0, int yOffset=0)
            {
                // A direction of -1 is what marks the line as reversed; the other arguments pass
                // through unchanged.
                PlayerTalk(aCharacter, aText, aWaitTextBefore, aWaitTextAfter, xOffset, yOffset, -1);
            }

            /// <summary>
            /// This overload takes the X offset third, so callers can give an offset without naming
            /// both wait flags.
            /// </summary>
            public void PlayerTalk(GameCharacter aCharacter, String aText, int xOffset, int yOffset = 0, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int dir = 1)
            {
                PlayerTalk(aCharacter, aText, aWaitTextBefore, aWaitTextAfter, xOffset, yOffset, dir);
            }

            public void PlayerTalk(GameCharacter aCharacter, String aText, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int xOffset = 0, int yOffset = 0, int dir = 1)
            {
                if (aCharacter == null)
                    return;

                ActorTalk(GetPlayerActorId(aCharacter), aText, aWaitTextBefore, aWaitTextAfter, xOffset, yOffset, dir);
            }

            public void PlayerTalkFoo(GameCharacter aCharacter)
            {
                // Speaks a fixed placeholder line, waiting for text both before and after.
                PlayerTalk(aCharacter, "---------", true, true);
            }

            public void PlayerFaceLeft(GameCharacter aCharacter)
            {
                if (aCharacter == null)
                    return;

                // Direction -1 faces left and 1 faces right; the action is skipped at run time if
                // the actor is gone.
                ActorDoSomething(GetPlayerActorId(aCharacter), new DorteRia.Actions.Physic.SetDirection(-1));
            }

            public void PlayerFaceRight(GameCharacter aCharacter)
            {
                if (aCharacter == null)
                    return;

                ActorDoSomething(GetPlayerActorId(aCharacter), new DorteRia.Actions.Physic.SetDirection(1));
            }

            public void PlayerFaceAnother(GameCharacter aCharacter, GameCharacter aOtherCharacter, bool aFront = true)
            {
                if (aCharacter == null || aOtherCharacter == null)
                    return;

                ActorFaceAnother(GetPlayerActorId(aCharacter), GetPlayerActorId(aOtherCharacter), aFront);
            }

            public void PlayerFaceAnother(GameCharacter aCharacter, String aOtherCharacter, bool aFront = true)
            {
                if (aCharacter == null)
                    return;

                ActorFaceAnother(GetPlayerActorId(aCharacter), aOtherCharacter, aFront);
            }

            public void PlayerFaceBetween(GameCharacter aCharacter, GameCharacter aOtherCharacter, bool aFront = true)
            {
                if (aCharacter == null || aOtherCharacter == null)
                    return;

                // Two steps are queued, one turning each character relative to the other.
                ActorFaceAnother(GetPlayerActorId(aCharacter), GetPlayerActorId(aOtherCharacter), aFront);
                ActorFaceAnother(GetPlayerActorId(aOtherCharacter), GetPlayerActorId(aCharacter), aFront);
            }

            public void PlayerFaceBetween(GameCharacter aCharacter, String aOtherCharacter, bool aFront = true)
            {
                if (aCharacter == null)
                    return;

                // ActorFaceBetween queues two face steps itself, so this method queues four steps
                // in total.
                ActorFaceBetween(GetPlayerActorId(aCharacter), aOtherCharacter, aFront);
                ActorFaceBetween(aOtherCharacter, GetPlayerActorId(aCharacter), aFront);
            }

            public void PlayerMoveAwayFromOther(GameCharacter aCharacter, GameCharacter aOtherCharacter, int aDistance = 32)
            {
                if (aCharacter == null)
                    return;

                if (aOtherCharacter == null)
                    return;

                // Both characters are resolved to their actor names at build time.
                ActorMoveAwayFromOther(GetPlayerActorId(aCharacter), GetPlayerActorId(aOtherCharacter), aDistance);
            }

            public void PlayerMoveAwayFromOther(GameCharacter aCharacter, String aOtherActor, int aDistance = 32)
            {
                if (aCharacter == null)
                    return;

                ActorMoveAwayFromOther(GetPlayerActorId(aCharacter), aOtherActor, aDistance);
            }

            public void PlayerAdvanceToNextLimit(GameCharacter aCharacter, float aScreenSectorX, float aScreenSectorZ, bool aTryRun = false)
            {
                if (aCharacter == null)
                    return;

                // StagePlayer's Direction is read now, when the script is built, so the advance
                // direction is fixed even if the stage direction changes before the step runs.
                ActorDoSomething(GetPlayerActorId(aCharacter), new BeatEmUpGame.Scripts.CustomActions.ActingAdvanceTo(StagePlayer.Inst.Direction > 0, aScreenSectorX, aScreenSectorZ, aTryRun));
                // The end direction is also taken from the stage direction at build time.
                ActorSetEndDirection(GetPlayerActorId(aCharacter), StagePlayer.Inst.Direction);
            }

            public void PlayerWalkToScreenZone(GameCharacter aCharacter, float aZoneX, float aZoneZ, int aEndDirection = 0, bool aTryRun = false)
            {
                if (aCharacter == null)
                    return;

                ActorWalkToScreenZone(GetPlayerActorId(aCharacter), aZoneX, aZoneZ, aEndDirection, aTryRun);
            }

            public void PlayerWarpToScreenZone(GameCharacter aCharacter, float aZoneX, float aZoneZ, FacingDirection aDirection)
            {
                if (aCharacter == null)
                    return;

                ActorWarpToScreenZone(GetPlayerActorId(aCharacter), aZoneX, aZoneZ, aDirection);
            }

            public void PlayerWarpToCustomSpot(GameCharacter aCharacter, int aSpotId, int aOffsetX, int aOffsetZ, int aDirection = 0)
            {
                if (aCharacter == null)
                    return;

                ActorWarpToCustomSpot(GetPlayerActorId(aCharacter), aSpotId, aOffsetX, aOffsetZ, aDirection);
            }

            public void PlayerWalkRelative(GameCharacter aCharacter, int aDisplacementX, int aDisplacementZ = 0, int aEndDirection = 0, bool aTryRun = false)
            {
                if (aCharacter == null)
                    return;

                // The actor name is resolved once and reused.
                String name = GetPlayerActorId(aCharacter);
                ActorWalkRelative(name, aDisplacementX, aDisplacementZ, aEndDirection, aTryRun);
            }

            public void PlayerWalkAgainstPlayer(GameCharacter aPlayer, GameCharacter aOtherPlayer, int aOffsetX, int aOffsetZ, int aEndDirection = 0)
            {
                if (aPlayer == null || aOtherPlayer == null)
                    return;

                // ActorWalkAgainstPlayer resolves the other player to its actor name as well.
                String name = GetPlayerActorId(aPlayer);
                ActorWalkAgainstPlayer(name, aOtherPlayer, aOffsetX, aOffsetZ);
                ActorSetEndDirection(name, aEndDirection);
            }

            public void PlayerWalkAgainstActor(GameCharacter aPlayer, String aActor, int aOffsetX, int aOffsetZ, int aEndDirection = 0)
            {
                if (aPlayer == null)
                    return;

                String name = GetPlayerActorId(aPlayer);
                ActorWalkAgainstAnother(GetPlayerActorId(aPlayer), aActor, aOffsetX, aOffsetZ);
                ActorSetEndDirection(name, aEndDirection);
            }

            public void PlayerWalkToCustomSpot(GameCharacter aCharacter, int aId, int aOffsetX = 0, int aOffsetZ = 0, int aEndDirection = 0, bool aTryRun = false)
            {
                if (aCharacter == null)
                    return;

                ActorWalkToCustomSpot(GetPlayerActorId(aCharacter), aId, aOffsetX, aOffsetZ, aEndDirection, aTryRun);
            }

            /// <summary>
            /// Make the character walk to a warp place.
            /// </summary>
            public void PlayerWalkToWarp(GameCharacter aCharacter, int aId, int aOffsetX = 0, int aOffsetZ = 0, int aEndDirection = 0, bool aTryRun = false)
            {
                if (aCharacter == null)
                    return;

                ActorWalkToWarp(GetPlayerActorId(aCharacter), aId, aOffsetX, aOffsetZ, aEndDirection, aTryRun);
            }

            public void PlayerWalkAgainstActorAndFaceIt(GameCharacter aPlayer, String aActor, int aOffsetX, int aOffsetZ, bool aFrontFacing = true)
            {
                if (aPlayer == null)
                    return;

                String name = GetPlayerActorId(aPlayer);
                ActorWalkAgainstAnother(name, aActor, aOffsetX, aOffsetZ);
                // Example: an X offset of 40 puts the player to the right of the actor; with
                // aFrontFacing the end direction is -1, facing back toward it, and without
                // aFrontFacing it is 1.
                ActorSetEndDirection(name, aFrontFacing ? -Math.Sign(aOffsetX) : Math.Sign(aOffsetX));
            }

            /// <summary>
            /// Displaces a character to a giving displacement (in world units).
            /// </summary>
            /// <param name="aPlayer"></param>
            /// <param name="aDisplacementX"></param>
            /// <param name="aDisplacementZ"></param>
            /// <param name="aDisplacementY"></param>
            public void PlayerDisplace(GameCharacter aPlayer, int aDisplacementX, int aDisplacementZ = 0, int aDisplacementY = 0)
            {
                if (aPlayer == null)
                    return;
                // ActorDisplace puts Y after Z in its argument list and reorders the values for
                // DisplaceTo.
                ActorDisplace(GetPlayerActorId(aPlayer), aDisplacementX, aDisplacementZ, aDisplacementY);
            }

            public void PlayerAnimate(GameCharacter aPlayer, String aAnim)
            {
                if (aPlayer == null)
                    return;

                ActorAnimate(GetPlayerActorId(aPlayer), aAnim);
            }

            /// <summary>
            /// Makes a players ignore all walls during a cutscene.
            /// </summary>
            /// <param name="aCharacter"></param>
            public void PlayerIgnoreLimits(GameCharacter aCharacter)
            {
                if (aCharacter == null)
                    return;

                ActorIgnoreLimits(GetPlayerActorId(aCharacter));
            }

            /// <summary>
            /// Inverse of PlayerIgnoreLimits.
            /// </summary>
            /// <param name="aCharacter"></param>
            public void PlayerActiveLimits(GameCharacter aCharacter)
            {
                if (aCharacter == null)
                    return;

                ActorActiveLimits(GetPlayerActorId(aCharacter));
            }

            /// <summary>
            /// Goes until the specicified player is completely outside the screen.
            /// </summary>
            /// <param name="aPlayer"></param>
            /// <param name="aForward"></param>
            public void PlayerLeaveScreen(GameCharacter aPlayer, bool aForward = true, bool aTryRun = false)
            {
                if (aPlayer == null)
                    return;

                String name = GetPlayerActorId(aPlayer);
                ActorLeaveScreen(name, aForward, aTryRun);
            }

            public void PlayerGrabActor(GameCharacter aPlayer, String aActor, String aGrabState)
            {
                if (aPlayer == null)
                    return;

                ActorGrabActor(GetPlayerActorId(aPlayer), aActor, aGrabState);
            }

            public void PlayerSetVisible(GameCharacter aPlayer, bool aVisible)
            {
                if (aPlayer == null)
                    return;

                ActorSetVisible(GetPlayerActorId(aPlayer), aVisible);
            }

            public void PlayerBreakDoor(GameCharacter aPlayer, int aEventId)
            {
                if (aPlayer == null)
                    return;

                // The event index is queued before the state request, so the number is already set
                // when the state starts.
                ActorDoSomething(GetPlayerActorId(aPlayer), new DorteRia.Actions.Gameplay.SetNum("_temp_event_index", aEventId));
                // The literal state name is passed without translation.
                PlayerRequestStateLiteral(aPlayer, "HUMAN_COMMAND_BREAK_DOOR");
            }

            public void PlayerRequestCameraFocus(GameCharacter aPlayer, bool aPermanent = true)
            {
                if (aPlayer == null)
                    return;

                ActorRequestCameraFocus(GetPlayerActorId(aPlayer), aPermanent);
            }

            public void PlayerSetFlag(GameCharacter aPlayer, String aFlag, bool aEnabled)
            {
                if (aPlayer == null)
                    return;

                ActorSetFlag(GetPlayerActorId(aPlayer), aFlag, aEnabled);
            }

            public void PlayerSetTempFlag(GameCharacter aPlayer, String aFlag, bool aEnabled)
            {
                if (aPlayer == null)
                    return;

                ActorSetTempFlag(GetPlayerActorId(aPlayer), aFlag, aEnabled);
            }

            public void PlayerSetProperty(GameCharacter aPlayer, String aPropertyName, String aPropertyValue)
            {
                if (aPlayer == null)
                    return;

                ActorSetProperty(GetPlayerActorId(aPlayer), aPropertyName, aPropertyValue);
            }

            public void PlayerSetNum(GameCharacter aPlayer, String aNumKey, float aNumValue)
            {
                if (aPlayer == null)
                    return;

                ActorSetNum(GetPlayerActorId(aPlayer), aNumKey, aNumValue);
            }

            public void PlayerDoSomething(GameCharacter aPlayer, System.Action<GameCharacter> aAction)
            {
                if (aPlayer == null)
                    return;

                // The delegate is called only if the player's actor name still resolves when the
                // step runs.
                ActorDoSomething(GetPlayerActorId(aPlayer), aAction);
            }

            public void PlayerSetBehavior(GameCharacter aPlayer, String aBehavior, IxnoNix.Framework.Utils.Gameplay.Actions.ActionCode<GameCharacter>.code aAction)
            {
                if (aPlayer == null)
                    return;

                ActorSetBehavior(GetPlayerActorId(aPlayer), aBehavior, aAction);
            }

            /// <summary>
            /// Appends a timed wait. Helper calls Wait(0) between steps, for example after facing
            /// changes and after CameraUnlock.
            /// </summary>
            public void Wait(float aSeconds)
            {
                Sequence.AddWait(aSeconds);
            }

            public void WaitUntilTextEnds()
            {
                // Holds the script until the stage reports that its text is ready.
                Sequence.AddConditions(new Conditions.WaitForTextDissappear());
            }

            public void WaitUntilAllPlayersReady()
            {
                // Holds until every present player is ready for acting; if no player is present,
                // the condition never becomes true.
                Sequence.AddConditions(new Conditions.AllPlayersReady());
            }

            /// <summary>
            /// Holds until each present player is off screen by the margin of 48 used by
            /// IsOutOfScreen.
            /// </summary>
            public void WaitUntilAllPlayersLeaveScreen()
            {
                Sequence.AddConditionCode(delegate
                {
                    bool someExist = false;
                    for (int i = 0; i < 3; ++i)
                    {
                        var ply = StagePlayer.Inst.GetPlayerByIndex(i);
                        if (ply != null)
                        {
                            // The first player still on screen makes the whole check false for
                            // this update.
                            if (!Code.Utils.IsOutOfScreen(ply, 48))
                                return false;

                            someExist = true;
                        }
                    }
                    // With no players at all, someExist stays false and the wait does not end.
                    return someExist;
                });
            }

            public void WaitUntilAllActorsReady()
            {
                Sequence.AddConditions(new Conditions.AllActorsReady());
            }

            public void WaitUntilPlayerReady(GameCharacter aCharacter)
            {
                if (aCharacter == null)
                    return;

                WaitUntilActorReady(GetPlayerActorId(aCharacter));
            }

            public void WaitUntilActorHasNotBindingEnemy(String aActor)
            {
                // Passes once the actor has no character bound under "Enemy", which is the binding
                // that the ActorGrabActor step creates.
                Sequence.AddConditions(new Conditions.ActorWait(aActor, STATE.Not(
                    new DorteRia.Conditions.Interaction.HasBindingCharacter("Enemy"))));
            }

            public void WaitUntilActorReady(String aActor)
            {
                Sequence.AddConditions(new Conditions.ActorReady(aActor));
            }

            public void WaitUntilActorDead(String aActor)
            {
                // Passes on either the "_almost_dead" flag or actual death, so an actor that is
                // nearly dead already counts.
                Sequence.AddConditions(new Conditions.ActorWait(aActor, STATE.Or(
                    Scripts.CharacterStateDefinitions.COND_IS_FLAG_ENABLED("_almost_dead"),
                    new DorteRia.Conditions.Gameplay.IsDead())));
            }

            public void WaitUntilActorDeadLiedown(String aActor)
            {
                // Two waits are queued in order: first dead or almost dead, then lying in
                // "damage_air_land" or dead.
                WaitUntilActorDead(aActor);
                Sequence.AddConditions(new Conditions.ActorWait(aActor, STATE.Or(
                    new DorteRia.Conditions.Gameplay.IsStateEquals("damage_air_land"),
                    new DorteRia.Conditions.Gameplay.IsDead())));
            }

            /// <summary>
            /// Awaits until the specified actor has lower energy than specified.
            /// </summary>
            /// <param name="aActorName"></param>
            /// <param name="aEnergyValue">A value from 0 to 1 representing the percentage.</param>
            public void WaitUntilActorLoseEnergy(String aActorName, float aEnergyValue)
            {
                // Example: _life 30 and _max_life 100 give 0.3, which passes for aEnergyValue 0.5.
                // Missing numbers default to 1, so an actor without them gives 1/1 = 1 and never
                // passes for values up to 1.
                Sequence.AddConditions(new Conditions.ActorWait(aActorName, STATE.CondCode((o) => { return o.GetNum("_life", 1) / o.GetNum("_max_life", 1) < aEnergyValue; })));
            }

            /// <summary>
            /// The next cutscene sequence will run only when a enemy of the giving type is found.
            /// </summary>
            public void WaitUntilAssignEnemyByType(String aActorName, String aEnemyType, int aOccurrenceIndex = 0)
            {
                // Waits until a living enemy of the type is found and assigns it as the actor in
                // the same check; the occurrence index selects among several matches.
                Sequence.AddConditions(new Conditions.TryAssignActor(aActorName, aEnemyType, "enemies", aOccurrenceIndex));
            }

            public void WaitUntilAssignDeadEnemyByType(String aActorName, String aEnemyType, int aOccurrenceIndex = 0)
            {
                // Passing false for the ignore-dead argument lets dead enemies match too.
                Sequence.AddConditions(new Conditions.TryAssignActor(aActorName, aEnemyType, "enemies", aOccurrenceIndex, false));
            }

            /// <summary>
            /// The next cutscene sequence will run only when the specified condition is true.
            /// </summary>
            public void WaitUntilPlayerCondition(GameCharacter aPlayer, ICondition<GameCharacter> aCondition)
            {
                if (aPlayer == null)
                    return;

                WaitUntilActorCondition(GetPlayerActorId(aPlayer), aCondition);
            }

            public void WaitUntilActorCondition(String aActorName, ICondition<GameCharacter> aCondition)
            {
                // A null actor name adds no wait at all.
                if (aActorName == null)
                    return;

                Sequence.AddConditions(new Conditions.ActorWait(aActorName, aCondition));
            }

            /// <summary>
            /// Waits until any of the listed actors falfield the condition.
            /// </summary>
            public void WaitUntilAnyActorCondition(System.Func<GameCharacter, bool> aCond, params String[] aActors)
            {
                // The check is rebuilt from the lambda each time it is evaluated.
                Sequence.AddConditions(new ConditionCode<Cutscene>(CheckIfAnyActorMatchCondition(aCond, aActors)));
            }

            /// <summary>
            /// Returns a check that is true as soon as one listed actor satisfies aCond. Names that
            /// are not assigned are passed to aCond as null, so aCond has to handle null; an empty
            /// list always gives false.
            /// </summary>
            private static ConditionCode<Cutscene>.expression CheckIfAnyActorMatchCondition(System.Func<GameCharacter, bool> aCond, String[] aActors)
            {
                return (c) =>
                {
                    foreach (string actor in aActors)
                    {
                        var ac = c.GetActor(actor);

                        if (aCond(ac))
                        {
                            return true;
                        }
                    }

                    // Reached only when no listed actor matched.
                    return false;
                };
            }

            public void WaitUntilAnyActorChanges(String aLiteralState, params String[] aActors)
            {
                Sequence.AddConditions(new ConditionCode<Cutscene>(CheckIfAnyActorChangesFrom(aLiteralState, aActors)));
            }

            /// <summary>
            /// Returns a check that passes as soon as any listed actor is missing, is linked to
            /// another character, or is in a state whose name differs from aLiteralState.
            /// </summary>
            private static ConditionCode<Cutscene>.expression CheckIfAnyActorChangesFrom(string aLiteralState, string[] aActors)
            {
                return (c) =>
                {
                    foreach (string actor in aActors)
                    {
                        var ac = c.GetActor(actor);

                        // A missing actor counts as a change, so the wait cannot stall on a
                        // removed actor.
                        if (ac == null)
                        {
                            return true;
                        }

                        // Being linked to another character counts as leaving the state, whatever
                        // the current state name is.
                        if (ac.IsLinkedToOther)
                        {
                            return true;
                        }

                        if (ac.CurrentState.Name != aLiteralState)
                        {
                            return true;
                        }
                    }

                    // False only when every listed actor is present, unlinked and still in the
                    // given state; an empty list therefore gives false.
                    return false;
                };
            }

            public void WaitUntilActorTryRequestState(String aActorName, String aStateName, bool aOnPhysicStand = true)
            {
                // The flag chooses whether the request is attempted from the "stand" or the "air"
                // condition.
                Sequence.AddConditions(new Conditions.ActorWait(aActorName, STATE.CondCode(Code.Utils.ConditionTryRequestState(aStateName,
                        aOnPhysicStand ? "stand" : "air"))));
            }

            public void WaitUntilActorTryRequestStateLiteral(String aActorName, String aStateName, bool aOnPhysicStand = true)
            {
                Sequence.AddConditions(new Conditions.ActorWait(aActorName, STATE.CondCode(Code.Utils.ConditionTryRequestStateLiteral(aStateName,
                    aOnPhysicStand ? "stand" : "air"))));
            }

            public void WaitUntilAssignNeutralByType(String aActorName, String aEnemyType, int aOccurrenceIndex = 0, bool aIgnoreDead = true)
            {
                // Same as the enemy variant but searches the "neutral" team, and lets the caller
                // choose whether dead characters match.
                Sequence.AddConditions(new Conditions.TryAssignActor(aActorName, aEnemyType, "neutral", aOccurrenceIndex, aIgnoreDead));
            }

            public void WaitForTextDissappear()
            {
                Sequence.AddConditions(new Conditions.WaitForTextDissappear());
            }

            public void WaitUntilNoEnemies()
            {
                // Passes only when the live enemy count is exactly 0.
                Sequence.AddConditions(new Conditions.EnemyCount(0));
            }

            public void WaitAfterBossFight()
            {
                // Waits for the IsBossFightDone condition.
                Sequence.AddConditions(new Conditions.IsBossFightDone());
            }

            public void WaitBeforeEnterPassiveMode()
            {
                // The counter makes each id unique within this Helper, for example "_wait_gadget0"
                // and then "_wait_gadget1", because AddGadjet rejects duplicate identifiers.
                String waitId = "_wait_gadget" + (waitGadgetCount++);
                // The gadget is registered under the id at build time, so WaitForGadjet can find
                // it on the next line.
                AddGadjet(new BeatEmUpGame.GameUI.Gadgets.InGameWaitingGadget(), waitId);
                WaitForGadjet(waitId);

                // After the gadget is done, the script still holds until passive mode can be
                // switched on.
                WaitToEnterPassiveMode();
            }

            private void WaitToEnterPassiveMode()
            {
                // This condition both checks and acts: the first evaluation that finds passive
                // mode off turns it on and passes.
                WaitForCondition(delegate
                {
                    // If passive mode is already on, the condition keeps failing until something
                    // else turns it off.
                    if (!StagePlayer.Inst.PassiveMode)
                    {
                        StagePlayer.Inst.PassiveMode = true;
                        return true;
                    }

                    return false;
                });
            }

            public void CreateCustomWaitingMessage(float aTime, String aMessage, bool aWait)
            {
                // The gadget is not given an identifier, so WaitForGadjet cannot wait on it; the
                // optional wait is a fixed time equal to its duration.
                AddGadjet(new BeatEmUpGame.GameUI.Gadgets.InGameWaitingGadget(aTime, aMessage));

                if (aWait)
                    Wait(aTime);
            }

            public void WaitForGadjet(String identifier)
            {
                if (identifier == null)
                    return;

                // The lookup happens at build time, so the gadget must have been added with an
                // identifier before this call; otherwise a warning is printed and no wait is
                // queued.
                if (mMemorizedGadjets == null)
                {
                    Console.WriteLine("WARNING: There's no registered Gadjet on this Cutscene.");
                    return;
                }

                if (!mMemorizedGadjets.ContainsKey(identifier))
                {
                    Console.WriteLine("WARNING: There's no exists a Gadjet named: \"" + identifier + "\" in this Cutscene.");
                    return;
                }

                // The gadget object is captured now, and its Done property is polled at playback.
                var gadjet = mMemorizedGadjets[identifier];

                Sequence.AddConditionCode(delegate
                {
                    return gadjet.Done;
                });
            }

            public void WaitForCondition(System.Func<bool> aCondition)
            {
                Sequence.AddConditionCode(aCondition);
            }

            public void SpawnAlly(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aSkin = null)
            {
                // Team "team1" gives the spawned character the "player" alias.
                Sequence.AddActions(new Actions.SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, "team1", aSkin));
            }

            public void SpawnNpc(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aSkin = null)
            {
                Sequence.AddActions(new Actions.SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, "neutral", aSkin));
            }

            public void SpawnNpcAtFixedPos(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, int aX, int aAltitude, int aZ, String aSkin = null)
            {
                // The true flag makes X and Z world coordinates, and the altitude is subtracted
                // from the floor found at that point.
                Sequence.AddActions(new Actions.SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aX, aAltitude, aZ, "neutral", aSkin, true));
            }

            public void SpawnItem(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aSkin = null)
            {
                // Same as SpawnNpc but on the "items" team, which maps to the "item" alias.
                Sequence.AddActions(new Actions.SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, "items", aSkin));
            }

            public void SpawnEnemy(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aSkin = null)
            {
                Sequence.AddActions(new Actions.SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, "enemies", aSkin));
            }

            public void SpawnEnemyEntry(String aActorName, String aEntryType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ)
            {
                // False selects screen-proportion placement; the entry type is resolved when the
                // step is created, that is, now.
                Sequence.AddActions(new Actions.SpawnObjectType(aActorName, aEntryType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, false));
            }

            public void SpawnEnemyEntry(String aActorName, String aEntryType, String aInitialState, bool aFacingRight, int aSpot)
            {
                int cX, cY, cZ;
                // The spot is resolved to world coordinates now, at build time.
                Commands.GetXYZFromSpot(StagePlayer.Inst.GetFirstCustomSpot(aSpot), out cX, out cY, out cZ);
                // cY is passed as the altitude argument; with real coordinates, SpawnObjectType
                // uses it directly as Y.
                Sequence.AddActions(new Actions.SpawnObjectType(aActorName, aEntryType, aInitialState, aFacingRight, cX, cY, cZ, true));
            }

            public void SpawnEnemyEntryAtFixedPos(String aActorName, String aEntryType, String aInitialState, bool aFacingRight, int x, int altitude, int z, bool absoluteAltitude = false)
            {
                // Example: floor 200 and altitude 10 give Y 190. With absoluteAltitude, the
                // altitude value itself is the Y. The floor is read at build time.
                int theAltitude = absoluteAltitude ? altitude : (GameField.Inst.GetFloorAtWithoutWalls(x, z, true) - altitude);
                Sequence.AddActions(new Actions.SpawnObjectType(aActorName, aEntryType, aInitialState, aFacingRight, x, theAltitude, z, true));
            }

            public void SpawnBoss(String aActorName, String aEntryType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ)
            {
                // Three steps are queued in order: the spawn, the "_ai_tough" flag, and the life
                // increase, so the last two find the actor that the first one registered.
                SpawnEnemyEntry(aActorName, aEntryType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ);
                ActorFlagEnable(aActorName, "_ai_tough");
                // Uses the default of 100 extra life per player.
                ActorIncrementLifeByCharacterAmount(aActorName);
            }

            public void SpawnActorNonParticipative(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aSkin = null)
            {
                // Spawns on the neutral team, then queues invincibility against normal attacks,
                // ignoring walls, and the "dummy" AI.
                SpawnNpc(aActorName, aCharacterType, aInitialState, aFacingRight, aScreenX, aAltitude, aScreenZ, aSkin);
                ActorSetInvencible(aActorName);
                ActorIgnoreLimits(aActorName);
                ActorSetAI(aActorName, "dummy");
            }

            public void SpawnActorNonParticipativeAtFixedPos(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, int aX, int aAltitude, int aZ, String aSkin = null)
            {
                SpawnNpcAtFixedPos(aActorName, aCharacterType, aInitialState, aFacingRight, aX, aAltitude, aZ, aSkin);
                ActorSetInvencible(aActorName);
                ActorIgnoreLimits(aActorName);
                ActorSetAI(aActorName, "dummy");
            }

            //
            // Actor state requests
            //

            /// <summary>
            /// Defines an action to be executed on the specificed actor. The target must exists otherwise this sequence of actions is skiped.
            /// </summary>
            /// <param name="aActor"></param>
            /// <param name="aAction"></param>
            private void ActorDoSomething(String aActor, IAction<GameCharacter> aAction)
            {
                // A null name (for example, an unregistered player) queues nothing at all.
                if (aActor == null)
                    return;

                // Wrapped in ActorDoSomethingIfExists, so an actor unassigned at playback is
                // skipped without a report.
                Sequence.AddActions(new Actions.ActorDoSomethingIfExists(aActor, aAction));
            }

            public void ActorTalkReversed(String aActor, String aText, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int aOffsetX=0, int aOffsetY=0)
            {
                // A direction of -1 marks the line as reversed.
                ActorTalk(aActor, aText, aWaitTextBefore, aWaitTextAfter, aOffsetX, aOffsetY, -1);
            }

            public void ActorTalk(String aActor, String aText, int aOffsetX, int aOffsetY = 0, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int dir = 1)
            {
                // Overload with the offsets before the wait flags; it forwards to the main
                // ActorTalk with a reordered argument list.
                ActorTalk(aActor, aText, aWaitTextBefore, aWaitTextAfter, aOffsetX, aOffsetY, dir);
            }

            public void ActorTalk(String aActor, String aText, bool aWaitTextBefore = true, bool aWaitTextAfter = true, int aOffsetX = 0, int aOffsetY = 0, int dir = 1)
            {
                if (aWaitTextBefore)
                {
                    // The wait passes when the text is ready or when the actor no longer exists in
                    // the manager, so a removed speaker does not block the script.
                    Sequence.AddConditions(OR(NOT(new Conditions.ActorExists(aActor)), new Conditions.WaitForTextDissappear()));
                }

                // The talk action is skipped at playback if the actor name is not assigned, but
                // the surrounding waits are still queued.
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.Talk(aText, aOffsetX, aOffsetY, dir));

                if (aWaitTextAfter)
                {
                    // Waiting afterwards keeps the next step from starting while this line is
                    // still shown.
                    Sequence.AddConditions(OR(NOT(new Conditions.ActorExists(aActor)), new Conditions.WaitForTextDissappear()));
                }
            }

            public void ActorTalkFoo(String aActor)
            {
                ActorTalk(aActor, "---------", true, true);
            }

            public void ActorFaceLeft(String aActor)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Physic.SetDirection(-1));
            }

            public void ActorFaceRight(String aActor)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Physic.SetDirection(1));
            }

            public void ActorFaceBetween(String aActorA, String aActorB, bool aFront = true)
            {
                // Both actors turn, each relative to the other; with aFront true they face each
                // other.
                Sequence.AddActions(new Actions.ActorFaceAnother(aActorA, aActorB, aFront));
                Sequence.AddActions(new Actions.ActorFaceAnother(aActorB, aActorA, aFront));
            }

            public void ActorFaceAnother(String aActor, String aOtherActor, bool aFront = true)
            {
                Sequence.AddActions(new Actions.ActorFaceAnother(aActor, aOtherActor, aFront));
            }

            public void ActorFaceToPlayer(String aActor, GameCharacter aPlayer, bool aFront = true)
            {
                if (aPlayer == null)
                    return;

                // The player is turned into its actor name at build time.
                ActorFaceAnother(aActor, GetPlayerActorId(aPlayer), aFront);
            }

            public void ActorMoveAwayFromOther(String aActor, String aOther, int aMinDistance = 32)
            {
                // The distance serves both as the proximity limit and, scaled by a quarter, as the
                // length of the blocked-path probe in ActorMoveAwayOfAnother.
                Sequence.AddActions(new Actions.ActorMoveAwayOfAnother(aActor, aOther, aMinDistance));
            }

            public void ActorGrabActor(String aActor, String aGrabbedActor, String aState)
            {
                Sequence.AddActions(new Actions.ActorGrabActor(aActor, aGrabbedActor, aState));
            }

            public void ActorThrowItem(String aActor, String aItemType, int x, int y, int z, float velX, float velY, float velZ)
            {
                ActorDoSomething(aActor, Code.Utils.ThrowItemAction(aItemType, x, y, z, velX, velY, velZ));
            }

            public void ActorRequestState(String aActor, String aStateName)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.RequestState(aStateName));
            }

            public void ActorRequestStateLiteral(String aActor, String aLiteralState)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.RequestStateLiteral(aLiteralState));
            }

            public void ActorRequestStateLiteralWithActions(String aActor, String aLiteralState, params IAction<GameCharacter>[] aActions)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.RequestStateLiteralWithActions(aLiteralState, false, aActions));
            }

            public void ActorAct(String aCharacter, Constants.ACT_ANIM anim, int aForceFacing = 0)
            {
                // Waits for readiness first, so the acting state is not requested while the actor
                // is busy.
                WaitUntilActorReady(aCharacter);
                // The literal state "NPC_ACTING" is requested, and the animation is set on the
                // next line.
                ActorRequestStateLiteral(aCharacter, "NPC_ACTING");
                // The animation name is "act_" plus the enum member name in lower case; a member
                // named ABC gives "act_abc". The second argument names "stand" for SetOneAnim.
                ActorDoSomething(aCharacter, new DorteRia.Actions.Animation.SetOneAnim("act_"+anim.ToString().ToLowerInvariant(), "stand"));
                // Waits zero seconds before the optional facing change is applied.
                Wait(0);
                // A negative value faces left, a positive value faces right, and 0 keeps the
                // current facing.
                if (aForceFacing < 0)
                {
                    ActorFaceLeft(aCharacter);
                }
                else if(aForceFacing > 0)
                {
                    ActorFaceRight(aCharacter);
                }
            }

            public void ActorAnimate(String aActor, String aAnimName)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Animation.SetAnim(aAnimName));
            }

            public void ActorSetCustomAnim(String aActor, String aAnimName)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.SetCustomAnim(aAnimName));
            }

            public void ActorSetCustomSpeed(String aActor, float aSpeed)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.SetCustomSpeed(aSpeed, true, true));
            }

            public void ActorSetCustomAnimSpeed(String aActor, float aSpeed)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.SetCustomSpeed(aSpeed, true, false));
            }

            public void ActorSetCustomWalkSpeed(String aActor, float aSpeed)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.SetCustomSpeed(aSpeed, false, true));
            }

            public void ActorSetFlag(String aActor, String aFlag, bool aEnabled = true)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag(aFlag, aEnabled));
            }

            public void ActorSetTempFlag(String aActor, String aFlag, bool aEnabled)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetTempFlag(aFlag, aEnabled));
            }

            public void ActorFlagEnable(String aActor, String aFlag)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag(aFlag, true));
            }

            public void ActorFlagDisable(String aActor, String aFlag)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag(aFlag, false));
            }

            public void ActorSetVisible(String aActor, bool aVisible)
            {
                // The flag is the inverse of aVisible: showing the actor clears "_not_visible".
                ActorSetFlag(aActor, "_not_visible", !aVisible);
            }

            public void ActorSetProperty(String aActor, String aPropertyName, String aPropertyValue)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetProperty(aPropertyName, aPropertyValue));
            }

            public void ActorSetNum(String aActor, String aNumKey, float aNumValue)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetNum(aNumKey, aNumValue));
            }

            public void ActorModifyTalkOffset(String aActor, int aOffsetX, int aOffsetY)
            {
                // The liedown X offset receives the same value as the normal X offset.
                ActorSetNum(aActor, "_talk_point_distance_x", aOffsetX);
                ActorSetNum(aActor, "_talk_point_distance_x_liedown", aOffsetX);
                ActorSetNum(aActor, "_talk_point_distance_y", aOffsetY);
            }

            public void ActorModifyTalkOffsetX(String aActor, int aOffsetX)
            {
                ActorSetNum(aActor, "_talk_point_distance_x", aOffsetX);
                ActorSetNum(aActor, "_talk_point_distance_x_liedown", aOffsetX);
            }

            public void ActorModifyTalkOffsetY(String aActor, int aOffsetY)
            {
                ActorSetNum(aActor, "_talk_point_distance_y", aOffsetY);
            }

            public void ActorSetLife(String aActor, int aLife)
            {
                // Both maximum and current life are set, so the actor starts at full life.
                ActorDoSomething(aActor, STATE.ActionGroup(
                    new DorteRia.Actions.Gameplay.SetNum("_max_life", (float)aLife),
                    new DorteRia.Actions.Gameplay.SetNum("_life", (float)aLife)));
            }

            public void ActorMultiplyLife(String aActor, float aLifeMultiplyValue)
            {
                ActorDoSomething(aActor, STATE.ActionCode(delegate(GameCharacter o)
                    {
                        // Example: _max_life 120 with multiplier 1.5 gives 180; a missing
                        // _max_life defaults to 1 before multiplying.
                        o.SetNum("_max_life", MathBasics.Round(o.GetNum("_max_life", 1) * aLifeMultiplyValue));
                        // Current life is refilled to the new maximum.
                        o.SetNum("_life", o.GetNum("_max_life"));
                    }));
            }

            public void ActorIncrementLifeByCharacterAmount(String aActor, int aExtraLifeByPlayer = 100)
            {
                ActorDoSomething(aActor, STATE.ActionCode(delegate(GameCharacter o)
                {
                    // PlayerCount is fixed in the Helper's constructor. Example: _max_life 500
                    // with two players and the default 100 becomes 700.
                    o.SetNumRelative("_max_life", aExtraLifeByPlayer * PlayerCount);
                    // Current life is then set to the new maximum.
                    o.SetNum("_life", o.GetNum("_max_life"));
                }));
            }

            public void ActorSetVelX(String aActor, float aVelX)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Physic.SetVelX(aVelX));
            }

            public void ActorSetVelY(String aActor, float aVelY)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Physic.SetVelY(aVelY));
            }

            public void ActorSetVelXYZ(String aActor, float aVelX, float aVelY, float aVelZ)
            {
                ActorDoSomething(aActor, STATE.ActionGroup(
                    new DorteRia.Actions.Physic.SetVelX(aVelX),
                    new DorteRia.Actions.Physic.SetVelY(aVelY),
                    new DorteRia.Actions.Physic.SetVelZ(aVelZ)));
            }

            public void ActorIgnoreLimits(String aActor)
            {
                // Sets the "_ignore_walls" flag; ActorActiveLimits clears it again.
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag("_ignore_walls", true));
            }

            public void ActorActiveLimits(String aActor)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag("_ignore_walls", false));
            }

            public void ActorSetInvencible(String aActor)
            {
                // Only the "_inv_against_normals" flag is set.
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetFlag("_inv_against_normals", true));
            }

            public void ActorSetAI(String aActor, String aAI)
            {
                // The AI is chosen through the "_ai_key_access" property.
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetProperty("_ai_key_access", aAI));
            }

            public void ActorResetAI(String aActor, String aAI)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.RemoveProperty("_ai_key_access"));
            }

            public void ActorDestroy(String aActor)
            {
                // Queues the kill action defined in the character state definitions.
                ActorDoSomething(aActor, BeatEmUpGame.Scripts.CharacterStateDefinitions.ACT_CHARACTER_KILL);
            }
            
            public void ActorWalkToScreenZone(String aActor, float aZoneX, float aZoneZ, int aEndDirection = 0, bool aTryRun = false)
            {
                // The end direction step is queued after the move step, and only when it is
                // non-zero.
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingMoveToScreenZone(aZoneX, aZoneZ, aTryRun));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorRunToCustomSpot(String aActor, int aSpotId, int aOffsetX, int aOffsetZ, int aEndDirection = 0)
            {
                ActorWalkToCustomSpot(aActor, aSpotId, aOffsetX, aOffsetZ, aEndDirection, true);
            }

            public void ActorWalkToCustomSpot(String aActor, int aSpotId, int aOffsetX, int aOffsetZ, int aEndDirection = 0, bool aTryRun = false)
            {
                // The spot is looked up now; if it is missing, neither the move nor the end
                // direction is queued.
                var spot = StagePlayer.Inst.GetFirstCustomSpot(aSpotId);

                if (spot == null)
                {
                    return;
                }

                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingMoveToPos(spot.X + aOffsetX, spot.Z + aOffsetZ, aTryRun));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            /// <summary>
            /// Makes the character walk until the specified warp place.
            /// </summary>
            public void ActorWalkToWarp(String aActor, int aSpotId, int aOffsetX, int aOffsetZ, int aEndDirection = 0, bool aTryRun = false)
            {
                // The warp position is looked up now; a zero position is treated as not found and
                // nothing is queued.
                var pos = StagePlayer.Inst.GetFirstWarpPos(aSpotId);

                if (pos.IsZero())
                {
                    return;
                }

                // The position's Y component supplies the Z coordinate of the target.
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingMoveToPos(pos.X + aOffsetX, pos.Y + aOffsetZ, aTryRun));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorWarpToCustomSpot(String aActor, int aSpotId, int aOffsetX, int aOffsetZ, int aDirection = 0)
            {
                var spot = StagePlayer.Inst.GetFirstCustomSpot(aSpotId);

                if (spot == null)
                {
                    return;
                }

                // The spot's altitude is passed along with the offset X and Z.
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.WarpTo(spot.X + aOffsetX, spot.Z + aOffsetZ, spot.Altitude));

                // Negative faces left, positive faces right, 0 leaves the facing unchanged.
                if (aDirection < 0)
                {
                    ActorFaceLeft(aActor);
                }
                else if (aDirection > 0)
                {
                    ActorFaceRight(aActor);
                }
            }

            public void ActorLeaveScreen(String aActor, bool aForward = true, bool aTryRun = false)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingLeaveScreen(aForward, aTryRun));
            }

            public void ActorWalkToPos(String aActor, int aPosX, int aPosZ, int aEndDirection = 0, bool aTryRun = false)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingMoveToPos(aPosX, aPosZ, aTryRun));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorRunRelative(String aActor, int aDisplacementX, int aDisplacementZ, int aEndDirection = 0)
            {
                ActorWalkRelative(aActor, aDisplacementX, aDisplacementZ, aEndDirection, true);
            }

            public void ActorWalkRelative(String aActor, int aDisplacementX, int aDisplacementZ, int aEndDirection = 0, bool aTryRun = false)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingMoveRelative(aDisplacementX, aDisplacementZ, aTryRun));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorWalkAgainstPlayer(String aActor, GameCharacter aPlayer, int aOffsetX, int aOffsetZ, int aEndDirection = 0)
            {
                if (aPlayer == null)
                    return;

                Sequence.AddActions(new Actions.ActingMoveToOther(aActor, GetPlayerActorId(aPlayer), aOffsetX, aOffsetZ));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorWalkAgainstAnother(String aActor, String aOtherActor, int aOffsetX, int aOffsetZ, int aEndDirection = 0)
            {
                Sequence.AddActions(new Actions.ActingMoveToOther(aActor, aOtherActor, aOffsetX, aOffsetZ));
                ActorSetEndDirection(aActor, aEndDirection);
            }

            public void ActorWarpToScreenZone(String aActor, float aZoneX, float aZoneZ, int aDirection = 0)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingWarpToScreenZone(aZoneX, aZoneZ));
                // In this overload only 0, 1 and -1 are accepted; any other value is reported
                // through Debug.Fail.
                if (aDirection == 0)
                {
                    //Do nothing.
                }
                else if (aDirection == 1)
                {
                    ActorFaceRight(aActor);
                }
                else if (aDirection == -1)
                {
                    ActorFaceLeft(aActor);
                }
                else
                {
                    IxnoNix.Core.Debug.Fail("Invalid Direction: " + aDirection);
                }
            }

            private void ActorSetEndDirection(String aActor, int aEndDirection)
            {

                // Zero means no end direction is set.
                if (aEndDirection == 0)
                    return;

                // Only the sign is stored, so an end direction of 5 is stored as 1.
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetNum("_end_direction", Math.Sign(aEndDirection)));
            }

            public void ActorWarpToScreenZone(String aActor, float aZoneX, float aZoneZ, FacingDirection aDirection)
            {
                ActorDoSomething(aActor, new BeatEmUpGame.Scripts.CustomActions.ActingWarpToScreenZone(aZoneX, aZoneZ));
                // In this overload, any value other than LEFT faces right.
                if (aDirection == FacingDirection.LEFT)
                {
                    ActorFaceLeft(aActor);
                }
                else
                {
                    ActorFaceRight(aActor);
                }
            }

            public void ActorDisplace(String aActor, int aDisplacementX, int aDisplacementZ = 0, int aDisplacementY = 0)
            {
                ActorDoSomething(aActor, new DorteRia.Actions.Physic.DisplaceTo(aDisplacementX, aDisplacementY, aDisplacementZ));
            }

            public void ActorRegisterAsBoss(String aActor)
            {
                // The delegate reads mCutscene, which End assigns before playback, so registration
                // happens during playback.
                Do(delegate
                {
                    // A name that is not assigned at playback makes the registration a no-op.
                    var ac = mCutscene.GetActor(aActor);

                    if (ac == null)
                    {
                        return;
                    }

                    StagePlayer.Inst.RegisterBoss(ac);
                });
            }

            public void ActorUnregisterAsBoss(String aActor)
            {
                Do(delegate
                {
                    var ac = mCutscene.GetActor(aActor);

                    if (ac == null)
                    {
                        return;
                    }

                    StagePlayer.Inst.UnregisterBoss(ac);
                });
            }

            public void ActorDoSomething(String aActor, System.Action<GameCharacter> aAction)
            {
                // Runs arbitrary code on the actor during playback; the name is resolved only when
                // the step runs.
                Do(delegate
                    {
                        var ac = mCutscene.GetActor(aActor);

                        if (ac == null)
                        {
                            return;
                        }

                        aAction(ac);
                    });
            }

            public void ActorSetBehavior(String aActor, String aBehavior, IxnoNix.Framework.Utils.Gameplay.Actions.ActionCode<GameCharacter>.code aAction)
            {
                // Wraps the delegate as a state action before setting it as the named behavior.
                ActorDoSomething(aActor, new DorteRia.Actions.Gameplay.SetBehavior(aBehavior, STATE.ActionCode(aAction)));
            }

            public void ActorRequestCameraFocus(String aActor, bool aPermanent = true)
            {
                // Queues clears of both the permanent and the temporary flag on the previous focus
                // actor, so only one actor holds the request at a time.
                if (lastActorThatRequestCameraFocus != null)
                {
                    ActorSetFlag(lastActorThatRequestCameraFocus, "_request_camera_focus", false);
                    ActorSetTempFlag(lastActorThatRequestCameraFocus, "_request_camera_focus", false);
                }

                // Updated at build time; only the order of calls matters, not the order of
                // playback.
                lastActorThatRequestCameraFocus = aActor;

                // Permanent focus uses the normal flag; otherwise the temporary flag variant is
                // used.
                if (aPermanent)
                {
                    ActorSetFlag(aActor, "_request_camera_focus", true);
                }
                else
                {
                    ActorSetTempFlag(aActor, "_request_camera_focus", true);
                }
            }

            public void CameraModeSetLead()
            {
                // Scroll mode changes are queued as steps and take effect when playback reaches
                // them.
                Sequence.AddActionCode(StagePlayer.Inst.ScrollSetLead);
            }

            public void CameraModeSetNormal()
            {
                Sequence.AddActionCode(StagePlayer.Inst.ScrollSetCentered);
            }

            public void CameraFocusCancel()
            {
                // This does not reset lastActorThatRequestCameraFocus, so a later focus request or
                // End queues the clears again.
                if (lastActorThatRequestCameraFocus != null)
                {
                    ActorSetFlag(lastActorThatRequestCameraFocus, "_request_camera_focus", false);
                    ActorSetTempFlag(lastActorThatRequestCameraFocus, "_request_camera_focus", false);
                }
            }

            public void CameraAjustSuddenly()
            {
                Sequence.AddActionCode(StagePlayer.Inst.ScrollAdjustSuddenly);
            }

            public void CameraLock()
            {
                Sequence.AddActionCode(StagePlayer.Inst.ScrollLock);
            }

            public void CameraUnlock()
            {
                // The zero-second wait follows the unlock step.
                Sequence.AddActionCode(StagePlayer.Inst.ScrollUnlock);
                // Wait(0) queues a timed wait after the unlock.
                Wait(0);
            }

            public void CameraOffsetDisplace(int x, int y, float duration = 0, bool wait = true, Interpolation.Function interpolation = null)
            {
                // Without an interpolation, EaseInOutQuad is used.
                if (interpolation == null)
                    interpolation = Interpolation.EaseInOutQuad;

                // The displacement is carried out by a gadget, which AddGadjet adds to the stage
                // at playback.
                AddGadjet(new BeatEmUpGame.Scripts.StageListeners.Utils.CameraDisplaceGadget(x, y, duration, interpolation));

                // When waiting, the script holds for the gadget's duration.
                if (wait)
                    Wait(duration);

                // Recorded at build time with Add so that CameraOffsetRestore can queue the
                // opposite offset.
                mCameraRequestedOffset.Add(x, y);
            }

            public void CameraOffsetRestore(float duration, Interpolation.Function intepolation=null, bool wait = true)
            {
                // Example: displacements of (20, 0) and then (10, 5) are undone by a single (-30,
                // -5) displacement.
                CameraOffsetDisplace(-mCameraRequestedOffset.X, -mCameraRequestedOffset.Y, duration, wait, intepolation);
            }

            public void BoundsLock()
            {
                Sequence.AddActionCode(StagePlayer.Inst.BoundsLock);
            }

            public void BoundsUnlock()
            {
                Sequence.AddActionCode(StagePlayer.Inst.BoundsUnlock);
            }

            public void PassiveModeEnable()
            {
                // Passive mode is enabled when this step runs.
                Sequence.AddActionCode(StagePlayer.Inst.EnablePassiveMode);

                // Counted at build time; the value given to the check below is this call's
                // position among all enable calls.
                ++mPassiveModeCallCount;

                // The check runs right after enabling and can mark the stage's final scene.
                Sequence.AddActionCode(SetFinalModeIfNecessary(mPassiveModeCallCount));
                
            }

            /// <summary>
            /// Returns a delegate that captures which enable call it belongs to, so that only the
            /// last enable in a final cutscene sets FinalScene.
            /// </summary>
            Action SetFinalModeIfNecessary(int aPassiveModeCallCount)
            {
                // Example: with three enable calls, the delegates carry 1, 2 and 3, and only the
                // third matches a total of 3. Both values are read at playback, so an EndStage
                // called after the enables still counts.
                return delegate
                {
                    //
                    // Make the entire stage leave the passive mode at once.
                    //

                    if (mIsFinalCutscene && aPassiveModeCallCount == mPassiveModeCallCount)
                    {
                        StagePlayer.Inst.FinalScene = true;
                    }
                };
            }

            public void PassiveModeDisable()
            {
                // Counted at build time, so it affects EndStage only when called before it.
                ++mDisablePassiveModeCallCount;
                Sequence.AddActionCode(StagePlayer.Inst.DisablePassiveMode);
            }

            public void NewEntriesLock()
            {
                Sequence.AddActionCode(StagePlayer.Inst.NewEntriesLock);
            }

            public void NewEntriesUnlock()
            {
                Sequence.AddActionCode(StagePlayer.Inst.NewEntriesUnlock);
            }

            public void ForceFreeCameraEnable()
            {
                // Checked at build time: the warning is printed unless mIsFinalCutscene is already
                // true.
                if (!mIsFinalCutscene)
                {
                    Console.WriteLine("WARNING: Free Camera detection on NON-Final Cutscene!");
                }

                Sequence.AddActionCode(StagePlayer.Inst.FreeCameraEnabled);
                // The zero-second wait follows the free camera step.
                Wait(0);
            }

            public void SoundPlay(IxnoNix.Framework.Sound aSound, float aVolume = 1, float aPitch = 1)
            {
                Sequence.AddActions(new Actions.PlaySound(aSound, aVolume, aPitch));
            }

            public void MusicalEvent(string eventName)
            {
                // The event name is built now from the auto-load global, "_ev_" and the given
                // name; for example, prefix "s1" and name "boss" give "s1_ev_boss".
                eventName = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "") + "_ev_" + eventName;

                // The event is skipped if the stage is in the LOSE state when the step runs.
                Do(delegate
                {
                    // All the music helpers below are guarded the same way, so no music changes
                    // happen after a loss.
                    if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                    {
                        System.Console.WriteLine("Perform Musical Event: " + eventName);
                        AudioLoader.Inst.PerformAction(eventName);
                    }
                });
            }

            public void MusicalEventMisc(string eventName)
            {
                // Misc events use a fixed "misc_ev_" prefix instead of the global one.
                eventName = "misc_ev_" + eventName;

                Do(delegate
                {
                    if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                    {
                        System.Console.WriteLine("Perform Musical Event: " + eventName);
                        AudioLoader.Inst.PerformAction(eventName);
                    }
                });
            }

            public void MusicPlayDirectly(String aTheme, float fadeVel = -1)
            {
                // A negative fade speed is passed straight through to MusicPlay.
                Sequence.AddActionCode(delegate
                    {
                        if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                        {
                            Commands.MusicPlay(aTheme, fadeVel);
                        }
                    });
            }

            public void MusicStop(bool useFade)
            {
                Sequence.AddActionCode(delegate
                {
                    if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                    {
                        Commands.MusicStop(useFade);
                    }
                });
            }

            public void MusicStop(float fadeVel = 0.5f)
            {
                Sequence.AddActionCode(delegate
                {
                    if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                    {
                        Commands.MusicStop(fadeVel);
                    }
                });
            }

            public void BgmRequestLowVolume()
            {
                Sequence.AddActionCode(delegate
                {
                    if (StagePlayer.Inst.State != StagePlayer.STATE.LOSE)
                    {
                        // Requests silence at 0.25 until the next music starts; the false flag is
                        // passed unchanged.
                        MusicPlayer.Inst.RequestSilenceUntilNextMusic(0.25f, false);
                    }
                });
            }

            public void CreateCorpse(Constants.CHARACTER_TYPE characterType, int aSkinIndex, StageData.CustomSpot spot, bool facingLeft)
            {
                // Defaults to the "lying_front" animation and the corpse color.
                CreateCorpse(characterType, aSkinIndex, spot, facingLeft, "lying_front", Constants.CORPSE_COLOR);
            }

            public void CreateCorpse(Constants.CHARACTER_TYPE characterType, int aSkinIndex, StageData.CustomSpot spot, bool facingLeft, String customAnim)
            {
                CreateCorpse(characterType, aSkinIndex, spot, facingLeft, customAnim, Constants.CORPSE_COLOR);
            }

            public void CreateCorpse(Constants.CHARACTER_TYPE characterType, int aSkinIndex, StageData.CustomSpot spot, bool facingLeft, String customAnim, Color customColor)
            {
                // Frame index 999 is clamped to the animation's last frame, so the corpse shows
                // its final pose.
                EffectCreateSingleFrame(characterType, aSkinIndex, customAnim, 999, spot, facingLeft, customColor);
            }

            public void EffectCreateSingleFrame(Constants.CHARACTER_TYPE characterType, int aSkin, String animName, int frameIndex, StageData.CustomSpot spot, bool facingLeft, Color tint)
            {
                var desc = Scripts.CharacterDescriptors.Inst.GetDesc(Constants.GetKeyName(characterType));
                // The skin index is shifted by one: 0 selects the "_c1" library and -1 selects the
                // base library with no suffix.
                aSkin++;
                // Example: key "thug" with skin 1 becomes "thug_c2".
                String skinKey = desc.ImageLibraryKey + (aSkin == 0 ? "" : ("_c" + aSkin));
                // A missing skin library falls back to the descriptor's base library.
                if (!Scripts.ImageLibraryCollections.Inst.Contains(skinKey))
                {
                    skinKey = desc.ImageLibraryKey;
                }
                ImageLibrary images = Scripts.ImageLibraryCollections.Inst.Get(skinKey);
                var anim = Scripts.AnimLibraryCollections.Inst.Get(desc.AnimLibraryKey).TryGetAnim(animName);
                // An unknown animation queues nothing.
                if (anim == null)
                    return;
                // The frame index is clamped into the frame array, so out-of-range values pick the
                // first or last frame.
                var theFrame = anim.Frames[MathBasics.Clamp(frameIndex, 0, anim.Frames.Length - 1)];
                int x = spot.X;
                // The floor is read now, at build time, and the spot's altitude is subtracted from
                // it.
                int y = (GameField.Inst.GetFloorAtWithoutWalls(spot.X, spot.Z, true) - spot.Altitude);
                int z = spot.Z;
                EffectCreateSingleFrame(images, theFrame, x, y, z, facingLeft, tint);
            }

            public void EffectCreateSingleFrame(ImageLibrary images, IxnoNix.Framework.Utils.Animation.CharAnimation.Frame frame, int x, int y, int z, bool facingLeft, Color tint)
            {
                Do(delegate
                    {
                        // The frame, images, position and facing are captured now and used when
                        // the effect is created at playback.
                        StagePlayer.Inst.Manager.AddEffect(new SimpleFrameEffect(new Coord3D(x, y, z), -99,
                            -99, frame, images, (facingLeft ? -1 : 1), tint));
                    });
            }

            public void EffectCreateAnimEffect(String anim, int x, int y, int z, bool facingLeft, bool additive, Color tint, float alpha)
            {
                Do(delegate
                {
                    StagePlayer.Inst.Manager.AddEffect(new SimpleAnimEffect(anim, x, y, z, (facingLeft ? -1 : 1), additive, -99, tint, alpha));
                });
            }

            public void EffectCreateAnimEffect(String anim, StageData.CustomSpot spot, int offsetX, int offsetY, int offsetZ, bool facingLeft, bool additive)
            {
                EffectCreateAnimEffect(anim, spot, offsetX, offsetY, offsetZ, facingLeft, additive, Palette.WHITE, 1f);
            }

            public void EffectCreateAnimEffect(String anim, StageData.CustomSpot spot, int offsetX, int offsetY, int offsetZ, bool facingLeft, bool additive, Color tint, float alpha)
            {
                int x = spot.X + offsetX;
                // Y is the floor at the spot, minus the spot's altitude, plus the Y offset; it is
                // computed at build time from the spot's own X and Z, not the offset ones.
                int y = (GameField.Inst.GetFloorAtWithoutWalls(spot.X, spot.Z, true) - spot.Altitude + offsetY);
                int z = spot.Z + offsetZ;

                EffectCreateAnimEffect(anim, x, y, z, facingLeft, additive, tint, alpha);
            }

            public void EffectCreateSingleImageByScreenProportion(string aImgSource, float aScreenX, float aAltitude, float aScreenZ, bool facingRight = true, String aImglibSource = null)
            {
                Do(delegate
                    {
                        ImageLibrary lib=null;
                        // Without a library name, the image comes from "misc_props".
                        if (aImglibSource == null)
                        {
                            lib = Scripts.ImageLibraryCollections.Inst.Get("misc_props");
                        }
                        else
                        {
                            lib = Scripts.ImageLibraryCollections.Inst.Get(aImglibSource);
                        }
                        var img = lib.GetImage(aImgSource);
                        int x, y, z;
                        // The screen proportions are converted when the step runs, so the position
                        // follows the camera at that moment.
                        Commands.GetXYZByScreenProportion(aScreenX, aScreenZ, aAltitude, out x, out y, out z);
                        StagePlayer.Inst.Manager.AddEffect(new SimpleImageEffect(img,
                                new Coord3D(x, y, z), new Vector2D(facingRight ? 1 : -1, 1)));
                    });
            }

            public void AddGadjet(StagePlayer.Gadget gadjet, String identifier = null)
            {
                // Only gadgets added with an identifier are remembered; the stage receives every
                // gadget either way.
                if (identifier != null)
                {
                    if (mMemorizedGadjets == null)
                    {
                        mMemorizedGadjets = new Dictionary<string, StagePlayer.Gadget>();
                    }
                    // Dictionary.Add throws for a duplicate identifier, so fixed ids such as
                    // "__sc" can be used only once per Helper.
                    mMemorizedGadjets.Add(identifier, gadjet);
                }

                // The gadget object is created now, but it reaches the stage only when this step
                // runs.
                Do(delegate
                    {
                        StagePlayer.Inst.AddGadjet(gadjet);
                    });
            }

            /// <summary>
            /// Created on the first identified gadget; WaitForGadjet treats null as no gadgets
            /// registered.
            /// </summary>
            private Dictionary<String, StagePlayer.Gadget> mMemorizedGadjets;

            public void ShowStageTitle(bool aWait = false)
            {
                // The gadget receives the auto-load global followed by "-stage_name".
                AddGadjet(new BeatEmUpGame.GameUI.Gadgets.StageNameGadget(Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "") + "-stage_name"));

                // The optional wait lasts 4.5 seconds.
                if (aWait)
                    Wait(3f + 1.5f);
            }

            /// <summary>
            /// Suffix counter for the waiting gadget ids in WaitBeforeEnterPassiveMode.
            /// </summary>
            int waitGadgetCount = 0;

            public void ShowStageClear(bool lastLevel = false, params String[] bossesToWait)
            {
                // Registered as "__sc" at build time so the wait at the end can find it.
                AddGadjet(new BeatEmUpGame.GameUI.Gadgets.StageClearGadget(false, lastLevel), "__sc");

                // With no bosses listed, the script waits for the boss-fight check; otherwise it
                // waits for each listed boss in turn.
                if (bossesToWait.Length == 0)
                {
                    WaitAfterBossFight();
                }
                else
                {
                    // Each boss adds two sequential waits through WaitUntilActorDeadLiedown.
                    foreach (String boss in bossesToWait)
                    {
                        WaitUntilActorDeadLiedown(boss);
                    }
                }

                // Passive mode is switched on only after the fight waits have passed.
                PassiveModeEnable();
                // The script then holds until the clear gadget reports Done.
                WaitForGadjet("__sc");
            }

            public void ShowFakeStageClear(params String[] bossesToWait)
            {
                // Same flow as ShowStageClear, but the gadget is marked fake and registered as
                // "__fsc".
                AddGadjet(new BeatEmUpGame.GameUI.Gadgets.StageClearGadget(true), "__fsc");

                if (bossesToWait.Length == 0)
                {
                    WaitAfterBossFight();
                }
                else
                {
                    foreach (String boss in bossesToWait)
                    {
                        WaitUntilActorDeadLiedown(boss);
                    }
                }

                PassiveModeEnable();
                WaitForGadjet("__fsc");
            }

            public void EarnTips(params Constants.TIP[] tips)
            {
                Do(delegate
                    {

                    });
            }

            public void ConsoleWriteLine(String aLine)
            {
                Sequence.AddActionCode(delegate
                {
                    IxnoNix.Framework.Utils.ScreenConsole.Inst.WriteLine(aLine);
                    System.Console.WriteLine(aLine);
                });
            }

            //
            // Cutscene Utility functions.
            //

            /// <summary>
            /// Negates a cutscene condition
            /// </summary>
            /// <param name="condition"></param>
            /// <returns></returns>
            public static ICondition<Cutscene> NOT(ICondition<Cutscene> a)
            {
                // Wraps the condition so that it passes when the wrapped one does not.
                return new ConditionNot<Cutscene>(a);
            }

            /// <summary>
            /// Computes the or function on two in-game conditions.
            /// </summary>
            /// <param name="aFirst"></param>
            /// <param name="aSecond"></param>
            /// <returns></returns>
            public static ICondition<Cutscene> OR(ICondition<Cutscene> a, ICondition<Cutscene> b)
            {
                // Passes when either condition passes; ActorTalk uses this to combine text
                // readiness with a missing speaker.
                return new ConditionOr<Cutscene>(a, b);
            }

            /// <summary>
            /// Computes the xor function on two in-game conditions.
            /// </summary>
            /// <param name="aFirst"></param>
            /// <param name="aSecond"></param>
            /// <returns></returns>
            public static ICondition<Cutscene> XOR(ICondition<Cutscene> a, ICondition<Cutscene> b)
            {
                // Passes when exactly one of the two conditions passes.
                return new ConditionXOr<Cutscene>(a, b);
            }

            //
            // Cutscene Actions
            //

            internal void MakePlayersEnterFromSide(bool reversed, bool tryRun, float waitTime = 0, Action midEvent = null)
            {
                // relativeX is -354: twice WIDTH, to the left.
                const int WIDTH = 177;
                int relativeX = -(WIDTH * 2);
                // Walls are ignored so that the players can be placed and walk outside the normal
                // limits.
                PlayerIgnoreLimits(P1);
                PlayerIgnoreLimits(P2);
                PlayerIgnoreLimits(P3);
                if (reversed)
                {
                    PlayerFaceLeft(P1);
                    PlayerFaceLeft(P2);
                    PlayerFaceLeft(P3);
                }
                else
                {
                    PlayerFaceRight(P1);
                    PlayerFaceRight(P2);
                    PlayerFaceRight(P3);
                }
                // The zero-second wait follows the facing steps, before the displacement.
                Wait(0);
                // Without reversed, the walk distance becomes +354, which brings the players back
                // to where they stood; with reversed, both the displacement and the walk stay at
                // -354.
                int exitDirection = relativeX;
                if (!reversed)
                {
                    exitDirection = -exitDirection;
                }
                // Each player is displaced by -354 on X.
                PlayerDisplace(P1, relativeX, 0);
                PlayerDisplace(P2, relativeX, 0);
                PlayerDisplace(P3, relativeX, 0);
                // A pause of waitTime (0 by default) follows the displacement.
                Wait(waitTime);
                // midEvent runs now, while the script is built, so whatever it queues lands
                // between the pause and the walk.
                if (midEvent != null)
                {
                    midEvent();
                }
                // A zero end direction means no facing is forced when the walk ends.
                PlayerWalkRelative(P1, exitDirection, 0, 0, tryRun);
                PlayerWalkRelative(P2, exitDirection, 0, 0, tryRun);
                PlayerWalkRelative(P3, exitDirection, 0, 0, tryRun);
                // The walls come back only after every present player is ready.
                WaitUntilAllPlayersReady();
                // Limits are restored last, once the walk-in has finished.
                PlayerActiveLimits(P1);
                PlayerActiveLimits(P2);
                PlayerActiveLimits(P3);
            }

            internal void MakePlayersLeaveScreen(bool reversed = false, bool tryRun = false)
            {
                // aForward is the inverse of reversed.
                PlayerLeaveScreen(P1, !reversed, tryRun);
                PlayerLeaveScreen(P2, !reversed, tryRun);
                PlayerLeaveScreen(P3, !reversed, tryRun);
            }

            internal void MakeEffectBossDead()
            {
                // Queues the boss death effect.
                Sequence.AddActionCode(Code.MakeBossDeadEffect);
            }

            internal void MakeEffectSubBossDead()
            {
                Sequence.AddActionCode(Code.MakeSubBossDeadEffect);
            }

            internal void WinBossBattle(bool lastBattle = false)
            {
                // Only a battle that is not the last stops the music without fade before the
                // defeat event.
                bool waitMusic = !lastBattle;
                // Two zero-second waits come before the win effect.
                Wait(0);
                Wait(0);
                EffectWinFight();
                // New entries are locked before enemies are killed.
                NewEntriesLock();
                // Every enemy is killed through the stage player when the step runs.
                KillAllEnemies();
                // Win queues a condition that keeps calling MakeWin until the stage is in the WIN
                // state.
                Win();
                // The music stop is queued only when waitMusic is true, that is, when this is not
                // the last battle.
                if (waitMusic)
                {
                    Sequence.AddActionCode(delegate
                    {
                        Commands.MusicStop(false);
                    }
                    );
                }
                // Half a second passes before the defeat music event.
                Wait(0.5f);
                MusicalEvent("boss_defeat");
            }

            internal void FakeWinBossBattle()
            {
                // The pause is 1/60 of a second before the win effect.
                Wait(1f / 60f);
                EffectWinFight();
                NewEntriesLock();
                KillAllEnemies();
                Sequence.AddActionCode(delegate
                {
                    Commands.MusicStop(false);
                });
                Wait(0.5f);
                MusicalEvent("boss_defeat_fake");
            }

            internal void Win()
            {
                // Each evaluation calls MakeWin again until the state reports WIN, so the script
                // stays here until then.
                Sequence.AddConditionCode(delegate
                {
                    // MakeWin may run on several updates until the state changes.
                    StagePlayer.Inst.MakeWin();
                    return StagePlayer.Inst.State == StagePlayer.STATE.WIN;
                });
            }

            internal void EffectWinFight()
            {
                Sequence.AddActionCode(StagePlayer.Inst.MakeWinEffect);
            }

            internal void KillAllEnemies()
            {
                Sequence.AddActionCode(StagePlayer.Inst.KillAllEnemies);
            }

            internal void Do(System.Action aAction)
            {
                // Runs the delegate when playback reaches this point; everything the delegate
                // reads is read at that time.
                Sequence.AddActionCode(aAction);
            }

            internal void FadeOut()
            {
                // The fade is started, and the next line holds the script until the fade is ready.
                Sequence.AddActionCode(StagePlayer.Inst.FadeOut);
                // The fade-out variants wait for IsFadeReady; the fade-in variants below do not.
                Sequence.AddConditionCode(StagePlayer.Inst.IsFadeReady);
            }

            internal void FadeOutSuddenly()
            {
                Sequence.AddActionCode(StagePlayer.Inst.FadeOutSuddenly);
                Sequence.AddConditionCode(StagePlayer.Inst.IsFadeReady);
            }

            internal void FadeOutSlow()
            {
                Sequence.AddActionCode(StagePlayer.Inst.FadeOutSlow);
                Sequence.AddConditionCode(StagePlayer.Inst.IsFadeReady);
            }

            internal void FadeIn()
            {
                // Fade-in is started without waiting, so the following steps run during the fade.
                Sequence.AddActionCode(StagePlayer.Inst.FadeIn);
            }

            internal void FadeInSuddenly()
            {
                Sequence.AddActionCode(StagePlayer.Inst.Suddenly);
            }

            internal void FadeInSlow()
            {
                Sequence.AddActionCode(StagePlayer.Inst.FadeInSlow);
            }

            internal void GoToStage(String aStage, Commands.TransitionMethod aTransitionEnd, Commands.TransitionMethod aTransitionStart)
            {
                // Marks the cutscene as final before the passive-mode checks run at playback.
                mIsFinalCutscene = true;
                // The stage change is queued; the transitions are captured now.
                Do(delegate
                {
                    StagePlayer.Inst.GoToStage(aStage, aTransitionEnd, aTransitionStart);
                });
                // End closes the script, so GoToStage has to be the last call on the Helper.
                End();
            }

            internal void SetFinalDestination(String aStage)
            {
                // The defaults are a fade for the end transition and paper quads for the start of
                // the next stage.
                SetFinalDestination(aStage, Commands.TransitionPaperQuads);
            }

            internal void SetFinalDestination(String aStage, Commands.TransitionMethod aTransitionStart)
            {
                // The end transition defaults to a fade.
                SetFinalDestination(aStage, Commands.TransitionFade, aTransitionStart);
            }

            internal void SetFinalDestination(String aStage, Commands.TransitionMethod aTransitionEnd, Commands.TransitionMethod aTransitionStart)
            {
                // The stage player is told at once, at build time, not when the cutscene plays.
                StagePlayer.Inst.SetFinalDestination(aStage, aTransitionEnd, aTransitionStart);
                // Stored so that EndStage can queue the transition later; a null or empty value
                // makes EndStage end the game instead.
                mFinalDestination = aStage;
                mEndTransitionMode = aTransitionEnd;
                mNextStartTransitionMode = aTransitionStart;
            }

            internal void DebugSkipToHere()
            {
                // End starts debug skipping while registering the cutscene; the step queued here
                // stops it when playback reaches this point.
                mUseDebugSkipping = true;
                // Playback stops skipping here.
                Do(StagePlayer.Inst.StopDebugSkipping);
            }

            internal void RehubicateStartPositions(GameCharacter aOnPlayer1Position, GameCharacter aOnPlayer2Position, GameCharacter aOnPlayer3Position = null)
            {
                // Each given character is moved to the matching start spot during playback; null
                // arguments are skipped.
                if (aOnPlayer1Position != null)
                {
                    PlayerDoSomething(aOnPlayer1Position, delegate(GameCharacter o)
                    {
                        int X, Y, Z;
                        // The spot is converted to world coordinates when the step runs.
                        Commands.GetXYZFromSpot(StagePlayer.Inst.Data.StartSpot1, out X, out Y, out Z);
                        // Position is assigned directly, with no walking.
                        o.Position = new Vector3D(X, Y, Z);
                    });
                }
                if (aOnPlayer2Position != null)
                {
                    PlayerDoSomething(aOnPlayer2Position, delegate(GameCharacter o)
                    {
                        int X, Y, Z;
                        Commands.GetXYZFromSpot(StagePlayer.Inst.Data.StartSpot2, out X, out Y, out Z);
                        o.Position = new Vector3D(X, Y, Z);
                    });
                }
                if (aOnPlayer3Position != null)
                {
                    PlayerDoSomething(aOnPlayer3Position, delegate(GameCharacter o)
                    {
                        int X, Y, Z;
                        Commands.GetXYZFromSpot(StagePlayer.Inst.Data.StartSpot3, out X, out Y, out Z);
                        o.Position = new Vector3D(X, Y, Z);
                    });
                }
            }
        }
    }
}
