namespace BeatEmUpGame
{
    /// <summary>
    /// Window events the game sends to the host through App.Inst.CallEvent (as ints).
    /// </summary>
    public enum EventType
    {
        SWITCH_FULLSCREEN = Program.APP_EVENT_DEBUG_SWITCH_FULLSCREEN,
        SWITCH_WINDOW_SIZE = Program.APP_EVENT_DEBUG_WINDOW_SIZE,
    }
}
