namespace DorteRia
{
    /// <summary>
    /// Pad direction relative to the facing of a character.
    /// </summary>
    public enum PadDir
    {
        /// <summary>
        /// FORWARD and BACK follow the character's facing, not the screen's sides.
        /// </summary>
        UP,
        DOWN,
        FORWARD,
        BACK
    }
}
