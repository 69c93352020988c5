/*
 * Evaluates to the end marker from ValueVoid.EndCommand. A StatementGroup that runs it returns the
 * marker and skips its remaining statements, and StatementIterate leaves its loop.
 */
namespace ValneTix
{
    public class StatementEnd : Statement
    {
        public StatementEnd()
        {
            ReturnType = ReturnType.VOID;
        }

        

        internal override void CheckErrors()
        {
            
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            return ValueVoid.EndCommand;
        }


        public override string ToString()
        {
            return "END";
        }
    }
}
