/*
 * Wraps a StatementGroup as a value, so a block can be passed around or stored and run later
 * through AsCode. It reads as false and 0, and its string form is the group's description.
 */
using System;

namespace ValneTix
{
    public struct ValueCode : IValue
    {
        private StatementGroup mStatementGroup;

        public ValueCode(StatementGroup aStatementGroup)
        {
            mStatementGroup = aStatementGroup;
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
            get { return mStatementGroup.ToString(); }
        }

        public FunctionDelegate AsFunction
        {
            get { return null; }
        }

        public StatementGroup AsCode
        {
            get { return mStatementGroup; }
        }

        public ValueType Type
        {
            get { return ValueType.CODE; }
        }

        public bool IsEquals(IValue aOther)
        {
            // Compares the groups held; any non-code value gives null here, so it never equals a
            // code value that holds a group.
            return aOther.AsCode == AsCode;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
