/*
 * Multiplies two float trigger variables, resolving both on the same character each time GetValue
 * runs, so named numbers are read afresh. ToString nests its parts, e.g. (2 * Num(power or 1)).
 */
namespace DorteRia
{
    /// <summary>
    /// The product of two numbers resolved on the same character.
    /// </summary>
    public class TriggerVariableNumberMult : ITriggerVariable<float>
    {
        private ITriggerVariable<float> mFirst;
        private ITriggerVariable<float> mSecond;

        public TriggerVariableNumberMult(ITriggerVariable<float> aFirst, ITriggerVariable<float> aSecond)
        {
            mFirst = aFirst;
            mSecond = aSecond;
        }

        public float GetValue(GameCharacter aObject)
        {
            return mFirst.GetValue(aObject) * mSecond.GetValue(aObject);
        }

        public override string ToString()
        {
            return "(" + mFirst + " * " + mSecond + ")";
        }
    }
}
