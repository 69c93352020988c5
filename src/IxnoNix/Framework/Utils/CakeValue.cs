/*
 * Pairs a value with an integer weight and picks one pair's value at random, each pair owning a
 * slice of the total weight as wide as its own Value.
 */
using System;
using IxnoNix.Core;
namespace IxnoNix.Framework.Utils
{
    public struct CakeValue<T>
    {
        private T mAction; public T Action { get { return mAction; } }
        private int mValue; public int Value { get { return mValue; } }

        public CakeValue(T action, int cakeValue)
        {
            this.mAction = action;
            this.mValue = cakeValue;
        }

        static public T RandomSelect(Rnd aRandom, params CakeValue<T>[] aCakeValues)
        {
            int k = 0;
            foreach (CakeValue<T> kov in aCakeValues) k += kov.Value;
            int p = aRandom.Next(k);
            int n = -1;
            // Subtracts weights in order until the draw goes negative; e.g. weights 2 and 3 give k
            // = 5, and p = 3 becomes 1, then -2, selecting the second.
            while (p >= 0)
            {
                n++;
                p -= aCakeValues[n].Value;
            }

            // Reached only when the draw was already negative, so the loop never ran.
            if (n == -1) throw new ArgumentException("invalid CakeValues!");

            return aCakeValues[n].Action;
        }
    }
}
