/*
 * A constant boolean for triggers: GetValue ignores the character and returns the constructor's
 * value, and ToString prints true or false.
 */
namespace DorteRia
{
    public class TriggerVariableBool : ITriggerVariable<bool>
    {
        private bool mValue;

        public TriggerVariableBool(bool aValue)
        {
            mValue = aValue;
        }

        public bool GetValue(GameCharacter aObject)
        {
            return mValue;
        }

        public override string ToString()
        {
            return mValue ? "true" : "false";
        }
    }
}
