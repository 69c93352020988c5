/*
 * A statement that does nothing: it passes error checks silently and evaluates to a plain void
 * whose IsEnd is false, so an enclosing block carries on.
 */
namespace ValneTix
{
    public class StatementEmpty : Statement
    {
        public StatementEmpty()
        {
            ReturnType = ReturnType.VOID;
        }

        internal override void CheckErrors()
        {
            
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return new ValueVoid();
        }

        public override string ToString()
        {
            return "do nothing";
        }
    }
}
