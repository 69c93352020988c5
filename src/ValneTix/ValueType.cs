/*
 * Lists the kinds of value a script statement can evaluate to.
 */
namespace ValneTix
{
    public enum ValueType
    {
        VOID,
        BOOL,
        NUMBER,
        STRING,
        OBJECT,
        CODE,
        FUNCTION
    }
}
