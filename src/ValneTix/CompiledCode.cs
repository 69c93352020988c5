/*
 * Wraps the root statement of a script so callers can check it and then run it.
 */
namespace ValneTix
{
    public class CompiledCode
    {
        internal Statement mStatement;

        public void CheckErrors()
        {
            mStatement.CheckErrors();
        }

        public IValue Run(GlobalContext aContext)
        {
            return mStatement.Run(aContext);
        }
    }
}
