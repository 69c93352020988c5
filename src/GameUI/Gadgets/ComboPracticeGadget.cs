/*
 * Runs a sequence of combo-practice challenges for player 0 and draws their HUD, progress strip,
 * belt timer and clear screen. OnAdded keeps only the challenges whose grade matches the training
 * grade and maps that grade to a starting belt. Each frame PreUpdate calls UpdateChallenge, which
 * waits out the success pause, advances the challenge index and calls StartCurrentChallenge to
 * swap enemies and weapons. OnComboLog matches hit names against the active challenge and calls
 * MakeComboChallengeSuccess. After the last challenge EndChallenges sets mEndChallenges, and
 * PreUpdate then runs the clear timeline that DrawClear reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeatEmUpGame.Data;
using DorteRia;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Conditions.Gameplay;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using BeatEmUpGame.Scripts;
using IxnoNix.Framework.Utils.Gameplay;

namespace BeatEmUpGame.GameUI.Gadgets {
    class ComboPracticeGadget : StagePlayer.Gadget {
        #region Success timing
        /// <summary>
        /// Clear-screen timeline in seconds of mClearTime, each mark built from the one before:
        /// appear 0.1–0.35, move 1.35–2.35, grade text 2.35–2.85, belt reveal 3.35–3.85, fade
        /// 6.85–7.85. Changing one value shifts every later mark.
        /// </summary>
        const float SUCCESS_FLASH_DURATION = 0.1f;
        const float SUCCESS_APPEAR_START = SUCCESS_FLASH_DURATION;
        const float SUCCESS_APPEAR_END = SUCCESS_APPEAR_START + 0.25f;
        const float SUCCESS_MOVE_START = SUCCESS_APPEAR_END + 1.0f;
        const float SUCCESS_MOVE_END = SUCCESS_MOVE_START + 1.0f;
        const float SUCCESS_GRADE_SHOW_START = SUCCESS_MOVE_END;
        const float SUCCESS_GRADE_SHOW_END = SUCCESS_GRADE_SHOW_START + 0.5f;
        const float SUCCESS_GRADE_REVEAL_START = SUCCESS_GRADE_SHOW_END + 0.5f;
        const float SUCCESS_GRADE_REVEAL_END = SUCCESS_GRADE_REVEAL_START + 0.5f;
        const float SUCCESS_STATE_END_START = SUCCESS_GRADE_REVEAL_END + 3f;
        const float SUCCESS_STATE_END = SUCCESS_STATE_END_START + 1f;
        #endregion

        #region Fields

        /// <summary>
        /// Only the challenges for the current grade, in data order; mChallengeCount is copied from
        /// its count once in OnAdded.
        /// </summary>
        readonly List<CommonData.ComboChallengeDefinition> challenges = new List<CommonData.ComboChallengeDefinition>();
        CommonData.ComboChallengeDefinition mComboChallengeDefinition;
        string mLastAttackName;
        /// <summary>
        /// Countdown after a success. While it is above zero, hits are ignored and the next
        /// challenge is pending; when it reaches zero, UpdateChallenge advances the index.
        /// </summary>
        float mComboChallengeSuccessWait;
        /// <summary>
        /// Seconds since the last matched move. DrawComboChallengeHud fades the tip text in from
        /// 0.5 s to 1.5 s of this value.
        /// </summary>
        float mComboChallengeInactivityTime;
        /// <summary>
        /// For a move-list challenge, the index of the last matched move, with -1 meaning none. For
        /// a unique-action challenge, the count of repetitions so far, starting at 0.
        /// </summary>
        int mComboProgression;
        /// <summary>
        /// -1 before the first challenge; UpdateChallenge treats -1 as a request to start challenge
        /// 0.
        /// </summary>
        int mComboChallengeIndex;
        bool mEndChallenges;
        string[] mTxtMoveList;
        string[] mTxtMoveListTips;
        string mTxtMove;
        string mTxtMoveTip;
        string mTxtGreat;
        string mTxtSuccess;
        string mTxtYouHaveMastered;
        string mTxtBeltPrice;
        Image mImgChibi1;
        Image mImgChibi2;
        int mChallengeCount;
        private float mAvailableTime;
        /// <summary>
        /// mBeltTime and mTotalTime advance in the same branch, only while timed and not cleared.
        /// mBeltTime is checked against mAvailableTime; mTotalTime is displayed and saved with the
        /// belt.
        /// </summary>
        float mBeltTime;
        float mTotalTime;
        bool mClear;
        float mClearTime;
        bool mTimed;
        // GRADING //
        bool mGradedDown;

        // HOLD ON //
        public bool HoldOn {
            get;
            set;
        }

        // TEST COMBO //
        readonly List<string> mTestComboLog = new List<string>();

        /// <summary>
        /// Counts consecutive challenges that share the same localized name, so that name can be
        /// formatted with 1, 2, 3….
        /// </summary>
        int mChallengeShowNumber = 1;
        string mTxtChallengeName = "";
        string mTxtChallengeFinalName = "";

        // CURSOR //
        Tweener<float> mDisplayProgressionTweenerH = new Tweener<float>(0, CursorWalkInterpolation);
        Tweener<float> mDisplayProgressionTweenerScroll = new Tweener<float>(0, CursorWalkInterpolation);

        /// <summary>
        /// Pause after a success before the next challenge starts; the last challenge and the debug
        /// key replace it with shorter values.
        /// </summary>
        float SUCCESS_WAIT = 1f;
        float DISPLACEMENT_DURATION = 0.25f;
        float DISPLACEMENT_SCROLL_DURATION = 2f;

        /// <summary>
        /// Grades 0–2 overwrite this in OnAdded; any other grade keeps black.
        /// </summary>
        Constants.BELT mCurrentBelt = Constants.BELT.BLACK;

        #endregion

        #region Static methods

        /// <summary>
        /// Interpolation used by both cursor tweeners, so index moves ease in and out instead of
        /// running at a constant speed.
        /// </summary>
        static float CursorWalkInterpolation(float aFrom, float aTo, float aValue) {
            return MathBasics.Median(aFrom, aTo, Interpolation.EaseInOutQuad(aValue));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Must run before PreUpdate or Paint, because it fills the challenge list, the chibi
        /// images, the time limit and the timed flag.
        /// </summary>
        public override void OnAdded() {
            base.OnAdded();

            // setup belt grading stuff
            //
            int grade = Commands.GetTrainingGrade();
            switch (grade) {
                case 0:
                    mCurrentBelt = Constants.BELT.YELLOW;
                    break;
                case 1:
                    mCurrentBelt = Constants.BELT.RED;
                    break;
                case 2:
                    mCurrentBelt = Constants.BELT.BLACK;
                    break;
            }

            mTestComboLog.Clear();
            // Both -1 values are sentinels: no move matched and no challenge started. The first
            // UpdateChallenge turns index -1 into 0.
            mComboProgression = -1;
            mComboChallengeIndex = -1;
            mComboChallengeSuccessWait = 0;
            mLastAttackName = "";

            mComboChallengeInactivityTime = 0;

            StagePlayer.Inst.UseDefaultHud = false;

            mTxtGreat = Assets.TEXT_MANAGER.GetText("DONE!");

            GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(0);

            // Challenges are looked up by the descriptor name of player 0 and then filtered to the
            // current grade. An empty result makes the first update end the session at once.
            List<CommonData.ComboChallengeDefinition> theChallenges = CommonData.Inst.GetComboChallenges(player.CurrentDescriptor.Name);

            foreach (CommonData.ComboChallengeDefinition mChallenge in theChallenges) {
                if (mChallenge.Grade == grade) {
                    challenges.Add(mChallenge);
                }
            }
            
            // TryGetImage may leave these null; DrawProgression then draws a star polygon. Only
            // the first image is checked there.
            player.ImageLibrary.TryGetImage("chibi_00", out mImgChibi1);
            player.ImageLibrary.TryGetImage("chibi_01", out mImgChibi2);

            mAvailableTime = 60f;

            mChallengeCount = challenges.Count;
            // Only grade 2 and above run the 60-second belt timer; lower grades never grade down.
            mTimed = grade >= 2;
        }

        /// <summary>
        /// The tweeners update before the end-state check, so the strip still finishes its last
        /// move during the clear screen.
        /// </summary>
        public override void PreUpdate(float aDelta) {
            base.PreUpdate(aDelta);

            mDisplayProgressionTweenerH.Update(aDelta);
            mDisplayProgressionTweenerScroll.Update(aDelta);

            if (mEndChallenges) {

                StagePlayer.Inst.DisableGamePaused = true;

                mClearTime += aDelta;

                // PassedTime is checked at two separate marks, so the punch sound plays once when
                // the grade text appears (2.35 s) and once when the belt is revealed (3.35 s).
                if (MathBasics.PassedTime(mClearTime, aDelta, SUCCESS_GRADE_SHOW_START) || MathBasics.PassedTime(mClearTime, aDelta, SUCCESS_GRADE_REVEAL_START)) {
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1, null);
                }

                // Runs only once mClearTime passes 7.85 s. The GameOver check keeps the else
                // branch from repeating on later frames.
                if (!StagePlayer.Inst.GameOver && mClearTime > SUCCESS_STATE_END) {
                    // The last training grade with a black belt already saved returns to the
                    // title. Any other result stops in the stage's game-over state, with skip
                    // controls disabled.
                    if (Commands.GetTrainingGrade() >= Constants.LAST_TRAINING && SaveData.Inst.GetBelt(GameSession.Inst.PlayerTypes[0]) == Constants.BELT.BLACK) {
                        Commands.GoToTitle();
                    } else {
                        StagePlayer.Inst.GameOver = true;
                        StagePlayer.Inst.PassiveMode = true;
                        StagePlayer.Inst.DisabledSkipControls = true;
                    }
                }
                // While the clear screen runs, challenge updates, the timer and the debug key are
                // all skipped.
                return;
            }


            // Debug shortcut: forces a success, then sets a 0.1 s pause. This also replaces the
            // 0.01 s pause that the last challenge sets.
            if (Commands.IsDebugKeyPressed(Key.N)) {
                MakeComboChallengeSuccess();
                mComboChallengeSuccessWait = SUCCESS_FLASH_DURATION;
            }

            UpdateChallenge(aDelta);
        }

        void UpdateChallenge(float aDelta) {
            if (mComboChallengeDefinition == null) {
                StagePlayer.Inst.RequiresWeapon = true;
            } else {
                StagePlayer.Inst.RequiresWeapon = false;
            }

            // This block always overrides the previous one. RequiresWeapon ends false only when a
            // challenge is active and its Weapon is empty; before the first challenge it is true.
            if (mComboChallengeDefinition != null && mComboChallengeDefinition.Weapon == "") {
                StagePlayer.Inst.RequiresWeapon = false;
            } else {
                StagePlayer.Inst.RequiresWeapon = true;
            }

            // TIMING //
            //
            if (!mClear && mTimed) {
                mBeltTime += aDelta;
                // After 60 s this is true on every frame, but GradeDown's guard applies the drop
                // only once.
                if (mBeltTime > mAvailableTime) {
                    GradeDown();
                }
                mTotalTime += aDelta;

            }

            // At start the index is -1 and the wait is 0, so the wait goes to -aDelta. It is
            // clamped to 0, the index becomes 0 and challenge 0 starts on the first frame. After a
            // 1 s success pause, this runs about one second later.
            if (mComboChallengeSuccessWait > 0 || mComboChallengeIndex == -1) {
                mComboChallengeInactivityTime = 0;
                mComboChallengeSuccessWait -= aDelta;
                if (mComboChallengeSuccessWait <= 0) {
                    mComboChallengeSuccessWait = 0;
                    mComboChallengeIndex++;
                    this.mDisplayProgressionTweenerH.DisplaceTo(mComboChallengeIndex, DISPLACEMENT_DURATION);
                    this.mDisplayProgressionTweenerScroll.DisplaceTo(mComboChallengeIndex, DISPLACEMENT_SCROLL_DURATION);

                    GameCharacter player = StagePlayer.Inst.GetPlayerByIndex(0);

                    if (player != null) {
                        // An index past the end of the list finishes the session;
                        // StartCurrentChallenge is never called with an out-of-range index.
                        if (challenges != null && challenges.Count > 0 && challenges.Count > mComboChallengeIndex) {
                            mComboChallengeDefinition = challenges[mComboChallengeIndex];

                            StartCurrentChallenge();
                        } else {
                            EndChallenges();
                        }
                    }
                }
            } else {
                // Inactivity accumulates only while a challenge is being played, not during the
                // success pause.
                mComboChallengeInactivityTime += aDelta;
            }
        }

        /// <summary>
        /// Lowers the belt one step: black to purple, purple to red, red to yellow. Yellow stays
        /// yellow. The belt shown and later saved is the lowered one.
        /// </summary>
        void GradeDown() {
            if (mGradedDown)
                return;

            mGradedDown = true;

            // do grade down!
            //
            switch (mCurrentBelt) {
                case Constants.BELT.YELLOW:
                    break;
                case Constants.BELT.RED:
                    mCurrentBelt = Constants.BELT.YELLOW;
                    break;
                case Constants.BELT.PURPLE:
                    mCurrentBelt = Constants.BELT.RED;
                    break;
                case Constants.BELT.BLACK:
                    mCurrentBelt = Constants.BELT.PURPLE;
                    break;
            }
        }

        void EndChallenges() {
            mEndChallenges = true;
        }

        void SpawnWeapon(string type, float xValue, float zValue) {
            // Maps xValue 0..1 onto a 354-unit span from CurrentCameraPos-177 to +177. For
            // example, 0.75 adds 88.5, which is truncated to 88.
            int wx = (int)(StagePlayer.Inst.CurrentCameraPos - 177 + xValue * 354);

            var optimizationMapCell = GameField.Inst.GetCellAt(wx);
            // Depth is the midpoint of the field cell's top and bottom limits at that x.
            int wz = optimizationMapCell.TopLimit + (optimizationMapCell.BottomLimit - optimizationMapCell.TopLimit) / 2;

            GameCharacter.InitializationParameters parameters = new GameCharacter.InitializationParameters(
                    type, wx, 0, wz, xValue > .5f ? FacingDirection.LEFT : FacingDirection.RIGHT,
                    "default", null,
                    "items", "item");

            StagePlayer.Inst.Manager.AddGameCharacter(parameters);

        }

        /// <summary>
        /// Places an enemy with the same x and depth mapping as SpawnWeapon, starting in
        /// "damage_air" on the "enemies" team, then applies an optional skin.
        /// </summary>
        void SpawnEnemy(string type, string skin, float xValue, float zValue) {
            int wx = (int)(StagePlayer.Inst.CurrentCameraPos - 177 + xValue * 354);

            var optimizationMapCell = GameField.Inst.GetCellAt(wx);
            int wz = optimizationMapCell.TopLimit + (optimizationMapCell.BottomLimit - optimizationMapCell.TopLimit) / 2;

            GameCharacter.InitializationParameters parameters = new GameCharacter.InitializationParameters(
                    type, wx, 0, wz, xValue > .5f ? FacingDirection.LEFT : FacingDirection.RIGHT,
                    "damage_air", null,
                    "enemies", "enemy");

            uint enemyId = StagePlayer.Inst.Manager.AddGameCharacter(parameters);
            GameCharacter enemy = StagePlayer.Inst.Manager.GetGameCharacterById(enemyId) as GameCharacter;
            // The skin becomes a library key suffix: key K with skin S gives "K_S", and an empty
            // skin gives K. The library is changed only if that key exists.
            if (skin != "") {
                skin = "_" + skin;
            }
            skin = enemy.CurrentDescriptor.ImageLibraryKey + skin;
            if (ImageLibraryCollections.Inst.Contains(skin)) {
                enemy.ChangeImageLibrary(skin);
            }
            // An enemy spawned during a challenge is flagged with "_no_autocombo".
            if (mComboChallengeDefinition != null) {
                enemy.SetFlag("_no_autocombo", true);
            }

        }

        public void Hold() {
        }

        public void UnHold() {
            HoldOn = false;
        }

        /// <summary>
        /// Receives every combo hit from the stage and advances the current challenge. The early
        /// returns skip non-challenge sessions, held state, no active challenge, empty names and
        /// characters that are not players.
        /// </summary>
        public override void OnComboLog(GameCharacter ch, String aHitName, bool aSingleAction) {
            base.OnComboLog(ch, aHitName, aSingleAction);

            if (!GameSession.Inst.IsComboChallenge) {
                return;
            }

            if (HoldOn) {
                return;
            }

            if (mComboChallengeDefinition == null) {
                return;
            }

            if (aHitName == "") {
                return;
            }

            // Names are uppercased before comparison, so UniqueAction and MoveList entries match
            // only if they are stored in uppercase.
            aHitName = aHitName.ToUpperInvariant();

            if (StagePlayer.Inst.GetPlayerIndex(ch) == -1) {
                return;
            }

            // mLastAttackName is recorded before the success-pause check, so hits during the pause
            // still update it.
            if (!aSingleAction) {
                mLastAttackName = aHitName;
            }

            if (mComboChallengeSuccessWait > 0) {
                return;
            }

            if (mComboChallengeDefinition.UniqueAction != null) {
                // Counts matches from 0. With Repetitions 3, the third match brings the count to 3
                // and succeeds. Later hits stop at the pause check above.
                if (aHitName == mComboChallengeDefinition.UniqueAction) {
                    mComboProgression++;
                    if (mComboProgression >= mComboChallengeDefinition.Repetitions) {
                        MakeComboChallengeSuccess();
                    }
                }
                return;
            }

            // Progression names the last matched move, so the expected move is MoveList[p+1]. For
            // [A,B,C], A gives 0, B gives 1 and C gives 2, which equals movesCount-1 and succeeds.
            int movesCount = mComboChallengeDefinition.MoveList.Length;
            
            if (movesCount > mComboProgression + 1) {
                if (mComboChallengeDefinition.MoveList[mComboProgression + 1] == aHitName) {
                    //code combo
                    mComboProgression++;
                    mComboChallengeInactivityTime = 0;
                    if (mComboProgression == movesCount - 1) {
                        MakeComboChallengeSuccess();
                    }
                } else if (!aSingleAction && mComboProgression != -1 && mComboChallengeDefinition.MoveList[mComboProgression] != aHitName) {
                    // corta por no seguir lo que sigue
                    mComboProgression = -1;
                }
            }

            // A single action is not logged when the log is empty; any other hit is appended.
            if (aSingleAction && mTestComboLog.Count == 0) {
            } else {
                mTestComboLog.Add(aHitName);
            }
        }

        /// <summary>
        /// Starts the 1 s success pause. On the last challenge it also runs the clear sequence and
        /// saves the belt.
        /// </summary>
        void MakeComboChallengeSuccess() {

            mComboChallengeSuccessWait = SUCCESS_WAIT;

            Commands.PlayEchoSound(Assets.SND_MENU_SELECT, 8, .5f, .2f, 1f, 1f, null, 0);

            // The 0.01 s pause lets the next update push the index past the end and call
            // EndChallenges almost at once. mClear also stops the belt timer in UpdateChallenge.
            if (mComboChallengeIndex == mChallengeCount - 1) {
                mComboChallengeSuccessWait = 0.01f;

                mClear = true;

                mTxtSuccess = Assets.TEXT_MANAGER.GetText("SUCCESS!");
                mTxtYouHaveMastered = Assets.TEXT_MANAGER.GetText("You Have Earned").ToUpperInvariant();
                // The enum value is formatted by name into the text key "BELT_NAME_" plus that
                // name. The text uses the belt after any grade down.
                mTxtBeltPrice = string.Format(Assets.TEXT_MANAGER.GetText("A {0} Belt!"), Assets.TEXT_MANAGER.GetText("BELT_NAME_" + mCurrentBelt)).ToUpperInvariant();
                Commands.PlaySound(Assets.SND_PUNCH_4, 1, .75f, null);
                Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, null);
                Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1, null);
                Commands.PlaySound(Assets.SND_FINAL_KICK, 1, .5f, null);
                Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1, null);

                GameField.Inst.ShakeWorld(.75f);
                GameField.Inst.SetSlowMotion(4.5f, .4f, false);
                GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.NORMAL, 1, 2f, .5f / 7.5f);
                AudioLoader.Inst.PerformAction("misc_ev_challenge_mode_success");

                // Saves the current belt and the timed total under player 0's descriptor name.
                // Untimed grades pass a total of 0.
                SaveData.Inst.EarnBelt(StagePlayer.Inst.GetPlayerByIndex(0).CurrentDescriptor.Name, mCurrentBelt, mTotalTime);
            }
        }

        /// <summary>
        /// Also called by StartCurrentChallenge. It clears the test log and restarts a move-list
        /// combo unless a success pause is running; unique-action counts are left as they are.
        /// </summary>
        public override void OnResetComboLog() {
            base.OnResetComboLog();
            if (mComboChallengeDefinition == null) {
                return;
            }

            mTestComboLog.Clear();
            if (mComboChallengeDefinition.UniqueAction == null) {
                if (mComboChallengeSuccessWait > 0) {
                    return;
                }
                mComboProgression = -1;
            } else {
                // challenge de unique action, no reseteable
            }
        }

        /// <summary>
        /// Prepares the stage for the current challenge. It keeps or spawns one enemy of the
        /// required type, removes other weapons and keeps or spawns the required one, then sets the
        /// display texts.
        /// </summary>
        void StartCurrentChallenge() {
            bool sameTypeEnemy = false;
            foreach (IGameCharacter enemyCharacter in StagePlayer.Inst.Manager.GetGameCharactersByTeam("enemies", null)) {
                GameCharacter enemy = enemyCharacter as GameCharacter;
                if (enemy != null) {
                    // The first enemy of the required type is kept. Every other enemy, including
                    // extra ones of the same type, gets its own exit cutscene.
                    if (enemy.CurrentDescriptor.Name != mComboChallengeDefinition.EnemyType || sameTypeEnemy) {
                        Hold();

                        // The exit script sets "_inv_against_normals", waits for an
                        // action-permitted standing state, requests leaving the arena, adds the
                        // actor and enemy-count conditions, and finally calls UnHold.
                        SequentialScript<Cutscene> exitDummie = new SequentialScript<Cutscene>();

                        exitDummie.AddActions(new Cutscene.Actions.ActorDoSomething("dummie", new SetFlag("_inv_against_normals", true)));

                        exitDummie.AddConditions(new Cutscene.Conditions.ActorWait("dummie", CharacterStateDefinitions.And(new IsPermittedType("action"), CharacterStateDefinitions.COND_IS_PHYSIC_STAND)));
                        exitDummie.AddActions(new Cutscene.Actions.ActorDoSomething("dummie", new RequestStateLiteral("HUMAN_COMMAND_LEAVE_ARENA")));

                        exitDummie.AddConditions(new Cutscene.Conditions.ActorExists("dummie"));
                        exitDummie.AddConditions(new Cutscene.Conditions.EnemyCount(1));

                        exitDummie.AddActionCode(UnHold);

                        exitDummie.Close();

                        Cutscene exitDummieCutscene = new Cutscene(exitDummie);

                        exitDummieCutscene.SetActor("dummie", enemy);

                        StagePlayer.Inst.AddActiveCutscene(exitDummieCutscene);
                    } else {
                        sameTypeEnemy = true;
                    }
                }
            }

            // An enemy spawns at 0.75 of the view only when no enemy of the required type was
            // kept.
            if (!sameTypeEnemy) {
                SpawnEnemy(mComboChallengeDefinition.EnemyType, mComboChallengeDefinition.EnemySkin, .75f, .5f);
            }

            bool sameWeapon = false;
            // disposes old weapon, all of them should die! :P
            foreach (IGameCharacter itemCharacter in StagePlayer.Inst.Manager.GetGameCharactersByTeam("items", null)) {
                GameCharacter heldItem = itemCharacter as GameCharacter;
                if (heldItem != null) {
                    if (heldItem.CurrentDescriptor.Name == mComboChallengeDefinition.Weapon) {
                        // keep weapon, no need to destroy
                        sameWeapon = true;
                    } else {
                        // destroy
                        string type = heldItem.GetProperty("_type", "");
                        // Items whose "_type" is not "weapon" are left alone.
                        if (type != "weapon") {
                            continue;
                        }

                        // Every other character bound to this weapon through "Weapon" releases it
                        // and takes an auto hit before the weapon itself is released.
                        if (heldItem.IsLinkedToOther) {
                            foreach (IGameCharacter otherCharacter in StagePlayer.Inst.Manager.GetGameCharacters(null)) {
                                GameCharacter linkedCharacter = otherCharacter as GameCharacter;
                                if (linkedCharacter != null && linkedCharacter != heldItem &&
                                    linkedCharacter.GetBindingCharacter("Weapon") == heldItem) {
                                    Code.ReleaseWeapon(linkedCharacter);
                                    Code.Utils.AutoHitCharacter(linkedCharacter, -60, -120, 0, .1f);
                                }
                            }
                        }

                        heldItem.SetNum("w_uses", 9999);
                        heldItem.RequestState("released");

                        Commands.PlaySound(Assets.SND_SWORD_BOUNCE, 1, 1, null);
                        Commands.PlaySound(Assets.SND_PUNCH_4, 1, 1.5f, null);

                        heldItem.CurrentManager.AddEffect(new SimpleAnimEffect("blow_circle",
                            heldItem.RoundedX,
                            heldItem.RoundedY,
                            heldItem.RoundedZ,
                            heldItem.DirectionValue,
                            false, -1, Palette.WHITE, 1f, null));
                    }
                }
            }

            // A new weapon spawns in the view's center only when the challenge names one and no
            // matching item was kept.
            if (!sameWeapon && mComboChallengeDefinition.Weapon != "") {
                SpawnWeapon(mComboChallengeDefinition.Weapon, .5f, .2f);
            }

            // setup challenge info
            var lastTxtChallenge = mTxtChallengeName;
            mTxtChallengeName = Assets.TEXT_MANAGER.GetText(string.Format("CHALLENGE_NAME({0})",
                    mComboChallengeDefinition.ChallengeName));
            // Consecutive challenges with the same localized name are numbered 1, 2, 3 through the
            // {0} placeholder. A different name resets the number to 1.
            if (lastTxtChallenge == mTxtChallengeName) {
                mChallengeShowNumber++;
            } else {
                mChallengeShowNumber = 1;
            }
            mTxtChallengeFinalName = string.Format(mTxtChallengeName, mChallengeShowNumber);

            Globals.SetGlobalString("forced_ai_access", mComboChallengeDefinition.DummyAI);
            // Resets the move-list progression to -1 at each start; the wait is already 0 here.
            // The unique-action branch below then sets the count to 0.
            OnResetComboLog();

            if (mComboChallengeDefinition.UniqueAction != null) {
                mComboProgression = 0;
                mTxtMove = Assets.TEXT_MANAGER.GetText(string.Format("COUNT {0}",
                        mComboChallengeDefinition.UniqueAction));
                mTxtMoveTip = Assets.TEXT_MANAGER.GetText(string.Format("TIP {0}",
                            mComboChallengeDefinition.UniqueAction));
            } else {
                // The copy is overwritten with localized names, while the tips are built from the
                // untranslated MoveList entries and wrapped in parentheses.
                mTxtMoveList = mComboChallengeDefinition.MoveList.ToArray();
                mTxtMoveListTips = new string[mTxtMoveList.Length];
                for (int i = 0; i < mTxtMoveList.Length; i++) {
                    mTxtMoveList[i] = Assets.TEXT_MANAGER.GetText(mTxtMoveList[i]);
                    mTxtMoveListTips[i] = string.Format("({0})", Assets.TEXT_MANAGER.GetText(string.Format("TIP {0}", mComboChallengeDefinition.MoveList[i])));
                }

            }
        }

        #endregion

        #region "Drawing" methods

        /// <summary>
        /// The challenge HUD is drawn only before clear; the strip and belt are always drawn; the
        /// clear screen is layered on top after clear.
        /// </summary>
        public override void Paint(Painter g) {
            base.Paint(g);

            if (!mClear) {
                DrawComboChallengeHud(g, LifeTime);
            }

            DrawProgression(g, LifeTime);

            DrawBelt(g, LifeTime);

            if (mClear) {
                DrawClear(g, mClearTime);
            }
        }

        /// <summary>
        /// Draws mChallengeCount+1 tiles 16 px apart, with square ends. Past tiles are dark gray,
        /// the current tile's color changes with time and later tiles are white. The chibi walks
        /// along the tiles with the fast tweener.
        /// </summary>
        void DrawProgression(Painter g, float aTime) {
            float xMovement = this.mDisplayProgressionTweenerH.CurrentValue;
            float jump = Interpolation.Jump(this.mDisplayProgressionTweenerH.CurrentProgress);

            Color c = Palette.WHITE;

            int width = 16;

            int maxWidth = mChallengeCount * width;
            int x = MathBasics.Round(xMovement * width);
            int y = MathBasics.Round(jump * -8);

            int extraOffsetX = 0;

            // The scroll compares moveValue with the scroll portion. With 10 challenges, moveValue
            // is 160-283.2 = -123.2. If moveProgress exceeds that, extraOffsetX is -123 and the
            // strip starts at comX 139.
            float moveValue = maxWidth - 16 * 17.7f;
            float moveProgress = MathBasics.GetValuePortion(this.mDisplayProgressionTweenerScroll.CurrentValue * width, 0 , maxWidth - 16 * 8.85f);
            if (moveProgress > moveValue) {
                extraOffsetX = MathBasics.Round(moveValue);
            } else {
                extraOffsetX = MathBasics.Round(MathBasics.Median(0, moveValue, moveProgress));
            }
            int comX = 16 - extraOffsetX;

            int comY = 184;//192 - 8;

            Image squareBorderImg = Assets.IMGLIB_HUD_PROPS.GetImage("challenge_floor_squares");
            Image floorBorderImg = Assets.IMGLIB_HUD_PROPS.GetImage("challenge_floor");
            for (int i = 0; i <= this.mChallengeCount; i++) {
                Image curImg = i == 0 || i == this.mChallengeCount ? squareBorderImg : floorBorderImg;

                if (i == this.mComboChallengeIndex) {
                    c = Palette.CreateColor((aTime % 1f) * MathBasics.TAU * 2, 1, 1);
                } else if (i < this.mComboChallengeIndex) {
                    c = Palette.DARK_GRAY;
                } else {
                    c = Palette.WHITE;
                }
                g.DrawImage(curImg, comX + i * width, comY, 1, 1, 0, c, 1);
            }

            x += comX;
            y += comY;

            if (mImgChibi1 != null) {
                // The chibi frame switches every 0.0667 s, which is a period of 0.1333 s. The
                // first frame drops 1 px when the jump is below 0.1.
                if ((aTime % (2 * .5f / 7.5f)) > .5 / 7.5f) {
                    if  (jump < .1f) {
                        y += 1;
                    }
                    g.DrawImage(mImgChibi1, x, y, 1, 1, 0, Palette.WHITE, 1);
                } else {
                    g.DrawImage(mImgChibi2, x, y, 1, 1, 0, Palette.WHITE, 1);
                }
            } else {
                g.DrawStarPoligon(x, y, 4, 5, aTime, Palette.WHITE, 1);
            }
        }

        /// <summary>
        /// Draws a circular timer at (330,176) built from quarter pieces. Each quarter turns red as
        /// the time fraction passes 0.25, 0.5 and 0.75; a smoothed red piece sweeps to
        /// fraction×TAU. Untimed grades keep the fraction at 0.
        /// </summary>
        void DrawBelt(Painter g, float aTime) {
            int aBaseX = 0;
            int aBaseY = 0;
            float aRadianAngle = 0;
            float aScaleXY = 1;
            Color aColor = Palette.WHITE;
            Image aBeltImage = null;

            aBaseX = 330;
            aBaseY = 176;

            float mTimePortion = mTimed ? MathBasics.GetValuePortion(mBeltTime, 0, mAvailableTime) : 0;

            Color BELT = Palette.YELLOW;
            Color TIME = Palette.RED;

            aBeltImage = Assets.IMGLIB_HUD_PROPS.GetImage("belt_part_qc");

            aColor = BELT;
            aRadianAngle = (float)Math.PI * (0 / 2f);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aColor = mTimePortion <= 0.25f ? BELT : TIME;
            aRadianAngle = (float)Math.PI * (1 / 2f);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aColor = mTimePortion <= 0.50f ? BELT : TIME;
            aRadianAngle = (float)Math.PI * (2 / 2f);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aColor = mTimePortion <= 0.75f ? BELT : TIME;
            aRadianAngle = (float)Math.PI * (-1 / 2f);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            g.AddSmoothingChange(true);
            aRadianAngle = MathBasics.Median(0, MathBasics.TAU, mTimePortion);
            aColor = TIME;
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);
            // A quarter piece redrawn at the current quadrant covers the sweep's trailing edge.
            // For example, at 36 s of 60 the fraction is 0.6, the sweep is at about 3.77 rad, and
            // the piece is drawn red at 180°.
            aColor = mTimePortion <= 0.25f ? BELT : TIME;

            if (mTimePortion <= 0.25f) {
                aRadianAngle = (float)Math.PI * (0 / 2f);
            } else if (mTimePortion <= 0.50f) {
                aRadianAngle = (float)Math.PI * (1 / 2f);
            } else if (mTimePortion <= 0.75f) {
                aRadianAngle = (float)Math.PI * (2 / 2f);
            } else {
                aRadianAngle = (float)Math.PI * (-1 / 2f);
            }

            g.AddSmoothingChange(false);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);


            aRadianAngle = 0;
            aColor = Palette.WHITE;
            aBeltImage = Assets.IMGLIB_HUD_PROPS.GetImage("belt_part_shape");

            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aBeltImage = Assets.IMGLIB_HUD_PROPS.GetImage("belt_part_border");
            aColor = Palette.GRAY;

            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aColor = Palette.WHITE;
            aBeltImage = Assets.IMGLIB_HUD_PROPS.GetImage("belt_part_full_ring");
            g.AddBlendModeChange(BLEND_MODE.MULTIPLY);
            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            g.AddBlendModeChange(BLEND_MODE.NORMAL);
            aBeltImage = Assets.IMGLIB_HUD_PROPS.GetImage("belt_part_back");
            aColor = Palette.GRAY;

            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            aColor = Palette.WHITE;
            // The current belt image goes on top of the shape, border, multiplied ring and back
            // layers. It changes immediately when GradeDown runs.
            aBeltImage = Commands.GetBeltImage(this.mCurrentBelt);

            g.DrawImage(aBeltImage, aBaseX, aBaseY, 1, 1, aRadianAngle, aColor, aScaleXY);

            // Only timed grades show mTotalTime, 24 px above the dial.
            if (mTimed) {
                aBaseY += (-24);
                Commands.DrawTextLine(g, Commands.GetTimeStringMSH(mTotalTime), Assets.FONT_SMALL, aBaseX, aBaseY, aColor, aScaleXY, 0);
            }
        }

        void DrawComboChallengeHud(Painter g, float aTimeValue) {
            if (HoldOn) {
                return;
            }

            // A null MoveList counts as 1, so only an empty array selects the raw test-log view.
            int count = mComboChallengeDefinition.MoveList != null
                    ? mComboChallengeDefinition.MoveList.Length
                    : 1;
            if (count == 0) {
                // draw combo list
                int yy = 0;
                foreach (string testComboString in mTestComboLog)
                {
                    g.DrawText(testComboString, Assets.FONT_SMALL, new IxnoNix.Core.Vector2D(20, yy += Assets.FONT_SMALL.CharSize.Y), 0, Palette.WHITE, 1f);
                }
            } else {

                int argPy = 12;

                Commands.DrawTextOnPanelSingle(g, this.mTxtChallengeFinalName, Assets.FNT_COMIC, 24, argPy, Palette.WHITE, Palette.DARK_GRAY, Palette.Nes.SKY_BLUE_LV1, Palette.BLACK, 1, 1);
                argPy += 16;

                float panelAlpha = MathBasics.Clamp(this.mComboChallengeInactivityTime - .5f, 0, 1);

                // draw move list
                if (mComboChallengeDefinition.UniqueAction != null) {
                    // Shows the repetitions still needed (Repetitions minus progression), and only
                    // while that is positive.
                    if ((mComboChallengeDefinition.Repetitions - mComboProgression) > 0) {
                        var panel = Commands.DrawTextOnPanel(g, string.Format(this.mTxtMove, (mComboChallengeDefinition.Repetitions - mComboProgression)), Assets.FONT_SMALL, 8, argPy, Palette.VERY_DARK_ORANGE, Palette.DARK_ORANGE, Palette.YELLOW, 1f, 1f);

                        Commands.DrawTextOnPanel(g, this.mTxtMoveTip, Assets.FONT_SMALL, panel.Right + 4, argPy, Palette.BLACK, Palette.VERY_DARK_GREEN, Palette.WHITE, .5f * panelAlpha, panelAlpha);
                        argPy += panel.Height + 1;
                    }
                } else {
                    if (this.mTxtMoveList != null) {

                        // The highlight index is (time mod 1)·count·4. With 4 moves, moves 0–3
                        // light up in turn during the first 0.25 s of each second, and none light
                        // up for the rest of it.
                        aTimeValue = aTimeValue % 1;
                        int aWhoIsActive = (int)(aTimeValue * count * 4);

                        for (int i = 0; i < count; i++) {
                            string aTxtMoveText = this.mTxtMoveList[i];
                            // Only the most recently matched move is drawn as completed and
                            // shifted by 1 px; earlier matches are not marked.
                            bool isCompleted = this.mComboProgression == i;
                            bool isActive = aWhoIsActive == i;
                            int extraP = isCompleted ? 1 : 0;
                            var panel = Commands.DrawTextOnPanelSingle(g,
                                Assets.TEXT_MANAGER.GetText(aTxtMoveText), Assets.FONT_SMALL_PLAIN, 16 - extraP, argPy - extraP,
                                isCompleted ? (isActive ? Palette.DARK_ORANGE : Palette.VERY_DARK_ORANGE) : (isActive ? Palette.BLACK : Palette.BLACK),
                                isCompleted ? (isActive ? Palette.YELLOW : Palette.ORANGE) : (isActive ? Palette.DARK_ORANGE : Palette.VERY_DARK_ORANGE),
                                isCompleted ? Palette.VERY_DARK_GRAY : Palette.TRANSPARENT,
                                isCompleted ? (isActive ? Palette.WHITE : Palette.LIGHT_GRAY) : (isActive ? Palette.GRAY : Palette.DARK_GRAY),
                                1f, 1f);


                            if (panelAlpha > 0) {
                                Commands.DrawTextLine(g, this.mTxtMoveListTips[i], Assets.FONT_SMALL, panel.Right + 4, argPy - 1, Palette.LIGHT_GRAY, 1f * panelAlpha, -1);
                            }
                            argPy += panel.Height + 3;
                        }
                    }
                }

                // "DONE!" blinks every 0.0667 s during the success pause. In the unique-action
                // branch aTimeValue is still the raw LifeTime, not reduced to 0..1.
                if (mComboChallengeSuccessWait > 0 && (aTimeValue % (.5f / 7.5f)) < .25f / 7.5f) {
                    Commands.DrawTextLine(g, this.mTxtGreat, Assets.FNT_INFORMAL, 177, argPy, Palette.WHITE, 1f, 0);
                }
            }
        }

        /// <summary>
        /// Draws the clear timeline: a white flash over the first 0.1 s, "SUCCESS!" sliding in from
        /// +64 px, then rising by the font height from 1.35 s. The grade line fades in from 2.35 s
        /// and the belt text and image appear after 3.35 s.
        /// </summary>
        private void DrawClear(Painter g, float aTime) {
            // The bounds are given in reverse order, STATE_END before STATE_END_START; masterAlpha
            // scales the grade and belt layers.
            float masterAlpha = MathBasics.GetValuePortion(aTime, SUCCESS_STATE_END, SUCCESS_STATE_END_START);

            int aTextX = 0;
            int aTextY = 0;

            Color c = Palette.WHITE;
            float a = 1;

            ImageFont aFont = Assets.FNT_COMIC;

            float pv = 0;

            pv = MathBasics.GetValuePortion(aTime, 0, SUCCESS_APPEAR_START);
            g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, c, 1 - pv);

            pv = MathBasics.GetValuePortion(aTime, SUCCESS_APPEAR_START, SUCCESS_APPEAR_END);
            a = pv;

            aFont = Assets.FNT_POWER_GOLD;

            aTextX = 177;
            aTextY = 100 - aFont.Height;
            aTextX += MathBasics.Round(MathBasics.Median(64, 0, Interpolation.EaseOutQuad(pv)));

            pv = MathBasics.GetValuePortion(aTime, SUCCESS_MOVE_START, SUCCESS_MOVE_END);
            aTextY += MathBasics.Round(MathBasics.Median(0, -aFont.Height, Interpolation.EaseInOutQuad(pv)));

            g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
            c = Palette.CreateGray(Interpolation.Jump(aTime % 1f) * .25f); 

            Commands.DrawTextLine(g, mTxtSuccess, aFont, aTextX, aTextY, c, a, 0);

            g.AddShaderModeChange(null);

            pv = MathBasics.GetValuePortion(aTime, SUCCESS_GRADE_SHOW_START, SUCCESS_GRADE_SHOW_END);

            c = (Palette.CreateColor(aTime % 1f * MathBasics.TAU * 2, .5f, 1f));
            a = pv * masterAlpha;
            aFont = Assets.FNT_RAGE;
            aTextX = 177;
            aTextY = 100 - aFont.Height - 24;
            Commands.DrawTextLine(g, this.mTxtYouHaveMastered, aFont, aTextX, aTextY, c, a, 0);

            pv = MathBasics.GetValuePortion(aTime, SUCCESS_GRADE_REVEAL_START, SUCCESS_GRADE_REVEAL_END);
            // Until 3.35 s the belt text and image are not drawn.
            if (pv <= 0) {
                return;
            }
            a = 1 * masterAlpha;
            aTextY += aFont.Height + 4;
            Commands.DrawTextLine(g, this.mTxtBeltPrice, aFont, aTextX, aTextY, c, a, 0);

            aTextY += 28;

            Image beltIm = Commands.GetBeltImage(mCurrentBelt);
            // Four copies offset by 1 px at double scale, drawn under the replace shader, outline
            // the belt in a color that changes with time.
            g.AddShaderModeChange(Assets.SHADER_REPLACE);

            c = Palette.CreateColor(aTime % 1f * MathBasics.TAU, 1, a);
            g.DrawImage(beltIm, aTextX - 1, aTextY - 1, 2, 2, 0, c, a);

            g.DrawImage(beltIm, aTextX + 1, aTextY - 1, 2, 2, 0, c, a);
            g.DrawImage(beltIm, aTextX - 1, aTextY + 1, 2, 2, 0, c, a);
            g.DrawImage(beltIm, aTextX + 1, aTextY + 1, 2, 2, 0, c, a);

            pv = aTime % 1f;

            // Each second, a ring copy grows from scale 1 to 3 with additive blending while fading
            // from opaque to clear.
            float ringScale = MathBasics.Median(1, 3, Interpolation.EaseOutQuad(pv));

            g.AddSmoothingChange(true);
            g.AddBlendModeChange(BLEND_MODE.ADD);
            g.DrawImage(beltIm, aTextX, aTextY, ringScale, ringScale, 0, c, 1-Interpolation.EaseOutQuad(pv));

            g.AddBlendModeChange(BLEND_MODE.NORMAL);
            g.AddSmoothingChange(false);

            g.AddShaderModeChange(null);

            c = Palette.WHITE;

            g.DrawImage(beltIm, aTextX, aTextY, 2, 2, 0, c, a);
        }

        #endregion

    }
}
