/*
 * Evaluates both operands as booleans and yields their exclusive or as a new boolean value.
 */
namespace ValneTix
{
    public class XOr : BinaryOperation
    {
        public XOr(Statement aLeft, Statement aRight) : base(aLeft, aRight, "^", ReturnType.BOOL)
        {
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            // Both sides are evaluated every time, with no short-circuit, before the results are
            // combined.
            bool wLeft = EvaluateOperand(mLeft, aContext, ValueType.BOOL).AsBool;
            bool wRight = EvaluateOperand(mRight, aContext, ValueType.BOOL).AsBool;
            return new ValueBool(wLeft ^ wRight);
        }
    }
}
