using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace DorteRia.Components
{
    /// <summary>
    /// A component that watches the presses of its owner's pad to recognise a command.
    /// </summary>
    public abstract class Sequencer : IGameCharacterComponent
    {
        #region Members
        /// <summary>Longest time between two presses of one command.</summary>
        protected const float MAX_STEP_INTERVAL = 0.25f;

        /// <summary>Pad directions in world terms.</summary>
        protected const int LEFT = -1;
        /// <summary>
        /// Opposite directions are negatives of each other (-RIGHT is LEFT, -UP is DOWN), and no
        /// horizontal value equals a vertical one. The subclasses rely on both.
        /// </summary>
        protected const int RIGHT = 1;
        protected const int UP = -2;
        protected const int DOWN = 2;
        protected const int NONE = 0;

        private string mPad;
        private float mTimeScale = 1f;
        private float mTime;
        #endregion

        protected Sequencer(string aPad)
        {
            mPad = aPad;
        }

        public float TimeScale
        {
            get { return mTimeScale; }
            set { mTimeScale = value; }
        }

        /// <summary>Time of the sequencer, scaled by its TimeScale.</summary>
        protected float Time
        {
            get { return mTime; }
        }

        public void Update(float aDelta, GameCharacter aOwner)
        {
            // Time advances before OnUpdate, so subclasses compare presses against this update's
            // time. At TimeScale 0 the time stands still, and every gap between presses reads as
            // 0.
            mTime += aDelta * mTimeScale;
            OnUpdate(aOwner);
        }

        protected abstract void OnUpdate(GameCharacter aOwner);

        public abstract bool IsTrue(object aQuestion, GameCharacter aOwner);

        /// <summary>"reset" (or "r") forgets what the sequencer was recognising.</summary>
        public void DoSomething(string aCommand, GameCharacter aOwner)
        {
            if (aCommand == "reset" || aCommand == "r")
            {
                Reset();
            }
        }

        protected abstract void Reset();

        public void Draw(Painter aPainter, Coord2D aPosition, GameCharacter aOwner)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>The world direction (LEFT, RIGHT, UP, DOWN) pressed on the pad this update, or NONE.</summary>
        protected int GetPressedDirection(GameCharacter aOwner)
        {
            // Only one direction is reported per update. Forward wins over back, then up, then
            // down.
            if (aOwner.IsPressedDir(mPad, PadDir.FORWARD))
            {
                // Forward and back become world directions through the owner's DirectionValue, so
                // the result flips with the facing.
                return aOwner.DirectionValue;
            }
            if (aOwner.IsPressedDir(mPad, PadDir.BACK))
            {
                return -aOwner.DirectionValue;
            }
            if (aOwner.IsPressedDir(mPad, PadDir.UP))
            {
                return UP;
            }
            if (aOwner.IsPressedDir(mPad, PadDir.DOWN))
            {
                return DOWN;
            }
            return NONE;
        }

        /// <summary>The world direction of a direction relative to the owner's facing.</summary>
        protected static int ToWorldDirection(PadDir aDirection, GameCharacter aOwner)
        {
            switch (aDirection)
            {
                case PadDir.FORWARD:
                    return aOwner.DirectionValue;
                case PadDir.BACK:
                    return -aOwner.DirectionValue;
                case PadDir.UP:
                    return UP;
                // Every PadDir other than the three above maps to DOWN, not only DOWN itself.
                default:
                    return DOWN;
            }
        }
    }
}
