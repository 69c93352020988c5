namespace DorteRia
{
    /// <summary>
    /// A value resolved at the moment a trigger, a condition or an action uses it.
    /// </summary>
    public interface ITriggerVariable<T>
    {
        /// <summary>
        /// aObject is the character resolved against; literal implementations ignore it.
        /// </summary>
        T GetValue(GameCharacter aObject);
    }
}
