namespace BeatEmUpGame
{
    /// <summary>
    /// Horizontal alignment of a text or panel against its x coordinate, as the drawing helpers take it.
    /// </summary>
    public static class Alignment
    {
        public const int LEFT = -1;
        public const int CENTER = 0;
        public const int RIGHT = 1;
    }
}
