namespace DorteRia
{
    /// <summary>
    /// A literal string, or the character's property of the given name (the literal being its default).
    /// </summary>
    public class TriggerVariableString : ITriggerVariable<string>
    {
        private string mPropertyName;
        private string mLiteral;

        public TriggerVariableString(string aPropertyName, string aLiteral)
        {
            mPropertyName = aPropertyName;
            mLiteral = aLiteral;
        }

        public string GetValue(GameCharacter aObject)
        {
            // A null property name makes this a plain literal. The character is then never read,
            // so aObject may be null.
            if (mPropertyName == null)
            {
                return mLiteral;
            }
            // The literal is passed as the default for a character without this property.
            return aObject.GetProperty(mPropertyName, mLiteral);
        }

        public override string ToString()
        {
            if (mPropertyName == null)
            {
                return "\"" + mLiteral + "\"";
            }
            return "Property(" + mPropertyName + " or \"" + mLiteral + "\")";
        }
    }
}
