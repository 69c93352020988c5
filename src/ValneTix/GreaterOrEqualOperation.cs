namespace ValneTix
{
    public class GreaterOrEqualOperation : BinaryOperation
    {
        public GreaterOrEqualOperation(Statement aLeft, Statement aRight) : base(aLeft, aRight, ">=", ReturnType.BOOL)
        {
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            // The left operand is evaluated first. Both must be NUMBER, or the error names ">=".
            float wLeft = EvaluateOperand(mLeft, aContext, ValueType.NUMBER).AsNumber;
            float wRight = EvaluateOperand(mRight, aContext, ValueType.NUMBER).AsNumber;
            return new ValueBool(wLeft >= wRight);
        }
    }
}
