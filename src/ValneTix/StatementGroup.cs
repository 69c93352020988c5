/*
 * A block of statements: evaluating a block only wraps it in a ValueCode, and the statements
 * execute in Run. Run evaluates each statement in order and runs any CODE result whose statement
 * has MustRun set, so nested blocks execute in place. It stops at the first result whose IsEnd is
 * true and passes the end marker outward, so outer groups stop too.
 */
using System;

namespace ValneTix
{
    public class StatementGroup : Statement
    {
        private Statement[] mStatements;

        public StatementGroup(params Statement[] aStatements)
        {
            mStatements = aStatements;
            ReturnType = ReturnType.VOID;
            // Tells an enclosing group to run this block's code value rather than keep it as data.
            MustRun = true;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return new ValueCode(this);
        }

        public override IValue Run(GlobalContext aContext)
        {
            foreach(Statement it in mStatements)
            {
                IValue wRes = it.Evaluate(aContext);
                if(it.MustRun && wRes.Type == ValueType.CODE)
                    wRes = wRes.AsCode.Run(aContext);
                if(wRes.IsEnd)
                    return ValueVoid.EndCommand;
            }

            return new ValueVoid();
        }

        internal override void CheckErrors()
        {
            foreach(Statement it in mStatements)
            {
                it.CheckErrors();
            }
        }

        public override string ToString()
        {
            string wRes = "block {";
            foreach(Statement it in mStatements)
            {
                wRes += "{" + it + "}";
            }
            wRes += "}";

            return wRes;
        }
    }
}
