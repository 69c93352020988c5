namespace ValneTix
{
    /// <summary>
    /// Host function callable from a script. A null result is taken as void.
    /// </summary>
    public delegate IValue FunctionDelegate(GlobalContext aContext, params IValue[] aValues);
}
