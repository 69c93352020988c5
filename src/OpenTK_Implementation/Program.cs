/*
 * Starts the game on an OTKCore, passing it the save file's text when that file exists, and a
 * callback that ExternalCall answers. The callback copies and pastes clipboard text through
 * Windows Forms, and changes fullscreen state and window size on the same core the game runs on.
 */
using System;
using System.IO;
using IxnoNix.Framework;
using BeatEmUpGame;
using BeatEmUpGame.Data;

namespace OpenTK_Implementation
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            OTKCore core = new OTKCore(null);
            // With no save file, null is passed and the game gets no save data.
            string save_data = File.Exists(Unsaved.SAVE_DATA_FILE) ? File.ReadAllText(Unsaved.SAVE_DATA_FILE) : null;
            BeatEmUpGame.Program.Run(core, aEvent => ExternalCall(core, aEvent), save_data, args);
        }

        /// <summary>
        /// What the game asks through App.Inst.CallEvent: the editors' clipboard ("copy:" + text, "paste") and the window
        /// modes (Program.APP_EVENT_*, Constants.Events). Achievements (Constants.REQ) have no store here.
        /// </summary>
        static object ExternalCall(OTKCore aCore, object aEvent)
        {
            if (aEvent is Constants.Events)
            {
                // An enum event is turned into its int value so that it reaches the int switch
                // below.
                aEvent = (int)(Constants.Events)aEvent;
            }

            string lText = aEvent as string;
            if (lText != null && lText.StartsWith("copy:"))
            {
                // Everything after the prefix goes to the clipboard, e.g. "copy:abc" stores "abc".
                System.Windows.Forms.Clipboard.SetText(lText.Substring("copy:".Length));
            }
            else if (lText == "paste")
            {
                // This is the only branch that returns a value; every other event returns null.
                return System.Windows.Forms.Clipboard.GetText();
            }
            else if (aEvent is int)
            {
                switch ((int)aEvent)
                {
                    case BeatEmUpGame.Program.APP_EVENT_ENTER_FULLSCREEN:
                        aCore.SetFullscreen(true);
                        break;
                    // Leaving fullscreen also resets the window to the screen size times the
                    // current WINDOW_SCALE.
                    case BeatEmUpGame.Program.APP_EVENT_ENTER_WINDOW_MODE:
                        aCore.SetFullscreen(false);
                        aCore.SetWindowSize(Constants.SCREEN_WIDTH * Constants.WINDOW_SCALE, Constants.SCREEN_HEIGHT * Constants.WINDOW_SCALE);
                        break;
                    case BeatEmUpGame.Program.APP_EVENT_DEBUG_SWITCH_FULLSCREEN:
                        aCore.SetFullscreen(!aCore.IsFullscreen);
                        break;
                    case BeatEmUpGame.Program.APP_EVENT_DEBUG_WINDOW_SIZE:
                        // Cycles the scale 1, 2, 3, 4, 1: from 4, 4 % 4 + 1 = 1; from 2, 2 % 4 + 1
                        // = 3. The new value stays in Constants, so a later switch to window mode
                        // keeps it.
                        Constants.WINDOW_SCALE = Constants.WINDOW_SCALE % 4 + 1;
                        aCore.SetWindowSize(Constants.SCREEN_WIDTH * Constants.WINDOW_SCALE, Constants.SCREEN_HEIGHT * Constants.WINDOW_SCALE);
                        break;
                }
            }
            return null;
        }
    }
}
