/*
 * Moves a value of any type from its current value toward a target over a duration. The value is
 * computed through a caller-given interpolation at elapsed time over duration, and an optional
 * callback runs once when the value arrives.
 */
using System;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// Moves a value from where it is to a target along a given time, through an interpolation method.
    /// </summary>
    public class Tweener<T> : IUpdateable
    {
        public delegate T InterpolationMethod(T aFrom, T aTo, float aValue);

        private InterpolationMethod mInterpolation;
        private T mFrom;
        private T mTo;
        private T mCurrentValue;
        private float mDuration;
        private float mTime;
        private Action mOnArrive;

        public Tweener(T aStartValue, InterpolationMethod aInterpolation)
        {
            mInterpolation = aInterpolation;
            mFrom = aStartValue;
            mTo = aStartValue;
            mCurrentValue = aStartValue;
        }

        public T CurrentValue
        {
            get { return mCurrentValue; }
        }

        public float CurrentProgress
        {
            // A zero-length move counts as complete.
            get { return mDuration > 0 ? mTime / mDuration : 1f; }
        }

        public void DisplaceTo(T aTarget, float aDuration = 0, Action aOnArrive = null)
        {
            // The move starts from the current value, so retargeting mid-way carries on without a
            // jump.
            mFrom = mCurrentValue;
            mTo = aTarget;
            mDuration = aDuration;
            mTime = 0;
            mOnArrive = aOnArrive;

            // A duration of 0 or less sets the target and fires the callback immediately.
            if (mDuration <= 0)
            {
                Arrive();
            }
        }

        public void Update(float aDeltaTime)
        {
            // Once a move has arrived, Update does nothing.
            if (mDuration <= 0 || mTime >= mDuration)
                return;

            mTime += aDeltaTime;
            if (mTime >= mDuration)
            {
                mTime = mDuration;
                Arrive();
            }
            else
            {
                // Going from 0 to 10 over 2 with 0.5 elapsed calls the interpolation with 0.25.
                mCurrentValue = mInterpolation(mFrom, mTo, mTime / mDuration);
            }
        }

        private void Arrive()
        {
            mCurrentValue = mTo;
            if (mOnArrive != null)
            {
                // The callback is cleared before it runs, so a callback that calls DisplaceTo with
                // a new callback keeps that new one.
                Action lOnArrive = mOnArrive;
                mOnArrive = null;
                lOnArrive();
            }
        }
    }
}
