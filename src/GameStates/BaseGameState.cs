using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// What every game state shares: the count of updates run and whether any state has been updated yet.
    /// </summary>
    internal abstract class BaseGameState : IGameState
    {
        /// <summary>
        /// False until the first state of the run gets its first update.
        /// </summary>
        public static bool FirstUpdateReached = false;

        /// <summary>
        /// Updates run by the states since the start.
        /// </summary>
        public static int frameCount = 0;

        public abstract void Initialize();

        public virtual void Update(float aDelta)
        {
            // Static, so the count runs on across state changes for every state that calls
            // base.Update.
            frameCount++;
            // GameStateWithPainter and MusicLogoState read this to tell whether any state ran
            // before.
            FirstUpdateReached = true;
        }

        public abstract void Render(float aDelta);

        public abstract void Dispose();
    }
}
