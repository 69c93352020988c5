/*
 * Divides two NUMBER operands as floats; dividing by zero gives infinity or NaN rather than an
 * error, e.g. 1/0 is infinity.
 */
namespace ValneTix
{
    public class OperationDivide : BinaryOperation
    {
        public OperationDivide(Statement aLeft, Statement aRight) : base(aLeft, aRight, "/", ReturnType.NUMBER)
        {
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            float wLeft = EvaluateOperand(mLeft, aContext, ValueType.NUMBER).AsNumber;
            float wRight = EvaluateOperand(mRight, aContext, ValueType.NUMBER).AsNumber;
            return new ValueNumber(wLeft / wRight);
        }
    }
}
