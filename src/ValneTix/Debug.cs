/*
 * Turns compiler and runtime errors into exceptions; the statement forms append the statement's
 * line and column.
 */
using System;

namespace ValneTix
{
    /// <summary>
    /// Error reporting of the compiler and the runtime.
    /// </summary>
    public static class Debug
    {
        public static void ThrowCompileError(string aMessage)
        {
            throw new Exception(aMessage);
        }

        public static void NotifyStatementError(Statement aStatement, string aMessage)
        {
            throw new Exception(aMessage + " (line: " + aStatement.Line + " col: " + aStatement.Column + ")");
        }

        public static IValue ThrowExecutionError(Statement aStatement, string aMessage)
        {
            // Declared to return IValue so evaluations can write return ThrowExecutionError(...);
            // it never returns.
            throw new Exception(aMessage + " (line: " + aStatement.Line + " col: " + aStatement.Column + ")");
        }
    }
}
