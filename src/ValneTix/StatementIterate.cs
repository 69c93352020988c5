/*
 * Loops a body over the values produced by the context's current iterator method. The params are
 * evaluated once and passed to that method. StatementIteratorValue reads the element of the
 * current pass from the context's IteratorValue.
 */
namespace ValneTix
{
    public class StatementIterate : Statement
    {
        private Statement[] mParams;
        private IValue[] mFinalValues;
        private Statement mBody;

        public StatementIterate(Statement aBody, params Statement[] aParams)
        {
            mParams = aParams;
            mFinalValues = new IValue[mParams.Length];
            mBody = aBody;
        }


        internal override void CheckErrors()
        {
            foreach(Statement it in mParams)
            {
                it.CheckErrors();
            }
            mBody.CheckErrors();
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            if (aContext.CurrentIteratorMethod == null)
                return Debug.ThrowExecutionError(this, "Current Context doesn't implements iterators.");

            for (int i = 0; i < mParams.Length; i++)
                mFinalValues[i] = mParams[i].Evaluate(aContext);

            // The previous value is restored after the loop, so when an inner iterate finishes,
            // the outer one still sees its own element.
            IValue wOldValue = aContext.IteratorValue;

            foreach(IValue val in aContext.CurrentIteratorMethod(mFinalValues))
            {
                aContext.IteratorValue = val;
                IValue wRes = mBody.Run(aContext);
                // END inside the body stops the loop here, but the iterate itself returns an
                // ordinary void, so the end marker goes no further.
                if(wRes.IsEnd)
                    break;
            }

            aContext.IteratorValue = wOldValue;

            return new ValueVoid();
        }
    }

    public class StatementIteratorValue : Statement
    {
        public StatementIteratorValue()
        {
            ReturnType = ReturnType.UNDEFINED;
        }

        internal override void CheckErrors()
        {
            
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return aContext.IteratorValue;
        }


        public override string ToString()
        {
            return "{ITERATOR_VALUE}";
        }
    }
}
