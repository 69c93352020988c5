/*
 * Quit sequence: on start it logs the exit, stops the music and sets fades. Update closes the
 * application only once the state has run longer than the one-second transition, so the fade away
 * from the last picture plays first. Paint draws nothing over the cleared surface.
 */
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// Quitting the game: the last picture fades out with the music, then the application closes.
    /// </summary>
    internal class EndGameState : GameStateWithPainter
    {
        protected override void OnStart()
        {
            TransitionStart = new Commands.TransitionMethod(Commands.TransitionFade);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
            AutoClear = true;

            App.Inst.Log("Quit game.");
            Commands.MusicStop(true);
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            if (StateTime > TRANSITION_TIME)
            {
                App.Close();
            }
        }

        protected override void OnEnd()
        {
        }

        protected override void Paint(Painter g)
        {
        }
    }
}
