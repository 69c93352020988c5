namespace DorteRia.Components
{
    /// <summary>
    /// The classic parry: a tap forward (or down) opens a window of aWindowTime in which the character parries.
    /// A tap less than aLockTime after the previous one opens nothing, so mashing doesn't parry.
    /// </summary>
    public class SequencerClassicDirectionalParry : Sequencer
    {
        private float mWindowTime;
        private float mLockTime;
        /// <summary>
        /// With float.MinValue, the first tap is always far enough from the previous one to open a
        /// window. IsTrue stays false until a window opens.
        /// </summary>
        private float mLastTapTime = float.MinValue;
        private float mWindowEnd = float.MinValue;

        public SequencerClassicDirectionalParry(string aPad, float aWindowTime, float aLockTime) : base(aPad)
        {
            mWindowTime = aWindowTime;
            mLockTime = aLockTime;
        }

        protected override void OnUpdate(GameCharacter aOwner)
        {
            int lDirection = GetPressedDirection(aOwner);
            // Only a tap towards the facing or a tap down counts. Other presses neither open a
            // window nor move the lock.
            if (lDirection != aOwner.DirectionValue && lDirection != DOWN)
            {
                return;
            }
            // A locked tap still moves mLastTapTime, so steady mashing keeps the lock on. Example
            // with lock 0.3: taps at 0, 0.2 and 0.4 open only the first window, because each later
            // tap is 0.2 after the previous one.
            if (Time - mLastTapTime >= mLockTime)
            {
                mWindowEnd = Time + mWindowTime;
            }
            mLastTapTime = Time;
        }

        public override bool IsTrue(object aQuestion, GameCharacter aOwner)
        {
            // The end is inclusive, so the window lasts exactly aWindowTime after the tap.
            return Time <= mWindowEnd;
        }

        protected override void Reset()
        {
            mWindowEnd = float.MinValue;
        }
    }
}
