/*
 * Evaluates both sides, left first, and gives the negation of the left value's IsEquals, with no
 * type check.
 */
namespace ValneTix
{
    public class DifferentOperation : BinaryOperation
    {
        public DifferentOperation(Statement aLeft, Statement aRight) : base(aLeft, aRight, "!=", ReturnType.BOOL)
        {
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return new ValueBool(!mLeft.Evaluate(aContext).IsEquals(mRight.Evaluate(aContext)));
        }
    }
}
