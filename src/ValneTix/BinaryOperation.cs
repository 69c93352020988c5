/*
 * Shared base for two-operand operators: it keeps the operands, the symbol used in messages and in
 * ToString, and the static result type each subclass passes in.
 */
namespace ValneTix
{
    /// <summary>
    /// Operator with two operands.
    /// </summary>
    public abstract class BinaryOperation : Statement
    {
        protected Statement mLeft;
        protected Statement mRight;
        private string mSymbol;

        protected BinaryOperation(Statement aLeft, Statement aRight, string aSymbol, ReturnType aReturnType)
        {
            mLeft = aLeft;
            mRight = aRight;
            mSymbol = aSymbol;
            ReturnType = aReturnType;
        }

        /// <summary>
        /// Evaluates an operand that must give a value of the type required by the operator.
        /// </summary>
        protected IValue EvaluateOperand(Statement aOperand, GlobalContext aContext, ValueType aType)
        {
            // A value of any other type throws a runtime error naming the symbol, e.g. "Expected
            // NUMBER value instead of STRING".
            IValue wRes = aOperand.Evaluate(aContext);
            if (wRes.Type != aType)
                return Debug.ThrowExecutionError(this, "Invalid operand for \"" + mSymbol + "\". Expected " + aType + " value instead of " + wRes.Type + ".");

            return wRes;
        }

        internal override void CheckErrors()
        {
            // Children are checked first, then any operand whose ReturnType is VOID is rejected.
            mLeft.CheckErrors();
            mRight.CheckErrors();

            if (!mLeft.CanBeUsedAsExpression)
                Debug.NotifyStatementError(mLeft, string.Format("A {0} value can't be used as expression.", mLeft.ReturnType));
            if (!mRight.CanBeUsedAsExpression)
                Debug.NotifyStatementError(mRight, string.Format("A {0} value can't be used as expression.", mRight.ReturnType));
        }

        public override string ToString()
        {
            // Operands are wrapped in braces so that nesting stays visible in the text.
            return "{" + mLeft + "} " + mSymbol + " {" + mRight + "}";
        }
    }
}
