/*
 * A text value. A null string reads as empty text, and the value always reads as false and 0,
 * whatever the text.
 */
using System;

namespace ValneTix
{
    public struct ValueString : IValue
    {
        private string mValue;

        public ValueString(string aValue)
        {
            mValue = aValue;
        }

        public bool AsBool
        {
            get { return false; }
        }

        public float AsNumber
        {
            get { return 0; }
        }

        public object AsObject
        {
            get { return null; }
        }

        public string AsString
        {
            get { return mValue == null ? "" : mValue; }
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
            get { return ValueType.STRING; }
        }

        public override string ToString()
        {
            return AsString;
        }

        public bool IsEquals(IValue aOther)
        {
            // Needs another STRING with the same text, compared ordinally and case-sensitively; a
            // null string matches "" because both read as empty.
            return aOther.Type == Type && aOther.AsString == AsString;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
