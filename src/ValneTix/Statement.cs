/*
 * Base node of a parsed script: it records its source position and static result type, evaluates
 * through the subclass's Evaluation, and Run also executes a CODE result when MustRun is set.
 */
namespace ValneTix
{
    public abstract class Statement
    {
        public Statement()
        {
            ReturnType = ReturnType.UNDEFINED;
            MustRun = true;
        }

        public int Line { get; set; }
        public int Column { get; set; }

        public ReturnType ReturnType { get; protected set; }

        /// <summary>
        /// When true, a CODE value given by this statement is run instead of only kept.
        /// </summary>
        public bool MustRun { get; protected set; }

        public bool CanBeUsedAsExpression
        {
            get { return ReturnType != ReturnType.VOID; }
        }

        public bool CanBeUsedAsNumber
        {
            // UNDEFINED counts as usable because the real type is known only once evaluated.
            get { return ReturnType == ReturnType.NUMBER || ReturnType == ReturnType.UNDEFINED; }
        }

        public IValue Evaluate(GlobalContext aContext)
        {
            return Evaluation(aContext);
        }

        protected abstract IValue Evaluation(GlobalContext aContext);

        public virtual IValue Run(GlobalContext aContext)
        {
            IValue wRes = Evaluate(aContext);
            // A CODE value is run in the same context and its result is returned instead; with
            // MustRun false the code value comes back unrun.
            if (MustRun && wRes.Type == ValueType.CODE)
                return wRes.AsCode.Run(aContext);

            return wRes;
        }

        internal abstract void CheckErrors();
    }
}
