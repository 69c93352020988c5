namespace ValneTix
{
    /// <summary>
    /// Result of evaluating a statement. Type tells which As* accessor applies, and IsEquals backs
    /// both == and !=.
    /// </summary>
    public interface IValue
    {
        bool AsBool { get; }
        float AsNumber { get; }
        object AsObject { get; }
        string AsString { get; }
        FunctionDelegate AsFunction { get; }
        StatementGroup AsCode { get; }
        ValueType Type { get; }
        bool IsEnd { get; }

        bool IsEquals(IValue aOther);
    }
}
