/*
 * Reads a named variable from the context at evaluation time; a missing name yields an execution
 * error.
 */
namespace ValneTix
{
    public class StatementVariableAccess : Statement
    {
        private string mVarName;

        public StatementVariableAccess(string aVarName) 
        {
            mVarName = aVarName;
            // The variable's type is only known when it is read, so it is left UNDEFINED.
            ReturnType = ReturnType.UNDEFINED;
        }

        protected override IValue Evaluation(GlobalContext aContext)
        {
            IValue wObj;

            if(!aContext.TryGetValue(mVarName, out wObj))
                return Debug.ThrowExecutionError(this, "Variable \"" + mVarName + "\" doesn't exist.");

            return wObj;
        }

        public override string ToString()
        {
            return "access to variable {" + mVarName + "}";
        }


        internal override void CheckErrors()
        {
            
        }
    }
}
