/*
 * A boolean value. Its conversions map true to 1, 1.0 and "true", and false to 0, 0.0 and "false".
 * Its object, function and code views are null, and it never marks an end.
 */
using System;

namespace ValneTix
{
    public struct ValueBool : IValue
    {
        private bool mValue;

        public ValueBool(bool aValue)
        {
            mValue = aValue;
        }

        public bool AsBool
        {
            get { return mValue; }
        }

        public int AsInt
        {
            get { return mValue == false ? 0 : 1; }
        }

        public float AsNumber
        {
            get { return mValue == false ? 0.0f : 1.0f ; }
        }

        public object AsObject
        {
            get { return null; }
        }

        public string AsString
        {
            get { return mValue == false ? "false" : "true"; }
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
            get { return ValueType.BOOL; }
        }

        public override string ToString()
        {
            return AsString;
        }

        public bool IsEquals(IValue aOther)
        {
            // Equal only to another BOOL with the same truth value; a NUMBER 1 does not match
            // true.
            return aOther.Type == Type && aOther.AsBool == AsBool;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
