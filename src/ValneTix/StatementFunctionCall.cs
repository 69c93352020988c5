/*
 * Calls a function stored in a variable. The name is looked up through the inherited variable
 * access, and the value found must be a FUNCTION. The arguments are then evaluated left to right,
 * and the delegate is invoked with the context and those values. Any exception from the function
 * becomes an execution error carrying its message. A null result is replaced by void, so callers
 * always get a value.
 */
using System;

namespace ValneTix
{
    public class StatementFunctionCall : StatementVariableAccess
    {
        private Statement[] mParams;
        /// <summary>
        /// Filled anew on every call and passed to the function itself, so the callee receives this
        /// same array instance each time.
        /// </summary>
        private IValue[] mFinalValues;
        private string mFunctionName;

        public StatementFunctionCall (string aFunctionName, params Statement[] aParams) :base(aFunctionName)
        {
            mFunctionName = aFunctionName;
            mParams = aParams;
            mFinalValues = new IValue[mParams.Length];
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wVal = base.Evaluation(aContext);

            if(wVal.Type != ValueType.FUNCTION)
                return Debug.ThrowExecutionError(this, "Variable \"" + mFunctionName + "\" is " + wVal.Type + " instead of Function.");

            for(int i = 0; i < mParams.Length;i++)
                mFinalValues[i] = mParams[i].Evaluate(aContext);

            IValue wRes = null;
            try
            {
                wRes = wVal.AsFunction(aContext, mFinalValues);
            }
            catch(Exception e)
            {
                return Debug.ThrowExecutionError(this, e.Message);
            }

            if(wRes == null)
                return new ValueVoid();

            return wRes;
        }

        public override string ToString()
        {
            string wRes = "function call {" + mFunctionName + "}";
            if (mParams.Length > 0)
            {
                wRes += " with params {";
                foreach (Statement it in mParams)
                {
                    wRes += "{" + it.ToString() + "}";
                }
                wRes += "}";
            }
            return wRes;
        }


        internal override void CheckErrors()
        {
            base.CheckErrors();
            foreach(Statement it in mParams)
            {
                it.CheckErrors();
            }
        }
    }
}
