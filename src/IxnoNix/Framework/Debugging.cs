namespace IxnoNix.Framework
{
    /// <summary>
    /// Switches of the debug tools, shared by the app and the game.
    /// </summary>
    public static class Debugging
    {
        public static bool DisableShaders { get; set; }
        public static int MasterVolume { get; set; } = 10;
        public static int FastForwardLevel { get; set; }
        public static bool MutedBgm { get; set; }
        public static bool ShowStadistics { get; set; }
        public static bool ShowKeyboardInput { get; set; }
        public static bool ShowGameControls { get; set; }
        public static bool ShowReplayCommands { get; set; }
    }
}
