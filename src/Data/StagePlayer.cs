/*
 * Plays one stage from its StageData: Start resets every field, asks CommonData for the stage's
 * Listener, spawns the active players at their start spots and sorts the sectors in the scroll
 * direction. Each frame the container calls PreUpdate, which advances skip requests, gadgets,
 * sector waves, cutscenes, talks and the listener, and then PostUpdate, which respawns or retires
 * players, prunes attack licences, fires warps, runs the stage timer, checks the stage end and
 * then moves the camera and the HUD. Draw paints the result in layers. The static Inst lets
 * listeners, gadgets and cutscenes reach the running stage, and the camera clamp follows the
 * current or next sector, so the screen cannot scroll past a sector until its waves are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Input;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Plays a StageData: spawns the players, plays its sectors and waves, runs the cutscenes, moves the camera and draws the HUD.
    /// </summary>
    class StagePlayer
    {
        #region Nested Types
        /// <summary>
        /// The stage starts in PLAY; MakeWin moves it to WIN and SetLose to LOSE. Sector waves, the
        /// timer, the stage-end check and warps only run while it is PLAY.
        /// </summary>
        public enum STATE { PLAY, WIN, LOSE }

        /// <summary>
        /// The script of a stage (chosen by CommonData.GetCurrentStagePlayerListener).
        /// </summary>
        public abstract class Listener
        {
            /// <summary>
            /// Called from Start after ResetValues has restored every default but before GameField
            /// is initialized and before any player is spawned.
            /// </summary>
            public virtual void PreInitialization()
            {
            }

            /// <summary>
            /// Called at the end of Start, once the players exist and the camera was placed; Start
            /// applies the camera again right after, so camera settings changed here show on the
            /// first frame.
            /// </summary>
            public virtual void Initialize()
            {
            }

            /// <summary>
            /// Called last in PreUpdate each frame, after sectors, cutscenes and talks have
            /// advanced.
            /// </summary>
            public virtual void Update(float aDelta)
            {
            }

            /// <summary>
            /// Reached through StagePlayer.PerformEvent; what an index means is up to each
            /// listener, and the base does nothing.
            /// </summary>
            public virtual void PerformEvent(int aIndex)
            {
            }

            public virtual string GetEventName(int aIndex)
            {
                // A label only; StagePlayer.GetEventName falls back to the bare number while no
                // listener is set. E.g. index 3 gives "EVENT 3".
                return "EVENT " + aIndex;
            }

            public virtual string GetCustomSpotName(int aId)
            {
                // Label for a custom spot id, e.g. id 2 gives "SPOT 2";
                // StagePlayer.GetCustomSpotName uses the bare id when no listener is set.
                return "SPOT " + aId;
            }

            /// <summary>
            /// The first character tells the way of the warp: '&lt;', '&gt;' or '^'.
            /// </summary>
            public virtual string GetWarpName(int aIndex)
            {
                // DrawWarps reads the first character of this name to pick the arrow drawn over
                // the warp, so the default '^' prefix draws an upward arrow.
                return "^WARP " + aIndex;
            }

            /// <summary>
            /// By default a warp takes the player to the custom spot whose id is the warp destination.
            /// </summary>
            public virtual void PerformWarp(int aIndex, GameCharacter p)
            {
                // Called by UpdateWarps once when a living player first steps into an enabled warp
                // during play; it reads the stage through the static Inst, so it needs a running
                // StagePlayer.
                StageData.CustomSpot lSpot = StagePlayer.Inst.GetFirstCustomSpot(aIndex);
                // With no custom spot of that id the warp does nothing and the player stays where
                // he is.
                if (lSpot == null)
                {
                    return;
                }
                // The Y passed is the floor height found at the spot's X and Z less the spot's
                // Altitude.
                p.WarpTo(lSpot.X, GameField.Inst.GetFloorAtWithoutWalls(lSpot.X, lSpot.Z, true) - lSpot.Altitude, lSpot.Z);
            }

            /// <summary>
            /// Drawn by StagePlayer.Draw right after the game surface and before warps, talk
            /// balloons, cutscene bars and the HUD, so anything drawn here lies under all of them.
            /// </summary>
            public virtual void CustomDraw(Painter g)
            {
            }

            /// <summary>
            /// StagePlayer.DrawCustomSample passes the instance's IntParam as id and its byte Alpha
            /// converted to a float with MathBasics.GetValueFromByte.
            /// </summary>
            public virtual void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a, CollageBackground.ObjectInstance aInstance)
            {
            }

            public virtual bool GetAnswer(object aQuestion)
            {
                // Open question hook; the base answers false to every question, and
                // StagePlayer.GetAnswer calls it without checking for a listener.
                return false;
            }

            public virtual float GetNum(object aRequest)
            {
                // The base gives 0 for every request; StagePlayer.GetNum calls it without checking
                // for a listener.
                return 0f;
            }
        }

        /// <summary>
        /// A piece of HUD or logic that lives on the stage until it is done.
        /// </summary>
        public abstract class Gadget
        {
            /// <summary>
            /// Grows only in the base Update, so an override that skips base.Update keeps it at
            /// zero.
            /// </summary>
            public float LifeTime { get; protected set; }
            /// <summary>
            /// PostUpdate removes the gadget from the list as soon as this is true after its
            /// Update.
            /// </summary>
            public bool Done { get; protected set; }
            /// <summary>
            /// TopMost gadgets are painted after the fade rectangle, so they stay visible over a
            /// black screen; the others are painted under it.
            /// </summary>
            public bool TopMost { get; protected set; }

            /// <summary>
            /// Called by AddGadjet right after the gadget has joined the list, so it may already
            /// look itself up there.
            /// </summary>
            public virtual void OnAdded()
            {
            }

            /// <summary>
            /// Runs in StagePlayer.PreUpdate before sectors and cutscenes advance; Update runs
            /// later, in PostUpdate, before the camera and the HUD.
            /// </summary>
            public virtual void PreUpdate(float aDelta)
            {
            }

            public virtual void Update(float aDelta)
            {
                LifeTime += aDelta;
            }

            public virtual void Paint(Painter g)
            {
            }

            /// <summary>
            /// AddComboLog forwards every logged hit to all gadgets in the list.
            /// </summary>
            public virtual void OnComboLog(GameCharacter ch, string aHitName, bool aSingleAction)
            {
            }

            /// <summary>
            /// ResetComboLog forwards the reset to every gadget in the list.
            /// </summary>
            public virtual void OnResetComboLog()
            {
            }
        }

        /// <summary>
        /// A trigger box centred on X,Z: UpdateWarps tests |player.X - X| &lt;= SizeX and |player.Z
        /// - Z| &lt;= SizeZ, so X = 100 with SizeX = 10 covers 90 to 110.
        /// </summary>
        private class Warp
        {
            public int X;
            public int Z;
            /// <summary>
            /// Handed to the listener's PerformWarp and used by WarpEnable and WarpDisable to
            /// switch every warp that shares it.
            /// </summary>
            public int Destination;
            public int SizeX;
            public int SizeZ;
            public bool Enabled;
        }

        /// <summary>
        /// An entry of a started wave waiting its turn; only the head of the queue counts its Wait
        /// down, so each wait runs after the previous entry was released.
        /// </summary>
        private class PendingEntry
        {
            public StageData.ObjectEntry Entry;
            public StageData.Sector Sector;
            /// <summary>
            /// Seconds, taken from the entry's WaitFrames / 60, e.g. 30 frames give 0.5.
            /// </summary>
            public float Wait;
        }

        /// <summary>
        /// Only the first balloon in mTalks is shown and timed; the others wait in order, so Time
        /// counts seconds since the balloon reached the head.
        /// </summary>
        private class TalkBalloon
        {
            public GameCharacter Speaker;
            public string Name;
            public string Text;
            public int OffsetX;
            public int OffsetY;
            public int Direction;
            public float Time;
        }

        /// <summary>
        /// Time grows each HUD update; the text rises and fades, and is dropped once Time passes
        /// NOTIFICATION_TIME.
        /// </summary>
        private class Notification
        {
            public int PlayerIndex;
            public string Text;
            public Color Color;
            public float Time;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Size of every per-player array; slot i here matches index i in the GameSession arrays
        /// (lives, controllers, scores).
        /// </summary>
        private const int MAX_PLAYERS = 3;
        /// <summary>
        /// The camera position is the screen's centre, so its left edge is CurrentCameraPos less
        /// this; it stays half of SCREEN_WIDTH.
        /// </summary>
        private const int HALF_SCREEN_WIDTH = 177;
        private const int SCREEN_WIDTH = 354;
        private const int SCREEN_HEIGHT = 200;
        /// <summary>
        /// Screen height the players' average floor is brought to: GetCameraYTarget subtracts it
        /// from the average floor height.
        /// </summary>
        private const int FLOOR_REFERENCE = 128;
        /// <summary>
        /// World units per second the camera moves toward its horizontal target; the vertical
        /// follow uses half of it.
        /// </summary>
        private const float CAMERA_SPEED = 240f;
        /// <summary>
        /// Seconds a combo stays open after a hit; when it runs out UpdatePlayers sets the count
        /// back to zero.
        /// </summary>
        private const float COMBO_TIME = 1.5f;
        private const float RESPAWN_INVENCIBLE_TIME = 2f;
        private const float FADE_SPEED = 2f;
        private const float FADE_SLOW_SPEED = 0.5f;
        private const float NOTIFICATION_TIME = 2f;
        /// <summary>
        /// A button press closes a balloon only after it was shown this long, so one press cannot
        /// close several balloons in a row.
        /// </summary>
        private const float TEXT_MIN_TIME = 0.25f;
        /// <summary>
        /// Used when the "stage_timer_minutes" global is not set, both at the start and when the
        /// timer refills after a time over.
        /// </summary>
        private const float DEFAULT_TIMER_MINUTES = 3f;
        #endregion

        #region Fields
        /// <summary>
        /// Null until Start; the three name getters and DrawCustomSample check for that, the other
        /// pass-throughs and the update and draw calls do not.
        /// </summary>
        private Listener mListener;

        /// <summary>
        /// A null slot is either a player who never joined, one who is out of lives, or one between
        /// death and respawn; mPlayerOut tells which slots have no more play.
        /// </summary>
        private readonly GameCharacter[] mPlayers = new GameCharacter[MAX_PLAYERS];
        private readonly bool[] mPlayerOut = new bool[MAX_PLAYERS];
        /// <summary>
        /// Whether each player stood inside a warp the previous frame, so a warp fires on entering
        /// it, not every frame the player stands there.
        /// </summary>
        private readonly bool[] mInsideWarp = new bool[MAX_PLAYERS];
        private readonly int[] mCombo = new int[MAX_PLAYERS];
        private readonly float[] mComboTime = new float[MAX_PLAYERS];
        private readonly EnergyBar[] mLifeBars = new EnergyBar[MAX_PLAYERS];
        private readonly EnergyBar[] mEnemyBars = new EnergyBar[MAX_PLAYERS];
        /// <summary>
        /// The enemy-bar data last pushed for each player, so the bar is set again only when the
        /// target or its life changes.
        /// </summary>
        private readonly EnergyBar.UpdateData[] mLastEnemyData = new EnergyBar.UpdateData[MAX_PLAYERS];
        /// <summary>
        /// -1 means no previous value, so the first HUD update uses the current life as PrevLife
        /// and the bar does not animate a drop from zero.
        /// </summary>
        private readonly int[] mLastLife = new int[MAX_PLAYERS];
        private readonly Color[] mHudBlinkColor = new Color[MAX_PLAYERS];
        private readonly float[] mHudBlinkTime = new float[MAX_PLAYERS];
        private readonly float[] mHudBlinkFrequency = new float[MAX_PLAYERS];

        /// <summary>
        /// Sectors sorted by position and reversed on leftward stages, so list order is the order
        /// in which the camera reaches them.
        /// </summary>
        private readonly List<StageData.Sector> mSectorOrder = new List<StageData.Sector>();
        /// <summary>
        /// Index of the next sector not yet entered; mCurrentSector is the one whose waves are
        /// playing, and is null between sectors.
        /// </summary>
        private int mNextSectorIndex;
        private StageData.Sector mCurrentSector;
        private int mWaveIndex;
        private bool mWaveStarted;
        /// <summary>
        /// Queue of entries of the started wave still to be released; mActiveEntries holds the
        /// released entry cutscenes that count toward the wave's active limit until they end.
        /// </summary>
        private readonly List<PendingEntry> mPendingEntries = new List<PendingEntry>();
        private readonly List<Cutscene> mActiveEntries = new List<Cutscene>();
        /// <summary>
        /// While set, UpdateSectors neither starts new waves nor releases queued entries, though a
        /// sector can still be entered.
        /// </summary>
        private bool mEntriesLocked;

        private readonly List<Cutscene> mActiveCutscenes = new List<Cutscene>();
        private readonly List<Gadget> mGadgets = new List<Gadget>();
        private readonly List<Warp> mWarps = new List<Warp>();
        private readonly List<GameCharacter> mBosses = new List<GameCharacter>();
        /// <summary>
        /// Characters holding an attack licence; its size against GetAttackLicenceLimit gives
        /// FreeAttackLicences.
        /// </summary>
        private readonly List<GameCharacter> mLicencedAttackers = new List<GameCharacter>();
        /// <summary>
        /// Keyed by character id, so a character asking again gets the same end spot; spots are
        /// handed out in order 0, 1, 2.
        /// </summary>
        private readonly Dictionary<uint, StageData.SceneSpot> mEndSpotsTaken = new Dictionary<uint, StageData.SceneSpot>();
        private readonly List<TalkBalloon> mTalks = new List<TalkBalloon>();
        private readonly List<Notification> mNotifications = new List<Notification>();

        /// <summary>
        /// Vertical camera offset before the alignment offset and rail altitude are added; it
        /// follows the players' floors at half camera speed.
        /// </summary>
        private float mCameraY;
        /// <summary>
        /// mScrollLocked freezes the horizontal camera; mBoundsLocked clamps it to the range stored
        /// by BoundsLock.
        /// </summary>
        private bool mScrollLocked;
        private bool mBoundsLocked;
        private float mBoundsMin;
        private float mBoundsMax;
        /// <summary>
        /// When set the camera follows the player furthest ahead instead of the players' average.
        /// </summary>
        private bool mScrollLead;
        /// <summary>
        /// Makes the next UpdateCamera jump straight to its targets; it is cleared again after that
        /// one update.
        /// </summary>
        private bool mScrollSuddenly;
        private bool mFreeCamera;
        /// <summary>
        /// Cleared at the end of each PostUpdate, so FocusOnCharacter must be called every frame to
        /// keep the camera on one character.
        /// </summary>
        private GameCharacter mFocusCharacter;

        /// <summary>
        /// 0 shows the game, 1 covers it with black; PostUpdate moves it toward mFadeTarget at
        /// mFadeSpeed per second, so FADE_SPEED takes half a second for a full fade.
        /// </summary>
        private float mFadeValue;
        private float mFadeTarget;
        private float mFadeSpeed;
        private float mCutsceneBarsValue;
        private bool mKeepHud;
        /// <summary>
        /// Seconds the GO arrow has been shown; reset to 0 whenever scrolling on is not possible.
        /// </summary>
        private float mGoArrowTime;

        private bool mPassiveMode;
        /// <summary>
        /// Set when a human player presses start in passive mode; cleared by CutSkip or by turning
        /// passive mode off.
        /// </summary>
        private bool mSkipRequested;
        private bool mDebugSkipping;

        /// <summary>
        /// Seconds left on the stage clock; counts down only in play outside passive and
        /// how-to-play modes.
        /// </summary>
        private float mTimer;
        /// <summary>
        /// Stage name GoToStage uses when it is given an empty one.
        /// </summary>
        private string mFinalDestination;
        #endregion

        #region Properties
        /// <summary>
        /// Set by the constructor, so the instance created last is the one every static lookup
        /// reaches.
        /// </summary>
        public static StagePlayer Inst { get; private set; }

        public StageData Data { get; private set; }
        public GameCharacterManager Manager { get; private set; }
        public STATE State { get; private set; }
        public float StateTime { get; private set; }
        public float Time { get; private set; }
        public float SpeedScale { get; set; }

        public int Direction { get; private set; }
        public int LeftWall { get; set; }
        public int RightWall { get; set; }

        public float CurrentCameraPos { get; private set; }
        public int CurrentCameraPosRounded
        {
            // The camera centre on whole units, used for the camera's left edge, the rail altitude
            // and the respawn position.
            get { return MathBasics.Round(CurrentCameraPos); }
        }
        public int MinCameraY { get; set; }
        public int MaxCameraY { get; set; }
        /// <summary>
        /// Added to the camera's Y in ApplyCamera on top of the followed floor height and the rail
        /// altitude.
        /// </summary>
        public int CameraVerticalAligmentOffset { get; set; }
        /// <summary>
        /// When set, PostUpdate zeroes GameField's camera offsets every frame, before the camera is
        /// updated.
        /// </summary>
        public bool AutoResetCameraOffset { get; set; }
        public bool MustCareAboutFalls { get; set; }

        /// <summary>
        /// While true the HUD slides away, cutscene bars show, and the timer, the stage-end check
        /// and warps stand still; ResetValues starts a stage with it on.
        /// </summary>
        public bool PassiveMode
        {
            get { return mPassiveMode; }
            set
            {
                mPassiveMode = value;
                if (!value)
                {
                    // Leaving passive mode drops any pending skip, so a start press cannot carry
                    // over into the next passive stretch.
                    mSkipRequested = false;
                }
            }
        }
        public bool AllowDamageOnPassiveMode { get; set; }
        public bool AllowHitsOnPassiveMode { get; set; }

        public bool AllowSkipping { get; set; }
        /// <summary>
        /// A count rather than a flag: any value above zero blocks skipping, whatever AllowSkipping
        /// says.
        /// </summary>
        public int DontSkipRequestCount { get; set; }
        public bool DisabledSkipControls { get; set; }
        public bool DisabledPlayerControls { get; set; }
        public bool DisableGamePaused { get; set; }
        /// <summary>
        /// When false, GoToStage and EndGame do not leave the stage; EndGame still marks
        /// MustShowEnding.
        /// </summary>
        public bool AllowChangeStates { get; set; }

        public bool FinalScene { get; set; }
        public bool GameOver { get; set; }
        public bool MustShowEnding { get; private set; }

        public bool UseDefaultHud { get; set; }
        public bool UseCutsceneBars { get; set; }
        public bool VisibleTitleThumbnail { get; set; }
        public bool VisibleSpeedrunData { get; set; }
        public float HudEnterValue { get; private set; }
        public bool HowToPlayMode { get; set; }
        public bool EnabledGOAnimation { get; set; }
        public Shader Shader { get; set; }

        public bool RequiresWeapon { get; set; }
        public bool DisableVoices { get; set; }
        public bool DisableCpuTaunts { get; set; }

        public int SoundReverbCount { get; set; }
        public float SoundReverbGain { get; set; }
        public float SoundReverbDistance { get; set; }

        public int FreeAttackLicences
        {
            // E.g. with 2 players and the default globals the limit is 2 * 2 + 1 = 5, so 3
            // licensed attackers leave 2 free.
            get { return GetAttackLicenceLimit() - mLicencedAttackers.Count; }
        }

        /// <summary>
        /// True while the players asked to skip the current cutscene; the container then runs the game fast until it ends.
        /// </summary>
        public bool IsTryingSkipCutscene
        {
            // A start-button request counts only while passive mode is on; debug skipping counts
            // in any mode.
            get { return mDebugSkipping || (mSkipRequested && PassiveMode); }
        }

        /// <summary>
        /// True while a human player holds a button during a cutscene.
        /// </summary>
        public bool IsHurry
        {
            get
            {
                // Only counts during passive mode with skip controls enabled, and only buttons of
                // human-controlled players.
                if (!PassiveMode || DisabledSkipControls)
                {
                    return false;
                }
                for (int i = 0; i < MAX_PLAYERS; i++)
                {
                    if (IsHumanPlayerSlot(i) && (GetController(i).IsDown("atk") || GetController(i).IsDown("jmp")))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region Constructor
        public StagePlayer()
        {
            // Every static lookup through Inst now reaches this instance.
            Inst = this;
            SpeedScale = 1f;
            SoundReverbGain = 1f;
            AllowChangeStates = true;
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Life bars never become inactive, while enemy bars keep EnergyBar's default
                // inactive time and orange life colour.
                mLifeBars[i] = new EnergyBar { Font = Assets.FONT_SMALL, ShowNumbers = false, MaxInactiveTime = float.MaxValue };
                mEnemyBars[i] = new EnergyBar { Font = Assets.FONT_SMALL, ShowNumbers = false, ColorLife = Palette.ORANGE };
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Starts (or restarts) the stage: picks the listener, spawns the players at the start spots and prepares the sectors.
        /// </summary>
        public void Start(GameCharacterManager aManager, StageData aData)
        {
            // Manager and Data are set before anything else, since SpawnPlayer, the listener and
            // the camera read them.
            Manager = aManager;
            Data = aData;

            // Clears what a previous run left (players, sectors, cutscenes, gadgets, warps), so
            // Start can also restart a stage on the same instance.
            ResetValues();

            mListener = CommonData.GetCurrentStagePlayerListener();
            mListener.PreInitialization();

            // The field must be ready before players spawn, since SpawnPlayer reads its cells and
            // floor heights.
            GameField.Inst.Initialize();
            GameField.Inst.Start();

            LeftWall = Data.LeftWall;
            RightWall = Data.RightWall;
            // Direction is +1 for stages that scroll right and -1 for reversed ones; camera,
            // sector order, respawn side and GO arrow all multiply by it.
            Direction = Data.ReverseDirection ? -1 : 1;
            GameField.Inst.GetCameraRail().Direction = Direction > 0 ? FacingDirection.RIGHT : FacingDirection.LEFT;

            mSectorOrder.AddRange(Data.Sectors);
            // Sectors are sorted, then reversed for leftward stages, so mSectorOrder[0] is always
            // the first sector the camera meets.
            mSectorOrder.Sort(StageData.Sector.SortFunction);
            if (Direction < 0)
            {
                mSectorOrder.Reverse();
            }

            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Slots without an active player are marked out at once, so the all-out test in
                // UpdatePlayers only waits on players who actually joined.
                if (GameSession.Inst.ActivePlayers[i])
                {
                    StageData.SceneSpot lSpot = Data.GetStartSpot(i);
                    // A start spot with no mode gives the standing physics state.
                    mPlayers[i] = SpawnPlayer(i, lSpot.X, lSpot.Z, string.IsNullOrEmpty(lSpot.Mode) ? Code.PHYSIC_STAND : lSpot.Mode);
                }
                else
                {
                    mPlayerOut[i] = true;
                }
            }

            // The first placement ignores bounds locks and sets the camera directly, without the
            // smoothing UpdateCamera applies.
            CurrentCameraPos = ClampCameraPos(GetCameraTarget(), true);
            mCameraY = GetCameraYTarget();
            ApplyCamera();

            mListener.Initialize();
            // Applied again because the listener's Initialize may have changed walls, offsets or
            // camera settings.
            ApplyCamera();
        }

        private void ResetValues()
        {
            // State and both clocks go back to zero; SpeedScale returns to normal speed.
            State = STATE.PLAY;
            StateTime = 0f;
            Time = 0f;
            SpeedScale = 1f;

            Array.Clear(mPlayers, 0, MAX_PLAYERS);
            Array.Clear(mPlayerOut, 0, MAX_PLAYERS);
            Array.Clear(mInsideWarp, 0, MAX_PLAYERS);
            Array.Clear(mCombo, 0, MAX_PLAYERS);
            Array.Clear(mComboTime, 0, MAX_PLAYERS);
            Array.Clear(mLastEnemyData, 0, MAX_PLAYERS);
            Array.Clear(mHudBlinkTime, 0, MAX_PLAYERS);
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // -1 marks "no life seen yet" for the HUD's PrevLife.
                mLastLife[i] = -1;
            }

            mSectorOrder.Clear();
            mNextSectorIndex = 0;
            mCurrentSector = null;
            mWaveIndex = 0;
            mWaveStarted = false;
            mPendingEntries.Clear();
            mActiveEntries.Clear();
            mEntriesLocked = false;

            mActiveCutscenes.Clear();
            mGadgets.Clear();
            mWarps.Clear();
            mBosses.Clear();
            mLicencedAttackers.Clear();
            mEndSpotsTaken.Clear();
            mTalks.Clear();
            mNotifications.Clear();

            MinCameraY = 0;
            MaxCameraY = 0;
            CameraVerticalAligmentOffset = 0;
            AutoResetCameraOffset = false;
            MustCareAboutFalls = false;
            mScrollLocked = false;
            mBoundsLocked = false;
            mScrollLead = false;
            mScrollSuddenly = false;
            mFreeCamera = false;
            mFocusCharacter = null;

            mFadeValue = 0f;
            mFadeTarget = 0f;
            mFadeSpeed = FADE_SPEED;
            mCutsceneBarsValue = 0f;
            mKeepHud = false;
            mGoArrowTime = 0f;
            HudEnterValue = 0f;

            // Stages begin in passive mode, so play does not count down or reach its end until
            // something calls DisablePassiveMode.
            mPassiveMode = true;
            mSkipRequested = false;
            mDebugSkipping = false;
            AllowDamageOnPassiveMode = false;
            AllowHitsOnPassiveMode = false;
            AllowSkipping = true;
            DontSkipRequestCount = 0;
            DisabledSkipControls = false;
            DisabledPlayerControls = false;
            DisableGamePaused = false;

            FinalScene = false;
            GameOver = false;
            MustShowEnding = false;

            UseDefaultHud = true;
            UseCutsceneBars = true;
            VisibleTitleThumbnail = true;
            VisibleSpeedrunData = true;
            HowToPlayMode = false;
            EnabledGOAnimation = true;
            Shader = null;

            RequiresWeapon = false;
            DisableVoices = false;
            DisableCpuTaunts = false;

            // The clock starts from the "stage_timer_minutes" global, in minutes, e.g. the default
            // 3 gives 180 seconds.
            mTimer = Globals.GetGlobalFloat("stage_timer_minutes", DEFAULT_TIMER_MINUTES) * 60f;
            mFinalDestination = null;
        }

        private GameCharacter SpawnPlayer(int aIndex, int aX, int aZ, string aMode)
        {
            // Z is clamped to the walkable band of the cell at X and Y is taken from the floor
            // there, so a spot outside the band still lands on ground.
            int lZ = GameField.Inst.GetCellAt(aX).GetClampZ(aZ);
            int lY = GameField.Inst.GetFloorAtWithoutWalls(aX, lZ, true);
            // A player marked CPU in the globals is created with no controller, so
            // IsHumanPlayerSlot sees a non-human character in that slot.
            bool lCpu = Globals.GetGlobalBool("player" + (aIndex + 1) + "_cpu", false);
            GameCharacter.InitializationParameters lParams = new GameCharacter.InitializationParameters(
                GameSession.Inst.PlayerTypes[aIndex], aX, lY, lZ, Direction > 0 ? FacingDirection.RIGHT : FacingDirection.LEFT, aMode,
                lCpu ? null : GetController(aIndex), GetPlayerTeam(aIndex), "player", null, null);
            uint lId = Manager.AddGameCharacter(lParams);
            GameCharacter lPlayer = Manager.GetGameCharacterById(lId) as GameCharacter;

            // The skin suffix is used only when an image library named with the base key plus "_"
            // plus the skin exists; otherwise the default look stays.
            string lSkin = Globals.GetGlobalString("skin_player" + (aIndex + 1), "");
            if (lSkin != "" && ImageLibraryCollections.Inst.Contains(lPlayer.CurrentDescriptor.ImageLibraryKey + "_" + lSkin))
            {
                lPlayer.ChangeImageLibrary(lPlayer.CurrentDescriptor.ImageLibraryKey + "_" + lSkin);
            }

            // Life carried over from the session as a 0..1 fraction; 0 keeps the character's own
            // starting life. E.g. max life 80 and 0.5 give 40, and a tiny fraction still gives at
            // least 1.
            float lLife = MathBasics.Clamp(GameSession.Inst.LifeValue[aIndex], 0f, 1f);
            if (lLife > 0f)
            {
                lPlayer.SetNum(Code.NUM_LIFE, Math.Max(1, MathBasics.Round(lPlayer.GetNum(Code.NUM_LIFE_MAX, 1) * lLife)));
            }

            // A carried weapon is spawned as an item at the player's spot, its remaining uses
            // restored from the session, then bound to the player.
            string lWeapon = GameSession.Inst.CurrentWeapon[aIndex];
            if (lWeapon != "")
            {
                GameCharacter.InitializationParameters lWeaponParams = new GameCharacter.InitializationParameters(
                    lWeapon, aX, lY, lZ, lPlayer.Direction, "default", null, Code.TEAM_ITEMS, "item", null, null);
                GameCharacter lItem = Manager.GetGameCharacterById(Manager.AddGameCharacter(lWeaponParams)) as GameCharacter;
                lItem.SetNum(Code.NUM_WEAPON_USES, GameSession.Inst.CurrentWeaponUses[aIndex]);
                Code.BindWeapon(lPlayer, lItem, false);
            }
            return lPlayer;
        }

        private static string GetPlayerTeam(int aIndex)
        {
            // Index 0 and 1 get their own teams; every other index falls through to team 3.
            switch (aIndex)
            {
                case 0: return Code.TEAM_PLAYER_1;
                case 1: return Code.TEAM_PLAYER_2;
            }
            return Code.TEAM_PLAYER_3;
        }
        #endregion

        #region Update
        public void PreUpdate(float aDelta)
        {
            // Time and StateTime grow here once per frame; SetState resets StateTime to zero.
            Time += aDelta;
            StateTime += aDelta;

            // With player controls disabled every button is cleared before anything reads input
            // this frame.
            if (DisabledPlayerControls)
            {
                GameSession.Inst.ClearAllButtons();
            }

            UpdateSkipRequest();

            // Iterates a copy, so a gadget may add or remove gadgets during its own PreUpdate.
            foreach (Gadget lGadget in mGadgets.ToArray())
            {
                lGadget.PreUpdate(aDelta);
            }

            // Sectors run before cutscenes, so an entry released this frame gets its first
            // cutscene update in the same frame.
            UpdateSectors(aDelta);
            UpdateCutscenes(aDelta);
            UpdateTalks(aDelta);

            mListener.Update(aDelta);
        }

        public void PostUpdate(float aDelta)
        {
            // Respawns come first, so licences, warps, the camera and the HUD see this frame's
            // player characters.
            UpdatePlayers(aDelta);
            UpdateAttackLicences();
            UpdateWarps();
            UpdateTimer(aDelta);
            UpdateStageEnd();

            if (AutoResetCameraOffset)
            {
                GameField.Inst.CameraOffsetX = 0;
                GameField.Inst.CameraOffsetY = 0;
            }
            foreach (Gadget lGadget in mGadgets.ToArray())
            {
                lGadget.Update(aDelta);
            }
            // Gadgets are removed only after all of them have had this frame's update.
            mGadgets.RemoveAll(g => g.Done);

            UpdateCamera(aDelta);
            UpdateHud(aDelta);

            // Moves the fade by aDelta * mFadeSpeed toward its target, e.g. 0.5 per second with
            // FADE_SLOW_SPEED.
            mFadeValue = MathBasics.MoveValue(mFadeValue, mFadeTarget, aDelta * mFadeSpeed);
            // The focus lasts one frame; FocusOnCharacter must be called again before the next
            // camera update.
            mFocusCharacter = null;
        }

        private void UpdateSkipRequest()
        {
            // Skip requests are taken only in passive mode with skip controls on and skipping
            // allowed.
            if (!PassiveMode || DisabledSkipControls || !IsAllowedSkipping())
            {
                return;
            }
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Only start presses of human-controlled players count; the request is set here
                // and never cleared here.
                if (IsHumanPlayerSlot(i) && GetController(i).IsPressed("st"))
                {
                    mSkipRequested = true;
                }
            }
        }

        private void UpdateCutscenes(float aDelta)
        {
            // Iterates a copy, since a cutscene update may add more cutscenes.
            foreach (Cutscene lCutscene in mActiveCutscenes.ToArray())
            {
                lCutscene.Update(aDelta);
            }
            // Finished cutscenes leave both lists, so ending entry cutscenes lower mActiveEntries
            // and let the wave release more entries or clear.
            mActiveCutscenes.RemoveAll(c => c.IsEnd());
            mActiveEntries.RemoveAll(c => c.IsEnd());
        }
        #endregion

        #region Sectors and Waves
        private void UpdateSectors(float aDelta)
        {
            // Waves only run while the stage is in PLAY; after WIN or LOSE no entry is released.
            if (State != STATE.PLAY)
            {
                return;
            }

            if (mCurrentSector == null)
            {
                if (mNextSectorIndex >= mSectorOrder.Count)
                {
                    return;
                }
                StageData.Sector lNext = mSectorOrder[mNextSectorIndex];
                // A sector is entered once the camera is within half a unit of its position in the
                // scroll direction, e.g. rightward with position 500 and camera 499.6 the value is
                // -0.4 and the sector starts.
                if ((CurrentCameraPos - lNext.Position) * Direction < -0.5f)
                {
                    return;
                }
                mCurrentSector = lNext;
                mNextSectorIndex++;
                mWaveIndex = 0;
                mWaveStarted = false;
            }

            // While locked, an entered sector neither starts waves nor releases queued entries.
            if (mEntriesLocked)
            {
                return;
            }

            if (!mWaveStarted)
            {
                // After its last wave the sector is done: the camera clamp widens again and the GO
                // arrow starts from zero.
                if (mWaveIndex >= mCurrentSector.Waves.Count)
                {
                    mCurrentSector = null;
                    mGoArrowTime = 0f;
                    return;
                }
                // A starting wave queues all its entries at once, each with its own wait.
                foreach (StageData.ObjectEntry lEntry in mCurrentSector.Waves[mWaveIndex].ObjectEntries)
                {
                    mPendingEntries.Add(new PendingEntry { Entry = lEntry, Sector = mCurrentSector, Wait = lEntry.WaitFrames / 60f });
                }
                mWaveStarted = true;
            }

            StageData.Wave lWave = mCurrentSector.Waves[mWaveIndex];
            // How many counted entries may be active at once, taken from the wave for the current
            // player amount and difficulty.
            int lMaxActive = lWave.GetFinalActiveEnemies(GameSession.Inst.GetPlayerAmount(), GameSession.Inst.DifficultyValue);
            // Releases entries while the active count is under the limit; only the head's wait
            // counts down.
            while (mPendingEntries.Count > 0 && mActiveEntries.Count < lMaxActive)
            {
                PendingEntry lPending = mPendingEntries[0];
                lPending.Wait -= aDelta;
                if (lPending.Wait > 0f)
                {
                    break;
                }
                mPendingEntries.RemoveAt(0);
                PlayEntry(lPending.Entry, lPending.Sector);
                // After a release this frame's time is used up, so later waits are not shortened
                // again, but entries with zero wait still play now. E.g. waits 0, 0, 1 s release
                // two entries at once and the third a second later.
                aDelta = 0f;
            }

            // A wave clears when its queue is empty and at most MinActiveRequerimentToClear
            // counted entries remain, e.g. with 1 the next wave starts while one is still active.
            if (mPendingEntries.Count == 0 && mActiveEntries.Count <= lWave.MinActiveRequerimentToClear)
            {
                mWaveIndex++;
                mWaveStarted = false;
            }
        }

        private void PlayEntry(StageData.ObjectEntry aEntry, StageData.Sector aSector)
        {
            bool lCountAsActive = false;
            // CutsceneMethods builds the script for the entry and tells, through lCountAsActive,
            // whether it counts toward the wave's active limit.
            SequentialScript<Cutscene> lScript = CutsceneMethods.GetNewCutscene(aEntry, aSector, ref lCountAsActive);
            lScript.Close();
            Cutscene lCutscene = new Cutscene(lScript);
            // Every entry runs as an active cutscene; only counted ones are also added to
            // mActiveEntries.
            AddActiveCutscene(lCutscene);
            if (lCountAsActive)
            {
                mActiveEntries.Add(lCutscene);
            }
        }

        public int GetWaveIndex()
        {
            return mWaveIndex;
        }

        /// <summary>
        /// Plays the waves of the current sector again from the given wave on.
        /// </summary>
        public void LoopWavePlayer(int aWaveIndex)
        {
            if (mCurrentSector == null)
            {
                if (mNextSectorIndex == 0)
                {
                    return;
                }
                mCurrentSector = mSectorOrder[mNextSectorIndex - 1];
            }
            // A negative index becomes 0; queued entries are dropped, while entry cutscenes
            // already playing keep counting as active.
            mWaveIndex = Math.Max(0, aWaveIndex);
            mWaveStarted = false;
            mPendingEntries.Clear();
        }

        public void NewEntriesLock()
        {
            mEntriesLocked = true;
        }

        public void NewEntriesUnlock()
        {
            mEntriesLocked = false;
        }

        private bool IsStageEndReached()
        {
            // The end counts only when no sector is playing and none remain.
            if (mCurrentSector != null || mNextSectorIndex < mSectorOrder.Count)
            {
                return false;
            }
            // The camera centre at the far wall, e.g. rightward with RightWall 2000 the end is
            // 2000 - 177 = 1823, reached within half a unit.
            float lEnd = Direction > 0 ? RightWall - HALF_SCREEN_WIDTH : LeftWall + HALF_SCREEN_WIDTH;
            return (CurrentCameraPos - lEnd) * Direction >= -0.5f;
        }

        private void UpdateStageEnd()
        {
            // The automatic end runs only in story mode, in play, outside passive and how-to-play
            // modes and with no cutscene running.
            if (State != STATE.PLAY || PassiveMode || mActiveCutscenes.Count > 0
                || GameSession.Inst.GameMode != GameSession.GAME_MODE.STORY || HowToPlayMode)
            {
                return;
            }
            // The stage is won once the end is reached and no enemy with life is left.
            if (IsStageEndReached() && GetLiveEnemyCount() == 0)
            {
                // The end of the stage: the players walk to their end spots and wait there
                MakeWin();
                // Only players with life are sent to walk to their end spots.
                foreach (GameCharacter lPlayer in mPlayers)
                {
                    if (lPlayer != null && Code.ConditionHasLife(lPlayer))
                    {
                        lPlayer.RequestStateLiteral("HUMAN_COMMAND_WALK_TO_END_SPOT");
                    }
                }
            }
        }
        #endregion

        #region Cutscenes and Gadgets
        internal void AddActiveCutscene(Cutscene aCutscene)
        {
            // Cutscenes added here get their first update in the next UpdateCutscenes pass.
            mActiveCutscenes.Add(aCutscene);
        }

        public void AddGadjet(Gadget aGadget)
        {
            // The gadget is in the list before OnAdded runs; its first Update comes in the next
            // PostUpdate.
            mGadgets.Add(aGadget);
            aGadget.OnAdded();
        }

        public void PerformEvent(int aIndex)
        {
            mListener.PerformEvent(aIndex);
        }

        public string GetEventName(int aIndex)
        {
            // Without a listener, as before Start, the bare number is returned.
            return mListener == null ? aIndex.ToString() : mListener.GetEventName(aIndex);
        }

        public string GetCustomSpotName(int aId)
        {
            return mListener == null ? aId.ToString() : mListener.GetCustomSpotName(aId);
        }

        public string GetWarpName(int aIndex)
        {
            return mListener == null ? aIndex.ToString() : mListener.GetWarpName(aIndex);
        }

        public bool GetAnswer(object aQuestion)
        {
            // Needs a listener, so it may only be called after Start.
            return mListener.GetAnswer(aQuestion);
        }

        public float GetNum(object aRequest)
        {
            return mListener.GetNum(aRequest);
        }

        public void DrawCustomSample(Painter g, Vector2D aPos, CollageBackground.ObjectInstance aInstance)
        {
            if (mListener != null)
            {
                // Forwarded only when a listener is set; the sample's IntParam becomes the
                // listener's id and its byte alpha a float.
                mListener.DrawCustomSample(g, aInstance.IntParam, aPos, aInstance.Color, MathBasics.GetValueFromByte(aInstance.Alpha), aInstance);
            }
        }

        public void ShowCredits(Action aOnEnd)
        {
            // The credits gadget is TopMost, so it is painted above the fade and stays visible on
            // a black screen.
            AddGadjet(new CreditsGadget(aOnEnd));
        }

        /// <summary>
        /// Rolls the game's credits over the stage; the credits call their end action when they are over.
        /// </summary>
        private class CreditsGadget : Gadget
        {
            /// <summary>
            /// Component layer holding the credits component; its own InputProvider feeds it input,
            /// separate from the players' controllers.
            /// </summary>
            private readonly ComponentLayerGroup mLayer;
            private readonly InputProvider mInput = new InputProvider();

            public CreditsGadget(Action aOnEnd)
            {
                TopMost = true;
                mLayer = GameUICommands.CreateComponentLayer(new CreditsComponent(true, aOnEnd));
            }

            public override void Update(float aDelta)
            {
                base.Update(aDelta);
                mInput.ProcessInput(aDelta);
                mLayer.Update(aDelta);
                mLayer.Process(mInput, aDelta);
                // Done once the layer has no top component left, so the gadget is removed in the
                // same PostUpdate.
                Done = mLayer.TopComponent == null;
            }

            public override void Paint(Painter g)
            {
                mLayer.Draw(g, LifeTime);
            }
        }
        #endregion

        #region Skip, Passive Mode and Flow
        public void EnablePassiveMode()
        {
            PassiveMode = true;
        }

        public void DisablePassiveMode()
        {
            PassiveMode = false;
        }

        public bool IsAllowedSkipping()
        {
            // Skipping needs AllowSkipping and no outstanding DontSkipRequestCount.
            return AllowSkipping && DontSkipRequestCount <= 0;
        }

        public void CutSkip()
        {
            // Clears both the players' request and debug skipping, so IsTryingSkipCutscene turns
            // false.
            mSkipRequested = false;
            mDebugSkipping = false;
        }

        public void StartDebugSkip()
        {
            mDebugSkipping = true;
        }

        public void StopDebugSkipping()
        {
            mDebugSkipping = false;
        }

        public void MakeWin()
        {
            // Only a stage still in PLAY can be won; a second call or a call after losing does
            // nothing.
            if (State != STATE.PLAY)
            {
                return;
            }
            SetState(STATE.WIN);
            // Every licence is taken back so enemies lose their attack flag once the stage is won.
            FreeAllAttackLicences();
        }

        public void MakeWinEffect()
        {
            // Durations are given as frames over 30, e.g. 15 / 30 = 0.5 for the pause and the
            // shake and 90 / 30 = 3 for the slow motion.
            Commands.PlaySound(Assets.SND_FINAL_PUNCH, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 1, null);
            Commands.PlaySound(Assets.SND_FINAL_KICK, 1, 0.5f, null);
            GameField.Inst.SetPauseTime(15f / 30);
            GameField.Inst.ShakeWorld(15f / 30);
            GameField.Inst.SetSlowMotion(90f / 30f, 0.25f);
            GameField.Inst.MakeFlash(Palette.WHITE, BLEND_MODE.ADD, 1f, 2f);
            GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.NORMAL, 1, 2, 2f / 30f);
        }

        /// <summary>
        /// Ends the stage by losing it.
        /// </summary>
        public void ForceGameOver(bool aWithEffect)
        {
            // Lives are set to 0 before the kill, and slots are emptied here, so UpdatePlayers
            // neither respawns these players nor counts their deaths again.
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                GameSession.Inst.Lives[i] = 0;
                if (mPlayers[i] != null)
                {
                    if (aWithEffect)
                    {
                        // The dead effect is played once for each player who still had a
                        // character.
                        Code.MakePlayerDeadEffect();
                    }
                    mPlayers[i].Kill();
                    mPlayers[i] = null;
                }
                mPlayerOut[i] = true;
            }
            SetLose();
        }

        private void SetLose()
        {
            // Guarded, so losing twice does not restart StateTime; it can follow a WIN.
            if (State == STATE.LOSE)
            {
                return;
            }
            SetState(STATE.LOSE);
            GameOver = true;
            // Turning passive mode off also drops any pending skip request.
            PassiveMode = false;
            FreeAllAttackLicences();
        }

        private void SetState(STATE aState)
        {
            State = aState;
            StateTime = 0f;
        }

        public void SetFinalDestination(string aStage, Commands.TransitionMethod aTransitionEnd, Commands.TransitionMethod aTransitionStart)
        {
            // Stores the stage that GoToStage falls back to when it gets an empty name.
            mFinalDestination = aStage;
        }

        /// <summary>
        /// Leaves this stage for the next one, keeping the players' life and weapons.
        /// </summary>
        public void GoToStage(string aStage, Commands.TransitionMethod aTransitionEnd, Commands.TransitionMethod aTransitionStart)
        {
            if (!AllowChangeStates)
            {
                return;
            }
            // An empty name means the destination set by SetFinalDestination, which stays null if
            // none was set.
            if (string.IsNullOrEmpty(aStage))
            {
                aStage = mFinalDestination;
            }
            // Life and weapons are stored into the session first, so SpawnPlayer on the next stage
            // restores them.
            StorePlayerValues();
            Commands.GoToStage(aStage, aTransitionEnd, aTransitionStart);
        }

        /// <summary>
        /// Finishes the game: the ending must be shown.
        /// </summary>
        public void EndGame()
        {
            // Set even when changing stages is disallowed, so code checking MustShowEnding still
            // sees that the game finished.
            MustShowEnding = true;
            if (!AllowChangeStates)
            {
                return;
            }
            StorePlayerValues();
            Commands.GoToEnding();
        }

        private void StorePlayerValues()
        {
            // Only slots with a character are stored; empty slots keep whatever the session
            // already holds.
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                if (mPlayers[i] != null)
                {
                    GameSession.Inst.PutPlayerValues(mPlayers[i], i);
                }
            }
        }
        #endregion

        #region Timer
        public void SetTimerMinutes(int aMinutes)
        {
            // E.g. 2 minutes give 120 seconds; the refill after a time over still uses the global,
            // not this value.
            mTimer = aMinutes * 60f;
        }

        public void AddTimerMinutes(int aMinutes)
        {
            mTimer += aMinutes * 60f;
        }

        private void UpdateTimer(float aDelta)
        {
            // The clock stops outside PLAY, in passive mode and in how-to-play mode.
            if (State != STATE.PLAY || PassiveMode || HowToPlayMode)
            {
                return;
            }
            mTimer -= aDelta;
            if (mTimer > 0f)
            {
                return;
            }
            // Time over: the players lose a life
            mTimer = Globals.GetGlobalFloat("stage_timer_minutes", DEFAULT_TIMER_MINUTES) * 60f;
            // Every player with life is set to zero life, flagged almost dead and knocked into the
            // airborne damage state.
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                if (mPlayers[i] != null && Code.ConditionHasLife(mPlayers[i]))
                {
                    mPlayers[i].SetNum(Code.NUM_LIFE, 0);
                    mPlayers[i].SetFlag(Code.FLAG_ALMOST_DEAD, true);
                    mPlayers[i].ForceRequestState(Code.DAMAGE_AIR);
                }
            }
        }
        #endregion

        #region Fades
        public void FadeIn()
        {
            // Fades back to the game at normal speed, a full fade taking half a second.
            mFadeTarget = 0f;
            mFadeSpeed = FADE_SPEED;
        }

        public void FadeInSlow()
        {
            mFadeTarget = 0f;
            mFadeSpeed = FADE_SLOW_SPEED;
        }

        public void Suddenly()
        {
            // Clears the screen at once with no fade.
            mFadeTarget = 0f;
            mFadeValue = 0f;
        }

        public void FadeOut()
        {
            mFadeTarget = 1f;
            mFadeSpeed = FADE_SPEED;
        }

        public void FadeOutSlow()
        {
            mFadeTarget = 1f;
            mFadeSpeed = FADE_SLOW_SPEED;
        }

        public void FadeOutSuddenly()
        {
            // Covers the screen at once, so IsFadeReady is true right away.
            mFadeTarget = 1f;
            mFadeValue = 1f;
        }

        public bool IsFadeReady()
        {
            // True once the fade value has reached its target; the sudden variants make it true at
            // once.
            return mFadeValue == mFadeTarget;
        }
        #endregion

        #region Players
        private void UpdatePlayers(float aDelta)
        {
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Counts each open combo window down; when it ends the combo count drops to zero.
                if (mComboTime[i] > 0f)
                {
                    mComboTime[i] -= aDelta;
                    if (mComboTime[i] <= 0f)
                    {
                        mCombo[i] = 0;
                    }
                }

                GameCharacter lPlayer = mPlayers[i];
                // A slot is left alone while its character is alive and still held by the manager.
                if (lPlayer == null || (!lPlayer.IsDead && Manager.GetGameCharacterById(lPlayer.Id) != null))
                {
                    continue;
                }

                // The player is gone: respawn while lives remain (also when he fell as the stage was won: its end scene waits for him)
                mPlayers[i] = null;
                // A lost character is replaced while the stage is not lost and lives remain, also
                // after a win.
                if (State != STATE.LOSE && GameSession.Inst.Lives[i] > 0)
                {
                    GameSession.Inst.Lives[i]--;
                    GameSession.Inst.ResetValuesForPlayer(i);
                    // Respawns a quarter screen behind the camera centre, e.g. rightward with the
                    // camera at 600: 600 - 177 / 2 = 600 - 88 = 512.
                    int lX = CurrentCameraPosRounded - Direction * HALF_SCREEN_WIDTH / 2;
                    mPlayers[i] = SpawnPlayer(i, lX, GameField.Inst.GetCenterZ(lX), Code.PHYSIC_STAND);
                    // The new character is invincible and blinks for two seconds.
                    mPlayers[i].AddTimer(Code.TIMER_INVENCIBLE, RESPAWN_INVENCIBLE_TIME, false);
                    mPlayers[i].SetBlinkTime(RESPAWN_INVENCIBLE_TIME);
                    // Running cutscenes that used the old character are pointed at the new one.
                    foreach (Cutscene lCutscene in mActiveCutscenes)
                    {
                        lCutscene.ReplaceActor(lPlayer, mPlayers[i]);
                    }
                }
                else
                {
                    mPlayerOut[i] = true;
                }
            }

            // Lose once every slot is out; slots of players who never joined were marked out by
            // Start.
            if (State == STATE.PLAY && mPlayerOut.All(o => o))
            {
                SetLose();
            }
        }

        public GameCharacter GetPlayerByIndex(int aIndex)
        {
            // Indexes outside 0..2 give null instead of throwing.
            if (aIndex < 0 || aIndex >= MAX_PLAYERS)
            {
                return null;
            }
            return mPlayers[aIndex];
        }

        public GameCharacter GetPlayerById(uint aId)
        {
            foreach (GameCharacter lPlayer in mPlayers)
            {
                if (lPlayer != null && lPlayer.Id == aId)
                {
                    return lPlayer;
                }
            }
            return null;
        }

        public int GetPlayerIndex(GameCharacter aCharacter)
        {
            if (aCharacter == null)
            {
                return -1;
            }
            // -1 when the character is not in any slot, including a null character.
            return Array.IndexOf(mPlayers, aCharacter);
        }

        /// <summary>
        /// The player that comes in the given place once empty slots (and, when asked, dead players) are skipped.
        /// </summary>
        public GameCharacter GetFirstValidPlayer(int aPlace = 0, bool aMustHaveLife = true)
        {
            // Counts only slots that pass the filter, e.g. slots [null, A, B] with place 1 give B.
            int lPlace = 0;
            foreach (GameCharacter lPlayer in mPlayers)
            {
                if (lPlayer == null || (aMustHaveLife && !Code.ConditionHasLife(lPlayer)))
                {
                    continue;
                }
                if (lPlace == aPlace)
                {
                    return lPlayer;
                }
                lPlace++;
            }
            return null;
        }

        public int GetPlayerCount()
        {
            // Counts slots holding a character, whether alive or not.
            return mPlayers.Count(p => p != null);
        }

        public int GetHumanPlayerCount()
        {
            int lCount = 0;
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                if (IsHumanPlayerSlot(i))
                {
                    lCount++;
                }
            }
            return lCount;
        }

        private bool IsHumanPlayerSlot(int aIndex)
        {
            // A slot is human when it holds a character whose control mode is HUMAN.
            return mPlayers[aIndex] != null && mPlayers[aIndex].ControlMode == GameCharacter.CONTROL_MODE.HUMAN;
        }

        public bool IsPlayer(GameCharacter aCharacter)
        {
            return GetPlayerIndex(aCharacter) != -1;
        }

        public bool IsPlayer(GameCharacter aCharacter, int aIndex)
        {
            return aCharacter != null && GetPlayerByIndex(aIndex) == aCharacter;
        }

        public VirtualController GetController(int aIndex)
        {
            // The session's controller for the slot, even when that slot plays as CPU.
            return GameSession.Inst.Controllers[aIndex];
        }

        public StageData.SceneSpot GetNextEndSpot(GameCharacter aCharacter)
        {
            StageData.SceneSpot lSpot;
            // A character asking again gets the spot it already reserved.
            if (mEndSpotsTaken.TryGetValue(aCharacter.Id, out lSpot))
            {
                return lSpot;
            }
            // After three distinct characters reserved spots, any other character gets null.
            if (mEndSpotsTaken.Count >= MAX_PLAYERS)
            {
                return null;
            }
            // Spots are handed out by arrival order: the first character asking gets end spot 0.
            lSpot = Data.GetEndSpot(mEndSpotsTaken.Count);
            mEndSpotsTaken.Add(aCharacter.Id, lSpot);
            return lSpot;
        }

        public void FocusOnCharacter(GameCharacter aCharacter)
        {
            // Lasts only until the end of the current PostUpdate, where the camera target uses it.
            mFocusCharacter = aCharacter;
        }
        #endregion

        #region Characters
        public GameCharacter TryGetCharacter(string aType, string aTeam, bool aIgnoreDead, int aOccurrenceIndex)
        {
            // Counts only characters of the given type, and with aIgnoreDead also skips dead and
            // almost-dead ones, so index 1 is the second living match.
            int lOccurrence = 0;
            foreach (IGameCharacter lCharacter in Manager.GetGameCharactersByTeam(aTeam))
            {
                GameCharacter c = lCharacter as GameCharacter;
                if (c == null || c.CurrentDescriptor.Name != aType)
                {
                    continue;
                }
                if (aIgnoreDead && (c.IsDead || c.IsFlagEnabled(Code.FLAG_ALMOST_DEAD)))
                {
                    continue;
                }
                if (lOccurrence == aOccurrenceIndex)
                {
                    return c;
                }
                lOccurrence++;
            }
            return null;
        }

        public GameCharacter TryGetCharacterNeutral(string aType, int aOccurrenceIndex)
        {
            // Looks only among living neutral characters of the type.
            return TryGetCharacter(aType, Code.TEAM_NEUTRAL, true, aOccurrenceIndex);
        }

        public int GetEnemyCount()
        {
            // Counts every enemy-team character, dead or not; 0 before a manager is set.
            return Manager == null ? 0 : Manager.GetGameCharactersByTeam(Code.TEAM_ENEMIES).Count();
        }

        public int GetLiveEnemyCount()
        {
            // Counts only enemies with life; this is the count the stage end waits on.
            return Manager.GetGameCharactersByTeam(Code.TEAM_ENEMIES).OfType<GameCharacter>().Count(e => !e.IsDead && Code.ConditionHasLife(e));
        }

        /// <summary>
        /// Kills every enemy; with the effect they fly away as beaten, otherwise they just vanish.
        /// </summary>
        public void KillAllEnemies()
        {
            // Uses the effect by default.
            KillAllEnemies(true);
        }

        public void KillAllEnemies(bool aWithEffect)
        {
            // Iterates a copy, since killing changes the team's character list.
            foreach (GameCharacter lEnemy in Manager.GetGameCharactersByTeam(Code.TEAM_ENEMIES).OfType<GameCharacter>().ToArray())
            {
                if (!aWithEffect)
                {
                    lEnemy.Kill();
                }
                else if (!lEnemy.IsDead && !lEnemy.IsFlagEnabled(Code.FLAG_ALMOST_DEAD))
                {
                    // Enemies already dead or almost dead are left alone; the others get zero
                    // life, the almost-dead flag and an airborne damage state.
                    lEnemy.SetNum(Code.NUM_LIFE, 0);
                    lEnemy.SetFlag(Code.FLAG_ALMOST_DEAD, true);
                    // The launch velocities are fixed, the same for every enemy whatever its
                    // facing.
                    lEnemy.ForceRequestStateWithActions(Code.DAMAGE_AIR,
                        new DorteRia.Actions.Physic.SetVelY(-180),
                        new DorteRia.Actions.Physic.SetVelX(-60));
                }
            }
        }

        public void RegisterBoss(GameCharacter aCharacter)
        {
            // A character is registered at most once.
            if (!mBosses.Contains(aCharacter))
            {
                mBosses.Add(aCharacter);
            }
        }

        public void UnregisterBoss(GameCharacter aCharacter)
        {
            mBosses.Remove(aCharacter);
        }

        public bool IsRegisteredAsBoss(GameCharacter aCharacter)
        {
            return mBosses.Contains(aCharacter);
        }

        public bool AllowDamage(GameCharacter aCharacter)
        {
            // Only during WIN are players protected; anyone else takes damage in any state.
            return State != STATE.WIN || !IsPlayer(aCharacter);
        }

        public bool IsRequiredWeapon()
        {
            return RequiresWeapon;
        }
        #endregion

        #region Score and Combos
        public void AddScore(GameCharacter aCharacter, int aScore)
        {
            int lIndex = GetPlayerIndex(aCharacter);
            // Score goes to the session only for player characters; other characters are ignored.
            if (lIndex != -1)
            {
                GameSession.Inst.AddScore(lIndex, aScore);
            }
        }

        public void CountHit(GameCharacter aCharacter, int aHits = 1)
        {
            int lIndex = GetPlayerIndex(aCharacter);
            if (lIndex == -1)
            {
                return;
            }
            // Every hit restarts the 1.5 second combo window, and the session keeps the best combo
            // per player.
            mCombo[lIndex] += aHits;
            mComboTime[lIndex] = COMBO_TIME;
            if (mCombo[lIndex] > GameSession.Inst.MaxCombo[lIndex])
            {
                GameSession.Inst.MaxCombo[lIndex] = mCombo[lIndex];
            }
        }

        public void ResetCombo(GameCharacter aCharacter)
        {
            int lIndex = GetPlayerIndex(aCharacter);
            if (lIndex != -1)
            {
                // Both count and window are zeroed, so the HUD stops showing the combo at once.
                mCombo[lIndex] = 0;
                mComboTime[lIndex] = 0f;
            }
        }

        public int GetCombo(int aIndex)
        {
            return mCombo[aIndex];
        }

        public void AddComboLog(GameCharacter aCharacter, string aHitName, bool aSingleAction)
        {
            // Iterates a copy, so gadgets may change the list while handling the log.
            foreach (Gadget lGadget in mGadgets.ToArray())
            {
                lGadget.OnComboLog(aCharacter, aHitName, aSingleAction);
            }
        }

        public void ResetComboLog()
        {
            foreach (Gadget lGadget in mGadgets.ToArray())
            {
                lGadget.OnResetComboLog();
            }
        }
        #endregion

        #region Attack Licences
        private int GetAttackLicenceLimit()
        {
            // Counts at least one player and truncates, e.g. 3 players with the defaults give 3 *
            // 2 + 1 = 7.
            return (int)(Math.Max(1, GetPlayerCount()) * Globals.GetGlobalFloat("attack_licences_by_player", 2f) + Globals.GetGlobalFloat("extra_attack_licences", 1f));
        }

        /// <summary>
        /// Only a few enemies may attack at once: an enemy gets a licence while one is free.
        /// </summary>
        public void AskForAttackLicence(GameCharacter aCharacter)
        {
            // A character already holding a licence, or asking while none is free, is left
            // unchanged.
            if (mLicencedAttackers.Contains(aCharacter) || FreeAttackLicences <= 0)
            {
                return;
            }
            mLicencedAttackers.Add(aCharacter);
            aCharacter.SetFlag(Code.AI_FLAG_HAS_ATTACK_LICENCE, true);
        }

        public void RefundAttackLicence(GameCharacter aCharacter)
        {
            // The flag is cleared only for a character that actually held a licence.
            if (mLicencedAttackers.Remove(aCharacter))
            {
                aCharacter.SetFlag(Code.AI_FLAG_HAS_ATTACK_LICENCE, false);
            }
        }

        private void UpdateAttackLicences()
        {
            // Dead or lifeless holders are dropped each frame so their licences return to the
            // pool.
            mLicencedAttackers.RemoveAll(c => c.IsDead || !Code.ConditionHasLife(c));
        }

        private void FreeAllAttackLicences()
        {
            // Clears the flag on every holder before emptying the list.
            foreach (GameCharacter lCharacter in mLicencedAttackers)
            {
                lCharacter.SetFlag(Code.AI_FLAG_HAS_ATTACK_LICENCE, false);
            }
            mLicencedAttackers.Clear();
        }
        #endregion

        #region Spots and Warps
        public StageData.CustomSpot GetFirstCustomSpot(int aId)
        {
            // Null when no custom spot has that id.
            return Data.CustomSpots.FirstOrDefault(s => s.Id == aId);
        }

        public void AddWarp(int aX, int aZ, int aDestination, int aSizeX, int aSizeZ)
        {
            // New warps start enabled.
            mWarps.Add(new Warp { X = aX, Z = aZ, Destination = aDestination, SizeX = aSizeX, SizeZ = aSizeZ, Enabled = true });
        }

        public void WarpEnable(int aDestination)
        {
            // Switches every warp with that destination, not only the first.
            foreach (Warp lWarp in mWarps.Where(w => w.Destination == aDestination))
            {
                lWarp.Enabled = true;
            }
        }

        public void WarpDisable(int aDestination)
        {
            foreach (Warp lWarp in mWarps.Where(w => w.Destination == aDestination))
            {
                lWarp.Enabled = false;
            }
        }

        public Coord2D GetFirstWarpPos(int aDestination)
        {
            foreach (Warp lWarp in mWarps)
            {
                if (lWarp.Destination == aDestination)
                {
                    return new Coord2D(lWarp.X, lWarp.Z);
                }
            }
            // Coord2D.Zero when no warp has that destination.
            return Coord2D.Zero;
        }

        /// <summary>
        /// A player walking into an enabled warp is handed to the listener.
        /// </summary>
        private void UpdateWarps()
        {
            // Each player is checked against the first enabled warp whose box holds him; an empty
            // slot counts as outside.
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                GameCharacter lPlayer = mPlayers[i];
                Warp lWarp = lPlayer == null ? null : mWarps.FirstOrDefault(w => w.Enabled
                    && Math.Abs(lPlayer.X - w.X) <= w.SizeX && Math.Abs(lPlayer.Z - w.Z) <= w.SizeZ);
                bool lWasInside = mInsideWarp[i];
                // Being inside is recorded before the other checks, so a player who walked in
                // during passive mode must step out and back in to trigger the warp.
                mInsideWarp[i] = lWarp != null;
                if (lWarp == null || lWasInside || State != STATE.PLAY || PassiveMode || !Code.ConditionHasLife(lPlayer))
                {
                    continue;
                }
                // Fires only on entering, in PLAY, outside passive mode and for a player with
                // life.
                mListener.PerformWarp(lWarp.Destination, lPlayer);
            }
        }
        #endregion

        #region Camera
        public void ScrollLock()
        {
            // Stops horizontal camera movement only; the vertical follow keeps running.
            mScrollLocked = true;
        }

        public void ScrollUnlock()
        {
            mScrollLocked = false;
        }

        public void ScrollSetLead()
        {
            mScrollLead = true;
        }

        public void ScrollSetCentered()
        {
            mScrollLead = false;
        }

        public void ScrollAdjustSuddenly()
        {
            mScrollSuddenly = true;
        }

        public void BoundsLock()
        {
            mBoundsLocked = true;
            // Freezes the allowed range at the current position, so the camera stays put until
            // BoundsUnlock.
            mBoundsMin = CurrentCameraPos;
            mBoundsMax = CurrentCameraPos;
        }

        public void BoundsUnlock()
        {
            mBoundsLocked = false;
        }

        /// <summary>
        /// The camera follows the players beyond the walls (used by final cutscenes).
        /// </summary>
        public void FreeCameraEnabled()
        {
            // ClampCameraPos then skips walls and sectors and ApplyCamera removes the field
            // borders; ResetValues turns it off again.
            mFreeCamera = true;
        }

        private float GetCameraTarget()
        {
            // A focused character overrides the players for this frame.
            if (mFocusCharacter != null)
            {
                return mFocusCharacter.X;
            }
            float lSum = 0f;
            int lCount = 0;
            float lLead = float.NaN;
            foreach (GameCharacter lPlayer in mPlayers)
            {
                // A player walking off the screen, or gone off it, is not followed, or he would take the screen with him
                if (lPlayer == null || lPlayer.IsDead || lPlayer.IsFlagEnabled(Code.FLAG_WANT_LEAVE_SCREEN)
                    && (lPlayer.IsFlagEnabled(Code.FLAG_TRYING_TO_REACH_PLACE) || Code.Utils.IsOutOfScreen(lPlayer)))
                {
                    continue;
                }
                lSum += lPlayer.X;
                lCount++;
                // The lead is the player furthest along Direction, e.g. rightward players at 100
                // and 200 give 200, while centred mode gives 150.
                if (float.IsNaN(lLead) || (lPlayer.X - lLead) * Direction > 0)
                {
                    lLead = lPlayer.X;
                }
            }
            // With no player to follow the camera stays where it is.
            if (lCount == 0)
            {
                return CurrentCameraPos;
            }
            return mScrollLead ? lLead : lSum / lCount;
        }

        private float ClampCameraPos(float aPos, bool aIgnoreLocks)
        {
            // A bounds lock wins over everything unless locks are ignored, as in Start.
            if (!aIgnoreLocks && mBoundsLocked)
            {
                return MathBasics.Clamp(aPos, mBoundsMin, mBoundsMax);
            }
            if (mFreeCamera)
            {
                return aPos;
            }
            // The camera centre keeps half a screen from each wall, e.g. walls 0 and 1000 give 177
            // to 823.
            float lMin = LeftWall + HALF_SCREEN_WIDTH;
            float lMax = Math.Max(lMin, RightWall - HALF_SCREEN_WIDTH);
            // While a sector plays, the camera stays within its position less TrimLeft and plus
            // TrimRight.
            if (mCurrentSector != null)
            {
                lMin = Math.Max(lMin, mCurrentSector.Position - mCurrentSector.TrimLeft);
                lMax = Math.Min(lMax, mCurrentSector.Position + mCurrentSector.TrimRight);
            }
            else if (mNextSectorIndex < mSectorOrder.Count)
            {
                // Between sectors the camera may not pass the next sector's position, e.g.
                // rightward with the next sector at 500 the range becomes 177 to 500.
                if (Direction > 0)
                {
                    lMax = Math.Min(lMax, mSectorOrder[mNextSectorIndex].Position);
                }
                else
                {
                    lMin = Math.Max(lMin, mSectorOrder[mNextSectorIndex].Position);
                }
            }
            // If the minimum ended up above the maximum, the camera is held at the maximum.
            return MathBasics.Clamp(aPos, Math.Min(lMin, lMax), lMax);
        }

        private float GetCameraYTarget()
        {
            float lSum = 0f;
            int lCount = 0;
            foreach (GameCharacter lPlayer in mPlayers)
            {
                if (lPlayer != null && !lPlayer.IsDead)
                {
                    // Floors are taken under each living player, ignoring walls.
                    lSum += GameField.Inst.GetFloorAtWithoutWalls(lPlayer.IntX, lPlayer.IntZ, true);
                    lCount++;
                }
            }
            // E.g. an average floor of 150 gives 150 - 128 = 22; with no living player the current
            // offset is kept.
            float lOffset = lCount == 0 ? mCameraY : lSum / lCount - FLOOR_REFERENCE;
            // The clamp range defaults to 0..0 after ResetValues, so the camera does not move
            // vertically until a listener sets MinCameraY and MaxCameraY.
            return MathBasics.Clamp(lOffset, MinCameraY, MaxCameraY);
        }

        private void UpdateCamera(float aDelta)
        {
            if (!mScrollLocked)
            {
                // The target is clamped with the locks on, so bounds locks and sector limits apply
                // during play.
                float lTarget = ClampCameraPos(GetCameraTarget(), false);
                if (mScrollSuddenly)
                {
                    CurrentCameraPos = lTarget;
                }
                else
                {
                    // Moves at most CAMERA_SPEED * aDelta, e.g. 4 units in a 1/60 second frame.
                    CurrentCameraPos = MathBasics.MoveValue(CurrentCameraPos, lTarget, CAMERA_SPEED * aDelta);
                }
            }
            float lTargetY = GetCameraYTarget();
            mCameraY = mScrollSuddenly ? lTargetY : MathBasics.MoveValue(mCameraY, lTargetY, CAMERA_SPEED * 0.5f * aDelta);
            // A sudden adjustment lasts one update only.
            mScrollSuddenly = false;
            ApplyCamera();
        }

        private void ApplyCamera()
        {
            // The field camera takes the left edge, while CurrentCameraPos is the screen centre.
            int lX = CurrentCameraPosRounded - HALF_SCREEN_WIDTH;
            GameField.Inst.Camera.X = lX;
            // Vertical position is the followed floor offset plus the alignment offset plus the
            // rail's altitude at the camera centre.
            GameField.Inst.Camera.Y = MathBasics.Round(mCameraY) + CameraVerticalAligmentOffset + GameField.Inst.GetCameraRail().GetAltitudeAt(CurrentCameraPosRounded);
            // Free camera lifts the field borders; otherwise they follow the stage walls.
            GameField.Inst.ForceBorderLeft = mFreeCamera ? int.MinValue : LeftWall;
            GameField.Inst.ForceBorderRight = mFreeCamera ? int.MaxValue : RightWall;
        }
        #endregion

        #region Talks and HUD Messages
        /// <summary>
        /// Shows a talk balloon over a character ("Name#text" shows a name); it closes when a player presses a button or after a while.
        /// </summary>
        internal void ShowTalk(GameCharacter aSpeaker, string aText, int aOffsetX, int aOffsetY, int aDirection)
        {
            string lName = null;
            // Only the first '#' splits, e.g. "BOSS#hello" gives name "BOSS" and text "hello".
            int lSeparator = aText.IndexOf('#');
            if (lSeparator >= 0)
            {
                lName = aText.Substring(0, lSeparator);
                aText = aText.Substring(lSeparator + 1);
            }
            // The text is used as a key into the text manager when it is one; otherwise it is
            // shown as written.
            if (Assets.TEXT_MANAGER.HasText(aText))
            {
                aText = Assets.TEXT_MANAGER.GetText(aText);
            }
            // Balloons queue; only the first in the list is shown and timed.
            mTalks.Add(new TalkBalloon { Speaker = aSpeaker, Name = lName, Text = aText, OffsetX = aOffsetX, OffsetY = aOffsetY, Direction = aDirection });
        }

        public bool IsTextReady()
        {
            // True once every queued balloon has closed.
            return mTalks.Count == 0;
        }

        private void UpdateTalks(float aDelta)
        {
            if (mTalks.Count == 0)
            {
                return;
            }
            TalkBalloon lTalk = mTalks[0];
            lTalk.Time += aDelta;
            bool lPressed = false;
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Any attack or jump press of a human player counts.
                if (IsHumanPlayerSlot(i) && (GetController(i).IsPressed("atk") || GetController(i).IsPressed("jmp")))
                {
                    lPressed = true;
                }
            }
            // Reading time grows with length, e.g. 50 characters stay 1.5 + 50 * 0.06 = 4.5
            // seconds.
            float lReadTime = 1.5f + lTalk.Text.Length * 0.06f;
            // A balloon also closes on a skip request or when its speaker dies; at most one closes
            // per frame.
            if (IsTryingSkipCutscene || lTalk.Time > lReadTime || (lPressed && lTalk.Time > TEXT_MIN_TIME) || lTalk.Speaker.IsDead)
            {
                mTalks.RemoveAt(0);
            }
        }

        public void ShowNotification(int aPlayerIndex, string aText, Color aColor)
        {
            // Notifications are drawn over the given player's HUD column.
            mNotifications.Add(new Notification { PlayerIndex = aPlayerIndex, Text = aText, Color = aColor });
        }

        public void BlinkHud(GameCharacter aCharacter, Color aColor, float aTime, float aFrequency)
        {
            int lIndex = GetPlayerIndex(aCharacter);
            if (lIndex != -1)
            {
                // Calls for characters that are not players are ignored.
                BlinkHud(lIndex, aColor, aTime, aFrequency);
            }
        }

        public void BlinkHud(int aPlayerIndex, Color aColor, float aTime, float aFrequency)
        {
            // aPlayerIndex must be 0..2, since the arrays are indexed directly.
            mHudBlinkColor[aPlayerIndex] = aColor;
            mHudBlinkTime[aPlayerIndex] = aTime;
            mHudBlinkFrequency[aPlayerIndex] = aFrequency;
        }

        public void KeepHudRequest()
        {
            // Holds for one HUD update only; UpdateHud clears it, so it must be requested every
            // frame.
            mKeepHud = true;
        }

        private void UpdateHud(float aDelta)
        {
            // HudEnterValue 1 means hidden; it moves at 2 per second, so the HUD slides out in
            // half a second.
            bool lHide = PassiveMode && !mKeepHud;
            HudEnterValue = MathBasics.MoveValue(HudEnterValue, lHide ? 1f : 0f, aDelta * 2f);
            // Cutscene bars grow in passive mode only when UseCutsceneBars is on.
            mCutsceneBarsValue = MathBasics.MoveValue(mCutsceneBarsValue, PassiveMode && UseCutsceneBars ? 1f : 0f, aDelta * 2f);
            mKeepHud = false;

            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                // Blink time counts down to zero; the bars update even for empty slots.
                mHudBlinkTime[i] = Math.Max(0f, mHudBlinkTime[i] - aDelta);
                mLifeBars[i].Update(aDelta);
                mEnemyBars[i].Update(aDelta);

                GameCharacter lPlayer = mPlayers[i];
                if (lPlayer == null)
                {
                    continue;
                }
                int lLife = (int)lPlayer.GetNum(Code.NUM_LIFE, 0);
                int lMaxLife = (int)lPlayer.GetNum(Code.NUM_LIFE_MAX, 1);
                Image lLifeImage;
                if (!lPlayer.ImageLibrary.TryGetImage("life_image", out lLifeImage))
                {
                    lLifeImage = null;
                }
                // The name comes from the display-name property, else the upper-cased descriptor
                // name; PrevLife uses last frame's life so the bar can show the change.
                mLifeBars[i].SetData(new EnergyBar.UpdateData
                {
                    Id = lPlayer.Id,
                    Name = lPlayer.GetProperty(Code.PROPERTY_DISPLAY_NAME_UPPER, lPlayer.CurrentDescriptor.Name.ToUpperInvariant()),
                    Life = lLife,
                    PrevLife = mLastLife[i] < 0 ? lLife : mLastLife[i],
                    MaxLife = lMaxLife,
                    CharacterImage = lLifeImage,
                    MarkValue = lPlayer.GetNum(Code.NUM_LIFE_RECOVERY_MARK, 0) / lMaxLife,
                    RealLife = lLife,
                    RealMaxLife = lMaxLife
                });
                mLastLife[i] = lLife;

                // The enemy bar data is read from the player's "_var_dmg_en" variable.
                EnergyBar.UpdateData lEnemyData = lPlayer.VarTryGetValue<EnergyBar.UpdateData>("_var_dmg_en");
                // Pushed only for a non-zero id that differs from the last data, so the bar is not
                // reset every frame while the same target shows.
                if (lEnemyData.Id != 0 && (lEnemyData.Id != mLastEnemyData[i].Id || lEnemyData.Life != mLastEnemyData[i].Life || lEnemyData.PrevLife != mLastEnemyData[i].PrevLife))
                {
                    mEnemyBars[i].SetData(lEnemyData);
                    mLastEnemyData[i] = lEnemyData;
                }
            }

            foreach (Notification lNotification in mNotifications)
            {
                lNotification.Time += aDelta;
            }
            // Notifications are removed after two seconds.
            mNotifications.RemoveAll(n => n.Time > NOTIFICATION_TIME);

            // The GO arrow runs only between sectors in play, outside passive mode, and before the
            // stage end is reached.
            bool lCanScroll = State == STATE.PLAY && mCurrentSector == null && !IsStageEndReached() && !PassiveMode;
            mGoArrowTime = lCanScroll && EnabledGOAnimation ? mGoArrowTime + aDelta : 0f;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the game image, the listener's drawing, the HUD (life, score, combo, timer), the gadgets and the fade.
        /// </summary>
        public void Draw(Painter g, float aTime)
        {
            // The shader applies only to the game surface; later layers are drawn without it.
            if (Shader != null)
            {
                g.AddShaderModeChange(Shader);
            }
            g.DrawBitmap(Assets.SURFACE_INGAME_CLEAN.GetBitmap(), 0, 0, 1f, 1f, Palette.WHITE, 1f);
            if (Shader != null)
            {
                g.AddShaderModeChange(null);
            }

            mListener.CustomDraw(g);
            DrawWarps(g, aTime);
            DrawTalks(g);

            // Bars grow to 16 pixels at the top and bottom of the screen, eased.
            if (mCutsceneBarsValue > 0f)
            {
                int lBarHeight = MathBasics.Round(Interpolation.EaseOutQuad(mCutsceneBarsValue) * 16);
                g.DrawRectangle(new Rectangle(0, 0, SCREEN_WIDTH, lBarHeight), Palette.BLACK, 1f);
                g.DrawRectangle(new Rectangle(0, SCREEN_HEIGHT - lBarHeight, SCREEN_WIDTH, lBarHeight), Palette.BLACK, 1f);
            }

            // The default HUD is drawn only when enabled and outside how-to-play mode.
            if (UseDefaultHud && !HowToPlayMode)
            {
                DrawHud(g, aTime);
            }

            // Non-topmost gadgets are painted before the fade, so a fade covers them.
            foreach (Gadget lGadget in mGadgets.Where(o => !o.TopMost).ToArray())
            {
                lGadget.Paint(g);
            }

            // The fade is a black rectangle whose alpha is the fade value.
            if (mFadeValue > 0f)
            {
                g.DrawRectangle(new Rectangle(0, 0, SCREEN_WIDTH, SCREEN_HEIGHT), Palette.BLACK, mFadeValue);
            }

            foreach (Gadget lGadget in mGadgets.Where(o => o.TopMost).ToArray())
            {
                lGadget.Paint(g);
            }
        }

        private void DrawHud(Painter g, float aTime)
        {
            // The HUD moves up to 48 pixels up, eased, as HudEnterValue goes from 0 to 1.
            int lHudY = Commands.GetInterpolatedValue(HudEnterValue, 0f, 1f, Interpolation.EaseInQuad, 0, -48);
            ImageFont lFont = Assets.FONT_SMALL;

            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                if (!GameSession.Inst.ActivePlayers[i])
                {
                    continue;
                }
                // Each player gets a column 118 pixels wide: x = 8, 126 and 244.
                int lX = 8 + i * 118;
                int lY = lHudY + 4;
                Color lColor = Palette.WHITE;
                // The blink colour shows in the first half of each cycle, with the frequency in
                // cycles per second, while blink time remains.
                if (mHudBlinkTime[i] > 0f && (aTime * mHudBlinkFrequency[i]) % 1f < 0.5f)
                {
                    lColor = mHudBlinkColor[i];
                }

                g.DrawText((i + 1) + "P " + GameSession.Inst.GetScore(i).ToString("000000"), lFont, new Vector2D(lX, lY), 0, lColor, 1f);
                if (mPlayers[i] == null)
                {
                    // An empty slot shows GAME OVER once the player is out, and nothing otherwise.
                    g.DrawText(mPlayerOut[i] ? "GAME OVER" : "", lFont, new Vector2D(lX, lY + 10), 0, Palette.GRAY, 1f);
                    continue;
                }
                g.DrawText("x" + GameSession.Inst.Lives[i], lFont, new Vector2D(lX + 80, lY), 0, lColor, 1f);
                mLifeBars[i].Draw(g, lX + 60, lY + 18, 1f, aTime);

                float lSp = MathBasics.Clamp(mPlayers[i].GetNum(Code.NUM_SP_METER_VALUE, 0), 0f, 1f);
                g.DrawRectangle(new Rectangle(lX, lY + 26, 40, 2), Palette.DARK_GRAY, 1f);
                // A 40 pixel SP meter, e.g. 0.5 fills 20 pixels; a full meter turns sky blue.
                g.DrawRectangle(new Rectangle(lX, lY + 26, (int)(40 * lSp), 2), lSp >= 1f ? Palette.SKYBLUE : Palette.BLUE, 1f);

                if (mCombo[i] > 1)
                {
                    // Combos of two hits or more are shown, fading out during the last half second
                    // of the combo window.
                    g.DrawText(mCombo[i] + " HITS", lFont, new Vector2D(lX, lY + 32), 0, Palette.YELLOW, MathBasics.Clamp(mComboTime[i] * 2f, 0f, 1f));
                }
                mEnemyBars[i].Draw(g, lX + 60, lY + 48, 1f, aTime);
            }

            foreach (Notification lNotification in mNotifications)
            {
                int lX = 8 + lNotification.PlayerIndex * 118;
                // Notifications rise 8 pixels per second and fade linearly over their two seconds.
                g.DrawText(lNotification.Text, lFont, new Vector2D(lX, lHudY + 14 - (int)(lNotification.Time * 8)), 0, lNotification.Color, 1f - lNotification.Time / NOTIFICATION_TIME);
            }

            // The clock is drawn only below an hour; e.g. 125.2 seconds round up to 126 and read
            // "2:06", in red below 10 seconds.
            if (mTimer < 60f * 60f)
            {
                int lSeconds = Math.Max(0, (int)Math.Ceiling(mTimer));
                string lTime = (lSeconds / 60) + ":" + (lSeconds % 60).ToString("00");
                DrawAlignedText(g, lTime, Assets.FONT_DEFAULT, HALF_SCREEN_WIDTH, lHudY + SCREEN_HEIGHT - 12, mTimer < 10f ? Palette.RED : Palette.WHITE, 1f, 0);
            }

            // The stage name shows bottom right only in story mode and when it is not empty.
            if (VisibleTitleThumbnail && GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY && GameSession.Inst.CurrentStageDisplayName != "")
            {
                DrawAlignedText(g, GameSession.Inst.CurrentStageDisplayName, lFont, SCREEN_WIDTH - 4, lHudY + SCREEN_HEIGHT - 10, Palette.GRAY, 1f, 1);
            }
            if (VisibleSpeedrunData && Globals.GetGlobalBool("show_speedrun_data", false))
            {
                float lPlayTime = GameSession.Inst.CurrentPlayTime;
                // Play time is shown bottom left as minutes and seconds when the
                // "show_speedrun_data" global is on.
                DrawAlignedText(g, ((int)lPlayTime / 60) + ":" + ((int)lPlayTime % 60).ToString("00"), lFont, 4, lHudY + SCREEN_HEIGHT - 10, Palette.GRAY, 1f, -1);
            }

            // The GO arrow blinks, shown for half of each second, on the side the stage scrolls
            // toward.
            if (mGoArrowTime > 0f && (mGoArrowTime % 1f) < 0.5f)
            {
                int lArrowX = Direction > 0 ? SCREEN_WIDTH - 48 : 16;
                DrawAlignedText(g, Direction > 0 ? "GO >" : "< GO", Assets.FONT_DEFAULT, lArrowX, 64, Palette.YELLOW, 1f, -1);
            }
        }

        /// <summary>
        /// Draws a line of text left (-1), centered (0) or right (1) aligned on a point.
        /// </summary>
        private static void DrawAlignedText(Painter g, string aText, ImageFont aFont, int aX, int aY, Color aColor, float aAlpha, int aAlign)
        {
            if (aAlign == 0)
            {
                // Centring shifts by half the text width, e.g. 40 pixels of text at x = 177 start
                // at 157; right alignment shifts by the full width.
                aX -= aFont.MeasureStringWidth(aText) / 2;
            }
            else if (aAlign > 0)
            {
                aX -= aFont.MeasureStringWidth(aText);
            }
            g.DrawText(aText, aFont, new Vector2D(aX, aY), 0, aColor, aAlpha);
        }

        private void DrawWarps(Painter g, float aTime)
        {
            // Warp arrows are hidden in passive mode and for disabled warps.
            if (PassiveMode)
            {
                return;
            }
            Coord2D lCamera = GameField.Inst.Camera.TopLeft;
            foreach (Warp lWarp in mWarps)
            {
                if (!lWarp.Enabled)
                {
                    continue;
                }
                // The arrow stands 48 pixels above the floor point under the warp, in screen
                // space.
                Coord2D lPos = GameField.Perspective(new Coord3D(lWarp.X, GameField.Inst.GetFloorAtWithoutWalls(lWarp.X, lWarp.Z, true), lWarp.Z)) - lCamera;
                string lName = GetWarpName(lWarp.Destination);
                // A warp name without a '<', '>' or '^' prefix gets the '^' arrow.
                string lArrow = lName.Length > 0 && (lName[0] == '<' || lName[0] == '>' || lName[0] == '^') ? lName.Substring(0, 1) : "^";
                // The arrow bobs up and down by up to 2 pixels once per second.
                int lBounce = MathBasics.Round(MathBasics.Sin((aTime % 1f) * MathBasics.TWO_PI) * 2);
                DrawAlignedText(g, lArrow, Assets.FONT_DEFAULT, lPos.X, lPos.Y - 48 + lBounce, Palette.YELLOW, 1f, 0);
            }
        }

        private void DrawTalks(Painter g)
        {
            if (mTalks.Count == 0)
            {
                return;
            }
            TalkBalloon lTalk = mTalks[0];
            ImageFont lFont = Assets.FONT_DEFAULT;
            string lText = lTalk.Name == null ? lTalk.Text : lTalk.Name + ":\n" + lTalk.Text;
            string[] lLines = lText.Split('\n');
            // The balloon is as wide as the longest line plus 8 pixels; the name, when given,
            // takes its own line ending in ':'.
            int lWidth = lLines.Max(l => lFont.MeasureStringWidth(l)) + 8;
            int lHeight = lLines.Length * lFont.CharSize.Y + 6;

            Coord2D lHead = GameField.Perspective(lTalk.Speaker.GetVisualWorldPosition()) - GameField.Inst.Camera.TopLeft;
            // The tail point starts at the speaker's projected position, shifted by the speaker's
            // talk-point numbers (X mirrored by facing), its tallness and the talk offsets.
            int lPointX = lHead.X + (int)(lTalk.Speaker.GetNum("_talk_point_distance_x", 0) * lTalk.Speaker.DirectionValue) + lTalk.OffsetX;
            int lPointY = lHead.Y - lTalk.Speaker.Tallness + (int)lTalk.Speaker.GetNum("_talk_point_distance_y", 0) + lTalk.OffsetY;
            // With a positive direction the balloon starts 16 pixels left of the point, otherwise
            // it ends 16 pixels right of it; it is clamped 4 pixels inside the screen.
            int lRectX = MathBasics.Clamp(lPointX - (lTalk.Direction > 0 ? 16 : lWidth - 16), 4, SCREEN_WIDTH - lWidth - 4);
            // The balloon sits 12 pixels above the tail point, moved down when that would leave
            // the top of the screen.
            int lRectY = MathBasics.Clamp(lPointY - lHeight - 12, 4, SCREEN_HEIGHT - lHeight - 4);
            Rectangle lRect = new Rectangle(lRectX, lRectY, lWidth, lHeight);

            Commands.DrawCustomTextBalloon(g, lRect, Palette.WHITE, 1f, Palette.BLACK, 1f, lPointX, lPointX, lPointY);
            g.DrawText(lText, lFont, new Vector2D(lRect.X + 4, lRect.Y + 3), 0, Palette.BLACK, 1f);
        }
        #endregion
    }
}
