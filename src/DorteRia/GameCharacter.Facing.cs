namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private FacingDirection mDirection = FacingDirection.RIGHT;
        #endregion

        #region Facing
        public FacingDirection Direction
        {
            get { return mDirection; }
            set { mDirection = value; }
        }

        /// <summary>1 facing right, -1 facing left.</summary>
        public int DirectionValue
        {
            // Any facing other than RIGHT counts as left, so this is never zero; moves, velocities
            // and pad axes are multiplied by it.
            get { return mDirection == FacingDirection.RIGHT ? 1 : -1; }
        }

        /// <summary>Faces right for a positive value and left for a negative one (zero faces right).</summary>
        public void SetDirectionByValue(int aValue)
        {
            // Zero faces right here; callers that must not turn on a zero use
            // SetSafeDirectionByValue.
            mDirection = aValue < 0 ? FacingDirection.LEFT : FacingDirection.RIGHT;
        }

        /// <summary>As SetDirectionByValue, but a zero keeps the current facing.</summary>
        public void SetSafeDirectionByValue(int aValue)
        {
            if (aValue != 0)
            {
                SetDirectionByValue(aValue);
            }
        }

        /// <summary>
        /// Turns around. A character linked to another keeps the facing its binder gave it, unless aOverride.
        /// </summary>
        public void ReverseDirection(bool aOverride = false)
        {
            // A held character refuses to turn, so the facing its binder gave it stays until
            // release or aOverride.
            if (IsLinkedToOther && !aOverride)
            {
                return;
            }
            mDirection = mDirection == FacingDirection.RIGHT ? FacingDirection.LEFT : FacingDirection.RIGHT;
        }

        /// <summary>Faces where the horizontal axis of the pad points, if it points somewhere.</summary>
        public void SetDirectionToDpad(string aPad)
        {
            if (!IsReadingInput)
            {
                return;
            }
            // A zero from the pad, meaning no horizontal push, leaves the facing unchanged.
            SetSafeDirectionByValue(mController.GetDir(aPad, true));
        }
        #endregion
    }
}
