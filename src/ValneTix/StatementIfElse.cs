/*
 * Picks one of two statements by a condition that must yield BOOL at run time. The chosen branch
 * goes through Run, so a block branch executes, and its result is returned as is. When the branch
 * ends with END, the enclosing group therefore sees the end marker and stops. A non-BOOL condition
 * reports an execution error and runs neither branch.
 */
using System;

namespace ValneTix
{
    public class StatementIfElse : Statement
    {
        private Statement mCondition;
        private Statement mActionTrue;
        private Statement mActionFalse;

        public StatementIfElse(Statement aCondition, Statement aActionTrue, Statement aActionFalse)
        {
            mCondition = aCondition;
            mActionTrue = aActionTrue;
            mActionFalse = aActionFalse;
            ReturnType = ReturnType.VOID;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wRes = mCondition.Evaluate(aContext);
            if (wRes.Type != ValueType.BOOL)
            {
                Debug.ThrowExecutionError(mCondition, "Invalid expression. Expected BOOL value instead of " + wRes.Type + ".");                           
                return new ValueVoid();
            }

            if(wRes.AsBool)
                return mActionTrue.Run(aContext);
            else
                return mActionFalse.Run(aContext);
        }

        internal override void CheckErrors()
        {
            mCondition.CheckErrors();

            // Checked before running, from the condition's declared return type rather than from
            // an actual value.
            if (!mCondition.CanBeUsedAsExpression)
                Debug.NotifyStatementError(mCondition, string.Format("A {0} value can't be used as expression.", mCondition.ReturnType));

            mActionTrue.CheckErrors();
            mActionFalse.CheckErrors();
        }

        public override string ToString()
        {
            return "if {" + mCondition + "} do {" + mActionTrue + "} else {" + mActionFalse + "}";
        }
    }
}
