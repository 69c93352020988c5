/*
 * A float value. It reads as true for any non-zero number, and its string form has one decimal
 * place, so 3 prints as 3.0.
 */
using System;

namespace ValneTix
{
    public struct ValueNumber : IValue
    {
        private float mValue;

        public ValueNumber(float aValue)
        {
            mValue = aValue;
        }

        public bool AsBool
        {
            get { return mValue != 0; }
        }

        public int AsInt
        {
            // The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
            get { return (int) mValue; }
        }

        public float AsNumber
        {
            get { return mValue; }
        }

        public object AsObject
        {
            get { return null; }
        }

        public string AsString
        {
            // Formats with the current culture's decimal separator.
            get { return mValue.ToString("0.0"); }
        }


        public FunctionDelegate AsFunction
        {
            get { return null; }
        }

        public StatementGroup AsCode
        {
            get { return null; }
        }

        public ValueType Type
        {
            get { return ValueType.NUMBER; }
        }

        public override string ToString()
        {
            return AsString;
        }

        public bool IsEquals(IValue aOther)
        {
            // Exact float comparison with another NUMBER; a BOOL true does not equal 1.
            return aOther.Type == Type && aOther.AsNumber == AsNumber;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
