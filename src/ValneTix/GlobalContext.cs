/*
 * Scopes for script names: each context owns a dictionary of values, with functions stored as
 * FUNCTION values, and falls back to its parent chain on reads while every write stays local. It
 * also carries the iteration hooks used by iterate, readers that return a default when a name is
 * missing, and the argument checks host functions call before using their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneTix
{
    /// <summary>
    /// Variables and functions a script runs against. Names not found here are looked up in the parent context.
    /// </summary>
    public class GlobalContext
    {
        public delegate IEnumerable<IValue> IteratorMethod(IValue[] aValues);

        private GlobalContext mParent;
        private Dictionary<string, IValue> mValues;

        public GlobalContext(GlobalContext aParent, int aCapacity)
        {
            mParent = aParent;
            // aCapacity only sizes the dictionary up front and sets no limit.
            mValues = new Dictionary<string, IValue>(aCapacity);
            CurrentIteratorMethod = IterateValues;
        }

        /// <summary>
        /// Gives the values "iterate(...)" walks through, from its evaluated arguments.
        /// </summary>
        public IteratorMethod CurrentIteratorMethod { get; set; }

        /// <summary>
        /// Value of "iterator_value" inside the body of an "iterate".
        /// </summary>
        public IValue IteratorValue { get; set; }

        public bool TryGetValue(string aName, out IValue aValue)
        {
            if (mValues.TryGetValue(aName, out aValue))
                return true;

            // Reads climb the parent chain, so a local name hides the same name in any parent.
            return mParent != null && mParent.TryGetValue(aName, out aValue);
        }

        public void SetValue(string aName, IValue aValue)
        {
            // Adds or overwrites in this context only; a parent's entry of the same name is left
            // untouched and hidden.
            mValues[aName] = aValue;
        }

        public void BindFunction(string aName, FunctionDelegate aFunction, string aParamsHelp = "")
        {
            SetValue(aName, new ValueFunction(aFunction, aParamsHelp));
        }

        public void ClearVariable(string aName)
        {
            mValues.Remove(aName);
        }

        /// <summary>
        /// Removes every variable, and the functions too if aAlsoFunctions.
        /// </summary>
        public void Flush(bool aAlsoFunctions = false)
        {
            // GetValueNames returns a copied array, which is what allows removing entries inside
            // this loop.
            foreach (string wName in GetValueNames())
            {
                if (aAlsoFunctions || mValues[wName].Type != ValueType.FUNCTION)
                    mValues.Remove(wName);
            }
        }

        public IEnumerable<string> GetValueNames()
        {
            return mValues.Keys.ToArray();
        }

        public string GetString(string aName, string aDefaultValue = "")
        {
            IValue wValue;
            // A name missing from the whole chain gives the default; a found value is converted
            // through AsString.
            return TryGetValue(aName, out wValue) ? wValue.AsString : aDefaultValue;
        }

        public float GetFloat(string aName, float aDefaultValue)
        {
            IValue wValue;
            return TryGetValue(aName, out wValue) ? wValue.AsNumber : aDefaultValue;
        }

        public IValue CreateValueString(string aValue)
        {
            return new ValueString(aValue);
        }

        public IValue CreateValueNumber(float aValue)
        {
            return new ValueNumber(aValue);
        }

        public void ValidateArgumentCount(int aCount, int aExpectedCount)
        {
            if (aCount != aExpectedCount)
                throw new ArgumentException("Invalid argument count: " + aCount + " instead of " + aExpectedCount + ".");
        }

        public void ValidateParameters(IValue[] aValues, params ValueType[] aTypes)
        {
            // The count is checked first, so the loop never indexes past aValues; e.g. $min(1,
            // "a") fails with "Argument 2 is STRING instead of NUMBER."
            ValidateArgumentCount(aValues.Length, aTypes.Length);

            for (int i = 0; i < aTypes.Length; i++)
            {
                if (aValues[i].Type != aTypes[i])
                    throw new ArgumentException("Argument " + (i + 1) + " is " + aValues[i].Type + " instead of " + aTypes[i] + ".");
            }
        }

        private static IEnumerable<IValue> IterateValues(IValue[] aValues)
        {
            // By default iteration walks the arguments themselves, in order.
            return aValues;
        }
    }
}
