/*
 * Loading screen that spreads its work across frames, running one step per Update. It first loads
 * all assets, then the scripts, then calls the final-part loader on every frame until that reports
 * completion, at which point it returns to the main state. Each call of the loader writes the
 * progress that Paint shows as a bar, so the bar advances between chunks.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// First state when the game starts with a loading screen: loads the rest of the assets, the scripts and the
    /// image and animation libraries a part at a time, showing the progress, and then goes on to the logo.
    /// </summary>
    internal class LoadingState : GameStateWithPainter
    {
        private enum STEP
        {
            ASSETS,
            SCRIPTS,
            LIBRARIES,
            DONE,
        }

        /// <summary>
        /// Moves forward one value per completed step; DONE has no case in Update, so nothing else
        /// loads once it is reached.
        /// </summary>
        private STEP mStep;
        private float mProgress;
        private string mTxtLoading;

        protected override void OnStart()
        {
            TransitionStart = new Commands.TransitionMethod(Commands.TransitionFade);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
            AutoClear = true;

            mStep = STEP.ASSETS;
            mProgress = 0;
            mTxtLoading = Assets.TEXT_MANAGER.GetText("LOADING").ToUpperInvariant();
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            switch (mStep)
            {
                case STEP.ASSETS:
                    Assets.LoadAll();
                    mStep = STEP.SCRIPTS;
                    break;

                case STEP.SCRIPTS:
                    Program.LoadScripts();
                    mStep = STEP.LIBRARIES;
                    break;

                case STEP.LIBRARIES:
                    // mProgress is overwritten on every call and read by Paint for the bar's fill;
                    // a true result marks the last part.
                    if (Program.LoadFinalAssetsPart(out mProgress))
                    {
                        // mStep becomes DONE before the state change, so frames that run before
                        // the change takes effect do not call the loader again.
                        mStep = STEP.DONE;
                        Commands.BackToMainState();
                    }
                    break;
            }
        }

        protected override void OnEnd()
        {
        }

        protected override void Paint(Painter g)
        {
            const int BAR_WIDTH = 160;

            // The 160-pixel bar is centred horizontally, e.g. from x 80 to 240 on a 320-wide
            // screen, sitting 24 pixels above the bottom with its label 12 pixels above it.
            int lX = Constants.SCREEN_WIDTH / 2 - BAR_WIDTH / 2;
            int lY = Constants.SCREEN_HEIGHT - 24;

            Commands.DrawTextLine(g, mTxtLoading, Assets.FONT_SMALL, Constants.SCREEN_WIDTH / 2, lY - 12, Palette.WHITE, 1f, Alignment.CENTER);
            Commands.DrawLineBar(g, lX, lY, BAR_WIDTH, mProgress, Palette.DARK_GRAY, Palette.WHITE, Palette.WHITE);
        }
    }
}
