/*
 * Either adds two numbers or joins text: the static ReturnType is worked out from the operands'
 * declared types, and evaluation decides again from the actual values.
 */
namespace ValneTix
{
    /// <summary>
    /// Sum of numbers, or concatenation when one of the operands is a string.
    /// </summary>
    public class OperationPlus : BinaryOperation
    {
        public OperationPlus(Statement aLeft, Statement aRight) : base(aLeft, aRight, "+", GetReturnType(aLeft, aRight))
        {
        }

        private static ReturnType GetReturnType(Statement aLeft, Statement aRight)
        {
            // A STRING on either side wins, two NUMBERs give NUMBER, and anything else, such as an
            // UNDEFINED variable, stays UNDEFINED until run.
            if (aLeft.ReturnType == ReturnType.STRING || aRight.ReturnType == ReturnType.STRING)
                return ReturnType.STRING;
            if (aLeft.ReturnType == ReturnType.NUMBER && aRight.ReturnType == ReturnType.NUMBER)
                return ReturnType.NUMBER;
            return ReturnType.UNDEFINED;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wLeft = mLeft.Evaluate(aContext);
            IValue wRight = mRight.Evaluate(aContext);

            if (wLeft.Type == ValueType.STRING || wRight.Type == ValueType.STRING)
                return new ValueString(wLeft.AsString + wRight.AsString);

            if (wLeft.Type != ValueType.NUMBER || wRight.Type != ValueType.NUMBER)
                return Debug.ThrowExecutionError(this, "Invalid operands for \"+\": " + wLeft.Type + " and " + wRight.Type + ".");

            return new ValueNumber(wLeft.AsNumber + wRight.AsNumber);
        }
    }
}
