namespace DorteRia.Components
{
    /// <summary>
    /// Recognises two presses of the same direction in a row. Asked with a PadDir (relative to the owner's
    /// facing), it answers whether that direction was double tapped this update; asked with null, any direction.
    /// </summary>
    public class SequencerDoubleTap : Sequencer
    {
        private int mLastDirection = NONE;
        private float mLastPressTime;
        private int mTappedDirection = NONE;

        public SequencerDoubleTap(string aPad) : base(aPad)
        {
        }

        protected override void OnUpdate(GameCharacter aOwner)
        {
            // Cleared every update, so IsTrue answers true only on the update of the second press.
            mTappedDirection = NONE;
            int lDirection = GetPressedDirection(aOwner);
            if (lDirection == NONE)
            {
                return;
            }
            if (lDirection == mLastDirection && Time - mLastPressTime <= MAX_STEP_INTERVAL)
            {
                mTappedDirection = lDirection;
                // Forgetting the pair means a third press starts a new pair instead of completing
                // another double tap.
                mLastDirection = NONE;
                return;
            }
            // A different direction, or a press too late, replaces the pending one and restarts
            // the timing.
            mLastDirection = lDirection;
            mLastPressTime = Time;
        }

        public override bool IsTrue(object aQuestion, GameCharacter aOwner)
        {
            if (mTappedDirection == NONE)
            {
                return false;
            }
            if (aQuestion == null)
            {
                return true;
            }
            // A non-null question must be a PadDir, or the cast throws. It is turned into a world
            // direction with the owner's current facing.
            return mTappedDirection == ToWorldDirection((PadDir)aQuestion, aOwner);
        }

        protected override void Reset()
        {
            mLastDirection = NONE;
            mTappedDirection = NONE;
        }
    }
}
