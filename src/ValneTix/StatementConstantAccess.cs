/*
 * Holds a literal number, string or boolean fixed at construction and returns that same value on
 * every evaluation, so the context is never read. The string constructor first turns backslash
 * escapes into real characters. ToString puts quotes around strings so they stand apart from
 * numbers and booleans in statement dumps.
 */
using System;

namespace ValneTix
{
    public class StatementConstantAccess : Statement
    {
        private IValue mValue;

        public StatementConstantAccess(float aNum)
        {
            mValue = new ValueNumber(aNum);
            ReturnType = ReturnType.NUMBER;
        }

        public StatementConstantAccess(string aString)
        {
            // Escapes are replaced in this order; for example, the source text say \"hi\" ends up
            // as say "hi".
            aString = aString.Replace("\\n", "\n");
            aString = aString.Replace("\\t", "\t");
            aString = aString.Replace("\\\\", "\\");
            aString = aString.Replace("\\\"", "\"");
            aString = aString.Replace("\\'", "'");

            mValue = new ValueString(aString);
            ReturnType = ReturnType.STRING;
        }

        public StatementConstantAccess(bool aBool)
        {
            mValue = new ValueBool(aBool);
            ReturnType = ReturnType.BOOL;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return mValue;
        }

        public override string ToString()
        {
            if(mValue.Type == ValueType.STRING)
                return "constant access to \"" + mValue + "\"";
            return "constant access to " + mValue;
        }

        internal override void CheckErrors()
        {
            if(mValue == null)
                Debug.NotifyStatementError(this, "Constant access cannot be null");
        }
    }
}
