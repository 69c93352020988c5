/*
 * A sequencer that flags the down-then-up command. OnUpdate records the time of a down press and,
 * on an up press, sets mRecognised if that down came within MAX_STEP_INTERVAL; IsTrue reports the
 * flag.
 */
namespace DorteRia.Components
{
    /// <summary>
    /// Recognises down then up (the anti-air command); true on the update up completes it.
    /// </summary>
    public class SequencerDownUp : Sequencer
    {
        private bool mDownPressed;
        private float mDownTime;
        private bool mRecognised;

        public SequencerDownUp(string aPad) : base(aPad)
        {
        }

        protected override void OnUpdate(GameCharacter aOwner)
        {
            // The flag is cleared before each reading, so it is true for one update only. For
            // example, down at 1.0 and up at 1.2 counts; up at 1.3 does not.
            mRecognised = false;
            int lDirection = GetPressedDirection(aOwner);
            if (lDirection == DOWN)
            {
                mDownPressed = true;
                mDownTime = Time;
            }
            else if (lDirection == UP)
            {
                mRecognised = mDownPressed && Time - mDownTime <= MAX_STEP_INTERVAL;
                mDownPressed = false;
            }
            else if (lDirection != NONE)
            {
                // A left or right press between the two cancels the pending down; updates with no
                // press leave it pending.
                mDownPressed = false;
            }
        }

        public override bool IsTrue(object aQuestion, GameCharacter aOwner)
        {
            return mRecognised;
        }

        protected override void Reset()
        {
            mDownPressed = false;
            mRecognised = false;
        }
    }
}
