/*
 * A mutable value type that holds an app's startup settings: window and main surface sizes,
 * scaling, vsync and frame cap, run mode, replay options, pausing on focus loss, a listener and
 * debug key bindings. Default builds a fully preset value, and Create starts from Default and
 * overrides only the sizes, smoothing and vsync. Because it is a struct, assigning it copies every
 * field. The tag arrays and the listener are references, though, so such copies still share them.
 */
namespace IxnoNix.Framework
{
    public struct AppDescriptor
    {
        private string caption;
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        private uint displayWidth;
        public uint DisplayWidth
        {
            get { return displayWidth; }
            set { displayWidth = value; }
        }
        private uint displayHeight;
        public uint DisplayHeight
        {
            get { return displayHeight; }
            set { displayHeight = value; }
        }
        private uint mainSurfaceWidth;
        public uint MainSurfaceWidth
        {
            get { return mainSurfaceWidth; }
            set { mainSurfaceWidth = value; }
        }
        private uint mainSurfaceHeight;
        public uint MainSurfaceHeight
        {
            get { return mainSurfaceHeight; }
            set { mainSurfaceHeight = value; }
        }
        private bool fullscreen;
        public bool FullscreenAtStart
        {
            get { return fullscreen; }
            set { fullscreen = value; }
        }
        private SCALE_MODE scaleMode;
        public SCALE_MODE ScaleMode
        {
            get { return scaleMode; }
            set { scaleMode = value; }
        }
        private bool smoothScale;
        public bool SmoothScale
        {
            get { return smoothScale; }
            set { smoothScale = value; }
        }
        private bool integerScale;
        public bool IntegerScale
        {
            get { return integerScale; }
            set { integerScale = value; }
        }
        private bool vsync;
        public bool Vsync
        {
            get { return vsync; }
            set { vsync = value; }
        }
        private uint maxFps;
        public uint MaxFps
        {
            get { return maxFps; }
            set { maxFps = value; }
        }

        private MODE mode;
        public MODE Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        private string replayFile;
        public string ReplayFile
        {
            get { return replayFile; }
            set { replayFile = value; }
        }
        private string replaySaveData;
        public string ReplaySaveData
        {
            get { return replaySaveData; }
            set { replaySaveData = value; }
        }
        private string replayCheckVersionString;
        public string ReplayCheckVersionString
        {
            get { return replayCheckVersionString; }
            set { replayCheckVersionString = value; }
        }
        private bool autoSaveReplay;
        public bool AutoSaveReplay
        {
            get { return autoSaveReplay; }
            set { autoSaveReplay = value; }
        }
        /// <summary>
        /// Default leaves this null, as it does ReplayOnlyTags, ReplaySaveData and Listener, so
        /// readers must allow for null unless a caller sets them.
        /// </summary>
        private string[] replaySkipTags;
        public string[] ReplaySkipTags
        {
            get { return replaySkipTags; }
            set { replaySkipTags = value; }
        }
        private string[] replayOnlyTags;
        public string[] ReplayOnlyTags
        {
            get { return replayOnlyTags; }
            set { replayOnlyTags = value; }
        }
        private bool pauseWhenLosesFocus;
        public bool PauseWhenLosesFocus
        {
            get { return pauseWhenLosesFocus; }
            set { pauseWhenLosesFocus = value; }
        }
        private IAppListener listener;
        public IAppListener Listener
        {
            get { return listener; }
            set { listener = value; }
        }
        private bool useDebugKeys;
        public bool UseDebugKeys
        {
            get { return useDebugKeys; }
            set { useDebugKeys = value; }
        }
        /// <summary>
        /// The four debug keys are stored on every descriptor. Default sets them to P, O, Tab and
        /// LShift while leaving UseDebugKeys false.
        /// </summary>
        private Key debugKeyPause;
        public Key DebugPauseKey
        {
            get { return debugKeyPause; }
            set { debugKeyPause = value; }
        }
        private Key debugKeyAdvanceFrame;
        public Key DebugKeyAdvanceFrame
        {
            get { return debugKeyAdvanceFrame; }
            set { debugKeyAdvanceFrame = value; }
        }
        private Key debugKeyFastForward;
        public Key DebugKeyFastForward
        {
            get { return debugKeyFastForward; }
            set { debugKeyFastForward = value; }
        }
        private Key debugKeyFastForwardAlt;
        public Key DebugKeyFastForwardAlt
        {
            get { return debugKeyFastForwardAlt; }
            set { debugKeyFastForwardAlt = value; }
        }

        /// <summary>
        /// Each read builds a new value, so changing the returned copy never alters what later
        /// reads of Default return. Fields the initializer omits keep their zero values, including
        /// the ReplayIgnore flags and PauseWhenReplayEnds, which start false.
        /// </summary>
        public static AppDescriptor Default
        {
            get
            {
                return new AppDescriptor()
                {
                    caption = "App",
                    displayWidth = 640,
                    displayHeight = 480,
                    mainSurfaceWidth = 320,
                    mainSurfaceHeight = 240,
                    fullscreen = false,
                    scaleMode = SCALE_MODE.FULL,
                    vsync = false,
                    maxFps = 0,
                    mode = MODE.NORMAL,
                    smoothScale = false,
                    integerScale = false,
                    useDebugKeys = false,
                    debugKeyPause = Key.P, debugKeyAdvanceFrame = Key.O,
                    debugKeyFastForward = Key.Tab, debugKeyFastForwardAlt = Key.LShift,
                    replayFile = "noName",
                    replayCheckVersionString = "",
                    pauseWhenLosesFocus = true,
                    autoSaveReplay = true,
                };
            }
        }

        /// <summary>
        /// The display size is the surface size times aWindowScale, truncated toward zero by the
        /// uint cast. For example, 321×240 at scale 2.5 gives 802.5×600, which becomes 802×600.
        /// Every other setting keeps its Default value.
        /// </summary>
        public static AppDescriptor Create(uint aScreenWidth, uint aScreenHeight, float aWindowScale = 1.0f, bool aSmoothScale = true, bool aVsync = true)
        {
            // d is a local copy, so the setters below change only the value that is returned.
            AppDescriptor d = AppDescriptor.Default;
            d.MainSurfaceWidth = aScreenWidth;
            d.MainSurfaceHeight = aScreenHeight;
            d.DisplayWidth = (uint)(aWindowScale * aScreenWidth);
            d.DisplayHeight = (uint)(aWindowScale * aScreenHeight);
            d.SmoothScale = aSmoothScale;
            d.Vsync = aVsync;
            d.AutoSaveReplay = true;
            return d;
        }

        /// <summary>
        /// Default selects NORMAL. The other two members are replay modes that work with the Replay
        /// settings above.
        /// </summary>
        public enum MODE { NORMAL, REPLAY, REPLAY_SAVING };

        /// <summary>
        /// These auto-properties are not set in Default, so they start false on every preset
        /// descriptor.
        /// </summary>
        public bool ReplayIgnoreMouse { get; set; }
        public bool ReplayIgnoreJoypads { get; set; }
        public bool ReplayIgnoreKeyboard { get; set; }

        public bool PauseWhenReplayEnds { get; set; }

        /// <summary>
        /// Default uses FULL.
        /// </summary>
        public enum SCALE_MODE { NO_SCALE, KEEP_ASPECT_RATIO, FULL, KEEP_PIXEL_ASPECT };
    }
}
