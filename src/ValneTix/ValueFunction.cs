/*
 * Script value wrapping a host function and a parameter hint; its type is FUNCTION, and it
 * converts to false only when it holds no delegate.
 */
using System;

namespace ValneTix
{
    public struct ValueFunction : IValue
    {
        private FunctionDelegate mFunction;
        private string mParamsHelp;

        public ValueFunction(FunctionDelegate aFunction, string aParamsHelp)
        {
            mFunction = aFunction;
            mParamsHelp = aParamsHelp;
        }

        public bool AsBool
        {
            get { return mFunction != null; }
        }

        public float AsNumber
        {
            get { return 0; }
        }

        public object AsObject
        {
            get { return null; }
        }

        public string AsString
        {
            // The hint is shown in place of the code, e.g. "function(a,b)" for $min.
            get { return "function(" + mParamsHelp + ")"; }
        }

        public FunctionDelegate AsFunction
        {
            get { return mFunction; }
        }

        public StatementGroup AsCode
        {
            get { return null; }
        }

        public ValueType Type
        {
            get { return ValueType.FUNCTION; }
        }

        public override string ToString()
        {
            return AsString;
        }

        public bool IsEquals(IValue aOther)
        {
            // Delegate equality compares target and method, so two bindings of the same static
            // method compare equal.
            return aOther.Type == Type && aOther.AsFunction == AsFunction;
        }


        public bool IsEnd
        {
            get { return false; }
        }
    }
}
