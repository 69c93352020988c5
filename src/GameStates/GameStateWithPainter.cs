using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// Base of the game's states. The state paints itself into the in-game surface; for its first second the
    /// previous state's last picture leaves by TransitionEnd while the new one comes in by TransitionStart; then the
    /// in-game surface goes to the screen through the TV shader, with the debug overlays on top.
    /// </summary>
    internal abstract class GameStateWithPainter : BaseGameState
    {
        #region Constants
        /// <summary>
        /// The first second of every state is its transition. StateTime / TRANSITION_TIME is its
        /// progress, from 0 to 1.
        /// </summary>
        public const float TRANSITION_TIME = 1f;
        #endregion

        #region Fields
        /// <summary>
        /// The two painters target different surfaces: mPainter the in-game surface, mScreenPainter
        /// the display.
        /// </summary>
        private readonly Painter mPainter = new Painter();
        private readonly Painter mScreenPainter = new Painter();
        #endregion

        #region Properties
        /// <summary>
        /// Seconds since the state started.
        /// </summary>
        protected float StateTime { get; private set; }

        /// <summary>
        /// How this state's picture comes in over the previous one.
        /// </summary>
        protected Commands.TransitionMethod TransitionStart { get; set; }

        /// <summary>
        /// How the previous state's last picture leaves.
        /// </summary>
        protected Commands.TransitionMethod TransitionEnd { get; set; }

        /// <summary>
        /// Clears the in-game surface to black before each paint.
        /// </summary>
        protected bool AutoClear { get; set; }

        /// <summary>
        /// The Escape key belongs to the state's menu, which takes it as its cancel key.
        /// </summary>
        protected bool EscapeKeyToMenu { get; set; }
        #endregion

        #region To implement
        protected abstract void OnStart();

        protected abstract void OnEnd();

        protected abstract void Paint(Painter g);

        /// <summary>
        /// Paints over the screen, after the in-game picture went there.
        /// </summary>
        protected virtual void FrontPaint(Painter g)
        {
        }
        #endregion

        #region IGameState
        public override void Initialize()
        {
            // Reset first, so a state that is started again replays its transition.
            StateTime = 0;
            // Copies the previous state's picture before this state's first Render clears or
            // repaints the in-game surface.
            KeepLastPicture();
            OnStart();
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            float lPrevTime = StateTime;
            StateTime += aDelta;
            // The time before and after this update bound the interval it covered.
            Commands.UpdateTransitionSounds(lPrevTime, StateTime, TransitionStart, TransitionEnd);
        }

        public override void Render(float aDelta)
        {
            Surface lInGame = Assets.SURFACE_INGAME;
            if (AutoClear)
            {
                lInGame.Clear(Palette.BLACK);
            }

            Paint(mPainter);
            mPainter.Draw(lInGame, aDelta);

            // After the first second, the state's own picture shows alone.
            if (StateTime < TRANSITION_TIME)
            {
                Commands.DrawTransition(StateTime / TRANSITION_TIME, TransitionStart, TransitionEnd);
            }
            lInGame.Renderize();

            IDrawableSurface lScreen = App.Display.MainSurface;
            // Without a loaded base shader, the TV frame is skipped and the picture is drawn
            // unshaded.
            Shader lTvFrame = Assets.SHADER_TV_FRAME.GetBaseShader() != null ? Assets.SHADER_TV_FRAME : null;
            // Smoothing and the shader apply only to the scaled bitmap. Both are reset so
            // FrontPaint and the debug overlays draw without them.
            mScreenPainter.AddSmoothingChange(true);
            mScreenPainter.AddShaderModeChange(lTvFrame);
            // Scales the in-game size up to the display. For example, a 320-wide surface on a
            // 1280-wide display gives 4.
            mScreenPainter.DrawBitmap(lInGame.GetBitmap(), 0, 0, (float)lScreen.Width / lInGame.Width, (float)lScreen.Height / lInGame.Height, Palette.WHITE, 1f);
            mScreenPainter.AddSmoothingChange(false);
            mScreenPainter.AddShaderModeChange(null);

            FrontPaint(mScreenPainter);
            PaintDebugInfo(mScreenPainter);

            mScreenPainter.Draw(lScreen, aDelta);
        }

        public override void Dispose()
        {
            OnEnd();
        }
        #endregion

        /// <summary>
        /// The transition starts from the picture the previous state left in the in-game surface (plain
        /// transition colour when this is the first state).
        /// </summary>
        private void KeepLastPicture()
        {
            Assets.SURFACE_TRANSITION.Clear(Constants.TRANSITION_COLOR);
            // Before any state has updated, there is no picture to keep, and the plain transition
            // colour stays.
            if (FirstUpdateReached)
            {
                mPainter.DrawBitmap(Assets.SURFACE_INGAME.GetBitmap(), 0, 0, 1f, 1f, Palette.WHITE, 1f);
                // Delta 0: this copy is not part of any update.
                mPainter.Draw(Assets.SURFACE_TRANSITION, 0);
            }
            Assets.SURFACE_TRANSITION.Renderize();
        }

        private void PaintDebugInfo(Painter g)
        {
            if (Program.DISPLAY_FPS)
            {
                Commands.DrawTextLine(g, App.Inst.RendersPerSecond + " FPS", Assets.FONT_SMALL, Constants.SCREEN_WIDTH - 4, 4, Palette.YELLOW, 1f, Alignment.RIGHT);
            }

            if (Debugging.ShowStadistics)
            {
                Commands.DrawStadistics(g);
            }

            if (Debugging.ShowReplayCommands)
            {
                ConstantProcess.DrawReplayCommands(g);
            }

            InfoLayer.Inst.Draw(g);
        }
    }
}
