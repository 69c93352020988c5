/*
 * Logical or of two BOOL operands; the right one is evaluated only when the left is false, so its
 * errors appear only then.
 */
namespace ValneTix
{
    public class Or : BinaryOperation
    {
        public Or(Statement aLeft, Statement aRight) : base(aLeft, aRight, "||", ReturnType.BOOL)
        {
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            if (EvaluateOperand(mLeft, aContext, ValueType.BOOL).AsBool)
                return new ValueBool(true);

            return new ValueBool(EvaluateOperand(mRight, aContext, ValueType.BOOL).AsBool);
        }
    }
}
