/*
 * Shows the testing notice, word-wrapped and centred vertically, and waits for an accept press
 * before moving to the initial state. Accepting is allowed once save data says the notice was
 * read, or after five seconds on screen. Accepting also sets that save flag, so CanAccept is true
 * from the start whenever the flag is read back as set. The blinking prompt is drawn only while
 * accepting is possible.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// First state of a private testing version: the notice to the tester, who accepts it to go on to the game
    /// (at once when it was read in an earlier run).
    /// </summary>
    internal class DisclaimerState : GameStateWithPainter
    {
        private const float READING_TIME = 5f;
        private const int TEXT_COLUMNS = 52;

        private string[] mTextLines;
        private string mTxtPressStart;

        protected override void OnStart()
        {
            TransitionStart = new Commands.TransitionMethod(Commands.TransitionFade);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
            AutoClear = true;

            string lText = string.Format(Assets.TEXT_MANAGER.GetText("DISCLAIMER_TEXT"), Program.TESTING_CREW);
            // Wraps the text at 52 columns, then splits it so Paint can draw and centre one line
            // at a time.
            mTextLines = Commands.PutWordWraps(lText, TEXT_COLUMNS).Split('\n');
            mTxtPressStart = Assets.TEXT_MANAGER.GetText("#PRESS_START").ToUpperInvariant();
        }

        private bool CanAccept
        {
            get { return SaveData.Inst.ReadDisclaimer || StateTime > READING_TIME; }
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            // Once a next state is queued, further presses are ignored so the change is not
            // requested again on later frames.
            if (SimpleGame.Inst.StateManager.HasNextState())
            {
                return;
            }

            if (CanAccept && GameSession.Inst.IsPressedAnyAccept())
            {
                SaveData.Inst.ReadDisclaimer = true;
                SimpleGame.Inst.StateManager.SetNextState(Commands.GetInitialState());
            }
        }

        protected override void OnEnd()
        {
        }

        protected override void Paint(Painter g)
        {
            ImageFont lFont = Assets.FONT_SMALL;
            // The block is centred, then raised by one line height; e.g. 10 lines of height 8 on a
            // 240-pixel-high screen start at 120 - 40 - 8 = 72.
            int lY = Constants.SCREEN_HEIGHT / 2 - mTextLines.Length * lFont.Height / 2 - lFont.Height;

            foreach (string lLine in mTextLines)
            {
                Commands.DrawTextLine(g, lLine, lFont, Constants.SCREEN_WIDTH / 2, lY, Palette.WHITE, 1f, Alignment.CENTER);
                lY += lFont.Height;
            }

            if (CanAccept)
            {
                // The sine term stays within -1 to 1, so the alpha swings between 0.5 and 1.
                float lBlink = 0.75f + MathBasics.Sin(Commands.GetLoopRad(StateTime, 2f)) * 0.25f;
                Commands.DrawTextLine(g, mTxtPressStart, lFont, Constants.SCREEN_WIDTH / 2, Constants.SCREEN_HEIGHT - 20, Palette.YELLOW, lBlink, Alignment.CENTER);
            }
        }
    }
}
