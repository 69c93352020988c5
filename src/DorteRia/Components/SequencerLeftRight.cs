/*
 * A sequencer that flags a horizontal reversal. Each left or right press is stored with its time.
 * A press opposite to the stored one within MAX_STEP_INTERVAL sets mFinalDirection for that
 * update, and IsTrue compares it with the asked direction converted to world terms.
 */
namespace DorteRia.Components
{
    /// <summary>
    /// Recognises one horizontal direction then the opposite one. Asked with PadDir.FORWARD (or null) it answers
    /// whether back-forward was completed this update; with PadDir.BACK, forward-back.
    /// </summary>
    public class SequencerLeftRight : Sequencer
    {
        private int mLastDirection = NONE;
        private float mLastPressTime;
        private int mFinalDirection = NONE;

        public SequencerLeftRight(string aPad) : base(aPad)
        {
        }

        protected override void OnUpdate(GameCharacter aOwner)
        {
            mFinalDirection = NONE;
            int lDirection = GetPressedDirection(aOwner);
            if (lDirection == NONE)
            {
                return;
            }
            if (lDirection != LEFT && lDirection != RIGHT)
            {
                // An up or down press clears the stored direction, so left, up, right does not
                // count.
                mLastDirection = NONE;
                return;
            }
            // With DirectionValue 1, left (-1) at 2.0 then right (1) at 2.2 sets mFinalDirection
            // to 1, which matches FORWARD. At 2.3 the gap exceeds 0.25, and nothing fires.
            if (lDirection == -mLastDirection && Time - mLastPressTime <= MAX_STEP_INTERVAL)
            {
                mFinalDirection = lDirection;
            }
            // The completing press stays stored, so a quick left, right, left fires on both the
            // second and third presses.
            mLastDirection = lDirection;
            mLastPressTime = Time;
        }

        public override bool IsTrue(object aQuestion, GameCharacter aOwner)
        {
            if (mFinalDirection == NONE)
            {
                return false;
            }
            PadDir lQuestion = aQuestion == null ? PadDir.FORWARD : (PadDir)aQuestion;
            return mFinalDirection == ToWorldDirection(lQuestion, aOwner);
        }

        protected override void Reset()
        {
            mLastDirection = NONE;
            mFinalDirection = NONE;
        }
    }
}
