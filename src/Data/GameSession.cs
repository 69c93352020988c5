/*
 * Holds the state of one play session as a lazily created singleton: which of the three player
 * slots are active, their scores, lives, per-stage stats, story-event flags, checkpoint data and
 * speedrun split times. It also turns raw keyboard and joystick state into per-player
 * VirtualController state. Each configured device in SaveData.Inst.InputData is read through
 * GetSpecificControlFlag or ProcessSpecificControl, and UpdateControllers writes the result into
 * the Controllers array, taken either from a player's own device or from all devices merged. Which
 * device a slot owns is kept in PlayerDeviceType and claimed through TryAssignDeviceToPlayer.
 * SetGameMode resets rounds, credits, lives, scores and events. ResetGameValues must run before
 * UpdateGameValues can record split times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Framework;
using IxnoNix.Core;
using DorteRia;
using BeatEmUpGame.GameUI;
using IxnoNix.Framework.Utils.Input;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Only one instance exists at a time: the constructor is private and stores itself in mInst,
    /// and Inst creates it on first access.
    /// </summary>
    public class GameSession
    {
        #region CONSTANTS

        public enum GAME_MODE
        {
            STORY,
            TRAINING,
            VS,
            SCORE_ATTACK,
            TIME_ATTACK,
            SURVIVAL
        }

        /// <summary>
        /// Only attack, jump, special and start are checked when a device is being claimed.
        /// Direction inputs are left out so that a drifting stick or a held arrow key cannot claim
        /// a slot.
        /// </summary>
        public static readonly int[] InputIndexsToCheck = { GameDevice.KEY_ATTACK, GameDevice.KEY_JUMP, GameDevice.KEY_SPECIAL, GameDevice.KEY_START };
        #endregion
        #region FIELDS

        // General params
        public bool SolitaireMode;
        /// <summary>
        /// Every per-player array here has an initializer of three elements. C# requires that count
        /// to match the declared size, so SaveData.VIRTUAL_PLAYERS is 3, and GetActivePlayer
        /// depends on exactly that.
        /// </summary>
        public readonly bool[] ActivePlayers = new bool[SaveData.VIRTUAL_PLAYERS];
        /// <summary>
        /// Character name per slot. It is compared in lower case against
        /// Constants.SELECTABLE_CHARACTERS when the speedrun time key is built.
        /// </summary>
        public readonly string[] PlayerTypes = new string[SaveData.VIRTUAL_PLAYERS] { "", "", "" };
        /// <summary>
        /// Key into SaveData.Inst.InputData for the device owned by each slot. An empty string
        /// means no device, and ProcessControl then leaves that slot's controller untouched.
        /// </summary>
        public readonly string[] PlayerDeviceType = new string[SaveData.VIRTUAL_PLAYERS] { "", "", "" };
        public readonly int[] Lives = new int[SaveData.VIRTUAL_PLAYERS];
        /// <summary>
        /// Private so that changes go through AddScore, which also handles extends. ResetScore
        /// seeds it from CreditsUsed.
        /// </summary>
        private readonly int[] Scores = new int[SaveData.VIRTUAL_PLAYERS];
        public int CreditsUsed;
        /// <summary>
        /// Health as a fraction of maximum, stored by PutPlayerValues and reset to 1 whenever
        /// per-player values are reset.
        /// </summary>
        public readonly float[] LifeValue = new float[SaveData.VIRTUAL_PLAYERS] { 1f, 1f, 1f };
        public readonly string[] CurrentWeapon = new string[SaveData.VIRTUAL_PLAYERS] { "", "", "" };
        public readonly int[] CurrentWeaponUses = new int[SaveData.VIRTUAL_PLAYERS];
        public readonly int[] InflictedDamage = new int[SaveData.VIRTUAL_PLAYERS];
        public readonly int[] ReceivedDamage = new int[SaveData.VIRTUAL_PLAYERS];
        public readonly int[] DefeatedEnemies = new int[SaveData.VIRTUAL_PLAYERS];
        public readonly int[] CrushedEnemies = new int[SaveData.VIRTUAL_PLAYERS];
        public readonly int[] MaxCombo = new int[SaveData.VIRTUAL_PLAYERS];
        /// <summary>
        /// These start true and are only reset to true by ApplyCheckpointStartValues. Clearing them
        /// is left to gameplay code elsewhere.
        /// </summary>
        public readonly bool[] NoMiss = new bool[SaveData.VIRTUAL_PLAYERS] { true, true, true };
        public readonly bool[] NoDamage = new bool[SaveData.VIRTUAL_PLAYERS] { true, true, true };
        public readonly int[] WinCount = new int[SaveData.VIRTUAL_PLAYERS];
        /// <summary>
        /// Score threshold for the next extra life. It rises by 50000 on each extend. SetGameMode
        /// sets it to -1 outside story mode, which turns extends off because AddScore requires a
        /// positive value.
        /// </summary>
        public readonly int[] NextLifeScoreNeeded = new int[SaveData.VIRTUAL_PLAYERS] { 50000, 50000, 50000 };
        /// <summary>
        /// Device key that last triggered IsPressedAnyAccept. It is null if Enter, rather than a
        /// mapped device, caused the accept. TryAssignDeviceToPlayer gives this device priority.
        /// </summary>
        public string LastAcceptRequest;
        public bool AllowStealingControllers;
        /// <summary>
        /// One controller per slot, all built from the same descriptor in the constructor. The
        /// stick and button names used throughout this class must match that descriptor.
        /// </summary>
        public readonly VirtualController[] Controllers = new VirtualController[SaveData.VIRTUAL_PLAYERS];
        /// <summary>
        /// Round saved by CheckPointNow. ApplyCheckpointStartValues restores Round from it.
        /// </summary>
        private int mCheckpointRound;

        /// <summary>
        /// Story events committed at a checkpoint. They survive ClearTempStoryEvents.
        /// </summary>
        private readonly List<Constants.STORY_EVENT> mStoryEvents = new List<Constants.STORY_EVENT>();
        /// <summary>
        /// Events raised since the last checkpoint. CheckPointNow moves them into mStoryEvents, and
        /// ClearTempStoryEvents throws them away.
        /// </summary>
        private readonly List<Constants.STORY_EVENT> mTempStoryEvents = new List<Constants.STORY_EVENT>();

        private static GameSession mInst;

        private GAME_MODE mGameMode;

        // Play Time between stages (for Speedrun) 

        private float mPlayTime;
        /// <summary>
        /// Round at which the last split was recorded. A new split is recorded once Round goes past
        /// it.
        /// </summary>
        private int mPlayTimeLastStage;
        private List<Tuple<string, float>> mCurrentTimesByStage;
        /// <summary>
        /// Chained best-time key, for example "prefix:stageA-&gt;stageB". Each split appends
        /// "-&gt;" and the next stage key, so a saved time belongs to the whole route up to that
        /// point.
        /// </summary>
        private string mTimeDataKey = "";
        private string mPlayTimeLastStageKey = "";
        private string mCurrentStageDisplayName = "";
        private List<string> mSpeedrunNames;
        private List<int> mSpeedRunPerformanceReport;

        /// <summary>
        /// Set once the final "FINISHED" split has been forced, so that the ending screen records
        /// it only once.
        /// </summary>
        private bool mSpeedrunStop;

        #endregion
        #region PROPERTIES

        public float DifficultyValue
        {
            get
            {
                // Read from globals on every access. It falls back to 1 if the global is not set.
                return Globals.GetGlobalFloat("difficulty_value", 1f);
            }
        }

        public int GetScore(int aPlayerIndex)
        {
            // Debug.Fail only reports the problem. The indexing on the next line still runs.
            if (aPlayerIndex < 0 || aPlayerIndex >= this.Scores.Length)
                Debug.Fail("Invalid Index");
            return this.Scores[aPlayerIndex];
        }
        public void AddScore(int aPlayerIndex, int aScore)
        {
            // Points scored after the stage has entered the LOSE state are dropped entirely.
            if (StagePlayer.Inst.State == StagePlayer.STATE.LOSE)
                return;
            if (aPlayerIndex < 0 || aPlayerIndex >= this.Scores.Length)
                Debug.Fail("Invalid Index");
            this.SetScore(aPlayerIndex, this.Scores[aPlayerIndex] + aScore);
            // Extends only happen in story mode with a positive threshold. Example: score 49800
            // plus 500 gives 50300, which reaches 50000, so one life is added and the threshold
            // becomes 100000. A single call grants at most one extend, because the threshold rises
            // by 50000 only once.
            if ((this.NextLifeScoreNeeded[aPlayerIndex] > 0) && (this.Scores[aPlayerIndex] >= this.NextLifeScoreNeeded[aPlayerIndex]) && this.GameMode == GAME_MODE.STORY)
            {
                this.Lives[aPlayerIndex]++;
                Commands.PlayEchoSound(Assets.SND_DIAMOND_GET, 4, 0.5f, 0.25f, 1.5f, 1.25f);
                this.NextLifeScoreNeeded[aPlayerIndex] += 50000;
                StagePlayer.Inst.BlinkHud(aPlayerIndex, Palette.GREEN, 2f, 15f);
                StagePlayer.Inst.ShowNotification(aPlayerIndex, "EXTEND!", Palette.GREEN);
            }
        }
        public void ResetScore(int aPlayerIndex)
        {
            if (aPlayerIndex < 0 || aPlayerIndex >= this.Scores.Length)
                Debug.Fail("Invalid Index");
            // The score restarts at the number of credits used, capped at 9. For example, 3
            // credits give a score of 3 and 12 credits give 9.
            this.Scores[aPlayerIndex] = Math.Min(this.CreditsUsed, 9);
            this.NextLifeScoreNeeded[aPlayerIndex] = 50000;
        }
        private void SetScore(int aPlayerIndex, int aValue)
        {
            this.Scores[aPlayerIndex] = aValue;
        }
        /// <summary>
        /// Adds up the scores of active slots only. Inactive slots keep their scores, but those
        /// scores are not counted.
        /// </summary>
        public int GetTotalScore()
        {
            int lAcum = 0;
            for (int i = 0; i < SaveData.VIRTUAL_PLAYERS; ++i)
            {
                if (this.ActivePlayers[i])
                    lAcum += this.Scores[i];
            }
            return lAcum;
        }

        public bool StageClearCheck { get; set; }

        public string CheckpointStage { get; set; }

        public int Round { get; set; }
        public int CheckPointRound { get { return this.mCheckpointRound; } }

        #endregion
        #region CONSTRUCTOR

        /// <summary>
        /// Builds one descriptor with a "dpad" stick and five buttons, closes it, and gives a
        /// separate VirtualController built from it to every slot.
        /// </summary>
        private GameSession()
        {
            mInst = this;
            this.Round = 0;
            this.AllowStealingControllers = false;

            var lDesc = new VirtualController.Descriptor();
            lDesc.AddSticks("dpad");
            lDesc.AddButtons("atk", "jmp", "spc", "bk", "st");
            lDesc.Close();

            for (int aPlayerIndex = 0; aPlayerIndex < this.Controllers.Length; ++aPlayerIndex)
                this.Controllers[aPlayerIndex] = new VirtualController(lDesc);
        }
        /// <summary>
        /// Restores the start-of-checkpoint state after a retry. Health, weapon and per-stage stats
        /// are cleared and Round goes back to the checkpoint round. Lives, scores, credits and
        /// WinCount are deliberately left as they are.
        /// </summary>
        public void ApplyCheckpointStartValues()
        {
            for (int i = 0; i < SaveData.VIRTUAL_PLAYERS; ++i)
            {
                this.LifeValue[i] = 1f;
                this.CurrentWeapon[i] = "";
                this.CurrentWeaponUses[i] = 0;
                this.InflictedDamage[i] = 0;
                this.ReceivedDamage[i] = 0;
                this.DefeatedEnemies[i] = 0;
                this.CrushedEnemies[i] = 0;
                this.MaxCombo[i] = 0;
                this.NoMiss[i] = true;
                this.NoDamage[i] = true;
            }

            this.Round = this.mCheckpointRound;
            this.StageClearCheck = false;
        }
        #endregion
        #region FUNCTIONS

        public void SetPlayerDevice(string aDevice, int aPlayerIndex)
        {
            this.PlayerDeviceType[aPlayerIndex] = aDevice;
        }
        /// <summary>
        /// Returns true once the slot owns a device. First it tries the device that last confirmed
        /// a menu. Otherwise it takes the first device in InputData, not owned by another slot, on
        /// which one of the InputIndexsToCheck buttons was just pressed. Passing false for
        /// aClearLastRequest skips the priority step.
        /// </summary>
        public bool TryAssignDeviceToPlayer(int aPlayerIndex, bool aClearLastRequest = true)
        {
            //priority to last accepted button
            if (aClearLastRequest && this.LastAcceptRequest != null)
            {
                if (!IsUsedDevice(this.LastAcceptRequest, aPlayerIndex))
                {
                    this.PlayerDeviceType[aPlayerIndex] = this.LastAcceptRequest;
                    this.LastAcceptRequest = null;
                    // Marking every button as already down means the press that did the claiming
                    // is not treated as a fresh press by the new owner.
                    this.SetDownAllButtons(aPlayerIndex);
                    this.SetDownAllButtons(aPlayerIndex);
                    return true;
                }
            }

            string lOriginalDevice = this.PlayerDeviceType[aPlayerIndex];

            foreach (var lEntry in SaveData.Inst.InputData)
            {

                if (IsUsedDevice(lEntry.Key, aPlayerIndex))
                    continue;

                if (lEntry.Value.IsKeyboard)
                {
                    // A keyboard layout is not reclaimed by the slot that already owns it. This
                    // applies only to keyboards.
                    if (lOriginalDevice == lEntry.Key) //disallow same input device
                        continue;

                    //Use all checkers but stick axis to avoid "accidental" overwrites
                    for (int i = 0; i < InputIndexsToCheck.Length; i++)
                    {
                        // A mapping of -1 (or any negative value) means the button is unbound, so
                        // it is skipped.
                        int b = lEntry.Value.Indexs[InputIndexsToCheck[i]];
                        if (b >= 0 && Keyboard.IsPressed(b))
                        {
                            // If another slot owns the keyboard, the button loop stops and the
                            // search moves on to the next device.
                            if (TryAssignKeyboardDirectly(aPlayerIndex, lEntry.Key) == false)
                                break;
                            return true;
                        }
                    }
                }
                else
                {
                    // The entry is skipped when the joystick currently at that JoyID reports a
                    // different description from the stored key, which means the stored mapping
                    // does not belong to the pad plugged in there.
                    if (lEntry.Key != Commands.GetCurrentJoyDescription(lEntry.Value.JoyID)) //disallow mismatching joysticks
                        continue;

                    var lState = Joypad.GetCurrentState(lEntry.Value.JoyID);

                    //Use all checkers but stick axis to omit random sticks being pressed
                    for (int i = 0; i < InputIndexsToCheck.Length; i++)
                    {
                        int b = lEntry.Value.Indexs[InputIndexsToCheck[i]];
                        if (b >= 0 && Joypad.IsPressed(lEntry.Value.JoyID, System.Convert.ToUInt32(b)))
                        {
                            if (TryAssignJoystickDirectly(aPlayerIndex, lEntry.Key) == false)
                                break;
                            return true;
                        }
                    }
                }
            }
            // No device had a qualifying press this frame, so the slot keeps whatever device it
            // already had.
            return false;
        }

        private void SetDownAllButtons(int aPlayerIndex)
        {
            this.Controllers[aPlayerIndex].SetDown("st", true);
            this.Controllers[aPlayerIndex].SetDown("bk", true);
            this.Controllers[aPlayerIndex].SetDown("jmp", true);
            this.Controllers[aPlayerIndex].SetDown("spc", true);
            this.Controllers[aPlayerIndex].SetDown("atk", true);
        }

        /// <summary>
        /// Returns true if any slot other than aException already holds this device key.
        /// </summary>
        private bool IsUsedDevice(string device, int aException)
        {
            for (int i = 0; i < this.PlayerDeviceType.Length; i++)
            {
                if (i != aException && device == this.PlayerDeviceType[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks ownership again before claiming. On success it refreshes the controller at once,
        /// with stealing disabled, so the slot reads its own device.
        /// </summary>
        private bool TryAssignKeyboardDirectly(int aPlayerIndex, string device)
        {
            for (int i = 0; i < this.PlayerDeviceType.Length; i++)
            {
                if (i != aPlayerIndex && this.PlayerDeviceType[i] == device)
                    return false;
            }

            this.PlayerDeviceType[aPlayerIndex] = device;
            this.ProcessControl(aPlayerIndex, Controllers[aPlayerIndex], false);
            return true;
        }

        /// <summary>
        /// Claims the joystick without an ownership check. Callers reach this only after
        /// IsUsedDevice has rejected devices that other slots own.
        /// </summary>
        private bool TryAssignJoystickDirectly(int aPlayerIndex, string device)
        {
            this.PlayerDeviceType[aPlayerIndex] = device;
            this.ProcessControl(aPlayerIndex, Controllers[aPlayerIndex], false);
            return true;
        }

        #region PLAYER SELECTION

        public int GetFirstActivePlayer()
        {
            return this.GetActivePlayer(0);
        }
        public int GetSecondActivePlayer()
        {
            return this.GetActivePlayer(1);
        }
        public int GetThirdActivePlayer()
        {
            return GetActivePlayer(2);
        }

        /// <summary>
        /// Returns the slot number of the aIndex-th active player, or -1. Traces: active {1,1,0}
        /// gives 1 for index 1; {1,0,1} and {0,1,1} both give 2; index 2 returns slot 2 whenever
        /// slot 2 is active, whatever the other slots are. Any other aIndex throws
        /// ArgumentException.
        /// </summary>
        public int GetActivePlayer(int aIndex)
        {
            if (aIndex == 0)
            {
                //Return the first active player. If there is no active player, return -1.
                if (this.ActivePlayers[0]) return 0;
                if (this.ActivePlayers[1]) return 1;
                if (this.ActivePlayers[2]) return 2;
                return -1;
            }

            if (aIndex == 1)
            {
                //Return the second active player. If there is no second active player, return -1.
                if (this.ActivePlayers[0] && this.ActivePlayers[1]) return 1;
                if (this.ActivePlayers[0] && this.ActivePlayers[2]) return 2;
                if (this.ActivePlayers[1] && this.ActivePlayers[2]) return 2;
                return -1;
            }

            if (aIndex == 2)
            {
                //Return the third player if active, otherwise return -1.
                if (this.ActivePlayers[2]) return 2;

                return -1;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Counts the active slots, from 0 to 3.
        /// </summary>
        public int GetPlayerAmount()
        {
            int lSum = 0;
            for (int i = 0; i < this.ActivePlayers.Length; ++i)
            {
                if (this.ActivePlayers[i])
                    lSum++;
            }
            return lSum;
        }

        #endregion
        #endregion
        #region PROPERTIES

        /// <summary>
        /// Creates the session on first access. The constructor itself assigns mInst, so the result
        /// of new does not need to be kept.
        /// </summary>
        public static GameSession Inst
        {
            get
            {
                if (mInst == null)
                    new GameSession();

                return mInst;
            }
        }
        public bool IsVsMode
        {
            get { return this.GameMode == GAME_MODE.VS; }
        }
        public bool IsComboChallenge
        {
            get { return this.GameMode == GAME_MODE.TRAINING; }
        }
        #endregion
        #region FUNCTIONS

        internal void ResetAssignedInput()
        {
            this.AllowStealingControllers = false;

            for (int i = 0; i < SaveData.VIRTUAL_PLAYERS; ++i)
                this.PlayerDeviceType[i] = "";
        }
        internal bool IsPressedAnyUp()
        {
            // The arrow key is checked directly, in addition to any mapped device, so menus work
            // even without a configured keyboard layout.
            return Keyboard.IsPressed(Key.Up)
                || this.IsPressedAnyButton(GameDevice.KEY_UP);
        }
        internal bool IsPressedAnyDown()
        {
            return Keyboard.IsPressed(Key.Down)
                || this.IsPressedAnyButton(GameDevice.KEY_DOWN);
        }
        internal bool IsPressedAnyLeft()
        {
            return Keyboard.IsPressed(Key.Left)
                || this.IsPressedAnyButton(GameDevice.KEY_LEFT);
        }
        internal bool IsPressedAnyRight()
        {
            return Keyboard.IsPressed(Key.Right)
                || this.IsPressedAnyButton(GameDevice.KEY_RIGHT);
        }
        internal bool IsPressedAnyCancelation()
        {
            return Keyboard.IsPressed(Key.Escape)
                || this.IsPressedAnyButton(GameDevice.KEY_BACK);
        }
        /// <summary>
        /// Start is tested before jump, and both before Enter. Because of the short-circuit, str
        /// holds the first mapped device that matched. It stays null when only Enter was pressed,
        /// and in that case LastAcceptRequest is cleared to null.
        /// </summary>
        internal bool IsPressedAnyAccept()
        {
            string str = null;
            bool pressed = false;
            pressed = this.IsPressedAnyButton(GameDevice.KEY_START, ref str)
                || this.IsPressedAnyButton(GameDevice.KEY_JUMP, ref str)
                || Keyboard.IsPressed(Key.Enter)
                ;

            if (pressed)
            {
                this.LastAcceptRequest = str;
            }

            return pressed;
        }

        /// <summary>
        /// Special counts as back in menus, in addition to Escape and the mapped back button.
        /// </summary>
        internal bool IsPressedAnyBackOnMenu()
        {
            return Keyboard.IsPressed(Key.Escape)
                || this.IsPressedAnyButton(GameDevice.KEY_BACK)
                || this.IsPressedAnyButton(GameDevice.KEY_SPECIAL)
                ;
        }
        internal bool IsPressedAnyStart()
        {
            return this.IsPressedAnyButton(GameDevice.KEY_START);
        }

        internal bool IsPressedAnyButton(int aButtonIndex)
        {
            string aStr = null;
            return this.IsPressedAnyButton(aButtonIndex, ref aStr);
        }
        /// <summary>
        /// Scans every configured device in InputData order and stops at the first one whose flag
        /// reports a fresh press. That device's key is written to str; str is left unchanged when
        /// nothing matches.
        /// </summary>
        internal bool IsPressedAnyButton(int aButtonIndex, ref string str)
        {
            foreach (var lEntry in SaveData.Inst.InputData)
            {
                bool pressed;
                bool down;
                this.GetSpecificControlFlag(lEntry.Key, aButtonIndex, out pressed, out down);
                if (pressed)
                {
                    str = lEntry.Key;
                    return true;
                }
            }
            return false;
        }

        internal bool IsDownAnyUp()
        {
            return this.IsDownAnyButton(GameDevice.KEY_UP);
        }
        internal bool IsDownAnyDown()
        {
            return this.IsDownAnyButton(GameDevice.KEY_DOWN);
        }
        internal bool IsDownAnyLeft()
        {
            return this.IsDownAnyButton(GameDevice.KEY_LEFT);
        }
        internal bool IsDownAnyRight()
        {
            return this.IsDownAnyButton(GameDevice.KEY_RIGHT);
        }
        /// <summary>
        /// Attack is accepted as back, in addition to the back button.
        /// </summary>
        internal bool IsDownAnyBack()
        {
            return this.IsDownAnyButton(GameDevice.KEY_BACK)
                || this.IsDownAnyButton(GameDevice.KEY_ATTACK);
        }
        /// <summary>
        /// Jump is accepted as start, in addition to the start button.
        /// </summary>
        internal bool IsDownAnyStart()
        {
            return this.IsDownAnyButton(GameDevice.KEY_START)
                || this.IsDownAnyButton(GameDevice.KEY_JUMP);
        }

        internal bool IsDownAnyButton(int aButtonIndex)
        {
            string aStr = null;
            return this.IsDownAnyButton(aButtonIndex, ref aStr);
        }
        /// <summary>
        /// Same scan as IsPressedAnyButton, but it tests the held flag, so a button kept down keeps
        /// returning true.
        /// </summary>
        internal bool IsDownAnyButton(int aButtonIndex, ref string str)
        {
            foreach (var lEntry in SaveData.Inst.InputData)
            {
                bool pressed;
                bool down;
                this.GetSpecificControlFlag(lEntry.Key, aButtonIndex, out pressed, out down);
                if (down)
                {
                    str = lEntry.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Computes two flags for one logical button on one device. "down" means held this frame.
        /// "pressed" means the press started this frame, and it always implies down. For joysticks,
        /// button indices 0 to 3 are read from stick axes rather than buttons.
        /// </summary>
        internal void GetSpecificControlFlag(string aDevice, int aButtonIndex, out bool pressed, out bool down)
        {
            var lData = SaveData.Inst.InputData[aDevice];
            pressed = false;
            down = false;

            if (lData.IsKeyboard)
            {
                if (Keyboard.IsPressed(lData.Indexs[aButtonIndex]))
                {
                    down = true;
                    pressed = true;
                }
                else if (Keyboard.IsDown(lData.Indexs[aButtonIndex]))
                {
                    down = true;
                }
            }
            else
            {
                var joy = lData.JoyID;
                var devName = Commands.GetCurrentJoyDescription(joy);
                // A joystick whose current description does not match the key is reported as
                // neither pressed nor down.
                if (devName != aDevice)
                    return;

                //stick mapping
                if (aButtonIndex <= 3)
                {
                    bool isH, isPositive;
                    if (aButtonIndex == (int)GameDevice.KEY_UP)
                    {
                        // PositiveVertical says whether down on this pad reads as a positive stick
                        // value, so up takes the opposite sign. The horizontal case mirrors this
                        // with left and right.
                        isH = false; isPositive = !lData.PositiveVertical;
                    }
                    else if (aButtonIndex == (int)GameDevice.KEY_DOWN)
                    {
                        isH = false; isPositive = lData.PositiveVertical;
                    }
                    else if (aButtonIndex == (int)GameDevice.KEY_LEFT)
                    {
                        isH = true; isPositive = !lData.PositiveHorizontal;
                    }
                    else
                    {
                        isH = true; isPositive = lData.PositiveHorizontal;
                    }

                    int extraSign = isPositive ? 1 : -1;
                    // Indexs[2] holds the horizontal axis and Indexs[0] the vertical axis. A value
                    // of -1 means the axis is unbound, and the direction then never counts.
                    int index = isH ? lData.Indexs[2] : lData.Indexs[0];


                    // The stick position is truncated to an int, so only a full deflection counts.
                    // For example, 0.8 becomes 0 and does not match, while 1.0 becomes 1 and
                    // matches a positive sign.
                    bool wasPressed = index != -1 ? ((int)Joypad.GetPreviousState(joy).GetStickPos(index) == extraSign) : false;
                    bool isPressed = index != -1 ? ((int)Joypad.GetCurrentState(joy).GetStickPos(index) == extraSign) : false;


                    if (isPressed)
                    {
                        // Comparing the previous frame's state with the current one turns the
                        // stick into a button. It reports "pressed" only on the frame the full
                        // deflection begins.
                        if (!wasPressed) pressed = true;
                        down = true;
                    }
                }
                else //button mapping
                {
                    // An unbound button stays false and is never handed to Joypad, because
                    // Convert.ToUInt32 would reject -1.
                    if (lData.Indexs[aButtonIndex] == -1)
                    {
                        down = false;
                        pressed = false;
                    }
                    else if (Joypad.IsPressed(joy, System.Convert.ToUInt32((lData.Indexs[aButtonIndex]))))
                    {
                        down = true;
                        pressed = true;
                    }
                    else if (Joypad.IsDown(joy, System.Convert.ToUInt32((lData.Indexs[aButtonIndex]))))
                    {
                        down = true;
                    }
                }

            }
        }
        /// <summary>
        /// Reads one device into one controller. Attack, jump and special use the held state. Start
        /// and back use only the frame-start state, so through this path they stay down for a
        /// single frame. A "single click" is a held button that the controller did not yet report
        /// as down.
        /// </summary>
        internal void ProcessSpecificControl(string aDevice, VirtualController ctrl, bool reverseX = false)
        {
            var lData = SaveData.Inst.InputData[aDevice];

            Coord2D lDir = Coord2D.Zero;
            bool wreAtk, wreJmp, wreSpc, wreStart, wreBack;
            bool singleClickAtk, singleClickJmp, singleClickSpc, singleClickStart, singleClickBack;
            if (lData.IsKeyboard)
            {
                // Opposite keys cancel out. With left and right both held, X becomes -1 + 1 = 0.
                if (Keyboard.IsDown(lData.Indexs[GameDevice.KEY_LEFT]))
                    lDir.X -= 1;
                if (Keyboard.IsDown(lData.Indexs[GameDevice.KEY_RIGHT]))
                    lDir.X += 1;
                if (Keyboard.IsDown(lData.Indexs[GameDevice.KEY_UP]))
                    lDir.Y -= 1;
                if (Keyboard.IsDown(lData.Indexs[GameDevice.KEY_DOWN]))
                    lDir.Y += 1;

                wreAtk = Keyboard.IsDown(lData.Indexs[GameDevice.KEY_ATTACK]);
                wreJmp = Keyboard.IsDown(lData.Indexs[GameDevice.KEY_JUMP]);
                wreSpc = Keyboard.IsDown(lData.Indexs[GameDevice.KEY_SPECIAL]);
                wreStart = Keyboard.IsPressed(lData.Indexs[GameDevice.KEY_START]);
                wreBack = Keyboard.IsPressed(lData.Indexs[GameDevice.KEY_BACK]);

                //simple clicks
                singleClickAtk = wreAtk && !ctrl.IsDown("atk");
                singleClickJmp = wreJmp && !ctrl.IsDown("jmp");
                singleClickSpc = wreSpc && !ctrl.IsDown("spc");
                singleClickStart = wreStart && !ctrl.IsDown("st");
                singleClickBack = wreBack && !ctrl.IsDown("bk");
            }
            else
            {
                var joy = lData.JoyID;
                var devName = Commands.GetCurrentJoyDescription(joy);
                // When the pad at this JoyID has changed, every button reads as released and the
                // direction stays zero, so the controller is cleared rather than left holding
                // stale input.
                if (devName != aDevice)
                {
                    //ignore this player
                    wreAtk = false;
                    wreJmp = false;
                    wreSpc = false;
                    wreStart = false;
                    wreBack = false;

                    //simple clicks
                    singleClickAtk = false;
                    singleClickJmp = false;
                    singleClickSpc = false;
                    singleClickStart = false;
                    singleClickBack = false;
                }
                else
                {
                    // The analog position is used only when both axes are bound. Otherwise the
                    // direction stays zero. Each axis is flipped when the pad reports that
                    // direction as negative.
                    if (lData.Indexs[2] != -1 && lData.Indexs[0] != -1)
                    {
                        var pos = Joypad.GetPos(joy, lData.Indexs[2], lData.Indexs[0]).ToCoord2D();
                        lDir = pos;

                        if (lData.PositiveHorizontal == false)
                            lDir.X = -lDir.X;
                        if (lData.PositiveVertical == false)
                            lDir.Y = -lDir.Y;
                    }



                    wreAtk = lData.Indexs[GameDevice.KEY_ATTACK] != -1 && Joypad.IsDown(joy, System.Convert.ToUInt32(lData.Indexs[GameDevice.KEY_ATTACK]));
                    wreJmp = lData.Indexs[GameDevice.KEY_JUMP] != -1 && Joypad.IsDown(joy, System.Convert.ToUInt32(lData.Indexs[GameDevice.KEY_JUMP]));
                    wreSpc = lData.Indexs[GameDevice.KEY_SPECIAL] != -1 && Joypad.IsDown(joy, System.Convert.ToUInt32(lData.Indexs[GameDevice.KEY_SPECIAL]));
                    wreStart = lData.Indexs[GameDevice.KEY_START] != -1 && Joypad.IsPressed(joy, System.Convert.ToUInt32(lData.Indexs[GameDevice.KEY_START]));
                    wreBack = lData.Indexs[GameDevice.KEY_BACK] != -1 && Joypad.IsPressed(joy, System.Convert.ToUInt32(lData.Indexs[GameDevice.KEY_BACK]));

                    //simple clicks
                    singleClickAtk = wreAtk && !ctrl.IsDown("atk");
                    singleClickJmp = wreJmp && !ctrl.IsDown("jmp");
                    singleClickSpc = wreSpc && !ctrl.IsDown("spc");
                    singleClickStart = wreStart && !ctrl.IsDown("st");
                    singleClickBack = wreBack && !ctrl.IsDown("bk");
                }
            }



            // Mirrors the horizontal direction. ProcessControl uses this for the mirrored second
            // player.
            if (reverseX)
                lDir.X = -lDir.X;

            ctrl.SetDir("dpad", lDir.X, lDir.Y);

            // A held button is passed to SetPressed along with whether this frame is its first. A
            // button that is not held is explicitly released.
            if (wreAtk)
                ctrl.SetPressed("atk", singleClickAtk);
            else
                ctrl.SetDown("atk", false);

            if (wreJmp)
                ctrl.SetPressed("jmp", singleClickJmp);
            else
                ctrl.SetDown("jmp", false);

            if (wreSpc)
                ctrl.SetPressed("spc", singleClickSpc);
            else
                ctrl.SetDown("spc", false);

            if (wreBack)
                ctrl.SetPressed("bk", singleClickBack);
            else
                ctrl.SetDown("bk", false);

            if (wreStart)
                ctrl.SetPressed("st", singleClickStart);
            else
                ctrl.SetDown("st", false);


        }

        /// <summary>
        /// Chooses where a slot's input comes from. Slot 0 reads all devices merged when stealing
        /// is allowed and permitted, and every slot does so in solitaire mode. Otherwise the slot
        /// reads its own device. A slot with no device returns early, and its controller keeps its
        /// previous state.
        /// </summary>
        internal void ProcessControl(int p, VirtualController ctrl, bool permittStealing = true)
        {
            var lDeviceType = SaveData.Inst.InputData;
            if ((permittStealing && this.AllowStealingControllers && p == 0) || this.SolitaireMode)
            {
                this.ProcessGlobalControl(ctrl);
                return;
            }

            string device = this.PlayerDeviceType[p];
            if (device == "")
                return;
            if (p == 1)
            {
                // With the global "mirror_test_control" set, slot 1 is driven by slot 0's device
                // with X reversed instead of by its own device.
                if (Globals.GetGlobalBool("mirror_test_control", false))
                {
                    device = this.PlayerDeviceType[0];
                    ProcessSpecificControl(device, ctrl, true);
                    return;
                }
            }
            ProcessSpecificControl(device, ctrl);
            return;
        }

        /// <summary>
        /// Merges every configured device. Directions cancel the same way as in
        /// ProcessSpecificControl. Start and back use the frame-start flag, so they are down for
        /// one frame per press.
        /// </summary>
        private void ProcessGlobalControl(VirtualController ctrl)
        {
            //dpad (AXIS)
            int lDirX = 0;
            int lDirY = 0;
            if (this.IsDownAnyLeft())
                lDirX--;
            if (this.IsDownAnyRight())
                lDirX++;
            if (this.IsDownAnyUp())
                lDirY--;
            if (this.IsDownAnyDown())
                lDirY++;




            ctrl.SetDir("dpad", lDirX, lDirY);

            bool wreAtk = this.IsDownAnyButton(GameDevice.KEY_ATTACK);
            bool wreJmp = this.IsDownAnyButton(GameDevice.KEY_JUMP);
            bool wreSpc = this.IsDownAnyButton(GameDevice.KEY_SPECIAL);


            bool singleClickBack = this.IsPressedAnyButton(GameDevice.KEY_BACK);
            bool singleClickStart = this.IsPressedAnyButton(GameDevice.KEY_START);

            ctrl.SetDown("atk", wreAtk);
            ctrl.SetDown("jmp", wreJmp);
            ctrl.SetDown("spc", wreSpc);
            ctrl.SetDown("st", singleClickStart);
            ctrl.SetDown("bk", singleClickBack);
        }

        private void ClearAssignedDevice(int p)
        {
            this.PlayerDeviceType[p] = "";
        }
        /// <summary>
        /// Meant to run once per frame. Every slot is refreshed, with stealing permitted.
        /// </summary>
        internal void UpdateControllers()
        {
            for (int i = 0; i < this.Controllers.Length; i++)
            {
                this.ProcessControl(i, this.Controllers[i]);
            }
        }
        /// <summary>
        /// Ignores the stick and the action buttons on every controller, but leaves start and back
        /// active, unlike ClearAllButtons.
        /// </summary>
        internal void ClearActionButtons()
        {
            foreach (var ctrl in this.Controllers)
            {
                ctrl.IgnoreDir("dpad");
                ctrl.IgnoreDown("atk");
                ctrl.IgnoreDown("jmp");
                ctrl.IgnoreDown("spc");
            }
        }
        internal void ClearAllButtons()
        {
            foreach (var ctrl in this.Controllers)
            {
                ctrl.IgnoreDir("dpad");
                ctrl.IgnoreDown("atk");
                ctrl.IgnoreDown("jmp");
                ctrl.IgnoreDown("spc");
                ctrl.IgnoreDown("st");
                ctrl.IgnoreDown("bk");
            }
        }

        internal GAME_MODE GameMode
        {
            get { return this.mGameMode; }
        }

        /// <summary>
        /// Starts a new mode: it clears round, checkpoint, credits and both event lists. Order
        /// matters. CreditsUsed is zeroed before ResetScore, so scores start at 0. In the non-story
        /// branch the -1 threshold is written after ResetScore has set 50000, which disables
        /// extends. WinCount is reset only in story mode.
        /// </summary>
        internal void SetGameMode(GAME_MODE mode)
        {
            this.mGameMode = mode;

            this.Round = 0;
            this.mCheckpointRound = 0;
            this.CreditsUsed = 0;
            this.mStoryEvents.Clear();
            this.mTempStoryEvents.Clear();
            this.CheckpointStage = null;

            if (mode == GAME_MODE.STORY)
            {
                for (int i = 0; i < SaveData.VIRTUAL_PLAYERS; ++i)
                {
                    GameSession.Inst.ResetValuesForPlayer(i);
                    GameSession.Inst.Lives[i] = Commands.GetDefaultLives();
                    GameSession.Inst.ResetScore(i);
                    GameSession.Inst.WinCount[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < SaveData.VIRTUAL_PLAYERS; ++i)
                {
                    GameSession.Inst.ResetValuesForPlayer(i);
                    GameSession.Inst.Lives[i] = 0;
                    GameSession.Inst.ResetScore(i);
                    this.NextLifeScoreNeeded[i] = -1;
                }
            }
        }

        /// <summary>
        /// Does nothing when the checkpoint already points at the current stage, so the same stage
        /// cannot be committed twice. Otherwise it records the stage and round and moves pending
        /// events into the committed list without duplicates.
        /// </summary>
        internal void CheckPointNow()
        {
            if (this.CheckpointStage == Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, ""))
                return;
            this.CheckpointStage = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
            this.mCheckpointRound = this.Round;
            foreach (var lEvent in this.mTempStoryEvents)
            {
                if (!this.mStoryEvents.Contains(lEvent))
                    this.mStoryEvents.Add(lEvent);
            }
            this.mTempStoryEvents.Clear();
        }

        /// <summary>
        /// An event counts as happened whether it is committed or still pending.
        /// </summary>
        internal bool IsStoryEventHappened(Constants.STORY_EVENT aEvent)
        {
            return this.mStoryEvents.Contains(aEvent) || this.mTempStoryEvents.Contains(aEvent);
        }
        /// <summary>
        /// Both getters hand out the live lists. A caller that modifies one of them while it is
        /// being iterated would break the iteration.
        /// </summary>
        internal IEnumerable<Constants.STORY_EVENT> GetStoryEventsCollection()
        {
            return this.mStoryEvents;
        }
        internal IEnumerable<Constants.STORY_EVENT> GetTempStoryEventsCollection()
        {
            return this.mTempStoryEvents;
        }
        /// <summary>
        /// Events raised after game over are ignored. Duplicates within the pending list are also
        /// ignored; an event already committed may still be added as pending.
        /// </summary>
        internal void ActivateStoryEvent(Constants.STORY_EVENT aEvent)
        {
            if (StagePlayer.Inst.GameOver)
                return;

            if (!Program.TESTING_VERSION)
                Console.WriteLine("MARK STORY EVENT: " + aEvent);

            if (this.mTempStoryEvents.Contains(aEvent))
                return;
            this.mTempStoryEvents.Add(aEvent);
        }

        /// <summary>
        /// Resets only health and weapon. Stats, lives and score are left to their own reset paths.
        /// </summary>
        internal void ResetValuesForPlayer(int i)
        {
            this.LifeValue[i] = 1;
            this.CurrentWeapon[i] = "";
            this.CurrentWeaponUses[i] = 0;
        }

        internal void PutPlayerValues(GameCharacter pl, int i)
        {
            // Health ratio, for example 30 of 120 gives 0.25. The default of 1 for max life avoids
            // dividing by zero when the value is missing.
            float lLife = pl.GetNum("_life", 0) / pl.GetNum("_max_life", 1);
            this.LifeValue[i] = lLife;

            // With no weapon bound, the slot's stored weapon is cleared so that a stale one is not
            // carried into the next stage.
            var lWeap = pl.GetBindingCharacter("Weapon");
            if (lWeap != null)
            {
                this.CurrentWeapon[i] = lWeap.CurrentDescriptor.Name;
                this.CurrentWeaponUses[i] = (int)lWeap.GetNum("w_uses", 0);
            }
            else
            {
                this.CurrentWeapon[i] = "";
                this.CurrentWeaponUses[i] = 0;
            }
        }

        /// <summary>
        /// Discards events raised since the last checkpoint, for example after a retry, so that
        /// they can be raised again.
        /// </summary>
        internal void ClearTempStoryEvents()
        {
            if (!Program.TESTING_VERSION)
            {
                foreach (var lEvent in this.mTempStoryEvents)
                    Console.WriteLine("REVERTED STORY EVENT: " + lEvent);
            }
            this.mTempStoryEvents.Clear();
        }


        /// <summary>
        /// Obtiene un Tupla de lista con el tiempo por etapa (unicamente para speedrun)
        /// </summary>
        public List<Tuple<string, float>> CurrentTimesByStage
        {
            get { return this.mCurrentTimesByStage; }
        }

        public List<int> SpeedrunPerformanceReport
        {
            get { return this.mSpeedRunPerformanceReport; }
        }

        /// <summary>
        /// Obtiene el actual tiempo de jugador (unicamente para speedrun)
        /// </summary>
        public float CurrentPlayTime
        {
            get { return this.mPlayTime; }
        }
        public string CurrentStageKey
        {
            get { return this.mPlayTimeLastStageKey; }
        }
        public string CurrentStageDisplayName
        {
            get { return this.mCurrentStageDisplayName; }

        }

        /// <summary>
        /// Obtienen los nombres de las etapas en Speedrun
        /// </summary>
        public List<string> SpeedrunNames
        {
            get { return this.mSpeedrunNames; }
        }
        /// <summary>
        /// Starts a fresh speedrun. The timer returns to zero, the first split key is the current
        /// stage under the team, difficulty and speed prefix, and new lists are created.
        /// UpdateGameValues records splits only once these lists exist.
        /// </summary>
        internal void ResetGameValues()
        {
            this.mSpeedrunStop = false;
            this.mPlayTime = 0f;
            // Set to 1 so that the first split is recorded when Round first goes above 1.
            this.mPlayTimeLastStage = 1;
            this.mPlayTimeLastStageKey = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
            this.mCurrentStageDisplayName = Assets.TEXT_MANAGER.GetText(this.mPlayTimeLastStageKey + "-short_name").ToUpperInvariant();
            this.mTimeDataKey = this.GetCurrentTimeDataPrefixKey() + ":" + this.mPlayTimeLastStageKey;
            Console.WriteLine(this.mTimeDataKey);
            this.mCurrentTimesByStage = new List<Tuple<string, float>>();
            this.mSpeedRunPerformanceReport = new List<int>();
            this.mSpeedrunNames = new List<string>();
            Console.WriteLine("RESET GAME VALUES");
        }

        /// <summary>
        /// Builds the team, difficulty and speed part of the time key. Characters are listed in
        /// SELECTABLE_CHARACTERS order rather than player order. For example, if slots hold "y" and
        /// "x" and x is listed first, the marks read "X&amp;Y", so the same team shares one key.
        /// "&amp;" is added between names until the player count is reached.
        /// </summary>
        private string GetCurrentTimeDataPrefixKey()
        {
            int lPlayerAmount = this.GetPlayerAmount();
            string lMarks = "";
            int lCurPlayerIndex = 0;

            for (int i = 0; i < Constants.SELECTABLE_CHARACTERS.Length; ++i)
            {
                var lChrSpec = Constants.SELECTABLE_CHARACTERS[i].ToString().ToLowerInvariant();

                for (int j = 0; j < lPlayerAmount; ++j)
                {
                    // Only the first lPlayerAmount slots of PlayerTypes are examined.
                    var lChrName = this.PlayerTypes[j];
                    if (lChrName != lChrSpec)
                        continue;
                    lMarks += lChrSpec.ToUpperInvariant();
                    lCurPlayerIndex++;
                    if (lCurPlayerIndex < lPlayerAmount)
                        lMarks += "&";
                }
            }

            return lMarks + "|" + SaveData.Inst.CurrentDifficulty + "|" + SaveData.Inst.CurrentSpeed;
        }


        /// <summary>
        /// Speedrun timing, story mode only. Time runs while the stage is in PLAY and not passive,
        /// scaled by game speed. For example, a delta of 0.02 at speed 1.25 adds 0.016. A split is
        /// written whenever Round passes the last recorded round, and one final split is forced
        /// when the ending begins.
        /// </summary>
        internal void UpdateGameValues(float aDelta)
        {
            if (this.GameMode != GAME_MODE.STORY)
                return;

            bool lForceTransition = false;
            if (!StagePlayer.Inst.PassiveMode && StagePlayer.Inst.State == StagePlayer.STATE.PLAY)
                this.mPlayTime += aDelta / SaveData.Inst.RealSpeedValue;
            else if (StagePlayer.Inst.MustShowEnding && !this.mSpeedrunStop)
            {
                lForceTransition = true;
                this.mSpeedrunStop = true;
            }


            // mPlayTime is never reset between stages, so each stored split is the cumulative time
            // up to that point.
            if (this.mPlayTimeLastStage < this.Round || lForceTransition)
            {
                this.mPlayTimeLastStage = this.Round;
                if (this.mCurrentTimesByStage != null)
                {
                    this.mCurrentTimesByStage.Add(new Tuple<string, float>(this.mPlayTimeLastStageKey, this.mPlayTime));

                    // The forced final split points the key at "FINISHED" and names the entry with
                    // the "TOTAL_TIME" text instead of a stage name.
                    if (lForceTransition)
                        this.mPlayTimeLastStageKey = "FINISHED";
                    else
                        this.mPlayTimeLastStageKey = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");

                    this.mSpeedrunNames.Add(this.mCurrentStageDisplayName);
                    if (lForceTransition)
                        this.mCurrentStageDisplayName = Assets.TEXT_MANAGER.GetText("TOTAL_TIME").ToUpperInvariant();
                    else
                        this.mCurrentStageDisplayName = Assets.TEXT_MANAGER.GetText(this.mPlayTimeLastStageKey + "-short_name").ToUpperInvariant();

                    this.mTimeDataKey = this.mTimeDataKey + "->" + this.mPlayTimeLastStageKey;
                    Console.WriteLine("CURRENT SPEEDRUN DATA KEY = \"" + this.mTimeDataKey + "\"");
                    // The previous best is read before SetBestTime runs, so that the report
                    // compares against the old value.
                    float lPrevBestTime = SaveData.Inst.GetBestTime(this.mTimeDataKey);
                    SaveData.Inst.SetBestTime(this.mTimeDataKey, this.mPlayTime);

                    // The report holds the difference from the previous best, truncated to whole
                    // units. For example, 95.7 against a best of 90.2 gives 5. A negative stored
                    // best means no previous time, and 0 is recorded.
                    if (lPrevBestTime >= 0.0f)
                        this.mSpeedRunPerformanceReport.Add((int)(this.mPlayTime - lPrevBestTime));
                    else
                        this.mSpeedRunPerformanceReport.Add(0);
                }
                else
                {
                    // The list is null when ResetGameValues has not been called for this run, and
                    // the split is then dropped.
                    Console.WriteLine("WARNING: CAN'T REGISTER TIME... ARE YOU USING THE EDITOR?");
                }
            }
        }


        #endregion
    }
}
