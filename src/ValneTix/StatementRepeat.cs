/*
 * Runs a child statement a counted number of times. The count statement is evaluated once and must
 * yield a NUMBER at run time; otherwise an execution error is raised and nothing runs. The loop
 * stops early when an action run reports IsEnd. CheckErrors validates the count before the action.
 */
using System;

namespace ValneTix
{
    public class StatementRepeat : Statement
    {
        private Statement mTimesStatement;
        private Statement mAction;

        public StatementRepeat(Statement aTimesStatement, Statement aAction)
        {
            mTimesStatement = aTimesStatement;
            mAction = aAction;
            ReturnType = ReturnType.VOID;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wRes = mTimesStatement.Evaluate(aContext);
            if (wRes.Type != ValueType.NUMBER)
            {
                Debug.ThrowExecutionError(mTimesStatement, "Invalid expression. Expected NUMBER value instead of " + wRes.Type + ".");
                return new ValueVoid();
            }

            // A count of zero or below runs the action no times; with a count of 5, an IsEnd from
            // the third run stops the loop after three runs.
            for(int i = 0;i < wRes.AsNumber; i++)
                if (mAction.Run(aContext).IsEnd)
                    break;

            return new ValueVoid();
        }

        internal override void CheckErrors()
        {
            mTimesStatement.CheckErrors();

            if (!mTimesStatement.CanBeUsedAsNumber)
                Debug.NotifyStatementError(mTimesStatement, string.Format("A {0} value can't be used as number.", mTimesStatement.ReturnType));
            // This is separate from the check above: a count whose declared type is anything other
            // than NUMBER is reported even when it could be used as a number, so both messages can
            // appear.
            if(mTimesStatement.ReturnType != ReturnType.NUMBER)
                Debug.NotifyStatementError(mTimesStatement, string.Format("Repeat value must be constant. Do not use variables for this statement."));

            mAction.CheckErrors();
        }

        public override string ToString()
        {
            return "repeat(" + mTimesStatement + ") this {" + mAction + "}";
        }
    }
}
