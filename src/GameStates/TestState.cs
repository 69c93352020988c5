using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// The debug stage (main menu's "DEBUG STATE", with the editors enabled): the gameplay container on the editor's
    /// stage; F11 goes back to the title.
    /// </summary>
    internal class TestState : GameStateWithPainter
    {
        private GameplayContainer mGameplay;

        protected override void OnStart()
        {
            TransitionStart = new Commands.TransitionMethod(Commands.TransitionFade);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);

            mGameplay = new GameplayContainer();
            mGameplay.Initialize();
        }

        /// <summary>
        /// Gameplay updates before it reads input in the same frame.
        /// </summary>
        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            mGameplay.Update(aDelta);
            mGameplay.ProcessInput(aDelta);

            // Checked after the gameplay step, so the current frame still runs before going back
            // to the title.
            if (Keyboard.IsPressed(Key.F11))
            {
                Commands.GoToTitle();
            }
        }

        protected override void OnEnd()
        {
        }

        protected override void Paint(Painter g)
        {
            mGameplay.Paint(g, 0);
        }

        protected override void FrontPaint(Painter g)
        {
            mGameplay.HDFrontPaint(g);
        }
    }
}
