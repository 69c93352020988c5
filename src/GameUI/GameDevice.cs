namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// Indexes of an input profile's keys, in the order of InputConfigComponent.OriginalIndexNames.
    /// </summary>
    static class GameDevice
    {
        /// <summary>
        /// These values must match the slots of Data.Indexs and the order of the default layouts in
        /// Data.
        /// </summary>
        public const int KEY_UP = 0;
        public const int KEY_DOWN = 1;
        public const int KEY_LEFT = 2;
        public const int KEY_RIGHT = 3;
        public const int KEY_ATTACK = 4;
        public const int KEY_JUMP = 5;
        public const int KEY_SPECIAL = 6;
        public const int KEY_START = 7;
        public const int KEY_BACK = 8;
    }
}
