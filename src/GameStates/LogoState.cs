/*
 * Shows the developer logo, fading in over the first half second and out over the half second
 * before 3.5 seconds, then moves to the music logo. An accept press skips the logo, but only after
 * 1.5 seconds. The caller may supply the incoming transition; a null one falls back to a fade.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// The developer's logo; after a while, or on accept, it goes on to the music logo.
    /// </summary>
    internal class LogoState : GameStateWithPainter
    {
        private const float DURATION = 3.5f;
        private const float MIN_DURATION = 1.5f;
        private const float FADE_TIME = 0.5f;

        private readonly Commands.TransitionMethod mTransition;

        /// <param name="aTransition">How the logo comes in; null for the usual fade.</param>
        public LogoState(Commands.TransitionMethod aTransition)
        {
            mTransition = aTransition;
        }

        protected override void OnStart()
        {
            TransitionStart = mTransition ?? new Commands.TransitionMethod(Commands.TransitionFade);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
            AutoClear = true;

            App.Inst.Log("Enters to Logo Screen");
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            // Once the next state is set, Update stops here so GoToMusicLogo is not called again
            // on every later frame.
            if (SimpleGame.Inst.StateManager.HasNextState())
            {
                return;
            }

            // && binds tighter than ||: the state leaves on its own after 3.5 s, or on an accept
            // press once past 1.5 s.
            if (StateTime > DURATION || StateTime > MIN_DURATION && GameSession.Inst.IsPressedAnyAccept())
            {
                Commands.GoToMusicLogo();
            }
        }

        protected override void OnEnd()
        {
        }

        protected override void Paint(Painter g)
        {
            // The alpha is the product of two portions: one over 0 to FADE_TIME for the fade-in,
            // and one whose range runs reversed, from DURATION down to DURATION - FADE_TIME, for
            // the fade-out near the end.
            float lAlpha = MathBasics.GetValuePortion(StateTime, 0, FADE_TIME) * MathBasics.GetValuePortion(StateTime, DURATION, DURATION - FADE_TIME);
            Image lLogo = Assets.IMGLIB_HUD_PROPS.GetImage("ixnonixdev_logo");

            g.DrawImage(lLogo, Constants.SCREEN_WIDTH / 2, Constants.SCREEN_HEIGHT / 2, 1, 1, 0, Palette.WHITE, lAlpha);
        }
    }
}
