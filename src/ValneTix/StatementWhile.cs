/*
 * Repeats a child statement while a condition statement evaluates to true, and evaluates the
 * condition again before every pass. A non-BOOL condition raises an execution error and ends the
 * loop with a void result. An action run that reports IsEnd also stops the loop. CheckErrors
 * validates the condition, then the action.
 */
using System;

namespace ValneTix
{
    public class StatementWhile : Statement
    {
        private Statement mCondition;
        private Statement mAction;

        public StatementWhile(Statement aCondition, Statement aAction)
        {
            mCondition = aCondition;
            mAction = aAction;
            ReturnType = ReturnType.VOID;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            while(true)
            {
                IValue wRes = mCondition.Evaluate(aContext);
                if (wRes.Type != ValueType.BOOL)
                {
                    Debug.ThrowExecutionError(mCondition, "Invalid expression. Expected BOOL value instead of " + wRes.Type + ".");
                    return new ValueVoid();
                }

                if (!wRes.AsBool)
                    break;

                // IsEnd ends the whole loop, not only the current pass, so a condition that stays
                // true cannot keep it running.
                if (mAction.Run(aContext).IsEnd)
                    break;
            }

            return new ValueVoid();
        }

        internal override void CheckErrors()
        {
            mCondition.CheckErrors();

            if (!mCondition.CanBeUsedAsExpression)
                Debug.NotifyStatementError(mCondition, string.Format("A {0} value can't be used as expression.", mCondition.ReturnType));

            mAction.CheckErrors();
        }

        public override string ToString()
        {
            return "while {" + mCondition + "} do {" + mAction + "}";
        }
    }
}
