namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Background group indices (CollageBackground.GroupControls) the stages toggle: lights, shadows and lit variants.
    /// </summary>
    public static class GameData
    {
        public const int L1 = 1;
        public const int L2 = 2;
        public const int L3 = 3;
        public const int L4 = 4;
    }
}
