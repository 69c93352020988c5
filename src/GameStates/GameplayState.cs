using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// Playing a stage: hosts the gameplay container, with the transitions the command that started it asked for,
    /// and counts the time played and the time spent in cutscenes.
    /// </summary>
    internal class GameplayState : GameStateWithPainter
    {
        private GameplayContainer mGameplay;
        private float mSecondCounter;

        protected override void OnStart()
        {
            // The transitions come from the command that started gameplay, so this state can come
            // in in different ways.
            TransitionStart = Commands.RequestedTransitionStart;
            TransitionEnd = Commands.RequestedTransitionEnd;

            mGameplay = new GameplayContainer();
            mGameplay.Initialize();
            mSecondCounter = 0;
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            mGameplay.Update(aDelta);
            mGameplay.ProcessInput(aDelta);

            mSecondCounter += aDelta;
            // Only whole seconds are counted, and the remainder carries over. For example, 0.98 +
            // 0.05 counts one second and keeps 0.03.
            if (mSecondCounter >= 1f)
            {
                mSecondCounter -= 1f;
                // Each second counts as cutscene time or as playing time, never both.
                if (StagePlayer.Inst.PassiveMode)
                {
                    SaveData.Inst.CutsceneTime++;
                }
                else
                {
                    SaveData.Inst.AddPlayingTime(1);
                }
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
