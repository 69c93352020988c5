/*
 * The empty result of statements. A default instance is plain void, while EndCommand builds one
 * with the end flag set; groups and iterate loops check that flag through IsEnd to know when to
 * stop.
 */
using System;

namespace ValneTix
{
    public struct ValueVoid : IValue
    {
        private bool mEnd;
        internal static ValueVoid EndCommand
        {
            get { return new ValueVoid() { mEnd = true }; }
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
            get { return "void"; }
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
            get { return ValueType.VOID;}
        }

        public bool IsEquals(IValue aOther)
        {
            // Void equals nothing, not even another void.
            return false;
        }


        public bool IsEnd
        {
            get { return mEnd; }
        }
    }
}
