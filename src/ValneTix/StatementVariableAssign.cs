/*
 * Evaluates an expression, stores it under a variable name and returns the same value, so an
 * assignment can sit inside another expression.
 */
using System;

namespace ValneTix
{
    public class StatementVariableAssign : Statement
    {      
        private String mVariableName;
        private Statement mAssign;
        private bool mBadAssign;

        public StatementVariableAssign(String aVarName, Statement aAssignValue)
        {
            mVariableName = aVarName;
            mAssign = aAssignValue;
            ReturnType = ReturnType.UNDEFINED;
            // Names starting with "$" are protected: CheckErrors reports them, and Evaluation
            // skips the store while still returning the value.
            mBadAssign = aVarName.StartsWith("$");
            // With MustRun false, a group holding this assignment keeps a block value as code
            // instead of running it.
            MustRun = false;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wRes = mAssign.Evaluate(aContext);
            if(!mBadAssign)
                aContext.SetValue(mVariableName, wRes);
            return wRes;
        }

        public override string ToString()
        {
            return "set variable {" + mVariableName + "} to {" + mAssign + "}" ;
        }

        internal override void CheckErrors()
        {
            if(mBadAssign)
                Debug.NotifyStatementError(this, string.Format("Unable to modify protected values!"));

            mAssign.CheckErrors();
        }
    }
}
