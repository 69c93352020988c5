namespace ValneTix
{
    /// <summary>
    /// Type a statement gives when evaluated, as known before running it.
    /// </summary>
    public enum ReturnType
    {
        NUMBER,
        STRING,
        BOOL,
        VOID,
        /// <summary>
        /// UNDEFINED also passes CanBeUsedAsNumber, so it is not rejected as a number before
        /// running.
        /// </summary>
        UNDEFINED
    }
}
