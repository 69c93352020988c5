/*
 * Wraps System.Random with integer, float, bool and choice helpers. The shared Inst is seeded from
 * the tick count, and App replaces it with a replay's seed so that a recorded game draws the same
 * numbers when it is played back.
 */
using System;

namespace IxnoNix.Core
{
    public class Rnd
    {
        public static Rnd Inst = new Rnd(Environment.TickCount);

        private Random mRandom;

        public Rnd(int aSeed)
        {
            mRandom = new Random(aSeed);
        }

        public int Next()
        {
            return mRandom.Next();
        }

        public int Next(int aMax)
        {
            return mRandom.Next(aMax);
        }

        public float GetFloat()
        {
            return (float)mRandom.NextDouble();
        }

        public float GetFloat(float aMax)
        {
            return GetFloat() * aMax;
        }

        public float GetFloatBetween(float aMin, float aMax)
        {
            // GetFloat is below 1, so results fall from aMin up to, but short of, aMax.
            return aMin + GetFloat() * (aMax - aMin);
        }

        /// <summary>
        /// Passing aMax + 1 makes the upper bound inclusive: (1, 6) returns 1 through 6.
        /// </summary>
        public int GetIntBetween(int aMin, int aMax)
        {
            return mRandom.Next(aMin, aMax + 1);
        }

        public bool GetBool()
        {
            return mRandom.Next(2) == 0;
        }

        public bool GetBool(float aProbability)
        {
            // Returns true when the draw is below aProbability; a draw is never negative, so 0
            // never gives true.
            return GetFloat() < aProbability;
        }

        public int GetSign()
        {
            return GetBool() ? 1 : -1;
        }

        public T Choose<T>(params T[] aItems)
        {
            // Picks one argument with equal chance for each. An empty list leaves nothing to index
            // and throws.
            return aItems[mRandom.Next(aItems.Length)];
        }
    }
}
