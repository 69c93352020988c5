/*
 * Holds an arbitrary host object. It reads as true when the object is not null, as 0 when used as
 * a number, and as the object's own ToString (or "null") when used as text. ToString wraps that
 * text in braces, for example {null}.
 */
using System;

namespace ValneTix
{
    public struct ValueObject : IValue
    {
        private object mValue;

        public ValueObject(object aValue)
        {
            mValue = aValue;
        }

        public bool AsBool
        {
            get { return mValue != null; }
        }

        public int AsInt
        {
            get { return 0; }
        }

        public float AsNumber
        {
            get { return 0; }
        }

        public string AsString
        {
            get { return mValue == null ? "null" : mValue.ToString(); }
        }

        public object AsObject
        {
            get { return mValue; }
        }

        public FunctionDelegate AsFunction
        {
            get { return null; }
        }

        public ValueType Type
        {
            get { return ValueType.OBJECT; }
        }

        public StatementGroup AsCode
        {
            get { return null; }
        }

        public override string ToString()
        {
            return "{"+AsString+"}";
        }

        public bool IsEquals(IValue aOther)
        {
            // Both must be OBJECT values holding the same instance, or both null; the object's own
            // Equals is not used.
            return aOther.Type == Type && aOther.AsObject == AsObject;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
