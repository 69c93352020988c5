/*
 * Resolves a float for triggers, either as a literal or as a named number looked up on the
 * character at the time GetValue is called. A null name marks the literal case; otherwise the
 * stored value is passed to GetNum as the default. ToString uses the invariant culture, so 1.5
 * prints as 1.5 whatever the machine's locale.
 */
using System.Globalization;

namespace DorteRia
{
    /// <summary>
    /// A literal number, or the character's number of the given name (with its default).
    /// </summary>
    public class TriggerVariableNumber : ITriggerVariable<float>
    {
        private string mNumName;
        private float mValue;

        public TriggerVariableNumber(float aValue)
        {
            mNumName = null;
            mValue = aValue;
        }

        /// <summary>
        /// With only a name, the default handed to GetNum is 0.
        /// </summary>
        public TriggerVariableNumber(string aNumName)
        {
            mNumName = aNumName;
            mValue = 0f;
        }

        public TriggerVariableNumber(string aNumName, float aDefaultValue)
        {
            mNumName = aNumName;
            mValue = aDefaultValue;
        }

        public float GetValue(GameCharacter aObject)
        {
            if (mNumName == null)
            {
                return mValue;
            }
            return aObject.GetNum(mNumName, mValue);
        }

        public override string ToString()
        {
            if (mNumName == null)
            {
                return mValue.ToString(CultureInfo.InvariantCulture);
            }
            return "Num(" + mNumName + " or " + mValue.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
