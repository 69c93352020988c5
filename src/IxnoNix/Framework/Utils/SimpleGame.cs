/*
 * Adapts a state manager to the app's listener calls. Each Update first raises OnPreUpdate and
 * then advances the states. Each Render draws the states and, while the transition value is below
 * 1, overlays black whose opacity is one minus that value. Initialize must run before Render,
 * because it creates the painter and subscribes the focus handlers that set Focused. Deinitialize
 * disposes the states, runs the finalize action, disposes the painter and then unsubscribes.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// App listener that runs a game made of states, with its own initialize and finalize actions.
    /// </summary>
    public class SimpleGame : IAppListener
    {
        private static SimpleGame mInst;

        public static SimpleGame Inst
        {
            get { return mInst; }
        }

        private GameStateManager mStateManager;
        private Action mInitialize;
        private Action mFinalize;
        private Painter mPainter;

        public event Action<float> OnPreUpdate;

        public SimpleGame(IGameState aFirstState, float aTransitionDuration, Action aInitialize, Action aFinalize)
        {
            // The constructor publishes the new instance as Inst, so the most recently constructed
            // game is the one Inst returns.
            mInst = this;
            mStateManager = new GameStateManager(aFirstState, aTransitionDuration);
            mInitialize = aInitialize;
            mFinalize = aFinalize;
            UseDefaultTransition = true;
            // The game counts as focused until the app reports that it has lost focus.
            Focused = true;
        }

        public GameStateManager StateManager
        {
            get { return mStateManager; }
        }

        /// <summary>
        /// Fades the main surface to black while the states change.
        /// </summary>
        public bool UseDefaultTransition { get; set; }

        public bool Focused { get; private set; }

        public void Initialize()
        {
            App.Inst.OnLosesFocus += App_OnLosesFocus;
            App.Inst.OnRegainFocus += App_OnRegainFocus;

            mPainter = new Painter();

            if (mInitialize != null)
                mInitialize();
        }

        public void Update(float aDeltaTime)
        {
            if (OnPreUpdate != null)
                OnPreUpdate(aDeltaTime);

            mStateManager.Update(aDeltaTime);
        }

        public void Render(float aDeltaTime)
        {
            mStateManager.Render(aDeltaTime);

            if (UseDefaultTransition && mStateManager.TransitionValue < 1)
            {
                IDrawableSurface lSurface = App.Display.MainSurface;
                // Example: a transition value of 0.25 draws black at alpha 0.75, and at 1 or above
                // nothing is overlaid.
                mPainter.DrawRectangle(lSurface.FullRect, Palette.BLACK, 1 - mStateManager.TransitionValue);
                mPainter.Draw(lSurface, aDeltaTime);
            }
        }

        public void Deinitialize()
        {
            mStateManager.Dispose();

            if (mFinalize != null)
                mFinalize();

            mPainter.Dispose();

            App.Inst.OnLosesFocus -= App_OnLosesFocus;
            App.Inst.OnRegainFocus -= App_OnRegainFocus;
        }

        private void App_OnLosesFocus()
        {
            Focused = false;
        }

        private void App_OnRegainFocus()
        {
            Focused = true;
        }
    }
}
