/*
 * Logical negation of one operand, whose value must be BOOL at run time.
 */
namespace ValneTix
{
    public class Not : Statement
    {
        private Statement mOperand;

        public Not(Statement aOperand)
        {
            mOperand = aOperand;
            ReturnType = ReturnType.BOOL;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wRes = mOperand.Evaluate(aContext);
            if (wRes.Type != ValueType.BOOL)
                return Debug.ThrowExecutionError(this, "Invalid operand for \"!\". Expected BOOL value instead of " + wRes.Type + ".");

            return new ValueBool(!wRes.AsBool);
        }

        internal override void CheckErrors()
        {
            mOperand.CheckErrors();

            if (!mOperand.CanBeUsedAsExpression)
                Debug.NotifyStatementError(mOperand, string.Format("A {0} value can't be used as expression.", mOperand.ReturnType));
        }

        public override string ToString()
        {
            // Gives e.g. "not {x}", with the operand's own text inside the braces.
            return "not {" + mOperand + "}";
        }
    }
}
