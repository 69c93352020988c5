/*
 * Holds a debug switch for drawing collision outlines, toggled through the app's debug-key events
 * once Initialize has subscribed to them.
 */
using IxnoNix.Framework;

namespace BeatEmUpGame.Tests
{
    public static class TestFlags
    {
        public static bool VisibleCollisions { get; set; }

        public static void Initialize()
        {
            App.Inst.OnPressDebugKey += Inst_OnPressDebugKey;
            App.Inst.OnReleaseDebugKey += Inst_OnReleaseDebugKey;
        }

        static void Inst_OnReleaseDebugKey(int obj)
        {
            
        }

        static void Inst_OnPressDebugKey(int obj)
        {
            // The toggle only responds while the debug pause is on; key code 99 flips the flag on
            // each press.
            if (App.Inst.DebugPause)
            {
                if (obj == 99)
                    VisibleCollisions = !VisibleCollisions;
            }
        }
    }
}
